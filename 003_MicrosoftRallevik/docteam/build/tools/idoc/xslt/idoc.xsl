<?xml version="1.0" encoding="utf-8"?>
<!-- Turns a cdoc file into the idoc index: one topic per type and member, with its full name,
     its kind and its summary. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" indent="yes" encoding="utf-8"/>
  <xsl:template match="/cdoc">
    <idoc>
      <xsl:for-each select="namespace/type">
        <topic name="{../@name}.{@name}" kind="{@kind}"><xsl:value-of select="summary"/></topic>
        <xsl:for-each select="member">
          <topic name="{../../@name}.{../@name}.{@name}" kind="{@kind}"><xsl:value-of select="summary"/></topic>
        </xsl:for-each>
      </xsl:for-each>
    </idoc>
  </xsl:template>
</xsl:stylesheet>
