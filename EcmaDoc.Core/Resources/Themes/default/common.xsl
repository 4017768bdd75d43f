<?xml version="1.0" encoding="utf-8"?>
<!-- Templates that the theme's page stylesheets share. Synopses, descriptions and comments hold
     HTML (links, code, emphasis), so they are written unescaped. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">

  <xsl:output method="html" encoding="utf-8" indent="yes" doctype-system="about:legacy-compat" />

  <!-- The page's head, with the theme's stylesheet and script. -->
  <xsl:template name="head">
    <xsl:param name="title" />
    <head>
      <title><xsl:value-of select="$title" /></title>
      <link rel="stylesheet" href="style.css" />
      <script src="script.js"></script>
    </head>
  </xsl:template>

  <!-- The body's class: private members start hidden unless showPrivates is "1". -->
  <xsl:template name="body-class">
    <xsl:param name="showPrivates" />
    <xsl:if test="$showPrivates = '0'">
      <xsl:attribute name="class">hidePrivates</xsl:attribute>
    </xsl:if>
  </xsl:template>

  <!-- The control that shows and hides private members, where a page lists any. -->
  <xsl:template name="private-toggle">
    <xsl:param name="items" />
    <xsl:if test="$items[@visibility = 'private']">
      <p><button type="button" onclick="togglePrivates()">Show or hide private members</button></p>
    </xsl:if>
  </xsl:template>

  <xsl:template name="private-class">
    <xsl:if test="@visibility = 'private'">
      <xsl:attribute name="class">private</xsl:attribute>
    </xsl:if>
  </xsl:template>

  <!-- A member's summary row: its name linked to its page or anchor, synopsis and summary. -->
  <xsl:template match="*" mode="row">
    <tr>
      <xsl:call-template name="private-class" />
      <td><a href="{@url}"><xsl:value-of select="@name" /></a></td>
      <td><code><xsl:value-of select="@synopsisExtended" disable-output-escaping="yes" /></code></td>
      <td>
        <xsl:value-of select="documentation/summary" disable-output-escaping="yes" />
        <xsl:if test="@inheritedFrom">
          <xsl:text> (inherited from </xsl:text>
          <a href="{@inheritedTypeUrl}"><xsl:value-of select="@inheritedFrom" /></a>
          <xsl:text>)</xsl:text>
        </xsl:if>
      </td>
    </tr>
  </xsl:template>

  <!-- A table of the given members, grouped by their kind. -->
  <xsl:template name="member-table">
    <xsl:param name="groups" />
    <xsl:for-each select="$groups">
      <h3><xsl:value-of select="name()" /></h3>
      <table>
        <xsl:apply-templates select="*" mode="row">
          <xsl:sort select="@name" />
        </xsl:apply-templates>
      </table>
    </xsl:for-each>
  </xsl:template>

  <!-- An item's detail: synopsis, comment, tag properties, arguments, return value, override. -->
  <xsl:template match="*" mode="detail">
    <xsl:if test="@synopsisExtended">
      <pre><xsl:value-of select="@synopsisExtended" disable-output-escaping="yes" /></pre>
    </xsl:if>
    <xsl:if test="@inheritedFrom">
      <p>Inherited from <a href="{@inheritedTypeUrl}"><xsl:value-of select="@inheritedFrom" /></a>.</p>
    </xsl:if>
    <xsl:if test="@overridesUrl">
      <p>Overrides <a href="{@overridesUrl}"><xsl:value-of select="@overridesType" /></a>.</p>
    </xsl:if>
    <xsl:for-each select="documentation/summary | documentation/description">
      <p><xsl:value-of select="." disable-output-escaping="yes" /></p>
    </xsl:for-each>
    <xsl:if test="property">
      <dl>
        <xsl:for-each select="property">
          <dt><xsl:value-of select="@name" /></dt>
          <dd><xsl:value-of select="." /></dd>
        </xsl:for-each>
      </dl>
    </xsl:if>
    <xsl:if test="arguments/*">
      <h4>Arguments</h4>
      <dl>
        <xsl:for-each select="arguments/argument | arguments/variable">
          <dt>
            <xsl:value-of select="@name" />
            <xsl:value-of select="@range" />
            <xsl:if test="@type != ''">
              <xsl:text> : </xsl:text>
              <xsl:call-template name="type" />
            </xsl:if>
          </dt>
          <dd><xsl:value-of select="@description" disable-output-escaping="yes" /></dd>
        </xsl:for-each>
      </dl>
    </xsl:if>
    <xsl:for-each select="returns">
      <h4>Returns</h4>
      <p>
        <xsl:call-template name="type" />
        <xsl:text> </xsl:text>
        <xsl:value-of select="@description" disable-output-escaping="yes" />
      </p>
    </xsl:for-each>
  </xsl:template>

  <!-- A type, linked where its url is known. -->
  <xsl:template name="type">
    <xsl:choose>
      <xsl:when test="@typeUrl"><a href="{@typeUrl}"><xsl:value-of select="@type" /></a></xsl:when>
      <xsl:otherwise><xsl:value-of select="@type" /></xsl:otherwise>
    </xsl:choose>
  </xsl:template>
</xsl:stylesheet>
