using System.Collections.Generic;
using System.Windows;
using DORBERIA.ZALVITRA.Contracts.DataObjects.Chart;
using DORBERIA.ZALVITRA.Contracts.DataObjects.FRS;

namespace DORBERIA.ZALVITRA.Export
{
    /// <summary>
    /// What ExportToXPS draws on one page: the page, its heading and pivots; the body comes from the subclass.
    /// </summary>
    public class XpsObject
    {
        public string Caption { get; set; }

        public string RefreshTime { get; set; }

        public string Title { get; set; }

        public double TitleHeight { get; set; }

        public List<XpsXZPivotObject> XZPivotList { get; set; }

        public Margin PageMargin { get; set; }

        public bool IsGrid { get; set; }

        /// <summary>
        /// A field, so that its Width and Height can be set in place.
        /// </summary>
        public Size PageSize;
    }

    public class XpsImageObject : XpsObject
    {
        /// <summary>
        /// An image file.
        /// </summary>
        public byte[] Data { get; set; }
    }

    public class XpsTableObject : XpsObject
    {
        public RDataTable Data { get; set; }

        public List<int> TotalColumnIndexs { get; set; }

        public bool HasTotalRow { get; set; }

        public double RowHeight { get; set; }
    }

    public class XpsFreeChartObject : XpsObject
    {
        public ScorecardResult FreeChartModel { get; set; }

        public CellContentType DefaultCellContentType { get; set; }

        public string Language { get; set; }

        /// <summary>
        /// The cells of this column are drawn as the image ImageNames[level].
        /// </summary>
        public string SpecifyFieldName { get; set; }

        public string[] ImageNames { get; set; }

        /// <summary>
        /// 0 for a hidden column.
        /// </summary>
        public double[] ColumnWidths { get; set; }

        /// <summary>
        /// 0 for a hidden row.
        /// </summary>
        public double[] RowHeights { get; set; }
    }

    public class XpsFRPTObject : XpsObject
    {
        public EReportDisplayData Data { get; set; }

        /// <summary>
        /// false leaves out a row whose cells after the first are all zero.
        /// </summary>
        public bool ShowAllZeroData { get; set; }

        /// <summary>
        /// 0 heads the report with Title, 1 with DataTitle.
        /// </summary>
        public int ShowTitleType { get; set; }

        public string DataTitle { get; set; }

        public double[] ColWidths { get; set; }

        public double[] RowHeights { get; set; }
    }

    public class XpsXZPivotObject
    {
        public bool IsInTop { get; set; }

        public bool CaptionVisible { get; set; }

        public string Caption { get; set; }

        public string Value { get; set; }
    }

    public class Margin
    {
        public double Left { get; set; }

        public double Right { get; set; }

        public double Top { get; set; }

        public double Bottom { get; set; }
    }

    public class RDataTable
    {
        public List<RDataColumn> Columns { get; set; } = new List<RDataColumn>();

        public List<RDataRow> Rows { get; set; } = new List<RDataRow>();
    }

    public class RDataColumn
    {
        public string Caption { get; set; }

        public string ColumnName { get; set; }

        /// <summary>
        /// "Width" in pixels, "Alignment" a ColumnHorizontalAlignment name.
        /// </summary>
        public Dictionary<string, string> Attributes { get; set; }
    }

    public class RDataRow
    {
        public List<string> Values { get; set; } = new List<string>();

        /// <summary>
        /// The text colour of each value.
        /// </summary>
        public List<System.Windows.Media.Color> Colors { get; set; } = new List<System.Windows.Media.Color>();
    }
}
