<?xml version="1.0" encoding="utf-8"?>
<!-- Протокол проверки одной подписи: result/signatures = результат проверки подписи. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:include href="protocolCommon.xsl"/>
  <xsl:output method="html" encoding="utf-8" indent="yes"/>
  <xsl:template match="/result">
    <html>
      <head><meta charset="utf-8"/><title>Протокол проверки подписи</title><xsl:call-template name="style"/></head>
      <body>
        <h2>Протокол проверки подписи</h2>
        <xsl:apply-templates select="signatures"/>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
