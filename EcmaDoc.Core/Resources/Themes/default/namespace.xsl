<?xml version="1.0" encoding="utf-8"?>
<!-- N.<namespace>.html and <document>.html: the members of a namespace or a document. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:include href="common.xsl" />

  <xsl:template match="namespace | document">
    <html>
      <xsl:call-template name="head">
        <xsl:with-param name="title" select="@name" />
      </xsl:call-template>
      <body>
        <h1><xsl:value-of select="@name" /></h1>
        <xsl:for-each select="documentation/summary | documentation/description">
          <p><xsl:value-of select="." disable-output-escaping="yes" /></p>
        </xsl:for-each>
        <xsl:call-template name="member-table">
          <xsl:with-param name="groups" select="members/*" />
        </xsl:call-template>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
