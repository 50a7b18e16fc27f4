/*
 * Exercises AddTable on fresh one-sheet workbooks and reads the written table definition back as
 * XML. Info, Filter and Columns build baseline arguments, and each test changes a few fields
 * before passing them to Add. Add makes the workbook, calls the library under rId2 and returns the
 * result flag, the parsed table element and the file path. The tests check element order,
 * per-column values taken from comma lists, filter and sort attributes, and where a second table's
 * reference lands relative to an extLst. They also check that a null string field makes AddTable
 * return false and leaves the file untouched.
 */
using System.Linq;
using System.Xml.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Xunit;
using static MyInterop4._0.Tests.Workbooks;

namespace MyInterop4._0.Tests
{
    public class AddTableTests
    {
        /// <summary>
        /// The baseline table covers A1:C2 with three columns named a, b and c. The sort fields are
        /// empty strings, so no test gets a sortState unless it sets them.
        /// </summary>
        static TableInfo Info() => new TableInfo
        {
            tableName = "T1", tabledata_ref = "A1:C2", autoFilter_Ref = "A1:C2", sortCondition_ref = "", sortState_ref = "", tableType = "worksheet",
            tableStyle_Name = "TableStyleMedium2", tableColumns_Count = 3, ColumnNameStr = "a,b,c"
        };

        /// <summary>
        /// Every string field starts as "" rather than null, because a null field makes AddTable
        /// fail, as the last test shows.
        /// </summary>
        static TableFilterInfo Filter(int column) => new TableFilterInfo
        {
            filterColumn_ColId = column, Filter_Val = "", CellColorFilter_dxfId = "", fontColorFilter_dxfId = "", iconSet = "", customFilter_Optr = "",
            customFilter_Val = "", customFilter_Val2 = "", DynamicFilter_val = "", DynamicFilterMaxVal = "", FilterType = ""
        };

        /// <summary>
        /// Each comma list holds one entry per column, in column order. ",,sum" puts "sum" on the
        /// third column only, and "Total,," puts "Total" on the first column only.
        /// </summary>
        static TableColInfo Columns() => new TableColInfo
        {
            dataCellStyle = ",,", dataDxfId = ",,", totalsRowDxfId = ",,", totalsRowFunction = ",,sum", totalsRowCellStyle = ",,", headerRowCellStyle = ",,", totalsRowLabel = "Total,,"
        };

        /// <summary>Adds the table to a new workbook's first sheet under rId2 and reads back the table part.</summary>
        static (bool added, XElement table, string path) Add(TableInfo info, params TableFilterInfo[] filters)
        {
            string path = New("Sheet1");
            // Table count 1, column info count 1, the rId2 ids and filters.Length as the filter
            // count are passed together, so the count always matches the array.
            bool added = Lib.AddTable(path, info, 1, Columns(), 1, "rId2", "rId2", "rId2", filters, filters.Length);
            // The file is reopened read-only. When AddTable returned false, the table element is
            // null, so only tests that expect success read it.
            using (var doc = SpreadsheetDocument.Open(path, false))
                return (added, added ? Xml(Sheet(doc, "Sheet1").TableDefinitionParts.Single()) : null, path);
        }

        [Fact]
        public void AddTable_WritesColumnsFilterSortAndTableParts()
        {
            TableInfo info = Info();
            // Setting sortState_ref is what brings a sortState element into the table; the
            // baseline leaves it empty.
            info.sortState_ref = "A2:C2";
            info.sortCondition_ref = "B2:B2";
            info.sortBy = "value";
            TableFilterInfo filter = Filter(1);
            // The filter sits on column 1 (the second column) and keeps the value "11". Both show
            // up on filterColumn below.
            filter.Filter_Val = "11";

            var (added, table, path) = Add(info, filter);

            Assert.True(added);
            // The table's children must appear in this schema order: autoFilter, then sortState,
            // then tableColumns, then tableStyleInfo.
            Assert.Equal(new[] { "autoFilter", "sortState", "tableColumns", "tableStyleInfo" }, table.Elements().Select(e => e.Name.LocalName));
            Assert.Equal(new[] { "a", "b", "c" }, table.Descendants(X + "tableColumn").Select(c => (string)c.Attribute("name")));
            // Worked through Columns(): the entry before the first comma of "Total,," lands on the
            // first column, and the entry after the last comma of ",,sum" lands on the last
            // column.
            Assert.Equal("Total", (string)table.Descendants(X + "tableColumn").First().Attribute("totalsRowLabel"));
            Assert.Equal("sum", (string)table.Descendants(X + "tableColumn").Last().Attribute("totalsRowFunction"));
            // autoFilter must be written before sortState, as the element-order assertion above
            // already requires.
            XElement column = table.Element(X + "autoFilter").Element(X + "filterColumn");
            Assert.Equal("1", (string)column.Attribute("colId"));
            Assert.Equal("11", (string)column.Element(X + "filters").Element(X + "filter").Attribute("val"));
            Assert.Equal("B2:B2", (string)table.Element(X + "sortState").Element(X + "sortCondition").Attribute("ref"));
            using (var doc = SpreadsheetDocument.Open(path, false))
            {
                WorksheetPart ws = Sheet(doc, "Sheet1");
                Assert.IsType<TableDefinitionPart>(ws.GetPartById("rId2"));
                Assert.Equal("rId2", ws.Worksheet.GetFirstChild<TableParts>().Elements<TablePart>().Single().Id.Value);
            }
        }

        [Fact]
        public void SecondTable_ReplacesTheSheetsTablePartsBeforeItsExtLst()
        {
            // The first table goes in under rId2. The sheet then gets an extLst appended, so the
            // second call has to place its tableParts ahead of it.
            var (_, _, path) = Add(Info());
            using (var doc = SpreadsheetDocument.Open(path, true))
                Sheet(doc, "Sheet1").Worksheet.Append(new WorksheetExtensionList());
            TableInfo info = Info();
            info.tableName = "T2";

            // Count 2 and the id list "rId2,rId3" describe the sheet's full set of table parts.
            // The assertion below expects exactly these two ids in this order.
            Assert.True(Lib.AddTable(path, info, 2, Columns(), 2, "rId3", "rId3", "rId2,rId3", new TableFilterInfo[0], 0));

            using (var doc = SpreadsheetDocument.Open(path, false))
            {
                XElement tableParts = Assert.Single(Xml(Sheet(doc, "Sheet1")).Elements(X + "tableParts"));
                // There is a single tableParts element, so the earlier one was replaced rather
                // than a second one being added.
                Assert.Equal(new[] { "rId2", "rId3" }, tableParts.Elements().Select(p => (string)p.Attribute(R + "id")));
                // tableParts must come directly before extLst, which is the last element a
                // worksheet can have.
                Assert.Equal(X + "extLst", ((XElement)tableParts.NextNode).Name);
            }
        }

        [Fact]
        public void ColourFilter_WritesTheCellOrFontDxfId()
        {
            TableFilterInfo cell = Filter(0);
            // With ColorFilter_CellVal true, the cell dxfId "3" is used and no cellColor attribute
            // is written.
            cell.ColorFilter_CellVal = true;
            cell.CellColorFilter_dxfId = "3";
            TableFilterInfo font = Filter(1);
            // With ColorFilter_CellVal false, the font dxfId "4" is used and cellColor="0" is
            // written.
            font.ColorFilter_CellVal = false;
            font.fontColorFilter_dxfId = "4";

            var columns = Add(Info(), cell, font).table.Descendants(X + "colorFilter").ToList();

            Assert.Equal(new[] { "3", "4" }, columns.Select(c => (string)c.Attribute("dxfId")));
            Assert.Null(columns[0].Attribute("cellColor"));
            Assert.Equal("0", (string)columns[1].Attribute("cellColor"));
        }

        [Fact]
        public void BottomFilter_WritesTopZero()
        {
            TableFilterInfo bottom = Filter(0);
            bottom.Top10_Val = 5;
            bottom.Top10_FilterVal = 12;
            // Top10_top false is written as top="0". Top10_Val 5 is written as val, while
            // Top10_FilterVal is not checked here.
            bottom.Top10_top = false;

            XElement top10 = Add(Info(), bottom).table.Descendants(X + "top10").Single();

            Assert.Equal("0", (string)top10.Attribute("top"));
            Assert.Equal("5", (string)top10.Attribute("val"));
        }

        /// <summary>
        /// Each case changes descending and dxfId independently of the other. ("value", 0, true)
        /// expects descending="1" and no dxfId, while ("cellColor", 2, false) expects dxfId="2" and
        /// no descending.
        /// </summary>
        [Theory]
        [InlineData("value", 0, true)]
        [InlineData("cellColor", 2, false)]
        public void Sort_WritesDescendingAndDxfIdEachOnItsOwn(string sortBy, int dxfId, bool descending)
        {
            TableInfo info = Info();
            info.sortState_ref = "A2:C2";
            info.sortCondition_ref = "A2:A2";
            info.sortBy = sortBy;
            info.sortCondition_dxfId = dxfId;
            info.sort_Desending = descending;

            XElement condition = Add(info).table.Descendants(X + "sortCondition").Single();

            Assert.Equal(descending ? "1" : null, (string)condition.Attribute("descending"));
            // A dxfId of 0 writes no attribute at all, so 0 cannot be told apart from an unset
            // value.
            Assert.Equal(dxfId != 0 ? dxfId.ToString() : null, (string)condition.Attribute("dxfId"));
        }

        [Fact]
        public void DynamicFilter_ReadsFractionalValues()
        {
            TableFilterInfo above = Filter(2);
            above.FilterType = "aboveAverage";
            // aboveAverage gets a non-integer value, so it must be read as a fraction and not
            // truncated: 3.5 has to come back as "3.5".
            above.DynamicFilter_val = "3.5";

            var (added, table, _) = Add(Info(), above);

            Assert.True(added);
            XElement dynamic = table.Descendants(X + "dynamicFilter").Single();
            Assert.Equal("aboveAverage", (string)dynamic.Attribute("type"));
            Assert.Equal("3.5", (string)dynamic.Attribute("val"));
        }

        [Fact]
        public void NullStringField_ReturnsFalseAndLeavesTheFileAsItWas()
        {
            TableFilterInfo filter = Filter(0);
            // A single null string field is enough to make the whole call fail.
            filter.Filter_Val = null;

            var (added, _, path) = Add(Info(), filter);

            Assert.False(added);
            // The file is compared with a freshly made one-sheet workbook, so this passes only if
            // AddTable wrote nothing and two New("Sheet1") snapshots are equal.
            Assert.Equal(Snapshot(New("Sheet1")), Snapshot(path));
        }
    }
}
