/*
 * Adds parts to an existing .xlsx package in place: caller-supplied XML strings become table,
 * pivot table, pivot cache, cache record, timeline cache, timeline and drawing parts, all attached
 * to one worksheet found by name. CreateExcelTimeline can also rewrite the workbook part's raw
 * XML, keeping the file's own calcId and sheet list, and then links the new parts from the
 * worksheet through drawing, tableParts and extLst elements. CreateExcelTable does only the table
 * part of that work. Both methods first read the whole file into memory and write those bytes back
 * if anything throws, so a failed call leaves the file as it was.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Permissions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml.Office2013.Excel;
using Extension = DocumentFormat.OpenXml.Spreadsheet.Extension;

namespace MyInterop4._0
{
    public partial class MyDotNetClass4 : IMyDotNetInterface4
    {
        
        /// <summary>
        /// The SizeParamIndex values point the marshaller at the int parameter that gives each
        /// array's length (for example, 4 is PivotTablearrayLength), and the loops below use those
        /// same counts. Relationship ids such as TimelineID, DrawingId, TimelineRefSheetID and the
        /// entries of Rids are written as given, so they must match the ids used inside the
        /// supplied XML.
        /// </summary>
        public void CreateExcelTimeline(string sourceFilePath,  string Workbooktags, string FinalSheetName, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex=4)]  PivotTableDefInfoArray[] PivotTableDefArray, int PivotTablearrayLength, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex =6)] PivotTableCachearray[] PivotTableCacheMainarray, int PivotTableCachearrayLength, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 8)] PivotTableRecordArray[] PivotTableRecordMainArray, int PivotTableRecordarrayLength, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 10)] TimelineCacheArray[] TimelineCacheMainArray, int TimelineCacheLength, string TimelineTag, string TimelineID, string DrawingId, string DrawingTags, string TimelineRefSheetID, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 17)] TableDefInfoArray[] Tablearray, int TablearrayLength, int tablePartcount, string Rids)
        {
            // This is a full copy of the file taken before it is opened, so that the catch block
            // can restore it byte for byte.
            byte[] original = File.ReadAllBytes(sourceFilePath);
            try
            {
                // Open the source document as read/write (true).
                using (SpreadsheetDocument document = SpreadsheetDocument.Open(sourceFilePath, true))
                {



                    WorkbookPart workbookPart = document.WorkbookPart;

                    // An empty Workbooktags leaves the workbook XML untouched. A null value throws
                    // here and ends up in the catch.
                    if (Workbooktags.Length > 0)
                    {


                        string uniquecontent = "";


                        using (Stream dataStream = workbookPart.GetStream())
                        using (StreamReader reader = new StreamReader(dataStream))
                        {
                            uniquecontent = reader.ReadToEnd();

                        }
                        // Both the unprefixed form and the `x:`-prefixed form of the element are
                        // searched for, because the existing file may use either spelling of the
                        // SpreadsheetML namespace.
                        int calcid = uniquecontent.IndexOf("<calcPr calcId=\"");
                        int x_calcid = uniquecontent.IndexOf("<x:calcPr calcId=\"");
                        if (calcid > 0 || x_calcid > 0)
                        {
                            string calval = "";
                            int caltvalentr;
                            if (calcid > 0)
                            {
                                caltvalentr = uniquecontent.IndexOf("\"/>", calcid);
                                // For example, with calcid = 100 and the text `<calcPr
                                // calcId="191029"/>`, the `"/>` is found at 122, so the value
                                // starts at 116 and has length 122 - 100 - 16 = 6, giving
                                // "191029".
                                calval = uniquecontent.Substring(16 + calcid, caltvalentr - calcid - 16);
                            }
                            if (x_calcid > 0)
                            {
                                // The prefixed value ends at its closing quote, whether the
                                // element ends in `"/>` or `" />`. 18 is the length of
                                // `<x:calcPr calcId="`. When both forms are present, this branch
                                // runs second and its value wins.
                                caltvalentr = uniquecontent.IndexOf("\"", x_calcid + 18);
                                calval = uniquecontent.Substring(18 + x_calcid, caltvalentr - x_calcid - 18);
                            }


                            // This puts the calcId already stored in the file into the incoming
                            // workbook XML, so the calculation id of the file is kept.
                            int newcalcid = Workbooktags.IndexOf("<calcPr calcId=\"");

                            if (newcalcid > 0)
                            {
                                int newcaltvalentr = Workbooktags.IndexOf("\"/>", newcalcid);
                                // This only works when the incoming calcPr ends directly in `"/>`.
                                // For example, `<calcPr calcId="0"/>` has its "0" removed, and the
                                // calcId read from the file is inserted in its place.
                                Workbooktags = Workbooktags.Remove(16 + newcalcid, newcaltvalentr - newcalcid - 16);
                                Workbooktags = Workbooktags.Insert(16 + newcalcid, calval);

                            }
                        }

                        // The sheet list inside the incoming workbook XML is replaced with the one
                        // already in the file. This keeps the sheets' existing ids and
                        // relationship ids, which the worksheet parts depend on.
                        int sheets_s = uniquecontent.IndexOf("<sheets>");
                        int xsheets_s = uniquecontent.IndexOf("<x:sheets>");
                        if (sheets_s > 0 || xsheets_s > 0)
                        {
                            string sheetsval = "";
                            int sheetinnterval;

                            if (sheets_s > 0)
                            {
                                sheetinnterval = uniquecontent.IndexOf("</sheets>", sheets_s);
                                sheetsval = uniquecontent.Substring(8 + sheets_s, sheetinnterval - sheets_s - 8);
                            }

                            if (xsheets_s > 0)
                            {
                                sheetinnterval = uniquecontent.IndexOf("</x:sheets>", xsheets_s);
                                // 10 is the length of `<x:sheets>`. The prefix is then stripped so
                                // that the copied `<x:sheet .../>` entries fit into the unprefixed
                                // `<sheets>` of the incoming XML.
                                sheetsval = uniquecontent.Substring(10 + xsheets_s, sheetinnterval - xsheets_s - 10);
                                sheetsval = sheetsval.Replace("x:", "");
                                sheetsval = sheetsval.Replace("/x:", "");


                            }

                            // The incoming Workbooktags must contain an unprefixed
                            // `<sheets>`...`</sheets>` pair. If it does not, IndexOf gives -1,
                            // Remove throws, and the file is restored.
                            int newsheets_s = Workbooktags.IndexOf("<sheets>");
                            int endsheetsval = Workbooktags.IndexOf("</sheets>", newsheets_s);
                            Workbooktags = Workbooktags.Remove(newsheets_s + 8, endsheetsval - newsheets_s - 8);
                            Workbooktags = Workbooktags.Insert(newsheets_s + 8, sheetsval);
                        }

                        // FileMode.Create truncates the part's stream, so no tail of the old,
                        // longer XML is left after the new text.
                        using (Stream outStream = workbookPart.GetStream(FileMode.Create, FileAccess.Write))
                        using (StreamWriter outWriter = new StreamWriter(outStream))
                        {
                            outWriter.Write(Workbooktags);
                        }
                    }

                    Sheets sheets = workbookPart.Workbook.GetFirstChild<Sheets>();
                    // The sheet is matched by exact name. Every part added below hangs off this
                    // sheet's worksheet part.
                    Sheet sheet = sheets.Elements<Sheet>().FirstOrDefault(s => s.Name == FinalSheetName);
                    var worksheetPart = (WorksheetPart)workbookPart.GetPartById(sheet.Id);

                    for (int a = 0; a < TablearrayLength; a++)
                    {
                        TableDefInfoArray info = Tablearray[a];
                        var TabledefId = info.TabledefId;
                        // Each table part is created under the caller's relationship id. That id
                        // is the one the tableParts element built later has to reference through
                        // Rids.
                        var tableDefinitionPart = worksheetPart.AddNewPart<TableDefinitionPart>(TabledefId);
                        var tabledefTags = info.TabledefTags;
                        using (StreamWriter writer = new StreamWriter(tableDefinitionPart.GetStream()))
                        {
                            writer.Write(tabledefTags);
                        }
                    }
                    for (int a = 0; a < PivotTablearrayLength; a++)
                    {
                        PivotTableDefInfoArray pivotinfo = PivotTableDefArray[a];
                        var pivotTabledefId = pivotinfo.PivotTabledefId;
                        var pivotTableDefinitionPart = worksheetPart.AddNewPart<PivotTablePart>(pivotTabledefId);
                        var pivotTabledefTags = pivotinfo.PivotTabledefTags;
                        using (StreamWriter writer = new StreamWriter(pivotTableDefinitionPart.GetStream()))
                        {
                            writer.Write(pivotTabledefTags);
                        }

                        // Pivot tables, caches and records are paired by index: pivot table a gets
                        // cache a, and that cache gets record a. An index with no counterpart in a
                        // shorter array is simply skipped.
                        for(int b=0;b  < PivotTableCachearrayLength; b++)
                        {
                            if (a == b)
                            {
                                PivotTableCachearray pivotCacheMain = PivotTableCacheMainarray[b];
                                var pivotCacheManId = pivotCacheMain.PivotTableCacheId;
                                var pivotCacheManIdDefinitionPart = pivotTableDefinitionPart.AddNewPart<PivotTableCacheDefinitionPart>(pivotCacheManId);
                                var pivotCacheManTags = pivotCacheMain.PivotTableCachedTags;
                                using (StreamWriter writer = new StreamWriter(pivotCacheManIdDefinitionPart.GetStream()))
                                {
                                    writer.Write(pivotCacheManTags);
                                }
                                // The same cache definition part is also related from the workbook
                                // part under WBPivotCacheRid, so it is reachable both from the
                                // pivot table and from the workbook. The records below are added
                                // to the part this call returns.
                                pivotCacheManIdDefinitionPart = workbookPart.AddPart<PivotTableCacheDefinitionPart>(
                                    pivotCacheManIdDefinitionPart, pivotCacheMain.WBPivotCacheRid); // workbook.xml.rels - Assign a ID to the created element eg : <Relationship Id="rId7" Target="pivotcache/pivotCacheDefinition1.xml" Type="http://schemas.openxmlformats.org/officeDocument/2006/relationships/pivotCacheDefinition" />
                                for (int recordIndex = 0; recordIndex < PivotTableRecordarrayLength; recordIndex++)
                                {
                                    if (recordIndex == b)
                                    {
                                        PivotTableRecordArray pivotCRecordMain = PivotTableRecordMainArray[recordIndex];
                                        var pivotCacheRecordManId = pivotCRecordMain.PivotRecordId;
                                        var pivotCacheRecordManIdDefinitionPart = pivotCacheManIdDefinitionPart.AddNewPart<PivotTableCacheRecordsPart>(pivotCacheRecordManId);
                                        var pivotCacheRecordManTags = pivotCRecordMain.PivotRecordTags;
                                        using (StreamWriter writer = new StreamWriter(pivotCacheRecordManIdDefinitionPart.GetStream()))
                                        {
                                            writer.Write(pivotCacheRecordManTags);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    for (int a = 0; a < TimelineCacheLength; a++)
                    {
                        TimelineCacheArray cacheTimeline = TimelineCacheMainArray[a];
                        var timelineCacheId = cacheTimeline.TimelineCacheId;
                        // Timeline caches are workbook-level parts, unlike the timeline itself,
                        // which is added to the worksheet.
                        var timelineCachePart = workbookPart.AddNewPart<TimeLineCachePart>(timelineCacheId);
                        var timelineTags = cacheTimeline.TimelineCacheTags;

                        //get timeline ref sheet id and write it in timelinecache file
                        string sheetid = sheet.SheetId.Value.ToString();
                        string timelinesheetref = "";
                        string uniquecontent = "";
                        // This reads the workbook part's current XML text, which is the rewritten
                        // Workbooktags when that was supplied above. It is read again on every
                        // loop pass.
                        using (Stream dataStream = workbookPart.GetStream())
                        using (StreamReader reader = new StreamReader(dataStream))
                        {
                            uniquecontent = reader.ReadToEnd();

                        }
                        // This is a text search for the sheet's name attribute. The sheetId is
                        // taken from the text between the match and the next `r:id`; sheetid
                        // keeps the sheet's own sheetId when the name is written escaped.
                        int nameIndex = uniquecontent.IndexOf("name=\"" + FinalSheetName + "\"");
                        if (nameIndex > 0)
                        {
                            int endofid = uniquecontent.IndexOf("r:id", nameIndex);
                            // This relies on the attribute order name, sheetId, r:id. For example,
                            // `<sheet name="Data" sheetId="3" r:id="rId5"/>` yields `name="Data"
                            // sheetId="3" `, and the value read out is "3".
                            timelinesheetref = uniquecontent.Substring(nameIndex, endofid - nameIndex);
                            int sheetidname = timelinesheetref.IndexOf("sheetId=\"");
                            if (sheetidname > 0)
                            {
                                int endofidvalue = timelinesheetref.IndexOf("\"", sheetidname + 9);
                                sheetid = timelinesheetref.Substring(sheetidname + 9, endofidvalue - sheetidname - 9);
                            }
                        }
                        // The timeline cache's tabId is overwritten with the sheetId of the target
                        // sheet, which links the cache to that sheet. 7 is the length of
                        // `tabId="`.
                        int sheetindex = timelineTags.IndexOf("tabId=\"");
                        if (sheetindex > 0)
                        {
                            // For example, `tabId="1"` in the cache XML becomes `tabId="3"` for
                            // the sheet traced above. If there is no tabId, the tags are written
                            // unchanged.
                            int endindex = timelineTags.IndexOf("\"", sheetindex + 7);
                            timelineTags = timelineTags.Remove(sheetindex + 7, endindex - sheetindex - 7);
                            timelineTags = timelineTags.Insert(sheetindex + 7, sheetid);
                        }

                        using (StreamWriter writer = new StreamWriter(timelineCachePart.GetStream()))
                        {
                            writer.Write(timelineTags);

                        }

                    }


                    if (TimelineTag.Length > 0)
                    {
                        // The timeline part is created under TimelineID on the worksheet. The x15
                        // timelineRef added later points at it.
                        var timelinePart = worksheetPart.AddNewPart<TimeLinePart>(TimelineID);

                        using (StreamWriter writer = new StreamWriter(timelinePart.GetStream()))
                        {
                            writer.Write(TimelineTag);
                        }
                    }

                    if (DrawingTags.Length > 0)
                    {
                        var drawing_id = DrawingId;
                        // Nothing is added when DrawingTags is empty. In that case DrawingId is
                        // not used.
                        var drawingPart = worksheetPart.AddNewPart<DocumentFormat.OpenXml.Packaging.DrawingsPart>(drawing_id);
                        var drawingTags = DrawingTags;
                        using (StreamWriter writer = new StreamWriter(drawingPart.GetStream()))
                        {
                            writer.Write(drawingTags);
                        }
                        // The worksheet's drawing element must carry the same relationship id as
                        // the added part; it goes where the schema puts it.
                        global::DocumentFormat.OpenXml.Spreadsheet.Drawing drawing = new global::DocumentFormat.OpenXml.Spreadsheet.Drawing() { Id = drawing_id };
                        worksheetPart.Worksheet.AddChild(drawing);
                    }

                    // Here the tableParts element is built only when tables were added in this
                    // call. Its Count comes from tablePartcount and not from how many ids Rids
                    // splits into.
                    if (TablearrayLength > 0)
                    {
                        string ridvalue = "";
                        uint p = (uint)tablePartcount;
                        var tableParts = new TableParts() { Count = p };
                        // Rids is a comma-separated list of relationship ids. For example,
                        // "rId2,rId3" gives two tablePart entries, in that order. An empty string
                        // still gives one entry with an empty id.
                        var chars = Rids.Split(',').ToList();
                        for (int c = 0; c < chars.Count; c++)
                        {
                            ridvalue = chars.ElementAt(c);
                            var tablePartId = ridvalue;
                            var tablePart = new TablePart { Id = tablePartId }; // tablePartId = "rId2" (a string)
                            tableParts.Append(tablePart);
                        }
                        // It takes the place of any tableParts the sheet already has.
                        worksheetPart.Worksheet.RemoveAllChildren<TableParts>();
                        worksheetPart.Worksheet.AddChild(tableParts);


                    }

                    // The timeline reference extension is appended only with a timeline part,
                    // and TimelineRefSheetID must be the relationship id of the TimeLinePart
                    // added above. It goes into the sheet's extLst, made when the sheet has none.
                    WorksheetExtensionList extensionList = worksheetPart.Worksheet.GetFirstChild<WorksheetExtensionList>() ?? new WorksheetExtensionList();

                    Extension timelineRefExtension = new Extension
                    {
                        Uri = "{7E03D99C-DC04-49d9-9315-930204A7B6E9}"
                    };
                    // The x15 namespace is declared on the extension element so that the
                    // TimelineReferences child is written under that prefix inside the ext.
                    timelineRefExtension.AddNamespaceDeclaration("x15", "http://schemas.microsoft.com/office/spreadsheetml/2010/11/main");
                    var timelinerefID = TimelineRefSheetID;
                    TimelineReferences timeReferences = new TimelineReferences();
                    TimelineReference timeReference = new TimelineReference { Id = timelinerefID };

                    timeReferences.AppendChild(timeReference);

                    timelineRefExtension.AppendChild(timeReferences);
                    if (TimelineTag.Length > 0)
                        extensionList.AppendChild(timelineRefExtension);

                    // A null Parent means the list was created above rather than found in the
                    // sheet. Appending it at the end fits the schema, where extLst is the
                    // worksheet's last child.
                    if (extensionList.Parent == null)
                        worksheetPart.Worksheet.AppendChild(extensionList);



                    // This writes the worksheet DOM changes (drawing, tableParts, extLst) into its
                    // part. The package is committed when the document is disposed at the end of
                    // the using block.
                    worksheetPart.Worksheet.Save();
                    workbookPart.Workbook.Save();

                }
            }
            catch (Exception e)
            {
                // Any failure is written to the console, the file is put back as it was, and the
                // error goes on to the caller.
                Console.WriteLine("Error: " + e.Message);
                // By this point the using block has already disposed the document, so these bytes
                // overwrite whatever was written during that disposal.
                File.WriteAllBytes(sourceFilePath, original);
                throw;
            }
        }



        /// <summary>
        /// This is the table-only counterpart of CreateExcelTimeline. It adds a table definition
        /// part for each of the first arrayLength entries to the named sheet and replaces the
        /// sheet's tableParts list with the ids in Rids. There is no explicit Save, so the
        /// worksheet change is written when the document is disposed.
        /// </summary>
        public void CreateExcelTable(string sourceFilePath, SimpleTableDefInfoArray[] array, int arrayLength, string FinalSheetName, int tablePartcount, string Rids)
        {
            byte[] original = File.ReadAllBytes(sourceFilePath);
            try
            {
                // Open the source document as read/write (true).
                using (SpreadsheetDocument document = SpreadsheetDocument.Open(sourceFilePath, true))
                {

                    WorkbookPart workbookPart = document.WorkbookPart;

                    Sheets sheets = workbookPart.Workbook.GetFirstChild<Sheets>();
                    Sheet sheet = sheets.Elements<Sheet>().FirstOrDefault(s => s.Name == FinalSheetName);
                    // The sheet is matched by exact name, as in CreateExcelTimeline. The table
                    // parts and the tableParts element both go on this worksheet part.
                    var worksheetPart = (WorksheetPart)workbookPart.GetPartById(sheet.Id);

                    for (int a = 0; a < arrayLength; a++)
                    {
                        SimpleTableDefInfoArray info = array[a];
                        var TabledefId = info.TabledefId;
                        // Each TabledefId becomes the relationship id of its new part, and it has
                        // to appear in Rids for the worksheet to reference that table.
                        var tableDefinitionPart = worksheetPart.AddNewPart<TableDefinitionPart>(TabledefId);
                        var tabledefTags = info.TabledefTags;
                        using (StreamWriter writer = new StreamWriter(tableDefinitionPart.GetStream()))
                        {
                            writer.Write(tabledefTags);
                        }

                    }
                    // tableParts is written when the caller lists table parts, even when
                    // arrayLength is 0.
                    if (tablePartcount > 0)
                    {
                        string ridvalue = "";
                        uint p = (uint)tablePartcount;
                        var tableParts = new TableParts() { Count = p };
                        // Rids is split on commas into one tablePart per id, and Count is set from
                        // tablePartcount. For example, tablePartcount 2 with "rId1,rId2" gives a
                        // Count of 2 and two entries.
                        var chars = Rids.Split(',').ToList();
                        for (int c = 0; c < chars.Count; c++)
                        {
                            ridvalue = chars.ElementAt(c);
                            var tablePartId = ridvalue;
                            var tablePart = new TablePart { Id = tablePartId }; // tablePartId = "rId2" (a string)
                            tableParts.Append(tablePart);
                        }
                        // It takes the place of any tableParts the sheet already has.
                        worksheetPart.Worksheet.RemoveAllChildren<TableParts>();
                        worksheetPart.Worksheet.AddChild(tableParts);


                    }
                }
            }
            catch (Exception e)
            {
                // The message is written out before the restore, so the cause is still reported
                // even if the restore itself throws.
                Console.WriteLine("Error: " + e.Message);
                // The file is put back as it was and the error goes on to the caller.
                File.WriteAllBytes(sourceFilePath, original);
                throw;
            }

        }

    }
    
}
