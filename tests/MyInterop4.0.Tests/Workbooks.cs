/*
 * Shared helpers for the interop tests: temp .xlsx files built with the Open XML SDK, ready-made
 * XML strings for parts the tests hand to the library, and readers that return a part as text, XML
 * or bytes. Tests usually call New for a path, pass that path to a Lib method, then reopen the
 * file with Sheet plus Xml or Text to check what changed. Snapshot lets a test compare every part
 * before and after a call. Chart fills the many array arguments of CreateExcelChart, so a test
 * supplies only what it varies.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace MyInterop4._0.Tests
{
    /// <summary>Workbooks made with the SDK, and the caller's prepared XML that the tests hand in.</summary>
    static class Workbooks
    {
        /// <summary>
        /// One library instance shared by every test, imported into test classes as Lib through the
        /// static using.
        /// </summary>
        public static readonly IMyDotNetInterface4 Lib = new MyDotNetClass4();
        public static readonly XNamespace X = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
        public static readonly XNamespace R = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        /// <summary>
        /// Decl and Ns are put in front of the hand-written XML strings below; Ns binds the
        /// worksheet namespace as default and r to relationships.
        /// </summary>
        public const string Decl = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\r\n";
        public const string Ns = "xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"";

        /// <summary>
        /// A table over A1:D2 with four columns, matching the cells New fills; the name goes into
        /// both name and displayName exactly as given.
        /// </summary>
        public static string TableXml(string name) => Decl + "<table " + Ns + " id=\"1\" name=\"" + name + "\" displayName=\"" + name + "\" ref=\"A1:D2\"><autoFilter ref=\"A1:D2\"/><tableColumns count=\"4\"><tableColumn id=\"1\" name=\"a\"/><tableColumn id=\"2\" name=\"b\"/><tableColumn id=\"3\" name=\"c\"/><tableColumn id=\"4\" name=\"d\"/></tableColumns></table>";
        public static string DrawingXml(string body) => Decl + "<xdr:wsDr xmlns:xdr=\"http://schemas.openxmlformats.org/drawingml/2006/spreadsheetDrawing\" xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\">" + body + "</xdr:wsDr>";
        /// <summary>
        /// Anchor for one graphic frame whose chart points at r:id rId1, the chartId that OneChart
        /// uses.
        /// </summary>
        public static readonly string ChartAnchor = "<xdr:twoCellAnchor><xdr:from><xdr:col>5</xdr:col><xdr:colOff>0</xdr:colOff><xdr:row>1</xdr:row><xdr:rowOff>0</xdr:rowOff></xdr:from><xdr:to><xdr:col>12</xdr:col><xdr:colOff>0</xdr:colOff><xdr:row>15</xdr:row><xdr:rowOff>0</xdr:rowOff></xdr:to><xdr:graphicFrame macro=\"\"><xdr:nvGraphicFramePr><xdr:cNvPr id=\"2\" name=\"Chart 1\"/><xdr:cNvGraphicFramePr/></xdr:nvGraphicFramePr><xdr:xfrm><a:off x=\"0\" y=\"0\"/><a:ext cx=\"0\" cy=\"0\"/></xdr:xfrm><a:graphic><a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/chart\"><c:chart xmlns:c=\"http://schemas.openxmlformats.org/drawingml/2006/chart\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\" r:id=\"rId1\"/></a:graphicData></a:graphic></xdr:graphicFrame><xdr:clientData/></xdr:twoCellAnchor>";
        public const string ChartXml = Decl + "<c:chartSpace xmlns:c=\"http://schemas.openxmlformats.org/drawingml/2006/chart\"><c:chart><c:plotArea><c:layout/></c:plotArea></c:chart></c:chartSpace>";
        public static readonly byte[] Png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 1, 2, 3 };

        /// <summary>
        /// A new workbook whose sheets, named in order, have relationship ids rId1, rId2, ... and
        /// numbers in A1:D2; calcId is 191029.
        /// </summary>
        public static string New(params string[] sheetNames)
        {
            // A GUID file name in the temp folder gives each call its own file; the file is left
            // on disk for the caller to open.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            using (SpreadsheetDocument doc = SpreadsheetDocument.Create(path, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
            {
                WorkbookPart wb = doc.AddWorkbookPart();
                wb.Workbook = new Workbook(new Sheets(), new CalculationProperties { CalculationId = 191029 });
                for (int i = 0; i < sheetNames.Length; i++)
                {
                    // Ids start at 1, so the third name gets rId3 and sheetId 3.
                    string rid = "rId" + (i + 1);
                    // Two rows of four cells, where each value is r*10+c with c counting from 0;
                    // A1 holds 10, D1 holds 13 and B2 holds 21.
                    wb.AddNewPart<WorksheetPart>(rid).Worksheet = new Worksheet(new SheetData(
                        Enumerable.Range(1, 2).Select(r => new Row(Enumerable.Range(0, 4).Select(c =>
                            new Cell { CellReference = "ABCD"[c] + r.ToString(), CellValue = new CellValue((r * 10 + c).ToString()) })) { RowIndex = (uint)r })));
                    // The sheet entry links the name to the part through the same rid used when
                    // the part was added.
                    wb.Workbook.Sheets.Append(new Sheet { Name = sheetNames[i], SheetId = (uint)(i + 1), Id = rid });
                }
            }
            return path;
        }

        /// <summary>Rewrites workbook.xml as Excel writes it: unprefixed, calcPr closed by "/>.</summary>
        public static void WritePlainWorkbook(string path)
        {
            // GetStream(FileMode.Create) empties the workbook part before writing, and the writer
            // is disposed before the document so the text is flushed into the package before it is
            // saved. The fixed XML names only Sheet1 with rId1, so it fits a workbook from New
            // whose first sheet is Sheet1.
            using (SpreadsheetDocument doc = SpreadsheetDocument.Open(path, true))
            using (StreamWriter writer = new StreamWriter(doc.WorkbookPart.GetStream(FileMode.Create)))
                writer.Write(Decl + "<workbook " + Ns + "><sheets><sheet name=\"Sheet1\" sheetId=\"1\" r:id=\"rId1\"/></sheets><calcPr calcId=\"191029\"/></workbook>");
        }

        public static string TempFile(byte[] bytes)
        {
            // Writes the bytes to a new temp file and returns its path, for arguments that take a
            // file name.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bin");
            File.WriteAllBytes(file, bytes);
            return file;
        }

        /// <summary>
        /// Takes the first sheet entry with that name and resolves its relationship id to the part;
        /// First throws if no sheet has the name.
        /// </summary>
        public static WorksheetPart Sheet(SpreadsheetDocument doc, string name) =>
            (WorksheetPart)doc.WorkbookPart.GetPartById(doc.WorkbookPart.Workbook.Sheets.Elements<Sheet>().First(s => s.Name == name).Id);

        public static string Text(OpenXmlPart part)
        {
            using (StreamReader reader = new StreamReader(part.GetStream()))
                return reader.ReadToEnd();
        }

        /// <summary>
        /// Parses the part's full text and returns its root element.
        /// </summary>
        public static XElement Xml(OpenXmlPart part) => XDocument.Parse(Text(part)).Root;

        /// <summary>Every part of the package with its text, to compare a file before and after a call.</summary>
        public static string Snapshot(string path)
        {
            // Each part adds one line, its URI and text, in the order GetAllParts yields them.
            using (var doc = SpreadsheetDocument.Open(path, false))
                return string.Join("\n", doc.GetAllParts().Select(p => p.Uri + " " + Text(p)));
        }

        public static byte[] ReadAll(OpenXmlPart part)
        {
            using (var stream = new MemoryStream())
            {
                // Copies the raw part bytes, for parts such as images that are not text.
                part.GetStream().CopyTo(stream);
                return stream.ToArray();
            }
        }

        public static void Chart(string path, string sheet, string drawingXml, string drawingRid, VecChartInfoo[] charts = null, chartImg[] images = null,
            string workbookXml = "", ExternalLinkInfo[] links = null, string formControlTag = "", vecFormControlTag[] formControls = null,
            vecVmlDrawingXmlTagInfo[] vml = null, int commentSize = 0)
        {
            // Null arrays become empty ones so that each array and its count argument agree.
            // Inputs that no caller here varies are passed as empty arrays with count 0 and as
            // empty strings.
            vml = vml ?? new vecVmlDrawingXmlTagInfo[0];
            charts = charts ?? new VecChartInfoo[0];
            images = images ?? new chartImg[0];
            links = links ?? new ExternalLinkInfo[0];
            formControls = formControls ?? new vecFormControlTag[0];
            Lib.CreateExcelChart(path, workbookXml, sheet, drawingXml, drawingRid, charts, charts.Length, new VecDataXmlInfoo[0], 0,
                new vecDataXmlRelsImageInfo[0], 0, new vecSimpleImageInfo[0], 0, vml, vml.Length,
                new vecVmlDrawingXmlRelsImgInfo[0], 0, links, links.Length, new vecOLEObjectInfo[0], 0, "",
                formControls, formControls.Length, formControlTag, new vecDrawingHyperlinkInfo[0], 0, "", images, images.Length, commentSize);
        }

        /// <summary>
        /// A minimal chart whose chart and chart style use rId1 and whose colour style uses rId2.
        /// </summary>
        public static VecChartInfoo OneChart() => new VecChartInfoo
        {
            chartId = "rId1", chartTag = ChartXml, chartName = "Chart 1",
            colorId = "rId2", colortag = Decl + "<cs:colorStyle xmlns:cs=\"http://schemas.microsoft.com/office/drawing/2012/chartStyle\" meth=\"cycle\" id=\"10\"/>",
            styleId = "rId1", styletag = Decl + "<cs:chartStyle xmlns:cs=\"http://schemas.microsoft.com/office/drawing/2012/chartStyle\" id=\"201\"/>"
        };
    }
}
