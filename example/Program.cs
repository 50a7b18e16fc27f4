// Plays the native caller's part: makes a one-sheet workbook, then asks the library, through
// IMyDotNetInterface4, to add a three-column table over its data.
using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using MyInterop4._0;

// The output path is the first argument, or out.xlsx in the working directory when no argument is
// given.
string path = args.Length > 0 ? args[0] : "out.xlsx";
// Disposing the document at the end of this using block saves it, and that must happen before
// AddTable opens the same file below.
using (SpreadsheetDocument doc = SpreadsheetDocument.Create(path, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
{
    WorkbookPart wbPart = doc.AddWorkbookPart();
    // The sheet's Id "rId1" has to match the relationship id given to AddNewPart on the next line,
    // or the workbook entry points at no worksheet.
    wbPart.Workbook = new Workbook(new Sheets(new Sheet { Name = "Sheet1", SheetId = 1, Id = "rId1" }));
    WorksheetPart wsPart = wbPart.AddNewPart<WorksheetPart>("rId1");
    // The first row is the header, and its three names are the ones passed as ColumnNameStr below.
    // A1:C4 spans exactly these four rows.
    string[][] rows = { new[] { "Fruit", "Qty", "Price" }, new[] { "Apple", "3", "1.5" }, new[] { "Pear", "5", "2" }, new[] { "Plum", "7", "0.5" } };
    // Each cell reference is built from "ABC"[j] plus the 1-based row number, so i = 2, j = 1
    // gives "B3". That string only covers three columns.
    wsPart.Worksheet = new Worksheet(new SheetData(rows.Select((r, i) => new Row(r.Select((v, j) =>
        new Cell { CellReference = "ABC"[j] + (i + 1).ToString(), DataType = CellValues.String, CellValue = new CellValue(v) })) { RowIndex = (uint)(i + 1) })));
}

IMyDotNetInterface4 caller = new MyDotNetClass4();
TableInfo table = new TableInfo
{
    tableName = "Fruit", tabledata_ref = "A1:C4", autoFilter_Ref = "A1:C4", sortCondition_ref = "", tableType = "worksheet",
    tableStyle_Name = "TableStyleMedium2", showRowStripes = true, tableColumns_Count = 3, ColumnNameStr = "Fruit,Qty,Price"
};
// Each field is a comma list with one entry per table column, so ",," gives three empty entries.
TableColInfo columns = new TableColInfo
{
    dataCellStyle = ",,", dataDxfId = ",,", totalsRowDxfId = ",,", totalsRowFunction = ",,",
    totalsRowCellStyle = ",,", headerRowCellStyle = ",,", totalsRowLabel = ",,"
};
// rId2 is the relationship id the tests expect the new table part to get on the worksheet. No
// filters are passed, so the filter count is 0.
bool added = caller.AddTable(path, table, 1, columns, 1, "rId2", "rId2", "rId2", new TableFilterInfo[0], 0);
Console.WriteLine("AddTable returned " + added);

using (SpreadsheetDocument doc = SpreadsheetDocument.Open(path, false))
{
    // The file is opened read-only, and this takes the first worksheet's first table part, which
    // is the one AddTable just wrote.
    TableDefinitionPart part = doc.WorkbookPart.WorksheetParts.First().TableDefinitionParts.First();
    Console.WriteLine(part.Uri);
    using (StreamReader reader = new StreamReader(part.GetStream()))
        Console.WriteLine(reader.ReadToEnd());
}
