<?xml version="1.0" encoding="utf-8"?>
<!-- contents.html: every namespace with its members, grouped by kind when groupBy is "type". -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:include href="common.xsl" />

  <xsl:param name="groupBy" select="'none'" />
  <xsl:param name="singlePage" select="'true'" />
  <xsl:param name="showPrivates" select="'1'" />

  <xsl:template match="/">
    <html>
      <xsl:call-template name="head">
        <xsl:with-param name="title" select="concat(/project/@name, ' - Contents')" />
      </xsl:call-template>
      <body>
        <xsl:call-template name="body-class">
          <xsl:with-param name="showPrivates" select="$showPrivates" />
        </xsl:call-template>
        <h1>Contents</h1>
        <xsl:call-template name="private-toggle">
          <xsl:with-param name="items" select="/project/members/namespaces/namespace/members/*/*" />
        </xsl:call-template>
        <xsl:for-each select="/project/members/namespaces/namespace">
          <xsl:sort select="@sort" />
          <xsl:sort select="@name" />
          <h2><a href="{@url}"><xsl:value-of select="@name" /></a></h2>
          <xsl:choose>
            <xsl:when test="$groupBy = 'type'">
              <xsl:for-each select="members/*">
                <h3><xsl:value-of select="name()" /></h3>
                <ul>
                  <xsl:apply-templates select="*" mode="item">
                    <xsl:sort select="@name" />
                  </xsl:apply-templates>
                </ul>
              </xsl:for-each>
            </xsl:when>
            <xsl:otherwise>
              <ul>
                <xsl:apply-templates select="members/*/*" mode="item">
                  <xsl:sort select="@name" />
                </xsl:apply-templates>
              </ul>
            </xsl:otherwise>
          </xsl:choose>
        </xsl:for-each>
      </body>
    </html>
  </xsl:template>

  <xsl:template match="*" mode="item">
    <li>
      <xsl:call-template name="private-class" />
      <a href="{@url}"><xsl:value-of select="@name" /></a>
    </li>
  </xsl:template>
</xsl:stylesheet>
