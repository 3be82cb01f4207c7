<?xml version="1.0" encoding="utf-8"?>
<!-- Протокол множественной проверки: result/verifications = по одному элементу на файл. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:include href="protocolCommon.xsl"/>
  <xsl:output method="html" encoding="utf-8" indent="yes"/>
  <xsl:template match="/result">
    <html>
      <head><meta charset="utf-8"/><title>Протокол множественной проверки ЭП</title><xsl:call-template name="style"/></head>
      <body>
        <h2>Протокол множественной проверки ЭП</h2>
        <p>Дата и время проверки: <xsl:value-of select="time"/></p>
        <table>
          <tr><td>Файлов</td><td><xsl:value-of select="count_files"/></td></tr>
          <tr><td>Проверено</td><td><xsl:value-of select="count_verified_files"/></td></tr>
          <tr><td>С ошибкой</td><td><xsl:value-of select="count_error_files"/></td></tr>
        </table>
        <xsl:for-each select="verifications">
          <h3><xsl:value-of select="ContentTitle"/></h3>
          <p><xsl:value-of select="Message"/></p>
          <xsl:for-each select="Data/result"><xsl:call-template name="verification"/></xsl:for-each>
        </xsl:for-each>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
