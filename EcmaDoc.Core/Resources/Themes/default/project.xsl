<?xml version="1.0" encoding="utf-8"?>
<!-- project.html: the project's namespaces and, when documents are output, its documents. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:include href="common.xsl" />

  <xsl:param name="outputDocuments" select="'true'" />

  <xsl:template match="/project">
    <html>
      <xsl:call-template name="head">
        <xsl:with-param name="title" select="@name" />
      </xsl:call-template>
      <body>
        <h1><xsl:value-of select="@name" /></h1>
        <h2>Namespaces</h2>
        <ul>
          <xsl:for-each select="members/namespaces/namespace">
            <xsl:sort select="@sort" />
            <xsl:sort select="@name" />
            <li>
              <a href="{@url}"><xsl:value-of select="@name" /></a>
              <xsl:text> </xsl:text>
              <xsl:value-of select="documentation/summary" disable-output-escaping="yes" />
            </li>
          </xsl:for-each>
        </ul>
        <xsl:if test="$outputDocuments = 'true'">
          <h2>Documents</h2>
          <ul>
            <xsl:for-each select="documents/document">
              <li><a href="{@url}"><xsl:value-of select="@name" /></a></li>
            </xsl:for-each>
          </ul>
        </xsl:if>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
