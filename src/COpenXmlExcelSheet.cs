using System.Collections.Generic;

namespace DORBERIA.ZALVITRA.Export
{
    /// <summary>
    /// One worksheet for ExcelXlsx: the cells row by row from row 1, column widths in pixels,
    /// and row heights in points by row number.
    /// </summary>
    public class COpenXmlExcelSheet
    {
        public List<List<IOpenXmlExcelStyleAndData>> DataMatrix { get; set; }

        public List<double> WidthList { get; set; } = new List<double>();

        public Dictionary<int, double> RowHeightList { get; set; } = new Dictionary<int, double>();
    }

    public class ChartFormatedData : IOpenXmlExcelStyleAndData
    {
        public object Value { get; set; }

        public CellDataType DataType { get; set; }

        public CellFont CFont { get; set; }

        public CellFormatType FormatType { get; set; }

        public string FormatCode { get; set; }

        public CellBorder CBorder { get; set; }

        public CellAlignment CAlignment { get; set; }

        public CellFill CFill { get; set; }

        public string MergedCellsPosition { get; set; }
    }

    public class CellFont
    {
        public double FontSize { get; set; }

        public bool IsBold { get; set; }

        /// <summary>
        /// "RRGGBB".
        /// </summary>
        public string ForeColor { get; set; }
    }

    public class CellFill
    {
        /// <summary>
        /// "#RRGGBB".
        /// </summary>
        public string FillColor { get; set; }
    }

    public class CellAlignment
    {
        public DocumentFormat.OpenXml.Spreadsheet.Alignment Align { get; set; }
    }

    public class CellBorder
    {
    }
}
