<?xml version="1.0" encoding="utf-8"?>
<!-- Inspection details view, from the XML of InspectionDetailsXMLGenerator. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="no"/>
  <xsl:template match="/Report">
    <html>
      <head><meta charset="utf-8"/><title><xsl:value-of select="Labels/LBL_ANALYSIS_DETAILS"/></title></head>
      <body style="font-family:{Font}">
        <h2><xsl:value-of select="Labels/LBL_PROFILE_NAME"/>: <xsl:value-of select="ProfileName"/></h2>
        <xsl:for-each select="Failures/Failure"><p><xsl:value-of select="."/></p></xsl:for-each>
        <xsl:for-each select="ZoneDetails/ZoneDetail">
          <h3><xsl:value-of select="Name"/></h3>
          <ul>
            <xsl:for-each select="Scratch | Defect"><li><xsl:value-of select="."/></li></xsl:for-each>
          </ul>
        </xsl:for-each>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
