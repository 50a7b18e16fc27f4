/*
 * Checks the library calls that copy caller-supplied XML into workbook parts: tables, pivot tables
 * with their caches and records, slicers, timelines, charts, OLE workbook XML, background images,
 * sparklines and equations. Most tests build a workbook with New, make one call, reopen the file
 * read-only and compare each part's text or relationship ids with what was passed in. Invoke
 * dispatches on a method name with a small fixed payload, so theories can run the same checks
 * across many calls. Two themes repeat: replacement workbook XML keeps the file's own calcId and
 * sheet list, and an unknown sheet name throws and leaves the file byte-for-byte as it was.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Xunit;
using static MyInterop4._0.Tests.Workbooks;

namespace MyInterop4._0.Tests
{
    /// <summary>The calls that write the caller's prepared XML into parts of the workbook.</summary>
    public class PreparedPartsTests
    {
        /// <summary>
        /// The pivot definition names PivotTable1, which the slicer and timeline caches below refer
        /// to.
        /// </summary>
        const string PivotXml = Decl + "<pivotTableDefinition " + Ns + " name=\"PivotTable1\" cacheId=\"1\"/>";
        /// <summary>
        /// The cache definition points at its records through r:id rId1, the same id Records()
        /// uses.
        /// </summary>
        const string CacheXml = Decl + "<pivotCacheDefinition " + Ns + " r:id=\"rId1\"/>";
        const string RecordsXml = Decl + "<pivotCacheRecords " + Ns + " count=\"0\"/>";
        const string SlicerXml = Decl + "<slicers xmlns=\"http://schemas.microsoft.com/office/spreadsheetml/2009/9/main\"><slicer name=\"a\" cache=\"Slicer_a\" rowHeight=\"241300\"/></slicers>";
        /// <summary>
        /// The tabId of 99 is a placeholder that the library rewrites. The tests below expect it to
        /// become 2 when the target sheet is the second one.
        /// </summary>
        const string SlicerCacheXml = Decl + "<slicerCacheDefinition xmlns=\"http://schemas.microsoft.com/office/spreadsheetml/2009/9/main\" name=\"Slicer_a\" sourceName=\"a\"><pivotTables><pivotTable tabId=\"99\" name=\"PivotTable1\"/></pivotTables></slicerCacheDefinition>";
        /// <summary>
        /// Like the slicer cache, this uses tabId 99, which the tests expect to be rewritten.
        /// </summary>
        const string TimelineCacheXml = Decl + "<timelineCacheDefinition xmlns=\"http://schemas.microsoft.com/office/spreadsheetml/2010/11/main\" name=\"NativeTimeline_a\" sourceName=\"a\"><pivotTables><pivotTable tabId=\"99\" name=\"PivotTable1\"/></pivotTables></timelineCacheDefinition>";
        const string TimelineXml = Decl + "<timelines xmlns=\"http://schemas.microsoft.com/office/spreadsheetml/2010/11/main\"><timeline name=\"a\" cache=\"NativeTimeline_a\" caption=\"a\"/></timelines>";
        /// <summary>
        /// The replacement workbook XML sets date1904, lists a sheet Old with sheetId 7 and rId9,
        /// and has calcId 100. Tests check which of these values make it into the saved workbook.
        /// </summary>
        const string NewWorkbookXml = Decl + "<workbook " + Ns + "><workbookPr date1904=\"1\"/><sheets><sheet name=\"Old\" sheetId=\"7\" r:id=\"rId9\"/></sheets><calcPr calcId=\"100\"/></workbook>";

        /// <summary>
        /// Every pivot definition shares the same XML, so pivots are told apart only by their
        /// relationship id.
        /// </summary>
        static PivotTableDefInfoArray Pivot(string id) => new PivotTableDefInfoArray { PivotTabledefId = id, PivotTabledefTags = PivotXml };
        /// <summary>
        /// The cache always sits at rId1 under its pivot. wbRid is its id on the workbook, so the
        /// same part is reachable from both places.
        /// </summary>
        static PivotTableCachearray Cache(string wbRid) => new PivotTableCachearray { PivotTableCacheId = "rId1", PivotTableCachedTags = CacheXml, WBPivotCacheRid = wbRid };
        static PivotTableRecordArray Records() => new PivotTableRecordArray { PivotRecordId = "rId1", PivotRecordTags = RecordsXml };

        /// <summary>Calls one method on the sheet with a small payload and, where it takes one, the new workbook XML.</summary>
        static void Invoke(string method, string path, string sheet, string workbookXml)
        {
            // The same one-table payload at rId7 serves both the slicer and the timeline calls.
            var table = new[] { new TableDefInfoArray { TabledefId = "rId7", TabledefTags = TableXml("T1") } };
            // Any name not listed here falls through without calling anything.
            switch (method)
            {
                case "table":
                    // One table, written under rId7 with the id list "rId7".
                    Lib.CreateExcelTable(path, new[] { new SimpleTableDefInfoArray { TabledefId = "rId7", TabledefTags = TableXml("T1") } }, 1, sheet, 1, "rId7");
                    break;
                case "pivot":
                    // The pivot call takes the sheet name first and the path later. The workbook
                    // XML is passed on, and connections and cache-id info are left empty.
                    Lib.CreatePivotTable(sheet, new[] { Pivot("rId3") }, 1, new[] { Cache("rId5") }, 1, new[] { Records() }, 1, path, workbookXml, "", new workBookCacheIdRidInfo[0], 0);
                    break;
                case "slicer":
                    // A single slicer at rId4 with no slicer caches; the table at rId7 is passed
                    // with count 1.
                    Lib.CreateExcelSlicer(path, workbookXml, sheet, table, 1, new SlicerCacheInfoArray[0], 0, new[] { new SlicerInfoArray { SlicerId = "rId4", SlicerTags = SlicerXml } }, 1,
                        "", "", 1, "rId7", new PivotTableDefInfoArray[0], 0, new PivotTableCachearray[0], 0, new PivotTableRecordArray[0], 0, new TimelineCacheArray[0], 0, "", "", "");
                    break;
                case "timeline":
                    // The timeline XML goes under rId6 with no drawing XML. The table payload is
                    // passed along with it.
                    Lib.CreateExcelTimeline(path, workbookXml, sheet, new PivotTableDefInfoArray[0], 0, new PivotTableCachearray[0], 0, new PivotTableRecordArray[0], 0,
                        new TimelineCacheArray[0], 0, TimelineXml, "rId6", "", "", "rId6", table, 1, 1, "rId7");
                    break;
                case "chart":
                    // Chart goes through the shared helper and forwards the workbook XML.
                    Chart(path, sheet, DrawingXml(ChartAnchor), "rId3", new[] { OneChart() }, workbookXml: workbookXml);
                    break;
                case "background":
                    string tag = "<x:picture xmlns:r=\"" + R + "\" r:id=\"rId8\"/>";
                    // This is the same picture insertion as DrawingTests, with a temporary PNG
                    // file.
                    Lib.createBackgroundImg(path, sheet, tag, "rId8", TempFile(Png), tag);
                    break;
                case "sparklines":
                    // SheetRef always names Sheet1, whatever sheet the call targets. Only the
                    // sheet argument changes between tests.
                    Lib.CreateSparklines(path, new[] { new sparkLineInfo { type = "line", SheetRef = "Sheet1!A1:D1", Location = "E1", extUri = "{05C60535-1F16-4fd2-B633-F4F36F0B64E0}", extXmlns = "http://schemas.microsoft.com/office/spreadsheetml/2009/9/main" } }, 1, sheet);
                    break;
                case "equations":
                    Lib.CreateEquations(path, DrawingXml(""), "rId3", sheet);
                    break;
                case "equationsWithObject":
                    // rId2 is the drawing id left by the Chart call that the unknown-sheet test
                    // makes first.
                    Lib.CreateEquationsWithObject(path, DrawingXml(""), "rId2", sheet);
                    break;
            }
        }

        [Fact]
        public void CreateExcelTable_WritesEachTableUnderItsIdAndListsTheRids()
        {
            // Two sheets are made so the test can also show that the untouched Sheet1 gets
            // nothing.
            string path = New("Sheet1", "Data");
            // Count 2 and "rId7,rId8" match the two entries, so tableParts lists both ids in this
            // order.
            Lib.CreateExcelTable(path, new[] { new SimpleTableDefInfoArray { TabledefId = "rId7", TabledefTags = TableXml("T1") },
                new SimpleTableDefInfoArray { TabledefId = "rId8", TabledefTags = TableXml("T2") } }, 2, "Data", 2, "rId7,rId8");

            using (var doc = SpreadsheetDocument.Open(path, false))
            {
                WorksheetPart ws = Sheet(doc, "Data");
                Assert.Equal(TableXml("T1"), Text(ws.GetPartById("rId7")));
                Assert.Equal(TableXml("T2"), Text(ws.GetPartById("rId8")));
                TableParts tableParts = ws.Worksheet.GetFirstChild<TableParts>();
                Assert.Equal(2u, tableParts.Count.Value);
                Assert.Equal(new[] { "rId7", "rId8" }, tableParts.Elements<TablePart>().Select(p => p.Id.Value));
                // Sheet1 has no table parts, so only the named sheet was written to.
                Assert.Empty(Sheet(doc, "Sheet1").TableDefinitionParts);
            }
        }

        [Fact]
        public void CreatePivotTable_WritesPivotCacheRecordsAndConnections()
        {
            string path = New("Sheet1");
            const string connections = Decl + "<connections " + Ns + "><connection id=\"1\" name=\"q\" type=\"5\" refreshedVersion=\"6\"/></connections>";
            // An empty workbook XML leaves the workbook alone, and the connections XML is written
            // as its own part.
            Lib.CreatePivotTable("Sheet1", new[] { Pivot("rId3") }, 1, new[] { Cache("rId5") }, 1, new[] { Records() }, 1, path, "", connections, new workBookCacheIdRidInfo[0], 0);

            using (var doc = SpreadsheetDocument.Open(path, false))
            {
                var pivot = (PivotTablePart)Sheet(doc, "Sheet1").GetPartById("rId3");
                Assert.Equal(PivotXml, Text(pivot));
                var cache = (PivotTableCacheDefinitionPart)pivot.GetPartById("rId1");
                Assert.Equal(CacheXml, Text(cache));
                // Assert.Same proves the pivot's rId1 and the workbook's rId5 lead to one shared
                // cache part, not to two copies.
                Assert.Same(cache, doc.WorkbookPart.GetPartById("rId5"));
                Assert.Equal(RecordsXml, Text(cache.GetPartById("rId1")));
                // The connections part is found under the workbook id "Rid801", written exactly as
                // it stands.
                Assert.Equal(connections, Text((ConnectionsPart)doc.WorkbookPart.GetPartById("Rid801")));
            }
        }

        [Fact]
        public void CreatePivotTable_PairsDefinitionIWithCacheIAndRecordsIOnly()
        {
            string path = New("Sheet1");
            // With two definitions, two caches and one records entry, pairing is by index.
            // Definition 0 gets cache 0 and the records, and definition 1 gets cache 1 and nothing
            // else.
            Lib.CreatePivotTable("Sheet1", new[] { Pivot("rId3"), Pivot("rId4") }, 2, new[] { Cache("rId5"), Cache("rId6") }, 2, new[] { Records() }, 1, path, "", "", new workBookCacheIdRidInfo[0], 0);

            using (var doc = SpreadsheetDocument.Open(path, false))
            {
                WorksheetPart ws = Sheet(doc, "Sheet1");
                var first = ws.GetPartById("rId3");
                var second = ws.GetPartById("rId4");
                // Each pivot has exactly one child part, the cache that the workbook also holds
                // under the paired id.
                Assert.Same(doc.WorkbookPart.GetPartById("rId5"), first.Parts.Single().OpenXmlPart);
                Assert.Same(doc.WorkbookPart.GetPartById("rId6"), second.Parts.Single().OpenXmlPart);
                Assert.IsType<PivotTableCacheRecordsPart>(first.Parts.Single().OpenXmlPart.Parts.Single().OpenXmlPart);
                // Cache rId6 gets no records part, because the records array has only one entry.
                Assert.Empty(second.Parts.Single().OpenXmlPart.Parts);
            }
        }

        [Fact]
        public void CreateExcelSlicer_WritesPartsRewritesTabIdAndAddsSlicerExtensions()
        {
            // Data is the second sheet, and the tabId rewrite below expects 2 for it.
            string path = New("OldData", "Data");
            // Two slicers share the same XML and differ only in id and SimTable. Each one should
            // produce its own worksheet extension.
            Lib.CreateExcelSlicer(path, "", "Data", new[] { new TableDefInfoArray { TabledefId = "rId7", TabledefTags = TableXml("T1") } }, 1,
                new[] { new SlicerCacheInfoArray { SlicerCacheId = "rId10", SlicerCacheTags = SlicerCacheXml } }, 1,
                new[] { new SlicerInfoArray { SlicerId = "rId4", SlicerTags = SlicerXml, SimTable = false }, new SlicerInfoArray { SlicerId = "rId5", SlicerTags = SlicerXml, SimTable = true } }, 2,
                "", "", 1, "rId7", new PivotTableDefInfoArray[0], 0, new PivotTableCachearray[0], 0, new PivotTableRecordArray[0], 0, new TimelineCacheArray[0], 0, "", "", "");

            using (var doc = SpreadsheetDocument.Open(path, false))
            {
                WorksheetPart ws = Sheet(doc, "Data");
                Assert.Equal(TableXml("T1"), Text(ws.GetPartById("rId7")));
                Assert.Equal(SlicerXml, Text((SlicersPart)ws.GetPartById("rId4")));
                // Only the tabId changes, from 99 to 2. The rest of the slicer cache text is kept
                // exactly.
                Assert.Equal(SlicerCacheXml.Replace("tabId=\"99\"", "tabId=\"2\""), Text((SlicerCachePart)doc.WorkbookPart.GetPartById("rId10")));
                var exts = Xml(ws).Element(X + "extLst").Elements(X + "ext").ToList();
                // There is one ext per slicer, in slicer order. The expected URIs differ between
                // the SimTable false and true entries.
                Assert.Equal(new[] { "{A8765BA9-456A-4dab-B4F3-ACF838C121DE}", "{3A4CF648-6AED-40f4-86FF-DC5316D8AED3}" }, exts.Select(e => (string)e.Attribute("uri")));
                // The slicer reference inside each ext carries the r:id of its slicer part, giving
                // rId4 and then rId5.
                Assert.Equal(new[] { "rId4", "rId5" }, exts.Select(e => (string)e.Descendants().Single(d => d.Name.LocalName == "slicer").Attribute(R + "id")));
                // The second ext must declare the x15 prefix for the 2010/11 namespace.
                Assert.Equal("http://schemas.microsoft.com/office/spreadsheetml/2010/11/main", exts[1].GetNamespaceOfPrefix("x15").NamespaceName);
            }
        }

        [Fact]
        public void CreateExcelSlicer_TimelineCacheWithoutSlicerCache_GetsTheSheetsTabId()
        {
            string path = New("Sheet1", "Data");
            // There are no tables, slicer caches or slicers; only a timeline cache is passed. The
            // tabId still has to be rewritten.
            Lib.CreateExcelSlicer(path, "", "Data", new TableDefInfoArray[0], 0, new SlicerCacheInfoArray[0], 0, new SlicerInfoArray[0], 0, "", "", 0, "",
                new PivotTableDefInfoArray[0], 0, new PivotTableCachearray[0], 0, new PivotTableRecordArray[0], 0,
                new[] { new TimelineCacheArray { TimelineCacheId = "rId11", TimelineCacheTags = TimelineCacheXml } }, 1, TimelineXml, "rId6", "rId6");

            using (var doc = SpreadsheetDocument.Open(path, false))
                Assert.Equal(TimelineCacheXml.Replace("tabId=\"99\"", "tabId=\"2\""), Text((TimeLineCachePart)doc.WorkbookPart.GetPartById("rId11")));
        }

        [Fact]
        public void CreateExcelTimeline_WritesCacheTimelineDrawingAndTimelineRef()
        {
            string path = New("Sheet1", "Data");
            string drawing = DrawingXml("");
            // This time drawing XML is passed under rId3, along with the timeline cache at rId11
            // and the timeline at rId6.
            Lib.CreateExcelTimeline(path, "", "Data", new PivotTableDefInfoArray[0], 0, new PivotTableCachearray[0], 0, new PivotTableRecordArray[0], 0,
                new[] { new TimelineCacheArray { TimelineCacheId = "rId11", TimelineCacheTags = TimelineCacheXml } }, 1, TimelineXml, "rId6", "rId3", drawing, "rId6",
                new TableDefInfoArray[0], 0, 0, "");

            using (var doc = SpreadsheetDocument.Open(path, false))
            {
                WorksheetPart ws = Sheet(doc, "Data");
                Assert.Equal(TimelineCacheXml.Replace("tabId=\"99\"", "tabId=\"2\""), Text((TimeLineCachePart)doc.WorkbookPart.GetPartById("rId11")));
                Assert.Equal(TimelineXml, Text((TimeLinePart)ws.GetPartById("rId6")));
                // The drawing element's id is looked up from the sheet rather than assumed, and
                // its part must hold the drawing text exactly.
                Assert.Equal(drawing, Text((DrawingsPart)ws.GetPartById(ws.Worksheet.GetFirstChild<Drawing>().Id)));
                XElement ext = Xml(ws).Element(X + "extLst").Element(X + "ext");
                // The sheet's first extension must carry this URI and a timelineRef pointing at
                // rId6.
                Assert.Equal("{7E03D99C-DC04-49d9-9315-930204A7B6E9}", (string)ext.Attribute("uri"));
                Assert.Equal("rId6", (string)ext.Descendants().Single(d => d.Name.LocalName == "timelineRef").Attribute(R + "id"));
            }
        }

        [Fact]
        public void CreateExcelChart_AddsDrawingWithChartStylesAndImage()
        {
            string path = New("Sheet1");
            string drawing = DrawingXml(ChartAnchor);
            // There are two image entries. The second has the path "missing" and the chart name
            // "Chart 9", and the part count below shows it adds nothing.
            Chart(path, "Sheet1", drawing, "rId2", new[] { OneChart() },
                new[] { new chartImg { img = TempFile(Png), imgRid = "rId3", type = "png", chartName = "Chart 1" }, new chartImg { img = "missing", imgRid = "rId4", type = "png", chartName = "Chart 9" } });

            using (var doc = SpreadsheetDocument.Open(path, false))
            {
                WorksheetPart ws = Sheet(doc, "Sheet1");
                Assert.Equal("rId2", ws.Worksheet.GetFirstChild<Drawing>().Id.Value);
                var drawingsPart = (DrawingsPart)ws.GetPartById("rId2");
                Assert.Equal(drawing, Text(drawingsPart));
                var chart = (ChartPart)drawingsPart.GetPartById("rId1");
                Assert.Equal(ChartXml, Text(chart));
                // Inside the chart part, rId2 holds the colour styles and rId1 holds the chart
                // style.
                Assert.Equal(OneChart().colortag, Text((ChartColorStylePart)chart.GetPartById("rId2")));
                Assert.Equal(OneChart().styletag, Text((ChartStylePart)chart.GetPartById("rId1")));
                var image = (ImagePart)chart.GetPartById("rId3");
                Assert.Equal(Png, ReadAll(image));
                // Colour style, style and one image make three parts, so the second image entry
                // was skipped without an exception.
                Assert.Equal(3, chart.Parts.Count());
            }
        }

        [Fact]
        public void CreateExcelChart_ReplacesTheExistingDrawingWhenItsRidIsTaken()
        {
            string path = New("Sheet1");
            Chart(path, "Sheet1", DrawingXml(""), "rId2");
            string drawing = DrawingXml(ChartAnchor);
            VecChartInfoo chartWithoutStyle = OneChart();
            // Empty styleId and styletag mean the chart should get no ChartStylePart.
            chartWithoutStyle.styleId = chartWithoutStyle.styletag = "";
            // The same rId2 as the first drawing is used, so the old drawing must be replaced
            // rather than added alongside it.
            Chart(path, "Sheet1", drawing, "rId2", new[] { chartWithoutStyle });

            using (var doc = SpreadsheetDocument.Open(path, false))
            {
                WorksheetPart ws = Sheet(doc, "Sheet1");
                Assert.Single(ws.Worksheet.Elements<Drawing>());
                // The sheet has a single part, so the replaced drawing part did not linger next to
                // the new one.
                var drawingsPart = (DrawingsPart)Assert.Single(ws.Parts).OpenXmlPart;
                Assert.Equal(drawing, Text(drawingsPart));
                var chart = drawingsPart.GetPartById("rId1");
                Assert.Equal(ChartXml, Text(chart));
                // Only the colour style part remains, because the style part was left out when its
                // tag was empty.
                Assert.IsType<ChartColorStylePart>(Assert.Single(chart.Parts).OpenXmlPart);
            }
        }

        [Fact]
        public void CreateExcelChart_ReplacingTheDrawing_KeepsTheCommentsLegacyDrawing()
        {
            string path = New("Sheet1");
            using (var doc = SpreadsheetDocument.Open(path, true))
            {
                WorksheetPart ws = Sheet(doc, "Sheet1");
                // The parts are created by hand and the sheet XML is rewritten, so drawing rId2
                // and legacyDrawing rId4 exist before the call.
                ws.AddNewPart<DrawingsPart>("rId2");
                ws.AddNewPart<VmlDrawingPart>("rId4");
                using (var writer = new System.IO.StreamWriter(ws.GetStream(System.IO.FileMode.Create)))
                    writer.Write(Decl + "<worksheet " + Ns + "><sheetData/><drawing r:id=\"rId2\"/><legacyDrawing r:id=\"rId4\"/></worksheet>");
            }
            const string vml = "<xml xmlns:v=\"urn:schemas-microsoft-com:vml\"><v:shape id=\"_x0000_s1025\"/></xml>";

            // The VML arrives with Rid rId5 and commentSize 1, but the assertions below expect it
            // written into the existing rId4 part.
            Chart(path, "Sheet1", DrawingXml(""), "rId2", vml: new[] { new vecVmlDrawingXmlTagInfo { Rid = "rId5", vmlDrawingXmlTag = vml } }, commentSize: 1);

            using (var doc = SpreadsheetDocument.Open(path, false))
            {
                WorksheetPart ws = Sheet(doc, "Sheet1");
                // legacyDrawing still points at rId4, and no new element was added for rId5.
                Assert.Equal("rId4", Assert.Single(ws.Worksheet.Elements<LegacyDrawing>()).Id.Value);
                Assert.Equal(vml, Text(ws.GetPartById("rId4")));
            }
        }

        [Fact]
        public void CreateExcelChart_PutsTheDrawingBeforeTheSheetsTableParts()
        {
            string path = New("Sheet1");
            // A table is added first, so the sheet already has tableParts when the drawing is
            // inserted.
            Invoke("table", path, "Sheet1", "");

            Chart(path, "Sheet1", DrawingXml(""), "rId2");

            // drawing must sit directly before tableParts, which is the order the worksheet schema
            // requires.
            using (var doc = SpreadsheetDocument.Open(path, false))
                Assert.IsType<TableParts>(Sheet(doc, "Sheet1").Worksheet.GetFirstChild<Drawing>().NextSibling());
        }

        [Fact]
        public void CreateExcelChart_WithoutWorkbookXml_InsertsExternalReferencesAndLinkParts()
        {
            string path = New("Sheet1");
            // The workbook is rewritten first, so the chart call meets the workbook XML form that
            // WritePlainWorkbook produces.
            WritePlainWorkbook(path);
            const string link = Decl + "<externalLink " + Ns + "><externalBook r:id=\"rId1\"/></externalLink>";
            // The link part goes under workbook rId5, and its external file relationship gets id
            // rId1.
            Chart(path, "Sheet1", DrawingXml(""), "rId2", links: new[] { new ExternalLinkInfo { Rid = "rId5", ExternalXmlTag = link, file = "file:///data/other.xlsx", fileRid = "rId1" } });

            using (var doc = SpreadsheetDocument.Open(path, false))
            {
                // externalReferences must be the first element after sheets.
                XElement references = Xml(doc.WorkbookPart).Element(X + "sheets").ElementsAfterSelf().First();
                Assert.Equal(X + "externalReferences", references.Name);
                Assert.Equal("rId5", (string)references.Elements(X + "externalReference").Single().Attribute(R + "id"));
                var linkPart = (ExternalWorkbookPart)doc.WorkbookPart.GetPartById("rId5");
                Assert.Equal(link, Text(linkPart));
                // The file link is an external relationship on the link part, with this URI and
                // the externalLinkPath type.
                ExternalRelationship file = linkPart.ExternalRelationships.Single(r => r.Id == "rId1");
                Assert.Equal(new Uri("file:///data/other.xlsx"), file.Uri);
                Assert.Equal("http://schemas.openxmlformats.org/officeDocument/2006/relationships/externalLinkPath", file.RelationshipType);
            }
        }

        [Fact]
        public void CreateOLE_ReplacesWorkbookXml()
        {
            string path = New("Sheet1");
            // The sheet entry in the new XML is changed to match the file's own Sheet1, 1, rId1,
            // so the replacement stays consistent with the file's relationships.
            Lib.CreateOLE("Sheet1", path, NewWorkbookXml.Replace("name=\"Old\" sheetId=\"7\" r:id=\"rId9\"", "name=\"Sheet1\" sheetId=\"1\" r:id=\"rId1\""), new vecOLEObjectInfo[0], 0, "", "");

            using (var doc = SpreadsheetDocument.Open(path, false))
            {
                Workbook workbook = doc.WorkbookPart.Workbook;
                Assert.True(workbook.WorkbookProperties.Date1904.Value);
                // calcId 100 comes from the new XML, unlike the theory below, where the file's own
                // 191029 is kept.
                Assert.Equal(100u, workbook.CalculationProperties.CalculationId.Value);
                Assert.Equal("Sheet1", workbook.Sheets.Elements<Sheet>().Single().Name.Value);
            }
        }

        [Theory]
        [InlineData("pivot", false)]
        [InlineData("pivot", true)]
        [InlineData("slicer", false)]
        [InlineData("slicer", true)]
        [InlineData("timeline", false)]
        [InlineData("timeline", true)]
        [InlineData("chart", false)]
        public void NewWorkbookXml_KeepsTheFilesCalcIdAndSheetList(string method, bool prefixed)
        {
            string path = New("Sheet1");
            // Each method runs once on the workbook as New wrote it and once after
            // WritePlainWorkbook. Chart only runs the second way.
            if (!prefixed)
                WritePlainWorkbook(path);
            Invoke(method, path, "Sheet1", NewWorkbookXml);

            using (var doc = SpreadsheetDocument.Open(path, false))
            {
                Workbook workbook = doc.WorkbookPart.Workbook;
                Assert.True(workbook.WorkbookProperties.Date1904.Value);
                // date1904 is taken from the new XML, while calcId stays 191029 from the file, not
                // the 100 in NewWorkbookXml.
                Assert.Equal(191029u, workbook.CalculationProperties.CalculationId.Value);
                Sheet sheet = Assert.Single(workbook.Sheets.Elements<Sheet>());
                // The sheet list is the file's own (Sheet1, 1, rId1), not Old, 7, rId9 from the
                // new XML.
                Assert.Equal(("Sheet1", 1u, "rId1"), (sheet.Name.Value, sheet.SheetId.Value, sheet.Id.Value));
            }
        }

        [Theory]
        [InlineData("pivot")]
        [InlineData("slicer")]
        [InlineData("timeline")]
        public void NewWorkbookXml_KeepsTheFilesSheetListWhenTheFileHasNoCalcPr(string method)
        {
            string path = New("Sheet1");
            // calcPr is removed, so the file has no calcId to keep while its sheet list must still
            // win.
            using (var doc = SpreadsheetDocument.Open(path, true))
                doc.WorkbookPart.Workbook.CalculationProperties.Remove();
            Invoke(method, path, "Sheet1", NewWorkbookXml);

            using (var doc = SpreadsheetDocument.Open(path, false))
            {
                Sheet sheet = Assert.Single(doc.WorkbookPart.Workbook.Sheets.Elements<Sheet>());
                Assert.Equal(("Sheet1", 1u, "rId1"), (sheet.Name.Value, sheet.SheetId.Value, sheet.Id.Value));
            }
        }

        [Theory]
        [InlineData("table")]
        [InlineData("pivot")]
        [InlineData("slicer")]
        [InlineData("timeline")]
        [InlineData("chart")]
        [InlineData("background")]
        [InlineData("sparklines")]
        [InlineData("equations")]
        [InlineData("equationsWithObject")]
        public void UnknownSheetName_ThrowsAndLeavesTheFileAsItWas(string method)
        {
            string path = New("Sheet1");
            // A drawing at rId2 is created first, so equationsWithObject has a drawing to refer to
            // and each call gets as far as the sheet lookup.
            Chart(path, "Sheet1", DrawingXml(""), "rId2");
            string before = Snapshot(path);

            // Every method is called on a sheet name the workbook does not have. Each must throw,
            // and the snapshot check after it shows nothing was saved.
            Assert.ThrowsAny<Exception>(() => Invoke(method, path, "Nope", NewWorkbookXml));

            Assert.Equal(before, Snapshot(path));
        }
    }
}
