using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml;
using System.Data;
using System.IO;
using X14 = DocumentFormat.OpenXml.Office2010.Excel;
using Xm = DocumentFormat.OpenXml.Office.Excel;

namespace MyInterop4._0
{
    public partial class MyDotNetClass4 : IMyDotNetInterface4
    {
        /// <summary>
        /// Adds pivot tables to the named sheet of an existing workbook from caller-prepared XML.
        /// The i-th pivot definition is paired with the i-th cache and the i-th record set only;
        /// entries beyond the shorter array get no partner. On any exception the file is put back
        /// as it was and the exception goes on to the caller.
        /// </summary>
        public void CreatePivotTable(string sheetName, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] PivotTableDefInfoArray[] PivotTableDefArray, int PivotTablearrayLength, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)] PivotTableCachearray[] PivotTableCacheMainarray, int PivotTableCachearrayLength, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 6)] PivotTableRecordArray[] PivotTableRecordMainArray, int PivotTableRecordarrayLength, string sourcepath, string Workbooktagss, string connectionTag, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 11)] workBookCacheIdRidInfo[] workBookCacheIdRidInfoArray, int SizeworkBookCacheIdRidInfo)
        {
            byte[] original = File.ReadAllBytes(sourcepath);
            try
            {
                using (SpreadsheetDocument spreadsheetDocument = SpreadsheetDocument.Open(sourcepath, true))
                {
                    WorkbookPart workbookPart = spreadsheetDocument.WorkbookPart;
                    string text = "";
                    text = Workbooktagss;
                    // An empty workbook string leaves the workbook part untouched; a non-empty one
                    // replaces it completely.
                    if (text.Length > 0)
                    {
                        using (StreamReader streamReader = new StreamReader(workbookPart.GetStream()))
                        {
                            string text2 = streamReader.ReadToEnd();
                            // Both the unprefixed and the "x:" prefixed spellings are searched
                            // because the existing part may use either namespace form. A match at
                            // index 0 counts as not found.
                            int startIndex = text2.IndexOf("<calcPr calcId=\"");
                            int num = text2.IndexOf("<x:calcPr calcId=\"");
                            if (startIndex > 0 || num > 0)
                            {
                                string text3 = "";
                                if (startIndex > 0)
                                {
                                    int num2 = text2.IndexOf("\"/>", startIndex);
                                    // 16 is the length of <calcPr calcId=" so the substring is the
                                    // existing calcId value, ending at the first "/> after it. For
                                    // calcId="191029"/> this yields 191029.
                                    text3 = text2.Substring(startIndex + 16, num2 - startIndex - 16);
                                }
                                if (num > 0)
                                {
                                    // The value ends at its closing quote, whether the element
                                    // ends in "/> or " />.
                                    int num3 = text2.IndexOf("\"", num + 18);
                                    // 18 is the length of <x:calcPr calcId=" ; if both spellings
                                    // exist, this later assignment wins.
                                    text3 = text2.Substring(num + 18, num3 - num - 18);
                                }
                                int num4 = text.IndexOf("<calcPr calcId=\"");
                                if (num4 > 0)
                                {
                                    int num5 = text.IndexOf("\"/>", num4);
                                    // The existing file's calcId replaces the one in the new
                                    // workbook XML, so the written workbook keeps the calculation
                                    // id the file already had.
                                    text = text.Remove(num4 + 16, num5 - num4 - 16);
                                    text = text.Insert(num4 + 16, text3);
                                }
                            }
                            int num6 = text2.IndexOf("<sheets>");
                            int num7 = text2.IndexOf("<x:sheets>");
                            if (num6 > 0 || num7 > 0)
                            {
                                string text4 = "";
                                if (num6 > 0)
                                {
                                    int num8 = text2.IndexOf("</sheets>", num6);
                                    // 8 is the length of <sheets>; the substring is the
                                    // existing list of sheet elements between the tags.
                                    text4 = text2.Substring(num6 + 8, num8 - num6 - 8);
                                }
                                if (num7 > 0)
                                {
                                    int num9 = text2.IndexOf("</x:sheets>", num7);
                                    text4 = text2.Substring(num7 + 10, num9 - num7 - 10);
                                    // Prefixes are stripped so the copied sheet elements match
                                    // the unprefixed new workbook XML. Every "x:" in the text
                                    // is removed, including any inside attribute values.
                                    text4 = text4.Replace("x:", "");
                                    text4 = text4.Replace("/x:", "");
                                }
                                int num10 = text.IndexOf("<sheets>");
                                // The new workbook XML must contain <sheets>...</sheets>; its
                                // sheet list is replaced by the existing one so sheet ids and
                                // relationship ids stay tied to the file's current parts.
                                int num11 = text.IndexOf("</sheets>", num10);
                                text = text.Remove(num10 + 8, num11 - num10 - 8);
                                text = text.Insert(num10 + 8, text4);
                            }
                        }
                        // Writing happens after the reader is closed; FileMode.Create truncates
                        // the part so no tail of the longer old XML remains.
                        using (StreamWriter streamWriter = new StreamWriter(workbookPart.GetStream(FileMode.Create, FileAccess.Write)))
                        {
                            streamWriter.Write(text);
                        }
                    }
                    string text5 = connectionTag;
                    if (text5.Length > 0)
                    {
                        // A new connections part gets this fixed relationship id; a workbook that
                        // already has one keeps it, and its content is replaced.
                        string relationshipId = "Rid801";
                        ConnectionsPart connectionsPart = workbookPart.ConnectionsPart ?? workbookPart.AddNewPart<ConnectionsPart>(relationshipId);
                        using (StreamWriter streamWriter = new StreamWriter(connectionsPart.GetStream(FileMode.Create)))
                        {
                            streamWriter.Write(text5);
                        }
                    }
                    Sheets firstChild = workbookPart.Workbook.GetFirstChild<Sheets>();
                    // sheet is null when no sheet has this name; the next line then throws.
                    Sheet sheet = firstChild.Elements<Sheet>().FirstOrDefault((Sheet s) => s.Name == sheetName);
                    WorksheetPart worksheetPart = (WorksheetPart)workbookPart.GetPartById(sheet.Id);
                    for (int i = 0; i < PivotTablearrayLength; i++)
                    {
                        PivotTableDefInfoArray pivotTableDefInfoArray = PivotTableDefArray[i];
                        string pivotTabledefId = pivotTableDefInfoArray.PivotTabledefId;
                        // Each pivot part uses the caller's id, which must be unique among the
                        // worksheet's relationships.
                        PivotTablePart pivotTablePart = worksheetPart.AddNewPart<PivotTablePart>(pivotTabledefId);
                        string pivotTabledefTags = pivotTableDefInfoArray.PivotTabledefTags;
                        using (StreamWriter streamWriter = new StreamWriter((pivotTablePart).GetStream()))
                        {
                            streamWriter.Write(pivotTabledefTags);
                        }
                        for (int j = 0; j < PivotTableCachearrayLength; j++)
                        {
                            if (i == j)
                            {
                                PivotTableCachearray pivotTableCachearray = PivotTableCacheMainarray[j];
                                string pivotTableCacheId = pivotTableCachearray.PivotTableCacheId;
                                // The cache definition is created under the pivot table part
                                // first, then the same part is also related from the workbook with
                                // the caller's workbook-level id.
                                PivotTableCacheDefinitionPart pivotTableCacheDefinitionPart2 = (pivotTablePart).AddNewPart<PivotTableCacheDefinitionPart>(pivotTableCacheId);
                                string pivotTableCachedTags = pivotTableCachearray.PivotTableCachedTags;
                                using (StreamWriter streamWriter = new StreamWriter((pivotTableCacheDefinitionPart2).GetStream()))
                                {
                                    streamWriter.Write(pivotTableCachedTags);
                                }
                                // The workbook-level relationship id must match the pivotCache
                                // entry the new workbook XML refers to.
                                pivotTableCacheDefinitionPart2 = workbookPart.AddPart<PivotTableCacheDefinitionPart>(pivotTableCacheDefinitionPart2, pivotTableCachearray.WBPivotCacheRid);
                                for (int k = 0; k < PivotTableRecordarrayLength; k++)
                                {
                                    if (k == j)
                                    {
                                        PivotTableRecordArray pivotTableRecordArray = PivotTableRecordMainArray[k];
                                        string pivotRecordId = pivotTableRecordArray.PivotRecordId;
                                        PivotTableCacheRecordsPart pivotTableCacheRecordsPart = (pivotTableCacheDefinitionPart2).AddNewPart<PivotTableCacheRecordsPart>(pivotRecordId);
                                        string pivotRecordTags = pivotTableRecordArray.PivotRecordTags;
                                        using (StreamWriter streamWriter = new StreamWriter((pivotTableCacheRecordsPart).GetStream()))
                                        {
                                            streamWriter.Write(pivotRecordTags);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Saves the DOM trees; the parts written through raw streams above are not
                    // re-serialized from them.
                    worksheetPart.Worksheet.Save();
                    workbookPart.Workbook.Save();
                }
            }
            catch (Exception )
            {
                // The file is put back as it was and the error goes on to the caller.
                File.WriteAllBytes(sourcepath, original);
                throw;
            }
        }

        /// <summary>
        /// Replaces the whole workbook part with the given XML when it is not empty. The sheet
        /// lookup only resolves the part and changes nothing; the OLE array, image and file
        /// arguments are not used here. On any exception the file is put back as it was and the
        /// exception goes on to the caller.
        /// </summary>
        public void CreateOLE(string sheetName, string sourceFilePath, string Workbooktags, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)] vecOLEObjectInfo[] vecOLEObjectInfoArray, int vecOLEObjectInfoLen, string image, string file)
        {
            byte[] original = File.ReadAllBytes(sourceFilePath);
            try
            {
                using (SpreadsheetDocument spreadsheetDocument = SpreadsheetDocument.Open(sourceFilePath, true))
                {
                    WorkbookPart workbookPart = spreadsheetDocument.WorkbookPart;
                    string text = "";
                    text = Workbooktags;
                    if (text.Length > 0)
                    {
                        using (StreamWriter streamWriter = new StreamWriter(workbookPart.GetStream(FileMode.Create, FileAccess.Write)))
                        {
                            streamWriter.Write(text);
                        }
                    }
                    Sheets firstChild = workbookPart.Workbook.GetFirstChild<Sheets>();
                    Sheet sheet = firstChild.Elements<Sheet>().FirstOrDefault((Sheet s) => s.Name == sheetName);
                    WorksheetPart worksheetPart = (WorksheetPart)workbookPart.GetPartById(sheet.Id);
                }
            }
            catch (Exception)
            {
                // The file is put back as it was and the error goes on to the caller.
                File.WriteAllBytes(sourceFilePath, original);
                throw;
            }
        }

        /// <summary>
        /// Inserts a background-image element into the named sheet's XML and adds the PNG under the
        /// given relationship id. When the sheet has pageMargins and no drawing or legacyDrawing,
        /// the element goes after pageMargins and what follows it, before the first element that
        /// the schema puts after the picture. Otherwise it goes right after the last drawing or
        /// legacyDrawing, or before the end of the worksheet when the sheet has none of them.
        /// The unprefixed-margins case uses the second tag string, the others the first. On any
        /// exception the file is put back as it was and the exception goes on to the caller.
        /// </summary>
        public void createBackgroundImg(string sourcefile, string sheetName, string sheetPartBackgroundImageTag, string sheetBackgroundImageRid, string BackgroundImag, string sheetPartBackgroundImageTag1)
        {
            byte[] original = File.ReadAllBytes(sourcefile);
            try
            {
                using (SpreadsheetDocument spreadsheetDocument = SpreadsheetDocument.Open(sourcefile, true))
                {
                    WorkbookPart workbookPart = spreadsheetDocument.WorkbookPart;
                    Sheets firstChild = workbookPart.Workbook.GetFirstChild<Sheets>();
                    Sheet sheet = firstChild.Elements<Sheet>().FirstOrDefault((Sheet s) => s.Name == sheetName);
                    WorksheetPart worksheetPart = (WorksheetPart)workbookPart.GetPartById(sheet.Id);

                    string text;
                    using (StreamReader streamReader = new StreamReader(worksheetPart.GetStream()))
                    {
                        text = streamReader.ReadToEnd();
                    }
                    // The worksheet's end tag, in the plain or the "x:" prefixed form.
                    int num = Math.Max(text.LastIndexOf("</worksheet>"), text.LastIndexOf("</x:worksheet>"));

                    int num2 = text.LastIndexOf("<x:drawing");
                    int num3 = text.LastIndexOf("<x:legacyDrawing");
                    int num4 = text.LastIndexOf("<x:pageMargins");
                    int num5 = text.LastIndexOf("<pageMargins");

                    if (num5 > 0 && num2 == -1 && num3 == -1)
                    {
                        string text2 = sheetPartBackgroundImageTag1;
                        int num6 = PictureFollowerIndex(text, num5, num);

                        if (num6 > 0)
                        {
                            text = text.Insert(num6, text2);
                            using (StreamWriter streamWriter = new StreamWriter(worksheetPart.GetStream(FileMode.Create)))
                            {
                                streamWriter.Write(text);
                            }

                        }
                    }
                    else if (num4 > 0 && num2 == -1 && num3 == -1)
                    {
                        string text2 = sheetPartBackgroundImageTag;
                        int num7 = PictureFollowerIndex(text, num4, num);
                        if (num7 > 0)
                        {
                            text = text.Insert(num7, text2);
                            using (StreamWriter streamWriter = new StreamWriter(worksheetPart.GetStream(FileMode.Create)))
                            {
                                streamWriter.Write(text);
                            }
                        }
                    }
                    else if (num2 > 0 && num3 == -1)
                    {
                        // The insert goes right after the end of the self-closing drawing element.
                        num2 = text.IndexOf("/>", num2) + 2;
                        string text2 = sheetPartBackgroundImageTag;
                        text = text.Insert(num2, text2);
                        using (StreamWriter streamWriter = new StreamWriter(worksheetPart.GetStream(FileMode.Create)))
                        {
                            streamWriter.Write(text);
                        }

                    }
                    else
                    {
                        // The insert goes right after the end of the legacyDrawing element, or
                        // before </worksheet> when the sheet has none of these elements.
                        num3 = num3 == -1 ? num : text.IndexOf("/>", num3) + 2;
                        string text2 = sheetPartBackgroundImageTag;
                        text = text.Insert(num3, text2);
                        using (StreamWriter streamWriter = new StreamWriter(worksheetPart.GetStream(FileMode.Create)))
                        {
                            streamWriter.Write(text);
                        }

                    }
                    // The image part is always typed as PNG whatever the file holds; its id must
                    // equal the r:id in the inserted tag.
                    ImagePart imagePart = worksheetPart.AddImagePart(ImagePartType.Png, sheetBackgroundImageRid);
                    using (FileStream fileStream = new FileStream(BackgroundImag, FileMode.Open, FileAccess.Read))
                    {
                        imagePart.FeedData(fileStream);
                    }
                }
            }
            catch (Exception)
            {
                // The file is put back as it was and the error goes on to the caller.
                File.WriteAllBytes(sourcefile, original);
                throw;
            }
        }

        /// <summary>
        /// The index of the first element from the given index on that the schema puts after
        /// picture (oleObjects, controls, webPublishItems, tableParts, extLst, or the
        /// AlternateContent that wraps the first two), plain or "x:" prefixed; end when none is.
        /// </summary>
        private static int PictureFollowerIndex(string text, int from, int end)
        {
            foreach (string name in new[] { "mc:AlternateContent", "oleObjects", "controls", "webPublishItems", "tableParts", "extLst" })
                foreach (string tag in new[] { "<" + name, "<x:" + name })
                {
                    int index = text.IndexOf(tag, from);
                    if (index > 0 && index < end)
                        end = index;
                }
            return end;
        }

        /// <summary>
        /// Writes one x14:sparklineGroup for each of the first arrayLengt entries into a single
        /// sparklineGroups extension of the named sheet's extLst, made when the sheet has none.
        /// Errors are written to the console; the file is put back as it was and the error goes on
        /// to the caller.
        /// </summary>
        public void CreateSparklines(string filePath, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] sparkLineInfo[] array, int arrayLengt, string FinalSheetName)
        {
            byte[] original = File.ReadAllBytes(filePath);
            try
            {
                using (SpreadsheetDocument spreadsheetDocument = SpreadsheetDocument.Open(filePath, true))
                {
                    WorkbookPart workbookPart = spreadsheetDocument.WorkbookPart;
                    Sheets firstChild = workbookPart.Workbook.GetFirstChild<Sheets>();
                    Sheet sheet = firstChild.Elements<Sheet>().FirstOrDefault((Sheet s) => s.Name == FinalSheetName);
                    WorksheetPart worksheetPart = (WorksheetPart)workbookPart.GetPartById(sheet.Id);

                    X14.SparklineGroups sparklineGroups = new X14.SparklineGroups();
                    for (int i = 0; i < arrayLengt; i++)
                    {
                        sparkLineInfo info = array[i];
                        X14.SparklineGroup sparklineGroup = new X14.SparklineGroup();
                        if (info.type == "line") sparklineGroup.Type = X14.SparklineTypeValues.Line;
                        if (info.type == "column") sparklineGroup.Type = X14.SparklineTypeValues.Column;
                        if (info.type == "stacked") sparklineGroup.Type = X14.SparklineTypeValues.Stacked;
                        if (info.minAxisType == "individual") sparklineGroup.MinAxisType = X14.SparklineAxisMinMaxValues.Individual;
                        if (info.minAxisType == "group") sparklineGroup.MinAxisType = X14.SparklineAxisMinMaxValues.Group;
                        if (info.minAxisType == "custom")
                        {
                            sparklineGroup.MinAxisType = X14.SparklineAxisMinMaxValues.Custom;
                            sparklineGroup.ManualMin = info.manualMin;
                        }
                        if (info.maxAxisType == "individual") sparklineGroup.MaxAxisType = X14.SparklineAxisMinMaxValues.Individual;
                        if (info.maxAxisType == "group") sparklineGroup.MaxAxisType = X14.SparklineAxisMinMaxValues.Group;
                        if (info.maxAxisType == "custom")
                        {
                            sparklineGroup.MaxAxisType = X14.SparklineAxisMinMaxValues.Custom;
                            sparklineGroup.ManualMax = info.manualMax;
                        }
                        if (info.displayEmptyCellsAs == "gap") sparklineGroup.DisplayEmptyCellsAs = X14.DisplayBlanksAsValues.Gap;
                        if (info.displayEmptyCellsAs == "zero") sparklineGroup.DisplayEmptyCellsAs = X14.DisplayBlanksAsValues.Zero;
                        if (info.displayEmptyCellsAs == "span") sparklineGroup.DisplayEmptyCellsAs = X14.DisplayBlanksAsValues.Span;
                        // Flags are written only when true; false is the schema default.
                        if (info.first) sparklineGroup.First = true;
                        if (info.last) sparklineGroup.Last = true;
                        if (info.low) sparklineGroup.Low = true;
                        if (info.high) sparklineGroup.High = true;
                        if (info.negative) sparklineGroup.Negative = true;
                        if (info.markers) sparklineGroup.Markers = true;
                        if (info.displayXAxis) sparklineGroup.DisplayXAxis = true;
                        if (info.ReverseDirection) sparklineGroup.RightToLeft = true;

                        // The colours follow the schema's order. Each is rgb when its b-flag is
                        // set, else theme and tint.
                        sparklineGroup.Append(
                            SparklineColor<X14.SeriesColor>(info.bcolorSeriesRgb, info.colorSeriesRgb, info.colorSeriesTheme, info.colorSeriesTint),
                            SparklineColor<X14.NegativeColor>(info.bcolorNegativeRgb, info.colorNegativeRgb, info.colorNegativeTheme, info.colorNegativeTint),
                            SparklineColor<X14.AxisColor>(info.bcolorAxisRgb, info.colorAxisRgb, info.colorAxisTheme, info.colorAxisTint),
                            SparklineColor<X14.MarkersColor>(info.bcolorMarkersRgb, info.colorMarkersRgb, info.colorMarkersTheme, info.colorMarkersTint),
                            SparklineColor<X14.FirstMarkerColor>(info.bcolorFirstRgb, info.colorFirstRgb, info.colorFirstTheme, info.colorFirstTint),
                            SparklineColor<X14.LastMarkerColor>(info.bcolorLastRgb, info.colorLastRgb, info.colorLastTheme, info.colorLastTint),
                            SparklineColor<X14.HighMarkerColor>(info.bcolorHighRgb, info.colorHighRgb, info.colorHighTheme, info.colorHighTint),
                            SparklineColor<X14.LowMarkerColor>(info.bcolorLowRgb, info.colorLowRgb, info.colorLowTheme, info.colorLowTint));

                        // SheetRef is the data range and Location the cell that shows the line.
                        X14.Sparkline sparkline = new X14.Sparkline();
                        sparkline.Append(new Xm.Formula(info.SheetRef), new Xm.ReferenceSequence(info.Location));
                        sparklineGroup.Append(new X14.Sparklines(sparkline));
                        sparklineGroups.Append(sparklineGroup);
                    }

                    WorksheetExtension extension = new WorksheetExtension() { Uri = array[0].extUri };
                    extension.AddNamespaceDeclaration("x14", array[0].extXmlns);
                    extension.Append(sparklineGroups);
                    // The sheet keeps a single extLst: an existing one takes the new extension.
                    WorksheetExtensionList extensionList = worksheetPart.Worksheet.GetFirstChild<WorksheetExtensionList>();
                    if (extensionList == null)
                        extensionList = worksheetPart.Worksheet.AppendChild(new WorksheetExtensionList());
                    extensionList.Append(extension);
                    worksheetPart.Worksheet.Save();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e.Message);
                // The file is put back as it was and the error goes on to the caller.
                File.WriteAllBytes(filePath, original);
                throw;
            }
        }

        private static T SparklineColor<T>(bool isRgb, string rgb, int theme, double tint) where T : X14.ColorType, new()
        {
            T color = new T();
            if (isRgb)
                color.Rgb = rgb;
            else
            {
                color.Theme = (uint)theme;
                color.Tint = tint;
            }
            return color;
        }

        /// <summary>
        /// Adds a drawing part holding the prepared equation shapes under DrawingRels to a sheet
        /// that has no drawing yet, and a drawing element that refers to it. Errors are written to
        /// the console; the file is put back as it was and the error goes on to the caller.
        /// </summary>
        public void CreateEquations(string filePath, string DrawingTags, string DrawingRels, string FinalSheetName)
        {
            byte[] original = File.ReadAllBytes(filePath);
            try
            {
                using (SpreadsheetDocument spreadsheetDocument = SpreadsheetDocument.Open(filePath, true))
                {
                    WorkbookPart workbookPart = spreadsheetDocument.WorkbookPart;
                    Sheets firstChild = workbookPart.Workbook.GetFirstChild<Sheets>();
                    Sheet sheet = firstChild.Elements<Sheet>().FirstOrDefault((Sheet s) => s.Name == FinalSheetName);
                    WorksheetPart worksheetPart = (WorksheetPart)workbookPart.GetPartById(sheet.Id);
                    DrawingsPart drawingsPart = worksheetPart.AddNewPart<DrawingsPart>(DrawingRels);
                    using (StreamWriter streamWriter = new StreamWriter(drawingsPart.GetStream()))
                    {
                        streamWriter.Write(DrawingTags);
                    }
                    worksheetPart.Worksheet.AddChild(new Drawing() { Id = DrawingRels });
                    worksheetPart.Worksheet.Save();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e.Message);
                // The file is put back as it was and the error goes on to the caller.
                File.WriteAllBytes(filePath, original);
                throw;
            }
        }

        /// <summary>
        /// Replaces the content of the sheet's existing drawing part DrawingRels with the prepared
        /// XML, which holds the objects already drawn and the equation shapes. The part's charts
        /// and images stay related. Errors are written to the console; the file is put back as it
        /// was and the error goes on to the caller.
        /// </summary>
        public void CreateEquationsWithObject(string filePath, string DrawingTags, string DrawingRels, string FinalSheetName)
        {
            byte[] original = File.ReadAllBytes(filePath);
            try
            {
                using (SpreadsheetDocument spreadsheetDocument = SpreadsheetDocument.Open(filePath, true))
                {
                    WorkbookPart workbookPart = spreadsheetDocument.WorkbookPart;
                    Sheets firstChild = workbookPart.Workbook.GetFirstChild<Sheets>();
                    Sheet sheet = firstChild.Elements<Sheet>().FirstOrDefault((Sheet s) => s.Name == FinalSheetName);
                    WorksheetPart worksheetPart = (WorksheetPart)workbookPart.GetPartById(sheet.Id);
                    DrawingsPart drawingsPart = (DrawingsPart)worksheetPart.GetPartById(DrawingRels);
                    using (StreamWriter streamWriter = new StreamWriter(drawingsPart.GetStream(FileMode.Create, FileAccess.Write)))
                    {
                        streamWriter.Write(DrawingTags);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: " + e.Message);
                // The file is put back as it was and the error goes on to the caller.
                File.WriteAllBytes(filePath, original);
                throw;
            }
        }
    }

    public struct TableColInfo
    {
        public string colName;
        public int ColId;
        public string dataCellStyle;
        public string dataDxfId;
        public string totalsRowDxfId;
        public string totalsRowFunction;
        public string totalsRowCellStyle;
        public string headerRowCellStyle;
        public string totalsRowLabel;
        public string customFunction;
    }

    public struct TableFilterInfo
    {
        public int Top10_Val;
        public bool Top10_top;
        public bool ispercentOrnum;
        public float Top10_FilterVal;
        public string DynamicFilter_val;
        public string DynamicFilterMaxVal;
        public string FilterType;
        public string Filter_Val;
        public bool ColorFilter_CellVal;
        public string CellColorFilter_dxfId;
        public string fontColorFilter_dxfId;
        public bool customFilters_AndOptr;
        public string customFilter_Val;
        public string customFilter_Val2;
        public string customFilter_Optr;
        public string customFilter_Optr2;
        public int filterColumn_ColId;
        public string dateTimeGrouping;
        public string year;
        public int filtericonId;
        public string iconSet;
        public bool hidden;
    }

    public struct SlicerInfoArray
    {
        public string SlicerId;
        public string SlicerTags;
        public bool SimTable;
    }

    public struct SlicerCacheInfoArray
    {
        public string SlicerCacheId;
        public string SlicerCacheTags;
    }

    public struct TableDefInfoArray
    {
        public string TabledefId;
        public string TabledefTags;
    }

    public struct SimpleTableDefInfoArray
    {
        public string TabledefId;
        public string TabledefTags;
    }

    public struct ExternalLinkInfo
    {
        public string Rid;
        public string ExternalXmlTag;
        public string file;
        public string fileRid;
    }

    public struct PivotTableCachearray
    {
        public string PivotTableCacheId;
        public string PivotTableCachedTags;
        public string WBPivotCacheRid;
    }

    public struct PivotTableDefInfoArray
    {
        public string PivotTabledefId;
        public string PivotTabledefTags;

    }

    public struct PivotTableRecordArray
    {
        public string PivotRecordId;
        public string PivotRecordTags;
    }
}
