namespace DORBERIA.ZALVITRA.Contracts.DataObjects.Chart
{
    /// <summary>
    /// A chart that the application hands in; a chart of any other kind is exported from its image.
    /// </summary>
    public class ChartResultBase
    {
        public string Name { get; set; }

        public string ClassName { get; set; }

        public string ClassIID { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// The refresh time, as text.
        /// </summary>
        public string TempValue { get; set; }

        public Pivot[] Pivots { get; set; }
    }

    public class GridResult : ChartResultBase
    {
        public ChartGridColumn[] Columns { get; set; }

        public ChartGridRow[] Rows { get; set; }

        public ExtensionColumn[] EColumns { get; set; }

        public ChartGridRow TotalRow { get; set; }
    }

    public enum ColumnHorizontalAlignment
    {
        Left = 0,
        Center = 1,
        Right = 2
    }

    public class ChartGridColumn
    {
        public string FieldName { get; set; }

        public string Caption { get; set; }

        /// <summary>
        /// A .NET format such as "{0:#,##0.00}".
        /// </summary>
        public string Format { get; set; }

        public string HyperlinkDisplayText { get; set; }

        public ColumnHorizontalAlignment Alignment { get; set; }

        public bool Visible { get; set; }

        public bool TotalColumn { get; set; }

        public int Width { get; set; }

        public int IsURL { get; set; }

        public int ClockFormat { get; set; }
    }

    public class ChartGridRow
    {
        /// <summary>
        /// One cell per column, in the order of the grid's Columns.
        /// </summary>
        public ChartGridCell[] Values { get; set; }

        public int RowHeight { get; set; }
    }

    public class ChartGridCell
    {
        public object Value { get; set; }

        public string DisplayValue { get; set; }

        /// <summary>
        /// An HTML colour such as "#FF0000".
        /// </summary>
        public string Color { get; set; }
    }

    public class ExtensionColumn
    {
        public string ColumnHeader { get; set; }

        public string ColumnTitle { get; set; }

        public int Width { get; set; }
    }

    public enum PivotType
    {
        XAxis = 0,
        YAxis = 1,
        ZAxis = 2
    }

    public class Pivot
    {
        /// <summary>
        /// 1 shown above the data, 0 below.
        /// </summary>
        public int Position { get; set; }

        public PivotType Type { get; set; }

        public string Caption { get; set; }

        public string SelectCaption { get; set; }

        public string DefaultValue { get; set; }

        public string SelectedLevel { get; set; }

        public string[] SelectedDisplayValues { get; set; }

        public string[] SelectedValues { get; set; }

        public string[] PivotItemList { get; set; }

        public string[] Level { get; set; }
    }

    public class ScorecardResult : ChartResultBase
    {
        public ScorecardColumn[] Columns { get; set; }

        public ScorecardRow[] Rows { get; set; }
    }

    public class ScorecardColumn
    {
        /// <summary>
        /// 1 shown.
        /// </summary>
        public int Visible { get; set; }

        public double ColumnWidth { get; set; }

        public string FieldName { get; set; }
    }

    public class ScorecardRow
    {
        public int Visible { get; set; }

        public double RowHeight { get; set; }

        /// <summary>
        /// One text per column; in the level-dot column, the level as an index into the image names.
        /// </summary>
        public string[] Cells { get; set; }
    }

    public class FrptChartDataResult : ChartResultBase
    {
        public FrptData FrptData { get; set; }

        public bool ShowAllZeroData { get; set; }

        public int ShowTitleType { get; set; }
    }

    public class FrptData
    {
        /// <summary>
        /// An EReportDisplayData for a financial report.
        /// </summary>
        public object FIFRSData { get; set; }
    }
}
