<?xml version="1.0" encoding="utf-8"?>
<!-- Turns a cdoc file into the xgen manifest: one xanx per type and member. xgen cuts each xanx
     into a topic file whose path comes from the namespace, class and file attributes. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="xml" indent="yes" encoding="utf-8"/>
  <xsl:param name="g_defaultNamespace"/>
  <xsl:template match="/cdoc">
    <xanxs defaultNamespace="{$g_defaultNamespace}">
      <xsl:for-each select="namespace/type">
        <xanx id="{../@name}.{@name}" namespace="{../@name}" file="{@name}" kind="{@kind}">
          <summary><xsl:value-of select="summary"/></summary>
        </xanx>
        <xsl:for-each select="member">
          <xsl:variable name="base" select="substring-before(concat(@name, '('), '(')"/>
          <xanx id="{../../@name}.{../@name}.{@name}" namespace="{../../@name}" class="{../@name}" file="{@name}" kind="{@kind}"
                overload="{count(../member[substring-before(concat(@name, '('), '(') = $base]) &gt; 1}">
            <summary><xsl:value-of select="summary"/></summary>
          </xanx>
        </xsl:for-each>
      </xsl:for-each>
    </xanxs>
  </xsl:template>
</xsl:stylesheet>
