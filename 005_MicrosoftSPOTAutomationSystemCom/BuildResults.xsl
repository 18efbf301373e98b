<?xml version="1.0" encoding="utf-8"?>
<!-- Shows a saved BuildInfoCollection (BuildResultsFactory.SaveLog) as an HTML report. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" />
  <xsl:template match="/BuildInfoCollection">
    <html><body>
      <h3><xsl:value-of select="Branch" /> build <xsl:value-of select="BuildNumber" />: <xsl:value-of select="Result" /> (<xsl:value-of select="Status" />)</h3>
      <table border="1">
        <tr><td>Build</td><td>Flavor</td><td>Result</td><td>Duration</td><td>Log</td></tr>
        <xsl:for-each select="Builds/BuildInfo">
          <tr><td><xsl:value-of select="Description" /></td><td><xsl:value-of select="Flavor" /></td>
            <td><xsl:value-of select="Result" /></td><td><xsl:value-of select="Duration" /></td><td><xsl:value-of select="Log" /></td></tr>
        </xsl:for-each>
      </table>
    </body></html>
  </xsl:template>
</xsl:stylesheet>
