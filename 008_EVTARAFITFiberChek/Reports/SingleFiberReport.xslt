<?xml version="1.0" encoding="utf-8"?>
<!-- Report of one fiber, from the XML of SingleFiberXMLGenerator. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="no"/>
  <xsl:template match="/Report">
    <html>
      <head>
        <meta charset="utf-8"/>
        <title><xsl:value-of select="Labels/LBL_FIBER_INSPECTION"/> - <xsl:value-of select="FileName"/></title>
        <xsl:if test="JSONData">
          <script type="application/json" id="JSONData"><xsl:value-of select="JSONData" disable-output-escaping="yes"/></script>
        </xsl:if>
      </head>
      <body style="font-family:{Font}">
        <h1 style="{HideHeading}"><xsl:value-of select="Labels/LBL_FIBER_INSPECTION"/></h1>
        <xsl:if test="CompanyLogo"><img src="data:image/png;base64,{CompanyLogo}"/></xsl:if>
        <table>
          <tr><td><xsl:value-of select="Labels/LBL_REPORT_DATE"/></td><td><xsl:value-of select="ReportDate"/></td></tr>
          <tr><td><xsl:value-of select="Labels/LBL_INSPECTION_DATE"/></td><td><xsl:value-of select="Date"/></td></tr>
          <tr><td><xsl:value-of select="Labels/LBL_FILE_NAME"/></td><td><xsl:value-of select="FileName"/></td></tr>
          <xsl:if test="HasUserInfo">
            <tr><td><xsl:value-of select="Labels/LBL_COMPANY_NAME"/></td><td><xsl:value-of select="CompanyName"/></td></tr>
            <tr><td><xsl:value-of select="Labels/LBL_CUSTOMER_NAME"/></td><td><xsl:value-of select="Customer"/></td></tr>
            <tr><td><xsl:value-of select="Labels/LBL_COMPANY_LOCATION"/></td><td><xsl:value-of select="CompanyLocation"/></td></tr>
            <tr><td><xsl:value-of select="Labels/LBL_OPERATOR"/></td><td><xsl:value-of select="CompanyOperator"/></td></tr>
            <tr><td><xsl:value-of select="Labels/LBL_JOB_NO"/></td><td><xsl:value-of select="JobNo"/></td></tr>
            <tr><td><xsl:value-of select="Labels/LBL_CABLE_NO"/></td><td><xsl:value-of select="CableId"/></td></tr>
            <tr><td><xsl:value-of select="Labels/LBL_CONNECTOR_NO"/></td><td><xsl:value-of select="ConnectorNo"/></td></tr>
          </xsl:if>
          <tr><td><xsl:value-of select="Labels/LBL_FIBER_ID"/></td><td><xsl:value-of select="FiberName"/></td></tr>
          <tr><td><xsl:value-of select="Labels/LBL_DEVICE_TYPE"/></td><td><xsl:value-of select="DeviceType"/></td></tr>
          <tr><td><xsl:value-of select="Labels/LBL_PROFILE_NAME"/></td><td><xsl:value-of select="ProfileName"/></td></tr>
          <tr><td><xsl:value-of select="Labels/LBL_FIBER_TYPE"/></td><td><xsl:value-of select="FiberType"/></td></tr>
          <tr><td><xsl:value-of select="Labels/LBL_COMMENTS"/></td><td><xsl:value-of select="Comments"/></td></tr>
        </table>
        <h2><xsl:value-of select="Labels/LBL_INSPECTION_SUMMARY"/>: <xsl:call-template name="result"><xsl:with-param name="value" select="Result"/></xsl:call-template></h2>
        <table>
          <tr>
            <th><xsl:value-of select="Labels/LBL_ZONE"/></th>
            <th><xsl:value-of select="Labels/LBL_RESULT"/></th>
            <th><xsl:value-of select="Labels/LBL_SCRATCHES"/></th>
            <th><xsl:value-of select="Labels/LBL_DEFECTS"/></th>
          </tr>
          <xsl:for-each select="Zones/Zone">
            <tr>
              <td><xsl:value-of select="Name"/></td>
              <td><xsl:call-template name="result"><xsl:with-param name="value" select="Result"/></xsl:call-template></td>
              <td><xsl:value-of select="Scratches"/></td>
              <td><xsl:value-of select="Defects"/></td>
            </tr>
          </xsl:for-each>
        </table>
        <xsl:if test="LowMagImage">
          <h3><xsl:value-of select="Labels/LBL_LOW_MAG"/></h3>
          <img src="data:image/png;base64,{LowMagImage}"/>
        </xsl:if>
        <xsl:if test="HighMagImage">
          <h3><xsl:value-of select="Labels/LBL_HIGH_MAG"/></h3>
          <img src="data:image/png;base64,{HighMagImage}"/>
        </xsl:if>
        <xsl:if test="ScratchViewImage">
          <h3><xsl:value-of select="Labels/LBL_SCRATCH_VIEW"/></h3>
          <img src="data:image/png;base64,{ScratchViewImage}"/>
        </xsl:if>
        <p><xsl:value-of select="Labels/LBL_COPYRIGHT"/></p>
      </body>
    </html>
  </xsl:template>
  <xsl:template name="result">
    <xsl:param name="value"/>
    <xsl:choose>
      <xsl:when test="$value = 'PASS'"><xsl:value-of select="/Report/Labels/LBL_PASS"/></xsl:when>
      <xsl:when test="$value = 'FAIL'"><xsl:value-of select="/Report/Labels/LBL_FAIL"/></xsl:when>
    </xsl:choose>
  </xsl:template>
</xsl:stylesheet>
