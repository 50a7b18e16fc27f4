/*
 * Drives Lib.CreateSparklines on a new one-sheet workbook and checks the sparkline XML it leaves
 * in that sheet's extLst. Each test builds sparkLineInfo values from the Info defaults and changes
 * only the fields it is checking. It writes them through Run, then reads back the worksheet root
 * and compares attributes and child elements. The workbooks come from Workbooks.New, which puts
 * numbers in A1:D2, so the A1:D1 and A2:D2 source ranges point at filled cells.
 */
using System.Linq;
using System.Xml.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Validation;
using Xunit;
using static MyInterop4._0.Tests.Workbooks;

namespace MyInterop4._0.Tests
{
    public class SparklineTests
    {
        /// <summary>
        /// X14 names the sparklineGroups and sparklineGroup elements, and Xm names the f and sqref
        /// elements inside each sparkline; X, the worksheet namespace, comes from Workbooks.
        /// </summary>
        static readonly XNamespace X14 = "http://schemas.microsoft.com/office/spreadsheetml/2009/9/main";
        static readonly XNamespace Xm = "http://schemas.microsoft.com/office/excel/2006/main";
        /// <summary>
        /// The order in which the colour test expects the colour children of a sparklineGroup to
        /// appear.
        /// </summary>
        static readonly string[] ColourNames = { "colorSeries", "colorNegative", "colorAxis", "colorMarkers", "colorFirst", "colorLast", "colorHigh", "colorLow" };

        /// <summary>
        /// Baseline entry: both axes are individual, empty cells show as gaps, and it carries the
        /// ext uri and namespace that the first test expects on the written ext element.
        /// </summary>
        static sparkLineInfo Info(string type, string sheetRef, string location) => new sparkLineInfo
        {
            type = type, SheetRef = sheetRef, Location = location, minAxisType = "individual", maxAxisType = "individual", displayEmptyCellsAs = "gap",
            extUri = "{05C60535-1F16-4fd2-B633-F4F36F0B64E0}", extXmlns = X14.NamespaceName
        };

        /// <summary>
        /// Writes all given entries to Sheet1 in one call, with the array length as the count. It
        /// then reopens the file read-only and returns the parsed worksheet root together with the
        /// path, so a test can reopen the file.
        /// </summary>
        static (XElement sheet, string path) Run(params sparkLineInfo[] infos)
        {
            string path = New("Sheet1");
            Lib.CreateSparklines(path, infos, infos.Length, "Sheet1");
            using (var doc = SpreadsheetDocument.Open(path, false))
                return (Xml(Sheet(doc, "Sheet1")), path);
        }

        [Fact]
        public void CreateSparklines_WritesGroupsIntoTheSheetsExtLst()
        {
            sparkLineInfo line = Info("line", "Sheet1!A1:D1", "E1");
            line.markers = true;
            line.high = true;
            line.bcolorSeriesRgb = true;
            line.colorSeriesRgb = "FF376092";
            sparkLineInfo column = Info("column", "Sheet1!A2:D2", "E2");
            column.minAxisType = "custom";
            column.manualMin = -1;
            column.maxAxisType = "custom";
            column.manualMax = 10;
            column.ReverseDirection = true;
            column.colorSeriesTheme = 4;
            column.colorSeriesTint = -0.5;

            var (sheet, path) = Run(line, column);

            // Single() also asserts that exactly one ext was added to a sheet that started with no
            // extLst.
            XElement ext = sheet.Element(X + "extLst").Elements(X + "ext").Single();
            Assert.Equal("{05C60535-1F16-4fd2-B633-F4F36F0B64E0}", (string)ext.Attribute("uri"));
            var groups = ext.Element(X14 + "sparklineGroups").Elements(X14 + "sparklineGroup").ToList();
            Assert.Equal(2, groups.Count);
            // Set flags come back as "1"; manualMin is absent because the line entry keeps its
            // individual axis.
            Assert.Equal(("line", "1", "1", null), ((string)groups[0].Attribute("type"), (string)groups[0].Attribute("markers"), (string)groups[0].Attribute("high"), (string)groups[0].Attribute("manualMin")));
            Assert.Equal("FF376092", (string)groups[0].Element(X14 + "colorSeries").Attribute("rgb"));
            // The custom bounds -1 and 10 appear as written, and ReverseDirection is expected as
            // rightToLeft="1".
            Assert.Equal(("column", "custom", "-1", "custom", "10", "1"), ((string)groups[1].Attribute("type"), (string)groups[1].Attribute("minAxisType"), (string)groups[1].Attribute("manualMin"),
                (string)groups[1].Attribute("maxAxisType"), (string)groups[1].Attribute("manualMax"), (string)groups[1].Attribute("rightToLeft")));
            // A colour without its rgb flag carries theme and tint and no rgb.
            XElement series = groups[1].Element(X14 + "colorSeries");
            Assert.Equal(("4", "-0.5", null), ((string)series.Attribute("theme"), (string)series.Attribute("tint"), (string)series.Attribute("rgb")));
            // Groups keep the input order, and each holds one sparkline whose f is the source
            // range and whose sqref is the target cell.
            Assert.Equal(new[] { "Sheet1!A1:D1", "Sheet1!A2:D2" }, groups.Select(g => g.Descendants(Xm + "f").Single().Value));
            Assert.Equal(new[] { "E1", "E2" }, groups.Select(g => g.Descendants(Xm + "sqref").Single().Value));
            // The result must also pass the SDK validator for the 2010 file format with no errors.
            using (var doc = SpreadsheetDocument.Open(path, false))
                Assert.Empty(new OpenXmlValidator(FileFormatVersions.Office2010).Validate(doc));
        }

        [Fact]
        public void EachColourIsRgbWhereItsFlagIsSetElseThemeAndTint()
        {
            sparkLineInfo info = Info("line", "Sheet1!A1:D1", "E1");
            // Four colours take the rgb path, and the other four get theme and tint values.
            info.bcolorSeriesRgb = info.bcolorAxisRgb = info.bcolorFirstRgb = info.bcolorHighRgb = true;
            info.colorSeriesRgb = "FF000001"; info.colorAxisRgb = "FF000003"; info.colorFirstRgb = "FF000005"; info.colorHighRgb = "FF000007";
            info.colorNegativeTheme = 2; info.colorMarkersTheme = 4; info.colorLastTheme = 6; info.colorLowTheme = 8;
            info.colorNegativeTint = 0.2; info.colorMarkersTint = 0.4; info.colorLastTint = 0.6; info.colorLowTint = 0.8;
            // Themes on the rgb-flagged colours are set to 9, so the test shows that the flag
            // makes rgb win even when a theme is present.
            info.colorSeriesTheme = info.colorAxisTheme = info.colorFirstTheme = info.colorHighTheme = 9;

            var colours = Run(info).sheet.Descendants(X14 + "sparklineGroup").Single().Elements().Where(e => e.Name.LocalName.StartsWith("color")).ToList();

            Assert.Equal(ColourNames, colours.Select(c => c.Name.LocalName));
            // Each colour becomes rgb, then "|", then "theme tint" trimmed. An rgb colour reads
            // "FF000001|" because the absent theme and tint leave " ", which Trim removes; a theme
            // colour reads "|2 0.2".
            Assert.Equal(new[] { "FF000001|", "|2 0.2", "FF000003|", "|4 0.4", "FF000005|", "|6 0.6", "FF000007|", "|8 0.8" },
                colours.Select(c => (string)c.Attribute("rgb") + "|" + ((string)c.Attribute("theme") + " " + (string)c.Attribute("tint")).Trim()));
        }

        [Fact]
        public void ManualBoundIsWrittenOnlyForACustomAxis()
        {
            sparkLineInfo info = Info("stacked", "Sheet1!A1:D1", "E1");
            info.minAxisType = "custom";
            info.manualMin = -2;
            // maxAxisType group with manualMax 7: the 7 must be dropped, while the custom minimum
            // keeps -2.
            info.maxAxisType = "group";
            info.manualMax = 7;

            XElement group = Run(info).sheet.Descendants(X14 + "sparklineGroup").Single();

            Assert.Equal(("-2", "group", null), ((string)group.Attribute("manualMin"), (string)group.Attribute("maxAxisType"), (string)group.Attribute("manualMax")));
        }

        [Fact]
        public void ExistingExtLstTakesTheNewExtension()
        {
            string path = New("Sheet1");
            sparkLineInfo[] infos = { Info("line", "Sheet1!A1:D1", "E1") };
            Lib.CreateSparklines(path, infos, 1, "Sheet1");
            // The second call on the same sheet meets the extLst made by the first; the test
            // expects a second ext inside it, not a new extLst or a replaced ext.
            Lib.CreateSparklines(path, infos, 1, "Sheet1");

            using (var doc = SpreadsheetDocument.Open(path, false))
                Assert.Equal(2, Xml(Sheet(doc, "Sheet1")).Elements(X + "extLst").Single().Elements(X + "ext").Count());
        }
    }
}
