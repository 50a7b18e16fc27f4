/*
 * Checks the library calls that write drawing-related markup next to a worksheet: equation shapes,
 * form controls and background pictures. Each test builds a fresh workbook with New, sometimes
 * adds a chart drawing first through the Chart helper, calls one library method and reopens the
 * file read-only. Part contents are compared as exact text against the strings passed in. The
 * background tests share Background, which inserts one picture and checks the image bytes. Other
 * background tests check where the picture element lands among its neighbours and that a missing
 * image file leaves the workbook untouched.
 */
using System.Linq;
using System.Xml.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Xunit;
using static MyInterop4._0.Tests.Workbooks;

namespace MyInterop4._0.Tests
{
    /// <summary>Equations, form controls and background images, which sit beside a sheet's drawing.</summary>
    public class DrawingTests
    {
        const string Mc = "http://schemas.openxmlformats.org/markup-compatibility/2006";
        /// <summary>
        /// This is a shape inside mc:AlternateContent that carries an a14:m math paragraph. The xdr
        /// and a prefixes are not declared here, so it only parses once placed inside markup that
        /// declares them.
        /// </summary>
        static readonly string EquationShape = "<mc:AlternateContent xmlns:mc=\"" + Mc + "\"><mc:Choice xmlns:a14=\"http://schemas.microsoft.com/office/drawing/2010/main\" Requires=\"a14\"><xdr:sp macro=\"\" textlink=\"\"><xdr:txBody><a:bodyPr/><a:p><a14:m><m:oMathPara xmlns:m=\"http://schemas.openxmlformats.org/officeDocument/2006/math\"><m:oMath><m:r><m:t>x=2</m:t></m:r></m:oMath></m:oMathPara></a14:m></a:p></xdr:txBody></xdr:sp></mc:Choice></mc:AlternateContent>";

        [Fact]
        public void CreateEquations_AddsDrawingPartAndOneDrawingElement()
        {
            string path = New("Sheet1");
            // The drawing text is compared character for character later, so the part must hold
            // exactly this string.
            string drawing = DrawingXml(EquationShape);
            Lib.CreateEquations(path, drawing, "rId3", "Sheet1");

            using (var doc = SpreadsheetDocument.Open(path, false))
            {
                WorksheetPart ws = Sheet(doc, "Sheet1");
                Drawing element = Assert.Single(ws.Worksheet.Elements<Drawing>());
                // The drawing element's r:id is resolved on the sheet, and the DrawingsPart it
                // leads to must hold the drawing unchanged.
                Assert.Equal(drawing, Text((DrawingsPart)ws.GetPartById(element.Id)));
            }
        }

        [Fact]
        public void CreateEquationsWithObject_ReplacesTheChartsDrawingAndKeepsTheChart()
        {
            string path = New("Sheet1");
            // A chart drawing is placed under rId2 first, and the equation call then reuses that
            // id.
            Chart(path, "Sheet1", DrawingXml(ChartAnchor), "rId2", new[] { OneChart() });
            string drawing = DrawingXml(ChartAnchor + EquationShape);
            // The new drawing keeps the chart anchor and adds the equation. The chart part linked
            // from the old drawing must survive the rewrite.
            Lib.CreateEquationsWithObject(path, drawing, "rId2", "Sheet1");

            using (var doc = SpreadsheetDocument.Open(path, false))
            {
                WorksheetPart ws = Sheet(doc, "Sheet1");
                Assert.Equal("rId2", Assert.Single(ws.Worksheet.Elements<Drawing>()).Id.Value);
                var drawingsPart = (DrawingsPart)ws.GetPartById("rId2");
                Assert.Equal(drawing, Text(drawingsPart));
                // rId1 is the chart's id inside the drawings part, and it is still a ChartPart
                // after the drawing XML was replaced.
                Assert.IsType<ChartPart>(drawingsPart.GetPartById("rId1"));
            }
        }

        [Fact]
        public void CreateExcelChart_WritesFormControlMarkupAndItsProperties()
        {
            string path = New("Sheet1");
            // Form-control markup with a check box whose r:id is rId5. The formControls entry
            // below carries that same Rid, which is how the properties find their part.
            string control = "<mc:Choice xmlns:mc=\"" + Mc + "\" xmlns:x14=\"http://schemas.microsoft.com/office/spreadsheetml/2009/9/main\" Requires=\"x14\"><x:controls xmlns:x=\"" + X + "\" xmlns:r=\"" + R + "\"><mc:AlternateContent><mc:Choice Requires=\"x14\"><x:control shapeId=\"1025\" r:id=\"rId5\" name=\"Check Box 1\"><x:controlPr defaultSize=\"0\" autoPict=\"0\"/></x:control></mc:Choice></mc:AlternateContent></x:controls></mc:Choice>";
            const string properties = Decl + "<formControlPr xmlns=\"http://schemas.microsoft.com/office/spreadsheetml/2009/9/main\" objectType=\"CheckBox\" checked=\"Checked\"/>";
            // An empty drawing is enough here, because the test only looks at the controls markup
            // and the control properties part.
            Chart(path, "Sheet1", DrawingXml(""), "rId2", formControlTag: control, formControls: new[] { new vecFormControlTag { Rid = "rId5", formcontroltags = properties } });

            using (var doc = SpreadsheetDocument.Open(path, false))
            {
                WorksheetPart ws = Sheet(doc, "Sheet1");
                // The control markup is found as an AlternateContent child of the worksheet root.
                XElement alternate = Xml(ws).Elements(XName.Get("AlternateContent", Mc)).Single();
                XElement checkBox = alternate.Descendants(X + "control").Single();
                Assert.Equal("Check Box 1", (string)checkBox.Attribute("name"));
                // The r:id read from the control resolves to a ControlPropertiesPart holding the
                // properties text exactly.
                Assert.Equal(properties, Text((ControlPropertiesPart)ws.GetPartById((string)checkBox.Attribute(R + "id"))));
            }
        }

        /// <summary>Inserts a picture tag into Sheet1 and returns the saved sheet, which must parse.</summary>
        static XElement Background(string path)
        {
            // The same tag is passed twice to the call, with relationship id rId8 and a temporary
            // PNG file.
            string tag = "<x:picture xmlns:r=\"" + R + "\" r:id=\"rId8\"/>";
            Lib.createBackgroundImg(path, "Sheet1", tag, "rId8", TempFile(Png), tag);
            using (var doc = SpreadsheetDocument.Open(path, false))
            {
                WorksheetPart ws = Sheet(doc, "Sheet1");
                XElement sheet = Xml(ws);
                // The picture element's r:id must lead to an ImagePart whose bytes equal the PNG
                // that was written to the temp file.
                Assert.Equal(Png, ReadAll((ImagePart)ws.GetPartById((string)sheet.Element(X + "picture").Attribute(R + "id"))));
                return sheet;
            }
        }

        [Fact]
        public void CreateBackgroundImg_PutsPictureAfterPageMarginsAndWhatFollowsIt()
        {
            string path = New("Sheet1");
            // This sets up pageMargins, pageSetup, headerFooter and an empty tableParts, in schema
            // order, so the picture's position between them can be checked.
            using (var doc = SpreadsheetDocument.Open(path, true))
                Sheet(doc, "Sheet1").Worksheet.Append(new PageMargins { Left = 0.7, Right = 0.7, Top = 0.75, Bottom = 0.75, Header = 0.3, Footer = 0.3 },
                    new PageSetup { Orientation = OrientationValues.Landscape }, new HeaderFooter(new OddHeader("&CTitle")), new TableParts { Count = 0 });

            XElement sheet = Background(path);

            // picture follows headerFooter even though pageMargins is also present, so it goes
            // after everything that comes after the margins.
            Assert.Equal(X + "headerFooter", sheet.Element(X + "picture").ElementsBeforeSelf().Last().Name);
            Assert.Equal(X + "tableParts", sheet.Element(X + "picture").ElementsAfterSelf().First().Name);
        }

        [Fact]
        public void CreateBackgroundImg_MissingImage_ThrowsAndLeavesTheFileAsItWas()
        {
            string path = New("Sheet1");
            // The snapshot is taken before the call so the file can be compared afterwards.
            string before = Snapshot(path);

            // The image path does not exist, so the call throws. The assertion after it shows the
            // file was not partly changed.
            Assert.ThrowsAny<System.Exception>(() => Lib.createBackgroundImg(path, "Sheet1", "<x:picture xmlns:r=\"" + R + "\" r:id=\"rId8\"/>", "rId8", "missing.png", ""));

            Assert.Equal(before, Snapshot(path));
        }

        [Fact]
        public void CreateBackgroundImg_PutsPictureAfterADrawing()
        {
            string path = New("Sheet1");
            // With a drawing on the sheet and no margins, picture must come directly after the
            // drawing element.
            Chart(path, "Sheet1", DrawingXml(""), "rId2");

            XElement sheet = Background(path);

            Assert.Equal(X + "drawing", sheet.Element(X + "picture").ElementsBeforeSelf().Last().Name);
        }

        [Fact]
        public void CreateBackgroundImg_EndsASheetWithoutMarginsOrDrawing()
        {
            // With neither margins nor a drawing present, picture becomes the worksheet's last
            // child.
            XElement sheet = Background(New("Sheet1"));

            Assert.Equal(X + "picture", sheet.Elements().Last().Name);
        }
    }
}
