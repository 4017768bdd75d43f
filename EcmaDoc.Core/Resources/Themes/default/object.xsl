<?xml version="1.0" encoding="utf-8"?>
<!-- The page of an object, class or function: its detail, the extends chain and its members,
     own and inherited. With singlePage "true" each member's detail follows on this page under
     the anchor that its url names; otherwise each member has a page of its own. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:include href="common.xsl" />

  <xsl:param name="groupBy" select="'none'" />
  <xsl:param name="singlePage" select="'true'" />
  <xsl:param name="showPrivates" select="'1'" />

  <xsl:template match="*" mode="page">
    <html>
      <xsl:call-template name="head">
        <xsl:with-param name="title" select="@fullName" />
      </xsl:call-template>
      <body>
        <xsl:call-template name="body-class">
          <xsl:with-param name="showPrivates" select="$showPrivates" />
        </xsl:call-template>
        <h1><xsl:value-of select="@name" /></h1>
        <xsl:apply-templates select="." mode="detail" />
        <xsl:if test="extends">
          <h2>Extends</h2>
          <ol>
            <xsl:for-each select="extends/level">
              <li>
                <xsl:for-each select="type">
                  <xsl:if test="position() != 1">, </xsl:if>
                  <xsl:choose>
                    <xsl:when test="@url"><a href="{@url}"><xsl:value-of select="@fullName" /></a></xsl:when>
                    <xsl:otherwise><xsl:value-of select="@fullName" /></xsl:otherwise>
                  </xsl:choose>
                </xsl:for-each>
              </li>
            </xsl:for-each>
          </ol>
        </xsl:if>
        <xsl:if test="members">
          <h2>Members</h2>
          <xsl:call-template name="private-toggle">
            <xsl:with-param name="items" select="members/*/*" />
          </xsl:call-template>
          <xsl:call-template name="member-table">
            <xsl:with-param name="groups" select="members/*" />
          </xsl:call-template>
          <xsl:if test="$singlePage = 'true'">
            <xsl:apply-templates select="members/*/*[not(@inheritedFrom)]" mode="member">
              <xsl:sort select="@name" />
            </xsl:apply-templates>
          </xsl:if>
        </xsl:if>
      </body>
    </html>
  </xsl:template>

  <!-- The page is rendered with the object's own node as its context. -->
  <xsl:template match="members/*/*">
    <xsl:apply-templates select="." mode="page" />
  </xsl:template>

  <!-- A member's detail on its object's page, and the detail of its own members in turn. -->
  <xsl:template match="*" mode="member">
    <div>
      <xsl:call-template name="private-class" />
      <h2 id="{substring-after(@url, '#')}"><xsl:value-of select="@staticName" /></h2>
      <xsl:apply-templates select="." mode="detail" />
      <xsl:apply-templates select="members/*/*[not(@inheritedFrom)]" mode="member">
        <xsl:sort select="@name" />
      </xsl:apply-templates>
    </div>
  </xsl:template>
</xsl:stylesheet>
