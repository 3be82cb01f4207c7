<?xml version="1.0" encoding="utf-8"?>
<!-- Протокол проверки ЭП одного контента: result = результат проверки. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:include href="protocolCommon.xsl"/>
  <xsl:output method="html" encoding="utf-8" indent="yes"/>
  <xsl:template match="/result">
    <html>
      <head><meta charset="utf-8"/><title>Протокол проверки ЭП</title><xsl:call-template name="style"/></head>
      <body>
        <h2>Протокол проверки ЭП</h2>
        <p>Дата и время проверки: <xsl:value-of select="time"/></p>
        <xsl:call-template name="verification"/>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
