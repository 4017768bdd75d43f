<?xml version="1.0" encoding="utf-8"?>
<!-- memberindex.html: each entry of index.xml under its index name. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:include href="common.xsl" />

  <xsl:template match="/">
    <html>
      <xsl:call-template name="head">
        <xsl:with-param name="title" select="concat(/project/@name, ' - Member index')" />
      </xsl:call-template>
      <body>
        <h1>Member index</h1>
        <dl>
          <xsl:for-each select="/project/index/*">
            <dt>
              <xsl:call-template name="private-class" />
              <a href="{@url}"><xsl:value-of select="@indexName" /></a>
            </dt>
            <dd>
              <xsl:call-template name="private-class" />
              <xsl:value-of select="name()" />
              <xsl:if test="@namePrefix != ''">
                <xsl:text> in </xsl:text>
                <xsl:value-of select="@namePrefix" />
              </xsl:if>
            </dd>
          </xsl:for-each>
        </dl>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
