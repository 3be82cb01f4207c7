<?xml version="1.0" encoding="utf-8"?>
<!-- Общие части протокола проверки ЭП: стиль, статус, подпись (с цепочкой сертификатов и заверяющими ЭП). -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:template name="style">
    <style>
      body { font-family: sans-serif; font-size: 13px; }
      table { border-collapse: collapse; margin: 6px 0 12px 0; }
      td, th { border: 1px solid #999; padding: 3px 6px; text-align: left; vertical-align: top; }
      th { background: #eee; }
      .ok { color: #060; } .bad { color: #a00; } .unk { color: #666; }
    </style>
  </xsl:template>

  <xsl:template name="status">
    <xsl:param name="value"/>
    <xsl:choose>
      <xsl:when test="$value = 0"><span class="ok">действительна</span></xsl:when>
      <xsl:when test="$value = -1"><span class="bad">недействительна</span></xsl:when>
      <xsl:otherwise><span class="unk">не проверялась</span></xsl:otherwise>
    </xsl:choose>
  </xsl:template>

  <xsl:template name="check">
    <xsl:param name="value"/>
    <xsl:choose>
      <xsl:when test="$value = 0"><span class="ok">пройдена</span></xsl:when>
      <xsl:when test="$value = -1"><span class="bad">не пройдена</span></xsl:when>
      <xsl:otherwise><span class="unk">не выполнялась</span></xsl:otherwise>
    </xsl:choose>
  </xsl:template>

  <xsl:template match="signatures|counter_signatures">
    <table>
      <tr><th colspan="2">Подпись № <xsl:value-of select="sign_index"/></th></tr>
      <tr><td>Статус подписи</td><td><xsl:call-template name="status"><xsl:with-param name="value" select="signature_status"/></xsl:call-template></td></tr>
      <tr><td>Дата подписи</td><td><xsl:value-of select="signature_date"/></td></tr>
      <tr><td>Формат ЭП</td><td><xsl:value-of select="sign_format_description"/></td></tr>
      <tr><td>Алгоритм хэширования</td><td><xsl:value-of select="hash_algorithm"/></td></tr>
      <tr><td>Проверка математической корректности</td><td><xsl:call-template name="check"><xsl:with-param name="value" select="sign_info_status/verification_status"/></xsl:call-template></td></tr>
      <tr><td>Проверка сертификата</td><td><xsl:call-template name="check"><xsl:with-param name="value" select="sign_info_status/certificate_status"/></xsl:call-template></td></tr>
      <tr><td>Проверка квалифицированного сертификата</td><td><xsl:call-template name="check"><xsl:with-param name="value" select="sign_info_status/qualified_status"/></xsl:call-template></td></tr>
      <xsl:if test="sign_info_status/cades_status">
        <tr><td>Проверка атрибутов CAdES</td><td><xsl:call-template name="check"><xsl:with-param name="value" select="sign_info_status/cades_status"/></xsl:call-template></td></tr>
      </xsl:if>
      <xsl:if test="mchd">
        <tr><td>МЧД <xsl:value-of select="mchd/id"/></td><td><xsl:call-template name="check"><xsl:with-param name="value" select="mchd/status"/></xsl:call-template></td></tr>
      </xsl:if>
      <xsl:for-each select="chain">
        <tr>
          <td>Сертификат <xsl:value-of select="position()"/></td>
          <td>
            Владелец: <xsl:for-each select="subject"><xsl:value-of select="."/><xsl:if test="position() != last()">, </xsl:if></xsl:for-each><br/>
            Издатель: <xsl:for-each select="issuer"><xsl:value-of select="."/><xsl:if test="position() != last()">, </xsl:if></xsl:for-each><br/>
            Серийный номер: <xsl:value-of select="serial_number"/><br/>
            Действует с <xsl:value-of select="not_before"/> по <xsl:value-of select="not_after"/><br/>
            Статус: <xsl:call-template name="check"><xsl:with-param name="value" select="certificate_status/result"/></xsl:call-template>
            <xsl:for-each select="certificate_status/errors"><br/><span class="bad"><xsl:value-of select="error_info"/></span></xsl:for-each>
          </td>
        </tr>
      </xsl:for-each>
      <xsl:for-each select="sign_info_status/errors|errors">
        <tr><td>Ошибка</td><td class="bad"><xsl:value-of select="error_info"/></td></tr>
      </xsl:for-each>
    </table>
    <xsl:if test="counter_signatures">
      <div style="margin-left: 24px">
        <b>Заверяющие подписи</b>
        <xsl:apply-templates select="counter_signatures"/>
      </div>
    </xsl:if>
  </xsl:template>

  <xsl:template name="verification">
    <table>
      <tr><td>Количество подписей</td><td><xsl:value-of select="signatures_number"/></td></tr>
      <tr><td>Подписей ГОСТ</td><td><xsl:value-of select="gost_signatures_number"/></td></tr>
      <xsl:if test="content_name"><tr><td>Контент</td><td><xsl:value-of select="content_name"/></td></tr></xsl:if>
      <xsl:if test="content_size"><tr><td>Размер контента, байт</td><td><xsl:value-of select="content_size"/></td></tr></xsl:if>
      <xsl:if test="final_result">
        <tr><td>Итог</td><td>
          <xsl:choose>
            <xsl:when test="final_result = 1"><span class="ok">Подлинность данных подтверждена</span></xsl:when>
            <xsl:otherwise><span class="bad">Подлинность данных не подтверждена</span></xsl:otherwise>
          </xsl:choose>
        </td></tr>
      </xsl:if>
    </table>
    <xsl:apply-templates select="signatures"/>
  </xsl:template>
</xsl:stylesheet>
