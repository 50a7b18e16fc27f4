/*
 * Groups plain data holders: every type here is a struct of public fields with no constructors or
 * methods, so a new instance starts with null strings, zero numbers and false flags. Most types
 * pair a text value with an identifier string such as Rid or imageRid, while TableInfo and
 * sparkLineInfo carry many scalar settings. As value types they are copied on assignment, on being
 * passed to a method and on being read through a list indexer, so a field changed on such a copy
 * leaves the stored element unchanged until the whole struct is written back.
 */
namespace MyInterop4._0
{
    /// <summary>
    /// Holds three string pairs, each tag-like field sitting next to a matching field ending in
    /// Rid.
    /// </summary>
    public struct WorkBookIemMetaDataInfo
    {
        public string metadatatag;
        public string itemTag;
        public string metadatatagRid;
        public string itemTagRid;
        public string externalLink;
        public string externalLinkRid;

    }
    /// <summary>
    /// Numeric fields default to 0 and bools to false, so an unset filterColumn_ColId or
    /// tableColumns_Count cannot be told apart from a real 0.
    /// </summary>
    public struct TableInfo
    {
        public int sheetNom;
        public string DestSheet;
        public string tableName;
        public string tabledata_ref;
        public string SheetName;
        public string autoFilter_Ref;
        public string calculatedColumnFormula;
        public string totalsRowFormula;
        public string tableStyle_Name;
        public string sortState_ref;
        public string sortCondition_ref;
        public string sortBy;
        public int filterColumn_ColId;
        public int customFilters_AndOptr;
        public int customFilter_Val;
        public string customFilter_Optr;
        /// <summary>
        /// Filter_Val, Top10_Val, DynamicFilter_val and Top10_FilterVal are single-precision floats
        /// with about seven significant digits, so 16777217 stored here reads back as 16777216.
        /// </summary>
        public float Filter_Val;
        public float Top10_Val;
        public float DynamicFilter_val;
        public string FilterType;
        public float Top10_FilterVal;
        public int Top10_top;
        public int ColorFilter_CellVal;
        public int ColorFilter_dxfId;
        public int tableColumns_Count;
        public bool showColumnStripes;
        public bool showRowStripes;
        public bool showLastColumn;
        public bool showFirstColumn;
        public int sortCondition_dxfId;
        public bool sort_Desending;
        public string Columns1;
        public string ColumnNameStr;
        public bool isTableHeadPresent;
        public string tableType;
    }

    public struct vecDataXmlRelsImageInfo
    {
        public string imageRid;
        public string image;
        public string type;
        public string file;
    }




    public struct VecDataXmlInfoo
    {
        public string dataxmlRid;
        public string dataxmltag;
        public string currentDataXmlFile;
    }


    public struct vecFormControlTag
    {
        public string formcontroltags;
        public string Rid;
    }

    public struct VecChartInfoo
    {
        public string chartTag;
        public string chartId;
        public string styletag;
        public string styleId;
        public string colortag;
        public string colorId;
        public string chartName;

    }


    public struct TimelineCacheArray
    {
        public string TimelineCacheId;
        public string TimelineCacheTags;
    }

    public struct chartImg
    {
        public string img;
        public string imgRid;
        public string type;
        public string chartName;
    }

    /// <summary>
    /// Each of the eight colours (Series, Negative, Axis, Markers, Last, High, Low, First) is
    /// stored as three parallel fields: an rgb string, an int theme and a double tint.
    /// </summary>
    public struct sparkLineInfo
    {
        public string minAxisType;
        public string maxAxisType;
        public string type;
        /// <summary>
        /// Both bounds are int, so a fractional manual minimum or maximum cannot be held.
        /// </summary>
        public int manualMin, manualMax;

        public string extXmlns;
        public string extUri;
        public string sparkLineGroups;

        public bool first, last, low, high;
        public bool negative;
        public bool displayXAxis;
        public bool markers;
        public bool ReverseDirection;

        public string colorSeriesRgb;
        public int colorSeriesTheme;
        public double colorSeriesTint;

        public string colorNegativeRgb;
        public int colorNegativeTheme;
        public double colorNegativeTint;

        public string colorAxisRgb;
        public int colorAxisTheme;
        public double colorAxisTint;

        public string colorMarkersRgb;
        public int colorMarkersTheme;
        public double colorMarkersTint;

        public string colorLastRgb;
        public int colorLastTheme;
        public double colorLastTint;

        public string colorHighRgb;
        public int colorHighTheme;
        public double colorHighTint;

        public string colorLowRgb;
        public int colorLowTheme;
        public double colorLowTint;

        public string colorFirstRgb;
        public int colorFirstTheme;
        public double colorFirstTint;

        public string SheetRef;
        public string Location;
        public string SheetName;
        public string displayEmptyCellsAs;

        /// <summary>
        /// Each b-prefixed flag matches one Rgb field above by name, and the struct only stores
        /// them without linking the two.
        /// </summary>
        public bool bcolorSeriesRgb;
        public bool bcolorNegativeRgb;
        public bool bcolorAxisRgb;
        public bool bcolorMarkersRgb;
        public bool bcolorLastRgb;
        public bool bcolorHighRgb;
        public bool bcolorLowRgb;
        public bool bcolorFirstRgb;

        public string currentSheet;

        /// <summary>
        /// Stored as a plain value and not derived from any other field.
        /// </summary>
        public int sparkLineCount;

        public bool SchemaEntry;

    }

    /// <summary>
    /// Same two-string shape as vecDrawingHyperlinkInfo and vecFormControlTag, but the types are
    /// distinct, so values must be copied field by field between them.
    /// </summary>
    public struct workBookCacheIdRidInfo
    {
        public string cacheId;
        public string Rid;
    }

    public struct vecDrawingHyperlinkInfo
    {
        public string hyperlink;
        public string Rid;
    }


    public struct vecVmlDrawingXmlRelsImgInfo
    {
        public string imageRid;
        public string image;
        public string imageType;
    }

    public struct vecVmlDrawingXmlTagInfo
    {
        public string vmlDrawingXmlTag;
        public string CurrentXml;
        public string Rid;
    }

    /// <summary>
    /// isItsADotBinFile and fileExt are set independently, and nothing here keeps them consistent.
    /// </summary>
    public struct vecOLEObjectInfo
    {
        public string FileOrLinkingObjectId;
        public string file;
        public string image;
        public string ImageOrIconId;
        public string imageType;
        public bool isItsADotBinFile;
        public string fileExt;
    }

    /// <summary>
    /// Has exactly the same fields as vecVmlDrawingXmlRelsImgInfo, yet one cannot be assigned to
    /// the other without copying each field.
    /// </summary>
    public struct vecSimpleImageInfo
    {
        public string imageRid;
        public string image;
        public string imageType;
    }

}
