/*
 * Opens an existing spreadsheet package for editing and adds one table definition part to the
 * worksheet that the workbook reaches through relationship id "rId1". The table is built from
 * three inputs: the caller's TableInfo, per-column comma-separated lists in TableColInfo, and an
 * array of per-column filter descriptions. Elements are appended in the order the table schema
 * requires (autoFilter, optional sortState, tableColumns, tableStyleInfo), and the finished table
 * becomes the new part's root. The sheet's tableParts list is rebuilt only when the two
 * relationship ids passed in are equal. Every text option is matched exactly and case-sensitively
 * against fixed names, and a name that matches none leaves that attribute unwritten.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Globalization;
using System.IO;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace MyInterop4._0
{
        [ClassInterface(ClassInterfaceType.None)]
        [Guid("f8257707-e19a-42c1-ae51-5c6407a5f22a")]
        public partial class MyDotNetClass4:IMyDotNetInterface4
        {
            /// <summary>
            /// Adds one table definition to the sheet whose relationship id is "rId1" and returns
            /// true only if every step, including both saves, completes. Any exception puts the file
            /// back as it was and is reported as false, so the caller sees no detail about which
            /// input was rejected.
            /// </summary>
            public bool AddTable(string sourceFilePath, TableInfo tabinfo, int id, 
                                TableColInfo obj_TableColInfo, int tablePartcount, string relsId, 
                                string compareRelsId, string Rids, 
                                TableFilterInfo[] array, int FilterArrayLen)
            {
                // Stays null until the file has been read, so the catch block can tell whether
                // there is anything to put back.
                byte[] original = null;
                try
                {
                    // The whole file is held in memory before the package is opened for writing,
                    // so any later failure can restore these exact bytes. A file that cannot be
                    // read fails here, before anything is changed.
                    original = File.ReadAllBytes(sourceFilePath);
                    // Leaving this block disposes the package, which closes the file. On an
                    // exception the disposal runs before the catch block, so the file is free
                    // again when the rollback rewrites it.
                    using (SpreadsheetDocument document = SpreadsheetDocument.Open(sourceFilePath, true))
                    {
                        WorkbookPart wbPart = document.WorkbookPart;

                        Sheets theSheets = wbPart.Workbook.GetFirstChild<Sheets>();

                        // Only the sheet whose relationship id is "rId1" is considered. If no
                        // sheet has it, mysheet is null, the next line throws, and the call
                        // returns false with the file restored.
                        Sheet mysheet = theSheets.Elements<Sheet>().FirstOrDefault(s => s.Id == "rId1");

                        WorksheetPart wsPart = (WorksheetPart)(wbPart.GetPartById(@mysheet.Id));

                        string reference = tabinfo.tabledata_ref;
                        string compareVal = compareRelsId;
                        // The new table part is registered under the id in compareRelsId, and that
                        // same id is what the sheet's tablePart entries must name for this table
                        // to be listed.
                        TableDefinitionPart tableDefinitionPart1 = wsPart.AddNewPart<TableDefinitionPart>(compareVal);

                        // The table id and the caller's id must agree with whatever numbering
                        // other tables in the workbook use, because nothing here checks for a
                        // duplicate.
                        uint tableid = (uint)id;
                        // Name and DisplayName both take tableName, and no totals row is shown.
                        Table table = new Table() { Id = tableid,  Name = tabinfo.tableName, DisplayName = tabinfo.tableName, Reference = reference, TotalsRowShown = false };
                        
                        // Only "queryTable", "worksheet" and "xml" set a table type. Any other
                        // text leaves the attribute out.
                        if (tabinfo.tableType == "queryTable")
                          table.TableType = TableValues.QueryTable; 
                        if(tabinfo.tableType=="worksheet")
                          table.TableType = TableValues.Worksheet;
                        if (tabinfo.tableType == "xml")
                          table.TableType = TableValues.Xml;
                        // The autoFilter range comes from its own field and is not derived from
                        // the table reference.
                        AutoFilter autoFilter1 = new AutoFilter() { Reference = tabinfo.autoFilter_Ref };
                    
                        // The loop is bounded by FilterArrayLen, not by array.Length, so the array
                        // must hold at least that many entries. Each entry becomes one
                        // filterColumn, and an entry with several kinds of criteria filled in puts
                        // all of them under that one column. Every string field read below must be
                        // non-null, since Length on null throws. An empty string is how a caller
                        // says "not set".
                        for (int i = 0; i < FilterArrayLen; i++)
                        {
                            TableFilterInfo objtableFilterInfo = (TableFilterInfo)array[i];
                            FilterColumn filterColumn = new FilterColumn();
                            // colId is the zero-based position of the column inside the autoFilter
                            // range, so 0 is the range's first column.
                            filterColumn.ColumnId = (UInt32Value)((uint)objtableFilterInfo.filterColumn_ColId);
                            // hiddenButton is written only when true. False is the schema default.
                            if (objtableFilterInfo.hidden == true)
                                filterColumn.HiddenButton = (BooleanValue)objtableFilterInfo.hidden;
                            // A non-empty Filter_Val gives exactly one filter value under a
                            // filters element. This method never writes several values for one
                            // column.
                            if (objtableFilterInfo.Filter_Val.Length != 0)
                            {
                                Filters filters1 = new Filters();
                                Filter filter1 = new Filter() { Val = objtableFilterInfo.Filter_Val };
                                
                                filters1.Append(filter1);
                                filterColumn.Append(filters1);
                            }
                            // A colour filter is added when either dxfId string is non-empty. The
                            // string picked below must still parse as an unsigned number: an empty
                            // or non-numeric one throws, and the call returns false.
                            if (objtableFilterInfo.CellColorFilter_dxfId.Length != 0 || objtableFilterInfo.fontColorFilter_dxfId.Length != 0)
                            {
                                ColorFilter colorFilter1 = new ColorFilter();
                                // cellColor is written only as false. When the flag is true the
                                // attribute is left out, and the schema's default then reads it as
                                // a cell-colour filter.
                                if (objtableFilterInfo.ColorFilter_CellVal == false)
                                    colorFilter1.CellColor = (BooleanValue)objtableFilterInfo.ColorFilter_CellVal;
                                // A cell-colour filter takes its dxfId from CellColorFilter_dxfId,
                                // a font-colour filter (cellColor="0") from fontColorFilter_dxfId.
                                colorFilter1.FormatId = Convert.ToUInt32(objtableFilterInfo.ColorFilter_CellVal ? objtableFilterInfo.CellColorFilter_dxfId : objtableFilterInfo.fontColorFilter_dxfId);
                                filterColumn.Append(colorFilter1);
                            }
                            // iconId is always written from filtericonId. The icon set is written
                            // only when iconSet names one of the listed sets.
                            if (objtableFilterInfo.iconSet.Length != 0)
                            {
                                IconFilter iconFilter1 = new IconFilter() { IconId = (UInt32Value)((uint)objtableFilterInfo.filtericonId) };
                                if (objtableFilterInfo.iconSet == "5Arrows") iconFilter1.IconSet = IconSetValues.FiveArrows;
                                if (objtableFilterInfo.iconSet == "5ArrowsGray") iconFilter1.IconSet = IconSetValues.FiveArrowsGray;
                                if (objtableFilterInfo.iconSet == "5Quarters") iconFilter1.IconSet = IconSetValues.FiveQuarters;
                                if (objtableFilterInfo.iconSet == "5Rating") iconFilter1.IconSet = IconSetValues.FiveRating;
                                if (objtableFilterInfo.iconSet == "4Arrows") iconFilter1.IconSet = IconSetValues.FourArrows;
                                if (objtableFilterInfo.iconSet == "4ArrowsGray") iconFilter1.IconSet = IconSetValues.FourArrowsGray;
                                if (objtableFilterInfo.iconSet == "4Rating") iconFilter1.IconSet = IconSetValues.FourRating;
                                if (objtableFilterInfo.iconSet == "4RedToBlack") iconFilter1.IconSet = IconSetValues.FourRedToBlack;
                                if (objtableFilterInfo.iconSet == "4TrafficLights") iconFilter1.IconSet = IconSetValues.FourTrafficLights;
                                if (objtableFilterInfo.iconSet == "3Arrows") iconFilter1.IconSet = IconSetValues.ThreeArrows;
                                if (objtableFilterInfo.iconSet == "3ArrowsGray") iconFilter1.IconSet = IconSetValues.ThreeArrowsGray;
                                if (objtableFilterInfo.iconSet == "3Flags") iconFilter1.IconSet = IconSetValues.ThreeFlags;
                                if (objtableFilterInfo.iconSet == "3Signs") iconFilter1.IconSet = IconSetValues.ThreeSigns;
                                if (objtableFilterInfo.iconSet == "3Symbols") iconFilter1.IconSet = IconSetValues.ThreeSymbols;
                                if (objtableFilterInfo.iconSet == "3Symbols2") iconFilter1.IconSet = IconSetValues.ThreeSymbols2;
                                if (objtableFilterInfo.iconSet == "3TrafficLights1") iconFilter1.IconSet = IconSetValues.ThreeTrafficLights1;
                                if (objtableFilterInfo.iconSet == "3TrafficLights2") iconFilter1.IconSet = IconSetValues.ThreeTrafficLights2;
                                filterColumn.Append(iconFilter1);
                            }
                            // The outer test accepts an operator or a first value, but the inner
                            // test needs a first or second value. When only an operator is given,
                            // the customFilters element is built and never appended, so the column
                            // gets no custom filter.
                            if (objtableFilterInfo.customFilter_Optr.Length != 0 || objtableFilterInfo.customFilter_Val.Length != 0)
                            {
                                CustomFilters customFilters1 = new CustomFilters();
                                // and is written only when true. Without it the two conditions are
                                // combined with or, the schema default.
                                if (objtableFilterInfo.customFilters_AndOptr == true) customFilters1.And = (BooleanValue)objtableFilterInfo.customFilters_AndOptr;
                                if (objtableFilterInfo.customFilter_Val2.Length != 0 || objtableFilterInfo.customFilter_Val.Length != 0)
                                {
                                    CustomFilter customFilter1 = new CustomFilter();
                                    // An operator name outside these six leaves the operator
                                    // unwritten, which the schema treats as equal.
                                    if (objtableFilterInfo.customFilter_Optr == "equal") customFilter1.Operator = FilterOperatorValues.Equal;
                                    if (objtableFilterInfo.customFilter_Optr == "greaterThan") customFilter1.Operator = FilterOperatorValues.GreaterThan;
                                    if (objtableFilterInfo.customFilter_Optr == "greaterThanOrEqual") customFilter1.Operator = FilterOperatorValues.GreaterThanOrEqual;
                                    if (objtableFilterInfo.customFilter_Optr == "lessThan") customFilter1.Operator = FilterOperatorValues.LessThan;
                                    if (objtableFilterInfo.customFilter_Optr == "lessThanOrEqual") customFilter1.Operator = FilterOperatorValues.LessThanOrEqual;
                                    if (objtableFilterInfo.customFilter_Optr == "notEqual") customFilter1.Operator = FilterOperatorValues.NotEqual;
                                    // The first value is optional here, so a filter made only
                                    // because Val2 is set can have an operator and no value.
                                    if (objtableFilterInfo.customFilter_Val.Length != 0) customFilter1.Val = (StringValue)objtableFilterInfo.customFilter_Val;
                                    customFilters1.Append(customFilter1);
                                    // A second condition is added only when Val2 is non-empty, and
                                    // it takes its operator from customFilter_Optr2 with the same
                                    // mapping as the first.
                                    if (objtableFilterInfo.customFilter_Val2.Length != 0)
                                    {
                                        CustomFilter customFilter2 = new CustomFilter();
                                        if (objtableFilterInfo.customFilter_Optr2 == "equal") customFilter2.Operator = FilterOperatorValues.Equal;
                                        if (objtableFilterInfo.customFilter_Optr2 == "greaterThan") customFilter2.Operator = FilterOperatorValues.GreaterThan;
                                        if (objtableFilterInfo.customFilter_Optr2 == "greaterThanOrEqual") customFilter2.Operator = FilterOperatorValues.GreaterThanOrEqual;
                                        if (objtableFilterInfo.customFilter_Optr2 == "lessThan") customFilter2.Operator = FilterOperatorValues.LessThan;
                                        if (objtableFilterInfo.customFilter_Optr2 == "lessThanOrEqual") customFilter2.Operator = FilterOperatorValues.LessThanOrEqual;
                                        if (objtableFilterInfo.customFilter_Optr2 == "notEqual") customFilter2.Operator = FilterOperatorValues.NotEqual;
                                        customFilter2.Val = (StringValue)objtableFilterInfo.customFilter_Val2;
                                        customFilters1.Append(customFilter2);
                                    }
                                    filterColumn.Append(customFilters1);
                                }
                            }
                            // Top10 is emitted only for a non-zero filter value. Val and Percent
                            // are each written only when non-zero or true; Top is always written,
                            // since the schema's default is top="1" and a bottom filter needs "0".
                            if (objtableFilterInfo.Top10_FilterVal != 0)
                            {
                                Top10 top101 = new Top10();
                                // Values are cast from whatever numeric type the fields hold to
                                // double. For example, Top10_Val 10 with ispercentOrnum true
                                // writes val="10" percent="1".
                                if (objtableFilterInfo.Top10_Val != 0) top101.Val = (DoubleValue)(double)(objtableFilterInfo.Top10_Val);
                                if (objtableFilterInfo.Top10_FilterVal != 0) top101.FilterValue = (DoubleValue)(double)(objtableFilterInfo.Top10_FilterVal);
                                top101.Top = (BooleanValue)objtableFilterInfo.Top10_top;
                                if (objtableFilterInfo.ispercentOrnum == true) top101.Percent = (BooleanValue)objtableFilterInfo.ispercentOrnum;
                                filterColumn.Append(top101);
                            }
                            // A dynamic filter is added when a type or either bound is given. A
                            // type name that matches nothing still produces the element, only
                            // without a type.
                            if(objtableFilterInfo.DynamicFilter_val.Length!=0 || objtableFilterInfo.DynamicFilterMaxVal.Length!=0 
                                || objtableFilterInfo.FilterType.Length!=0)
                            {
                                DynamicFilter DynamicFilter1 = new DynamicFilter();
                                if (objtableFilterInfo.FilterType== "aboveAverage") DynamicFilter1.Type = DynamicFilterValues.AboveAverage;
                                // Month filters arrive as "M1" through "M12" in calendar order, so
                                // "M4" maps to April and "M12" to December.
                                if (objtableFilterInfo.FilterType=="M4") DynamicFilter1.Type = DynamicFilterValues.April;
                                if (objtableFilterInfo.FilterType=="M8") DynamicFilter1.Type = DynamicFilterValues.August;
                                if (objtableFilterInfo.FilterType == "belowAverage") DynamicFilter1.Type = DynamicFilterValues.BelowAverage;
                                if (objtableFilterInfo.FilterType == "M12") DynamicFilter1.Type = DynamicFilterValues.December;
                                if (objtableFilterInfo.FilterType == "M2") DynamicFilter1.Type = DynamicFilterValues.February;
                                if (objtableFilterInfo.FilterType == "M1") DynamicFilter1.Type = DynamicFilterValues.January;
                                if (objtableFilterInfo.FilterType == "M7") DynamicFilter1.Type = DynamicFilterValues.July;
                                if (objtableFilterInfo.FilterType == "M6") DynamicFilter1.Type = DynamicFilterValues.June;
                                if (objtableFilterInfo.FilterType == "lastMonth") DynamicFilter1.Type = DynamicFilterValues.LastMonth;
                                if (objtableFilterInfo.FilterType == "lastQuarter") DynamicFilter1.Type = DynamicFilterValues.LastQuarter;
                                if (objtableFilterInfo.FilterType == "lastWeek") DynamicFilter1.Type = DynamicFilterValues.LastWeek;
                                if (objtableFilterInfo.FilterType == "lastYear") DynamicFilter1.Type = DynamicFilterValues.LastYear;
                                if (objtableFilterInfo.FilterType == "M3") DynamicFilter1.Type = DynamicFilterValues.March;
                                if (objtableFilterInfo.FilterType == "M5") DynamicFilter1.Type = DynamicFilterValues.May;
                                if (objtableFilterInfo.FilterType == "nextMonth") DynamicFilter1.Type = DynamicFilterValues.NextMonth;
                                if (objtableFilterInfo.FilterType == "nextQuarter") DynamicFilter1.Type = DynamicFilterValues.NextQuarter;
                                if (objtableFilterInfo.FilterType == "nextWeek") DynamicFilter1.Type = DynamicFilterValues.NextWeek;
                                if (objtableFilterInfo.FilterType == "nextYear") DynamicFilter1.Type = DynamicFilterValues.NextYear;
                                if (objtableFilterInfo.FilterType == "M11") DynamicFilter1.Type = DynamicFilterValues.November;
                                // The text "null" selects the schema's null dynamic-filter type.
                                // It is not a missing value.
                                if (objtableFilterInfo.FilterType == "null") DynamicFilter1.Type = DynamicFilterValues.Null;
                                if (objtableFilterInfo.FilterType == "M10") DynamicFilter1.Type = DynamicFilterValues.October;
                                if (objtableFilterInfo.FilterType == "Q1") DynamicFilter1.Type = DynamicFilterValues.Quarter1;
                                if (objtableFilterInfo.FilterType == "Q2") DynamicFilter1.Type = DynamicFilterValues.Quarter2;
                                if (objtableFilterInfo.FilterType == "Q3") DynamicFilter1.Type = DynamicFilterValues.Quarter3;
                                if (objtableFilterInfo.FilterType == "Q4") DynamicFilter1.Type = DynamicFilterValues.Quarter4;
                                if (objtableFilterInfo.FilterType == "M9") DynamicFilter1.Type = DynamicFilterValues.September;
                                if (objtableFilterInfo.FilterType == "thisMonth") DynamicFilter1.Type = DynamicFilterValues.ThisMonth;
                                if (objtableFilterInfo.FilterType == "thisQuarter") DynamicFilter1.Type = DynamicFilterValues.ThisQuarter;
                                if (objtableFilterInfo.FilterType == "thisWeek") DynamicFilter1.Type = DynamicFilterValues.ThisWeek;
                                if (objtableFilterInfo.FilterType == "thisYear") DynamicFilter1.Type = DynamicFilterValues.ThisYear;
                                if (objtableFilterInfo.FilterType == "today") DynamicFilter1.Type = DynamicFilterValues.Today;
                                if (objtableFilterInfo.FilterType == "tomorrow") DynamicFilter1.Type = DynamicFilterValues.Tomorrow;
                                if (objtableFilterInfo.FilterType == "yearToDate") DynamicFilter1.Type = DynamicFilterValues.YearToDate;
                                if (objtableFilterInfo.FilterType == "yesterday") DynamicFilter1.Type = DynamicFilterValues.Yesterday;
                                // Both values are doubles, read culture-invariantly, so "3.5"
                                // gives val="3.5".
                                if (objtableFilterInfo.DynamicFilter_val.Length != 0) DynamicFilter1.Val = (DoubleValue)Convert.ToDouble(objtableFilterInfo.DynamicFilter_val, CultureInfo.InvariantCulture);
                                // A bound that is not a number in invariant format, such as "3,5",
                                // throws FormatException, and the whole call returns false.
                                if (objtableFilterInfo.DynamicFilterMaxVal.Length != 0) DynamicFilter1.MaxVal = (DoubleValue)Convert.ToDouble(objtableFilterInfo.DynamicFilterMaxVal, CultureInfo.InvariantCulture);

                                filterColumn.Append(DynamicFilter1);
                            }
                        
                            autoFilter1.Append(filterColumn);
                        }
                        // The autoFilter is appended even when FilterArrayLen is 0, giving a bare
                        // range with no filter columns. It must come before sortState and
                        // tableColumns to keep the schema order.
                        table.Append(autoFilter1);


                        // The whole sort block is gated on sortCondition_ref, while the sortState
                        // range is read from sortState_ref. Both have to be filled in together to
                        // get a complete sort.
                        if (tabinfo.sortCondition_ref.Length != 0)
                        {
                            SortState sortState1 = new SortState() { Reference = (StringValue)tabinfo.sortState_ref };
                            SortCondition sortCondition1 = new SortCondition();
                            // sortBy is written only for these four names. Any other text leaves
                            // it out, which the schema reads as a value sort.
                            if (tabinfo.sortBy=="cellColor") sortCondition1.SortBy = SortByValues.CellColor;
                            if (tabinfo.sortBy=="fontColor") sortCondition1.SortBy = SortByValues.FontColor;
                            if (tabinfo.sortBy=="icon") sortCondition1.SortBy = SortByValues.Icon;
                            if (tabinfo.sortBy=="value") sortCondition1.SortBy = SortByValues.Value;
                            sortCondition1.Reference = (StringValue)tabinfo.sortCondition_ref;
                            // Descending is written whenever the flag is true, and the dxfId of a
                            // colour sort whenever sortCondition_dxfId is non-zero.
                            if (tabinfo.sortCondition_dxfId != 0)
                                sortCondition1.FormatId = (uint)tabinfo.sortCondition_dxfId;
                            if (tabinfo.sort_Desending == true) sortCondition1.Descending = (BooleanValue)tabinfo.sort_Desending;
                            sortState1.Append(sortCondition1);
                            table.Append(sortState1);
                        }

                        // The column count is taken as given from tableColumns_Count. The loop
                        // below writes one column per name, and nothing checks that the two
                        // numbers agree.
                        TableColumns tableColumns1 = new TableColumns() { Count = (uint)tabinfo.tableColumns_Count };
                        uint colId = 0; string externalName="";
                        string dataCellStylestr = "", totalsRowLabelstr = ""; string headerRowCellStylestr="";
                        string totalsRowCellstyle = ""; string totalsRowFunction = ""; string dataCellDxfidstr = "";
                        string totalsRowDxfidstr = "";
                        // length is the shared index into every split list below. It rises once
                        // per column, in step with j.
                        int length = 0;


                        // Each per-column setting arrives as one comma-separated string, split in
                        // the same order as the column names. Every list must have at least as
                        // many entries as ColumnNameStr has names, or ElementAt throws and the
                        // call returns false. A name or style that itself contains a comma cannot
                        // be passed this way.
                        List<string> collection_totalsRowFunction = obj_TableColInfo.totalsRowFunction.Split(',').ToList<string>();
                        List<string> collection_externalName = tabinfo.ColumnNameStr.Split(',').ToList<string>();
                        List<string> collection_dataCellStyle = obj_TableColInfo.dataCellStyle.Split(',').ToList<string>();
                        List<string> collection_totalsRowLabel = obj_TableColInfo.totalsRowLabel.Split(',').ToList<string>();
                        List<string> collection_totalsRowCellStyle = obj_TableColInfo.totalsRowCellStyle.Split(',').ToList<string>();
                        List<string> collection_headerRowCellStyle = obj_TableColInfo.headerRowCellStyle.Split(',').ToList<string>();
                        List<string> dataDxfId = obj_TableColInfo.dataDxfId.Split(',').ToList<string>();
                        List<string> totalsRowDxfData = obj_TableColInfo.totalsRowDxfId.Split(',').ToList<string>();

                        // One column is made per name. For example, "Region,Sales" yields columns
                        // with ids 1 and 2, and a dataCellStyle of "," gives two empty entries, so
                        // neither column gets a style.
                        for (int j = 0; j < collection_externalName.Count(); j++)
                        {
                            // colId is incremented before use, so column ids start at 1 and always
                            // equal length + 1.
                            colId++; 
                            externalName = collection_externalName.ElementAt<string>(length);
                            TableColumn tableColumn1 = new TableColumn() { Id = (UInt32Value)(colId), Name = (StringValue)(externalName) };

                            dataCellStylestr = collection_dataCellStyle.ElementAt<string>(length);
                            if (dataCellStylestr.Length != 0)
                                tableColumn1.DataCellStyle = (StringValue)dataCellStylestr;

                            // An unmatched or empty function name leaves totalsRowFunction
                            // unwritten, which the schema treats as none.
                            totalsRowFunction = collection_totalsRowFunction.ElementAt<string>(length);
                            if (totalsRowFunction == "average") tableColumn1.TotalsRowFunction = TotalsRowFunctionValues.Average;
                            if (totalsRowFunction == "count") tableColumn1.TotalsRowFunction = TotalsRowFunctionValues.Count;
                            if (totalsRowFunction == "countnumbers") tableColumn1.TotalsRowFunction = TotalsRowFunctionValues.CountNumbers;
                            if (totalsRowFunction == "custom") tableColumn1.TotalsRowFunction = TotalsRowFunctionValues.Custom;
                            if (totalsRowFunction == "max") tableColumn1.TotalsRowFunction = TotalsRowFunctionValues.Maximum;
                            if (totalsRowFunction == "min") tableColumn1.TotalsRowFunction = TotalsRowFunctionValues.Minimum;
                            if (totalsRowFunction == "none") tableColumn1.TotalsRowFunction = TotalsRowFunctionValues.None;
                            if (totalsRowFunction == "stdDev") tableColumn1.TotalsRowFunction = TotalsRowFunctionValues.StandardDeviation;
                            if (totalsRowFunction == "sum") tableColumn1.TotalsRowFunction = TotalsRowFunctionValues.Sum;
                            if (totalsRowFunction == "var") tableColumn1.TotalsRowFunction = TotalsRowFunctionValues.Variance;

                            totalsRowLabelstr = collection_totalsRowLabel.ElementAt<string>(length);
                            if (totalsRowLabelstr.Length != 0)
                                tableColumn1.TotalsRowLabel = (StringValue)totalsRowLabelstr;
                        
                            totalsRowCellstyle = collection_totalsRowCellStyle.ElementAt<string>(length);
                            if (totalsRowCellstyle.Length != 0) tableColumn1.TotalsRowCellStyle = (StringValue)totalsRowCellstyle;

                            headerRowCellStylestr = collection_headerRowCellStyle.ElementAt<string>(length);
                            if (headerRowCellStylestr.Length != 0) tableColumn1.HeaderRowCellStyle = (StringValue)headerRowCellStylestr;
                        
                            dataCellDxfidstr = dataDxfId.ElementAt<string>(length);
                            // A non-empty dxf id must be a plain unsigned number. "3" works, while
                            // "x" or "-1" throws and rolls the file back.
                            if (dataCellDxfidstr.Length != 0) tableColumn1.DataFormatId = Convert.ToUInt32(dataCellDxfidstr);
                            totalsRowDxfidstr = totalsRowDxfData.ElementAt<string>(length);
                            if (totalsRowDxfidstr.Length != 0) tableColumn1.TotalsRowDifferentialFormattingId = Convert.ToUInt32(totalsRowDxfidstr);
                         
                            length++;
                            


                            // Columns are appended in the same order as the names, so their ids
                            // stay ascending.
                            tableColumns1.Append(tableColumn1);

                        }



                            // The style name and the four stripe and highlight flags are copied
                            // unchanged from tabinfo.
                            TableStyleInfo tableStyleInfo1 = new TableStyleInfo() { Name = tabinfo.tableStyle_Name, ShowColumnStripes = tabinfo.showColumnStripes,
                            ShowRowStripes = tabinfo.showRowStripes, ShowFirstColumn = tabinfo.showFirstColumn, ShowLastColumn = tabinfo.showLastColumn };

                            // tableColumns goes before tableStyleInfo because the table schema
                            // fixes that order after autoFilter and sortState.
                            table.Append(tableColumns1);
                            table.Append(tableStyleInfo1);
                            // The table becomes the root of the part created earlier. Nothing
                            // reaches the file until the saves and disposal below.
                            tableDefinitionPart1.Table = table;

                        // String.CompareTo is culture-sensitive, so the list is rebuilt only when
                        // the two ids compare equal under the current culture. When they differ,
                        // the new part exists but the sheet's tableParts is left as it was.
                        if (relsId.CompareTo(compareRelsId) == 0)
                        {
                            string string1="";
                            // The count attribute comes from tablePartcount, not from how many ids
                            // Rids holds, so the caller keeps the two consistent.
                            uint tablepartid = (uint)tablePartcount;
                            TableParts tableParts1 = new TableParts() { Count = tablepartid };
                            // Each comma-separated id becomes one tablePart in the order given.
                            // For example, "rId2,rId3" writes two entries pointing at those
                            // relationships.
                            List<string> stringList =  Rids.Split(',').ToList<string>();
                            for (int i = 0; i < stringList.Count; i++)
                            {
                                string1 = stringList.ElementAt<string>(i);
                            string Ref = string1;
                                TablePart tablePart1 = new TablePart() { Id = Ref };
                                tableParts1.Append(tablePart1);
                            }
                            // Rids lists all of the sheet's tables, so this tableParts takes the
                            // place of any the sheet already has, where the schema puts it.
                            wsPart.Worksheet.RemoveAllChildren<TableParts>();
                            wsPart.Worksheet.AddChild(tableParts1);
                        }
                        // The worksheet is saved before the workbook. Both run inside the using
                        // block, so the package is closed only after both have been written.
                        wsPart.Worksheet.Save();
                        wbPart.Workbook.Save();
                    }
                    // Reached only after disposal has finished, so true means the package was
                    // written and closed without an exception.
                    return true;
                }
                catch(Exception) {
                    // When the read at the start failed, there are no bytes to restore and the
                    // file was never opened for writing, so only false is returned.
                    if (original != null)
                        File.WriteAllBytes(sourceFilePath, original);
                    return false;
                }
            }

        }
}
