<?xml version="1.0" encoding="UTF-8"?>
<!-- Turns a Training Center file into GPX 1.1: a trk per activity or course, its track points as trkpt. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
	xmlns:tcx="http://www.garmin.com/xmlschemas/TrainingCenterDatabase/v2"
	xmlns="http://www.topografix.com/GPX/1/1"
	exclude-result-prefixes="tcx">

	<xsl:output method="xml" encoding="UTF-8" indent="yes"/>

	<xsl:template match="/">
		<gpx version="1.1" creator="tcx2gpx.xsl">
			<xsl:apply-templates select="tcx:TrainingCenterDatabase/tcx:Activities/tcx:Activity | tcx:TrainingCenterDatabase/tcx:Courses/tcx:Course"/>
		</gpx>
	</xsl:template>

	<!-- An activity is named by its Id (its start time), a course by its Name. -->
	<xsl:template match="tcx:Activity | tcx:Course">
		<trk>
			<name><xsl:value-of select="tcx:Id | tcx:Name"/></name>
			<xsl:apply-templates select=".//tcx:Track"/>
		</trk>
	</xsl:template>

	<!-- Track points without a position have no place in GPX. -->
	<xsl:template match="tcx:Track">
		<trkseg>
			<xsl:for-each select="tcx:Trackpoint[tcx:Position]">
				<trkpt lat="{tcx:Position/tcx:LatitudeDegrees}" lon="{tcx:Position/tcx:LongitudeDegrees}">
					<xsl:if test="tcx:AltitudeMeters">
						<ele><xsl:value-of select="tcx:AltitudeMeters"/></ele>
					</xsl:if>
					<time><xsl:value-of select="tcx:Time"/></time>
				</trkpt>
			</xsl:for-each>
		</trkseg>
	</xsl:template>

</xsl:stylesheet>
