/*
 * Declares the COM interface, fixed by its Guid, through which unmanaged callers edit an existing
 * spreadsheet file using caller-prepared XML strings and arrays of structs. Each array parameter
 * carries a SizeParamIndex that names the int count right after it, and the marshaller uses that
 * count to size the managed array. The shown implementations of CreatePivotTable, CreateOLE,
 * createBackgroundImg, CreateSparklines, CreateEquations and CreateEquationsWithObject keep the
 * file's bytes before opening it. On an exception they write those bytes back and rethrow, so a
 * caller sees either the whole edit or an unchanged file.
 */
using System;
using System.Runtime.InteropServices;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml.Packaging;

namespace MyInterop4._0
{
    /// <summary>
    /// COM clients find the interface by this Guid, so changing it or reordering members breaks
    /// clients built against the current layout.
    /// </summary>
    [Guid("f8257775-e29a-41c1-aa51-5c6407a0f28e")]
    public interface IMyDotNetInterface4
    {
        /// <summary>
        /// SizeParamIndex 9 is FilterArrayLen, the parameter right after the array; counting from
        /// zero, sourceFilePath is 0 and array is 8.
        /// </summary>
        bool AddTable(string sourceFilePath, TableInfo tabinfo, int id, TableColInfo obj_TableColInfo, int tablePartcount, string relsId, string compareRelsId, string Rids, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 9)] TableFilterInfo[] array, int FilterArrayLen);

        /// <summary>
        /// Each of the first arrayLengt entries becomes one sparkline group in the sheet's single
        /// sparkline extension, whose Uri and x14 namespace come from the first entry. Type strings
        /// other than "line", "column" or "stacked" leave the group's type unset.
        /// </summary>
        void CreateSparklines(string filePath, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] sparkLineInfo[] array, int arrayLengt, string FinalSheetName);
        /// <summary>
        /// Use this for a sheet with no drawing: it adds a new drawing part under DrawingRels and a
        /// drawing element that points to it.
        /// </summary>
        void CreateEquations(string filePath, string DrawingTags, string DrawingRels, string FinalSheetName);
        /// <summary>
        /// Use this when DrawingRels already names a drawing part of the sheet: that part's XML is
        /// overwritten in place and no new part is added.
        /// </summary>
        void CreateEquationsWithObject(string filePath, string DrawingTags, string DrawingRels, string FinalSheetName);

        /// <summary>
        /// Every SizeParamIndex here (4, 6, 8, 14, 16, 18, 20) counts from zero and names the
        /// length parameter that directly follows its array.
        /// </summary>
        void CreateExcelSlicer(string destinationFilePath, string Workbooktags, string FinalSheetName, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)] TableDefInfoArray[] Tablearray, int TablearrayLength, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 6)] SlicerCacheInfoArray[] SlicerCacheArray, int SlicerCacheArraylength, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 8)] SlicerInfoArray[] SlicerArray, int SlicerArraylength, string DrawingId, string DrawingTags, int tablePartcount, string Rids, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 14)] PivotTableDefInfoArray[] PivotTableDefArray, int PivotTablearrayLength, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 16)] PivotTableCachearray[] PivotTableCacheMainarray, int PivotTableCachearrayLength, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 18)] PivotTableRecordArray[] PivotTableRecordMainArray, int PivotTableRecordarrayLength, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 20)] TimelineCacheArray[] TimelineCacheMainArray, int TimelineCacheLength, string TimelineTag, string TimelineID, string TimelineRefSheetID);

        /// <summary>
        /// SizeParamIndex 2 is arrayLength, so the marshaller passes that many table definitions.
        /// </summary>
        void CreateExcelTable(string sourceFilePath, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] SimpleTableDefInfoArray[] array, int arrayLength, string FinalSheetName, int tablePartcount, string Rids);

        /// <summary>
        /// Array counts sit at indexes 4, 6, 8, 10 and 17, each right after its array; the last
        /// array comes after the timeline and drawing strings.
        /// </summary>
        void CreateExcelTimeline(string sourceFilePath, string Workbooktags, string FinalSheetName, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)] PivotTableDefInfoArray[] PivotTableDefArray, int PivotTablearrayLength, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 6)] PivotTableCachearray[] PivotTableCacheMainarray, int PivotTableCachearrayLength, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 8)] PivotTableRecordArray[] PivotTableRecordMainArray, int PivotTableRecordarrayLength, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 10)] TimelineCacheArray[] TimelineCacheMainArray, int TimelineCacheLength, string TimelineTag, string TimelineID, string DrawingId, string DrawingTags, string TimelineRefSheetID, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 17)] TableDefInfoArray[] Tablearray, int TablearrayLength, int tablePartcount, string Rids);

        /// <summary>
        /// Ten arrays each carry a SizeParamIndex for the length right after them, from 6 through
        /// 29. commentSize, the last parameter, has no array of its own.
        /// </summary>
        void CreateExcelChart(string sourceFilePath, string Workbooktagss, string FinalSheetName, string drawingtags, string drawingRid, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 6)] VecChartInfoo[] VecChartInfooArray, int vecChartInfooLen, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 8)] VecDataXmlInfoo[] VecDataXmlInfoArray, int vecDataXmlInfoLen, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 10)] vecDataXmlRelsImageInfo[] vecDataXmlRelsImageIfoArray, int vecDataImgLen, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 12)] vecSimpleImageInfo[] vecSimpleImageInfoArray, int vecSimImageLen, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 14)] vecVmlDrawingXmlTagInfo[] vecVmlDrawingXmlTagInfoArray, int vmlDrawXmlTagArraySize, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 16)] vecVmlDrawingXmlRelsImgInfo[] vmlDrawingXmlRelsImageInfoArray, int vmlDrawXmlRelsImageArraySize, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 18)] ExternalLinkInfo[] ExternalLinkInfoArray, int ExternalLinkArraySize, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 20)] vecOLEObjectInfo[] vecOLEObjectInfoArray, int OLEObjectInfoSize, string sheetOleTag, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 23)] vecFormControlTag[] vecFormControlTagArray, int vecFormControlTagSize, string formcontroltag, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 26)] vecDrawingHyperlinkInfo[] vecDrawingHyperlinkInfoArray, int vecDrawingHyperlinkInfoLen, string calculationCTag, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 29)] chartImg[] VecchartImgArray, int lenchartImg, int commentSize);

        /// <summary>
        /// Each array's SizeParamIndex points at the count right after it (2, 4, 6 and 11), here
        /// and on the implementing method alike.
        /// </summary>
        void CreatePivotTable(string sheetName, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] PivotTableDefInfoArray[] PivotTableDefArray, int PivotTablearrayLength, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)] PivotTableCachearray[] PivotTableCacheMainarray, int PivotTableCachearrayLength, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 6)] PivotTableRecordArray[] PivotTableRecordMainArray, int PivotTableRecordarrayLength, string sourcepath, string Workbooktagss, string connectionTag, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 11)] workBookCacheIdRidInfo[] workBookCacheIdRidInfoArray, int SizeworkBookCacheIdRidInfo);

        /// <summary>
        /// SizeParamIndex 4 is vecOLEObjectInfoLen, the parameter right after the OLE array.
        /// </summary>
        void CreateOLE(string sheetName, string sourceFilePath, string Workbooktags, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)] vecOLEObjectInfo[] vecOLEObjectInfoArray, int vecOLEObjectInfoLen, string image, string file);

        /// <summary>
        /// BackgroundImag is a file path that is opened only after the sheet XML has been
        /// rewritten. If the file is missing, opening it throws, and the workbook is restored to
        /// its earlier bytes.
        /// </summary>
        void createBackgroundImg(string sourcefile, string sheetName, string sheetPartBackgroundImageTag, string sheetBackgroundImageRid, string BackgroundImag, string sheetPartBackgroundImageTag1);
    }
}
