<?xml version="1.0" encoding="utf-8"?>
<!-- CDA (HL7 v3 Clinical Document Architecture) to HTML: the document title, patient, author and
     date, then each section's title and narrative text. Used by Ocr.RenderCDAX for CDA attachments. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:n1="urn:hl7-org:v3" exclude-result-prefixes="n1">
  <xsl:output method="html" indent="yes" encoding="utf-8"/>

  <xsl:template match="/">
    <html>
      <head>
        <meta http-equiv="Content-Type" content="text/html; charset=utf-8"/>
        <title><xsl:value-of select="n1:ClinicalDocument/n1:title"/></title>
        <style>body{font-family:Arial,sans-serif;font-size:10pt} h1{font-size:14pt} h2{font-size:12pt;border-bottom:1px solid #999} table{border-collapse:collapse} td,th{border:1px solid #999;padding:2px 4px;vertical-align:top}</style>
      </head>
      <body>
        <xsl:apply-templates select="n1:ClinicalDocument"/>
      </body>
    </html>
  </xsl:template>

  <xsl:template match="n1:ClinicalDocument">
    <h1><xsl:value-of select="n1:title"/></h1>
    <table>
      <tr><th>Patient</th><td><xsl:apply-templates select="n1:recordTarget/n1:patientRole/n1:patient/n1:name"/></td></tr>
      <tr><th>Date of birth</th><td><xsl:call-template name="date"><xsl:with-param name="value" select="n1:recordTarget/n1:patientRole/n1:patient/n1:birthTime/@value"/></xsl:call-template></td></tr>
      <tr><th>Author</th><td><xsl:apply-templates select="n1:author/n1:assignedAuthor/n1:assignedPerson/n1:name"/></td></tr>
      <tr><th>Date</th><td><xsl:call-template name="date"><xsl:with-param name="value" select="n1:effectiveTime/@value"/></xsl:call-template></td></tr>
    </table>
    <xsl:for-each select="n1:component/n1:structuredBody//n1:section">
      <h2><xsl:value-of select="n1:title"/></h2>
      <xsl:apply-templates select="n1:text"/>
    </xsl:for-each>
    <xsl:if test="n1:component/n1:nonXMLBody/n1:text">
      <pre><xsl:value-of select="n1:component/n1:nonXMLBody/n1:text"/></pre>
    </xsl:if>
  </xsl:template>

  <xsl:template match="n1:name">
    <xsl:for-each select="n1:prefix|n1:given|n1:family|n1:suffix">
      <xsl:value-of select="."/><xsl:text> </xsl:text>
    </xsl:for-each>
    <xsl:if test="not(*)"><xsl:value-of select="."/></xsl:if>
  </xsl:template>

  <!-- yyyyMMdd… to dd/MM/yyyy -->
  <xsl:template name="date">
    <xsl:param name="value"/>
    <xsl:if test="string-length($value) &gt;= 8">
      <xsl:value-of select="concat(substring($value,7,2),'/',substring($value,5,2),'/',substring($value,1,4))"/>
    </xsl:if>
  </xsl:template>

  <!-- narrative block: its elements become their HTML namesakes -->
  <xsl:template match="n1:text">
    <div><xsl:apply-templates/></div>
  </xsl:template>
  <xsl:template match="n1:paragraph"><p><xsl:apply-templates/></p></xsl:template>
  <xsl:template match="n1:br"><br/></xsl:template>
  <xsl:template match="n1:list"><ul><xsl:apply-templates/></ul></xsl:template>
  <xsl:template match="n1:item"><li><xsl:apply-templates/></li></xsl:template>
  <xsl:template match="n1:table"><table><xsl:apply-templates/></table></xsl:template>
  <xsl:template match="n1:thead"><thead><xsl:apply-templates/></thead></xsl:template>
  <xsl:template match="n1:tbody"><tbody><xsl:apply-templates/></tbody></xsl:template>
  <xsl:template match="n1:tr"><tr><xsl:apply-templates/></tr></xsl:template>
  <xsl:template match="n1:th"><th><xsl:apply-templates/></th></xsl:template>
  <xsl:template match="n1:td"><td><xsl:apply-templates/></td></xsl:template>
  <xsl:template match="n1:content"><span><xsl:apply-templates/></span></xsl:template>
</xsl:stylesheet>
