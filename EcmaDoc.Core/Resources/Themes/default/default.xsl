<?xml version="1.0" encoding="utf-8"?>
<!-- index.html: the entry page, from project.xml. The file extension is the one the project
     page's url carries. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:include href="common.xsl" />

  <xsl:template match="/">
    <xsl:variable name="extension" select="substring-after(/project/@url, 'project')" />
    <html>
      <xsl:call-template name="head">
        <xsl:with-param name="title" select="/project/@name" />
      </xsl:call-template>
      <body>
        <h1><xsl:value-of select="/project/@name" /></h1>
        <ul>
          <li><a href="contents{$extension}">Contents</a></li>
          <li><a href="memberindex{$extension}">Member index</a></li>
          <li><a href="{/project/@url}">Project</a></li>
        </ul>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
