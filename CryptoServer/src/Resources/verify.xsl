<?xml version="1.0" encoding="utf-8"?>
<!-- Протокол проверки ЭП в простейшем рабочем виде: результат проверки (XML из JSON с корнем result)
     выводится вложенными таблицами "поле - значение". Этот же шаблон ставится под именами
     verify.xsl и signature.xsl. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes"/>

  <xsl:template match="/result">
    <html>
      <head>
        <title>Протокол проверки электронной подписи</title>
      </head>
      <body>
        <h2>Протокол проверки электронной подписи</h2>
        <xsl:if test="time">
          <p>Дата и время формирования протокола: <xsl:value-of select="time"/></p>
        </xsl:if>
        <xsl:if test="final_result">
          <p>Итоговый результат проверки: <xsl:value-of select="final_result"/></p>
        </xsl:if>
        <xsl:for-each select="signatures">
          <h3>Подпись № <xsl:value-of select="position()"/></h3>
          <xsl:apply-templates select="." mode="table"/>
        </xsl:for-each>
        <h3>Сведения о проверке</h3>
        <table border="1" cellpadding="3" cellspacing="0">
          <xsl:apply-templates select="*[name() != 'signatures' and name() != 'time']" mode="row"/>
        </table>
      </body>
    </html>
  </xsl:template>

  <xsl:template match="*" mode="table">
    <table border="1" cellpadding="3" cellspacing="0">
      <xsl:apply-templates select="*" mode="row"/>
    </table>
  </xsl:template>

  <xsl:template match="*" mode="row">
    <tr>
      <th align="left" valign="top"><xsl:value-of select="name()"/></th>
      <td>
        <xsl:choose>
          <xsl:when test="*"><xsl:apply-templates select="." mode="table"/></xsl:when>
          <xsl:otherwise><xsl:value-of select="."/></xsl:otherwise>
        </xsl:choose>
      </td>
    </tr>
  </xsl:template>
</xsl:stylesheet>
