/*
 * Adds prepared XML parts for tables, pivot tables, slicers, timelines and a drawing to one sheet
 * of an existing .xlsx file, then links them into the sheet through the Open XML SDK. First the
 * workbook part is replaced with the caller's workbook XML, keeping the file's own calcId and
 * sheet list. Then the target sheet is found by name, and each new part is created under the
 * worksheet or workbook part with a caller-given relationship id. Slicer and timeline cache XML
 * get their tabId set from the sheet's sheetId. Last, drawing, tableParts and extLst elements that
 * point at those ids are added to the sheet. If any step throws, the file's bytes are restored and
 * the exception is rethrown.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Office2010.Excel;
using DocumentFormat.OpenXml.Office2013.Excel;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace MyInterop4._0
{
    public partial class MyDotNetClass4 : IMyDotNetInterface4
    {
        /// <summary>
        /// Every array comes with a length argument, and the loops use that argument as their bound
        /// rather than the array's own Length. SizeParamIndex tells the interop marshaller which
        /// argument holds each array's element count, so the two must agree or indexing goes past
        /// the array. Every id argument is used as a relationship id, either for a new part or on
        /// the element that refers to it.
        /// </summary>
        public void CreateExcelSlicer(string destinationFilePath,string Workbooktags, string FinalSheetName, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)] TableDefInfoArray[] Tablearray, int TablearrayLength, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 6)] SlicerCacheInfoArray[] SlicerCacheArray, int SlicerCacheArraylength, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 8)] SlicerInfoArray[] SlicerArray, int SlicerArraylength, string DrawingId, string DrawingTags,int tablePartcount,string Rids, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 14)] PivotTableDefInfoArray[] PivotTableDefArray, int PivotTablearrayLength, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 16)] PivotTableCachearray[] PivotTableCacheMainarray, int PivotTableCachearrayLength, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 18)] PivotTableRecordArray[] PivotTableRecordMainArray, int PivotTableRecordarrayLength, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 20)] TimelineCacheArray[] TimelineCacheMainArray, int TimelineCacheLength, string TimelineTag, string TimelineID, string TimelineRefSheetID)
        {
            // The whole file is read before the package is opened, so the catch block can write it
            // back. If this read fails, the exception comes from outside the try and nothing is
            // restored.
            byte[] original = File.ReadAllBytes(destinationFilePath);
            try
            {

                // Open the document as editable.
                using (SpreadsheetDocument spreadsheetDocument = SpreadsheetDocument.Open(destinationFilePath, true))
                {
                    WorkbookPart tempNewWBP = spreadsheetDocument.WorkbookPart;
                    // An empty Workbooktags leaves the workbook part as it is. Otherwise the
                    // string becomes the full workbook XML, after it takes two values from the
                    // file's current XML.
                    if (Workbooktags.Length != 0)
                    {
                        string content = Workbooktags;
                        using (Stream stream = tempNewWBP.GetStream())
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            // content first holds Workbooktags and is then replaced by the file's
                            // current workbook XML, which is the text searched below.
                            content = reader.ReadToEnd();
                        }
                        // Both the unprefixed and the x:-prefixed form are searched. The checks
                        // use > 0, so a match at position 0 counts as no match.
                        int indextoCheck = content.IndexOf("<calcPr calcId=\"");
                        int xindextoCheck = content.IndexOf("<x:calcPr calcId=\"");
                        if (indextoCheck > 0 || xindextoCheck > 0)
                        {
                            string CalcIDstr = "";
                            if (indextoCheck > 0)
                            {
                                // 16 is the length of <calcPr calcId=". For example, if the tag
                                // starts at 100 and "/> is at 121, the value is the 5 characters
                                // from 116.
                                int end = content.IndexOf("\"/>", indextoCheck);
                                CalcIDstr = content.Substring((indextoCheck + 16), (end - indextoCheck - 16));
                            }
                            // When both forms are present, the x: value is read second and wins.
                            if (xindextoCheck > 0)
                            {
                                int xend = content.IndexOf("\"", xindextoCheck + 18);
                                // 18 is the length of <x:calcPr calcId=". The value ends at its
                                // closing quote, whether the element ends in "/> or " />.
                                CalcIDstr = content.Substring((xindextoCheck + 18), (xend - xindextoCheck - 18));
                            }
                            // The calcId in the caller's XML is overwritten with the file's value.
                            // If the caller's XML has no unprefixed calcPr, it keeps its own
                            // calcId.
                            int index = Workbooktags.IndexOf("<calcPr calcId=\"");
                            if (index > 0)
                            {
                                int end = Workbooktags.IndexOf("\"/>", index);
                                Workbooktags = Workbooktags.Remove((index + 16), (end - index - 16));
                                Workbooktags = Workbooktags.Insert((index + 16), (CalcIDstr));
                            }
                        }

                        // The file's sheet list is copied into the caller's XML, so the sheets and
                        // their r:ids stay as they are in the package. 8 and 10 are the lengths of
                        // <sheets> and <x:sheets>.
                        int Sheetindex = content.IndexOf("<sheets>");
                        int xSheetindex = content.IndexOf("<x:sheets>");
                        if (Sheetindex > 0 || xSheetindex > 0)
                        {
                            string SheetStr = "";
                            if (Sheetindex > 0)
                            {
                                int Sheetend = content.IndexOf("</sheets>", Sheetindex);
                                SheetStr = content.Substring((Sheetindex + 8), (Sheetend - Sheetindex - 8));
                            }
                            if (xSheetindex > 0)
                            {
                                int Sheetend = content.IndexOf("</x:sheets>", xSheetindex);
                                SheetStr = content.Substring((xSheetindex + 10), (Sheetend - xSheetindex - 10));
                                // Removing every "x:" turns <x:sheet .../> into <sheet .../>. It
                                // also removes "x:" wherever it occurs inside attribute text.
                                SheetStr = SheetStr.Replace("x:", "");
                                SheetStr = SheetStr.Replace("/x:", "");
                            }
                            // Workbooktags must contain <sheets>...</sheets> whenever the file has
                            // a sheets element. Otherwise xindex is -1, IndexOf throws, and the
                            // catch restores the file.
                            int xindex = Workbooktags.IndexOf("<sheets>");
                            int xend = Workbooktags.IndexOf("</sheets>", xindex);
                            Workbooktags = Workbooktags.Remove((xindex + 8), (xend - xindex - 8));
                            Workbooktags = Workbooktags.Insert((xindex + 8), (SheetStr));
                        }
                        // FileMode.Create truncates the workbook part, so the edited Workbooktags
                        // becomes its entire content.
                        using (Stream newstream = tempNewWBP.GetStream(FileMode.Create, FileAccess.Write))
                        using (StreamWriter writer = new StreamWriter(newstream))
                            writer.Write(Workbooktags);
                    }
                    // The Workbook DOM is loaded here, after the rewrite, so it reflects
                    // Workbooktags.
                    Sheets sheets = tempNewWBP.Workbook.GetFirstChild<Sheets>();
                    // If no sheet has this name, sheet is null. The next line then throws.
                    Sheet sheet = sheets.Elements<Sheet>().FirstOrDefault(sht => sht.Name == FinalSheetName);
                    // The sheet's r:id resolves to its worksheet part. All sheet-level parts below
                    // are added there.
                    var newWorkSheetPart = (WorksheetPart)tempNewWBP.GetPartById(sheet.Id);

                    for (int TableIterator = 0; TableIterator < TablearrayLength; TableIterator++)
                    {
                        TableDefInfoArray tableArray = Tablearray[TableIterator];
                        string tabledefPartId = tableArray.TabledefId;
                        // Each table part gets the caller's id as its relationship id from the
                        // worksheet. The SDK throws if that id is already in use there.
                        TableDefinitionPart tableDefinitionPart1 = newWorkSheetPart.AddNewPart<TableDefinitionPart>(tabledefPartId);
                        string Tabletags = tableArray.TabledefTags;
                        // GetStream on a new part starts empty, so the tags are written as the
                        // part's whole XML.
                        using (StreamWriter writer = new StreamWriter(tableDefinitionPart1.GetStream()))
                            writer.Write(Tabletags);
                    }

                    // Each pivot table part is paired with the cache and records at the same array
                    // index. The inner loops only act when the indices match, so extra caches or
                    // records beyond the pivot table count are never added.
                    for (int PivotTableIterator = 0; PivotTableIterator < PivotTablearrayLength; PivotTableIterator++)
                    {
                        PivotTableDefInfoArray pivottableArray = PivotTableDefArray[PivotTableIterator];
                        string pivottabledefPartId = pivottableArray.PivotTabledefId;
                        PivotTablePart pivotTabledefinitionPart = newWorkSheetPart.AddNewPart<PivotTablePart>(pivottabledefPartId);
                        string pivotTabletags = pivottableArray.PivotTabledefTags;
                        using (StreamWriter writer = new StreamWriter(pivotTabledefinitionPart.GetStream()))
                            writer.Write(pivotTabletags);

                        for (int pivotCacheIterator = 0; pivotCacheIterator < PivotTableCachearrayLength; pivotCacheIterator++)
                        {
                            if (PivotTableIterator == pivotCacheIterator)
                            {
                                PivotTableCachearray cachedefarray = PivotTableCacheMainarray[pivotCacheIterator];
                                string PivotcacheId = cachedefarray.PivotTableCacheId;
                                // The cache definition is created as a child of the pivot table
                                // part, under the id the caller supplies.
                                PivotTableCacheDefinitionPart pivotCacheDefinitionPart1 = pivotTabledefinitionPart.AddNewPart<PivotTableCacheDefinitionPart>(PivotcacheId);
                                string Pivotcachetags = cachedefarray.PivotTableCachedTags;
                                using (StreamWriter writer = new StreamWriter(pivotCacheDefinitionPart1.GetStream()))
                                    writer.Write(Pivotcachetags);

                                // The same cache part is also related to the workbook, under
                                // WBPivotCacheRid, which the workbook XML's pivotCaches can refer
                                // to. The records part is added to the part this call returns.
                                pivotCacheDefinitionPart1 = tempNewWBP.AddPart(pivotCacheDefinitionPart1, cachedefarray.WBPivotCacheRid);

                                for (int pivotRecordIterator = 0; pivotRecordIterator < PivotTableRecordarrayLength; pivotRecordIterator++)
                                {
                                    if (pivotRecordIterator == pivotCacheIterator)
                                    {
                                        PivotTableRecordArray pivotrecordarray = PivotTableRecordMainArray[pivotRecordIterator];
                                        string PivotRecordid = pivotrecordarray.PivotRecordId;
                                        PivotTableCacheRecordsPart Pivotrecordpart1 = pivotCacheDefinitionPart1.AddNewPart<PivotTableCacheRecordsPart>(PivotRecordid);
                                        string Pivotrecordtags = pivotrecordarray.PivotRecordTags;
                                        using (StreamWriter writer = new StreamWriter(Pivotrecordpart1.GetStream()))
                                            writer.Write(Pivotrecordtags);
                                    }

                                }
                            }
                        }

                    }

                    for (int SlicerIterator = 0; SlicerIterator < SlicerArraylength; SlicerIterator++)
                    {
                        SlicerInfoArray slicerarray = SlicerArray[SlicerIterator];
                        string slicerId = slicerarray.SlicerId;
                        // The SlicerId used as the relationship id here is the same r:id that the
                        // slicer extension in the sheet's extLst refers to below.
                        SlicersPart slicersPart = newWorkSheetPart.AddNewPart<SlicersPart>(slicerId);
                        string slictags = slicerarray.SlicerTags;
                        using (StreamWriter writer = new StreamWriter(slicersPart.GetStream()))
                            writer.Write(slictags);
                    }

                    // sheetid starts as the sheet's sheetId and outlives this loop. The timeline
                    // cache loop reuses it, also when there are no slicer caches.
                    string sheetid = sheet.SheetId.Value.ToString();

                    for (int SlicerCacheIterator = 0; SlicerCacheIterator < SlicerCacheArraylength; SlicerCacheIterator++)
                    {
                        SlicerCacheInfoArray slicercachearray = SlicerCacheArray[SlicerCacheIterator];
                        string SlicercacheId = slicercachearray.SlicerCacheId;
                        // Slicer caches belong to the workbook part, not the worksheet.
                        SlicerCachePart slicerCachePart = tempNewWBP.AddNewPart<SlicerCachePart>(SlicercacheId);
                        string slicercachetags = slicercachearray.SlicerCacheTags;

                        string contentrepl = "";
                        // The workbook XML is read again on each pass. At this point it is the
                        // text written from Workbooktags, not yet the DOM saved at the end.
                        using (Stream stream = tempNewWBP.GetStream())
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            contentrepl = reader.ReadToEnd();
                        }
                        // The sheetId is found by locating the sheet's name attribute and reading
                        // the text up to the following "r:id". The sheetId attribute must
                        // therefore come between the name and r:id in the sheet element.
                        int indextoCheck = contentrepl.IndexOf("name=\"" + FinalSheetName + "\"");
                        if (indextoCheck > 0)
                        {

                            // If no "r:id" follows the name, endofid is -1, Substring throws, and
                            // the catch restores the file.
                            int endofid = contentrepl.IndexOf("r:id", indextoCheck);
                            contentrepl = contentrepl.Substring(indextoCheck, (endofid - indextoCheck));
                            int sheetindex = contentrepl.IndexOf("sheetId=\"");
                            // If the slice has no sheetId, sheetid keeps its value from before,
                            // either the sheet's SheetId or an earlier pass.
                            if (sheetindex > 0)
                            {
                                int sheetend = contentrepl.IndexOf("\"", (sheetindex + 9));
                                sheetid = contentrepl.Substring((sheetindex + 9), (sheetend - sheetindex - 9));
                            }
                        }
                        // 7 is the length of tabId=". For example, tabId="3" with sheetid "5"
                        // becomes tabId="5". Cache XML without a tabId is written unchanged.
                        int index = slicercachetags.IndexOf("tabId=\"");
                        if (index > 0)
                        {
                            int end = slicercachetags.IndexOf("\"", index + 7);
                            slicercachetags = slicercachetags.Remove((index + 7), (end - index - 7));
                            slicercachetags = slicercachetags.Insert((index + 7), (sheetid));
                        }

                        using (StreamWriter writer = new StreamWriter(slicerCachePart.GetStream()))
                            writer.Write(slicercachetags);


                    }

                    // Timeline caches use the sheetid left after the slicer cache loop to set
                    // their tabId, in the same way.
                    for (int TimelineCacheIterator = 0; TimelineCacheIterator < TimelineCacheLength; TimelineCacheIterator++)
                    {
                        TimelineCacheArray timelinecachearray = TimelineCacheMainArray[TimelineCacheIterator];
                        string TimelinecacheId = timelinecachearray.TimelineCacheId;
                        TimeLineCachePart timelineCachePart = tempNewWBP.AddNewPart<TimeLineCachePart>(TimelinecacheId);
                        string TimelinecacheTags = timelinecachearray.TimelineCacheTags;
                        int index = TimelinecacheTags.IndexOf("tabId=\"");
                        if (index > 0)
                        {
                            int end = TimelinecacheTags.IndexOf("\"", index + 7);
                            TimelinecacheTags = TimelinecacheTags.Remove((index + 7), (end - index - 7));
                            TimelinecacheTags = TimelinecacheTags.Insert((index + 7), (sheetid));
                        }
                        using (StreamWriter writer = new StreamWriter(timelineCachePart.GetStream()))
                            writer.Write(TimelinecacheTags);
                    }

                    // At most one timeline part is added, under TimelineID, and only when its XML
                    // is non-empty.
                    if (TimelineTag.Length != 0)
                    {
                        string TimelineId = TimelineID;
                        TimeLinePart timelinePart = newWorkSheetPart.AddNewPart<TimeLinePart>(TimelineId);
                        string Timelinetags = TimelineTag;
                        using (StreamWriter writer = new StreamWriter(timelinePart.GetStream()))
                            writer.Write(Timelinetags);

                    }

                    if (DrawingTags.Length != 0)
                    {
                        string DrawingdefPartId = DrawingId;
                        // The drawing part and the sheet's drawing element share DrawingId, which
                        // links the element to the part.
                        DrawingsPart drawingsPart1 = newWorkSheetPart.AddNewPart<DrawingsPart>(DrawingdefPartId);
                        string drawingTags = DrawingTags;
                        using (StreamWriter writer = new StreamWriter(drawingsPart1.GetStream()))
                            writer.Write(drawingTags);
                        Drawing drawing = new Drawing();
                        drawing.Id = DrawingdefPartId;
                        // The drawing element goes where the schema puts it, before any tableParts
                        // or extLst the sheet already has.
                        newWorkSheetPart.Worksheet.AddChild(drawing);
                    }

                    // Table
                    if (TablearrayLength != 0)
                    {
                        string str = "";
                        // Count comes from tablePartcount, not from the number of ids in Rids, so
                        // the caller must keep the two in step.
                        uint n = (uint)tablePartcount;
                        TableParts tableParts1 = new TableParts() { Count = n };
                        // Each comma-separated entry becomes one tablePart r:id, so "rId3,rId4"
                        // gives two tablePart elements. Entries are not trimmed, so "rId3, rId4"
                        // yields the id " rId4".
                        List<string> tablerids = Rids.Split(',').ToList();
                        for (int rid = 0; rid < tablerids.Count; rid++)
                        {
                            str = tablerids.ElementAt(rid);
                            string x = str;
                            TablePart tablePart1 = new TablePart() { Id = x };
                            tableParts1.Append(tablePart1);
                        }
                        // It takes the place of any tableParts the sheet already has.
                        newWorkSheetPart.Worksheet.RemoveAllChildren<TableParts>();
                        newWorkSheetPart.Worksheet.AddChild(tableParts1);
                    }

                    // Each slicer gets its own extension holding a one-item slicer list that
                    // refers to the slicer part by r:id.
                    // They go into the sheet's extLst, made when the sheet has none.
                    WorksheetExtensionList extensionList1 = newWorkSheetPart.Worksheet.GetFirstChild<WorksheetExtensionList>() ?? new WorksheetExtensionList();

                    for (int counter = 0; counter < SlicerArraylength; counter++)
                    {
                        SlicerInfoArray slicerarray = SlicerArray[counter];
                        // SimTable selects the x15 extension URI and namespace. Otherwise the x14
                        // ones are used. Either way the slicer element refers to the same
                        // SlicerId.
                        if (slicerarray.SimTable)
                        {
                            DocumentFormat.OpenXml.Spreadsheet.Extension extension1 = new DocumentFormat.OpenXml.Spreadsheet.Extension() { Uri = "{3A4CF648-6AED-40f4-86FF-DC5316D8AED3}" };
                            extension1.AddNamespaceDeclaration("x15", "http://schemas.microsoft.com/office/spreadsheetml/2010/11/main");
                            SlicerList slicerList1 = new SlicerList();
                            Slicer slicer1 = new Slicer();
                            slicer1.SetAttribute(new DocumentFormat.OpenXml.OpenXmlAttribute("r", "id", "http://schemas.openxmlformats.org/officeDocument/2006/relationships", slicerarray.SlicerId));
                            slicerList1.AppendChild(slicer1);
                            extension1.AppendChild(slicerList1);
                            extensionList1.AppendChild(extension1);
                        }
                        else
                        {
                            DocumentFormat.OpenXml.Spreadsheet.Extension extension1 = new DocumentFormat.OpenXml.Spreadsheet.Extension() { Uri = "{A8765BA9-456A-4dab-B4F3-ACF838C121DE}" };
                            extension1.AddNamespaceDeclaration("x14", "http://schemas.microsoft.com/office/spreadsheetml/2009/9/main");
                            SlicerList slicerList1 = new SlicerList();
                            Slicer slicer1 = new Slicer();
                            slicer1.SetAttribute(new DocumentFormat.OpenXml.OpenXmlAttribute("r", "id", "http://schemas.openxmlformats.org/officeDocument/2006/relationships", slicerarray.SlicerId));
                            slicerList1.AppendChild(slicer1);
                            extension1.AppendChild(slicerList1);
                            extensionList1.AppendChild(extension1);
                        }

                    }

                    // A single timelineRef is added, pointing at TimelineRefSheetID, however many
                    // timeline caches were added.
                    if (TimelineCacheLength != 0)
                    {
                        DocumentFormat.OpenXml.Spreadsheet.Extension extension1 = new DocumentFormat.OpenXml.Spreadsheet.Extension() { Uri = "{7E03D99C-DC04-49d9-9315-930204A7B6E9}" };
                        extension1.AddNamespaceDeclaration("x15", "http://schemas.microsoft.com/office/spreadsheetml/2010/11/main");

                        string x15id = TimelineRefSheetID;
                        TimelineReferences timelineReferences1 = new TimelineReferences();
                        TimelineReference timelineReference1 = new TimelineReference() { Id = x15id };

                        timelineReferences1.AppendChild(timelineReference1);
                        extension1.AppendChild(timelineReferences1);
                        extensionList1.AppendChild(extension1);
                    }
                    // A new extension list is appended last, even when it has no children.
                    if (extensionList1.Parent == null)
                        newWorkSheetPart.Worksheet.AppendChild(extensionList1);
                    // Both DOMs are written back to their parts. The workbook save writes the
                    // Workbook loaded from the rewritten XML over the part's stream.
                    newWorkSheetPart.Worksheet.Save();
                    tempNewWBP.Workbook.Save();
                }
            }
            catch (Exception e)
            {
                // The error is written to the console, the file is put back as it was, and the
                // error goes on to the caller.
                Console.WriteLine("Error: " + e.Message);
                // This runs after the using block has disposed the package, so the package closing
                // cannot overwrite the restored bytes.
                File.WriteAllBytes(destinationFilePath, original);
                throw;
            }
        }

    }
}
