/*
 * Defines enums for cell content, data and format kinds, plus an interface for one spreadsheet
 * cell: an untyped value with its data type, font, format, border, alignment, fill and merged-cell
 * position.
 */
using System;

namespace DORBERIA.ZALVITRA.Export
{
    public enum CellContentType
    {
        RTextBox = 0,
        RTextBlock = 1
    }

    public enum CellDataType
    {
        String = 0,
        Bool = 1,
        Date = 2,
        Guid = 3,
        Float = 4,
        Integer = 5
    }

    public enum CellFormatType
    {
        CSharp = 0,
        Excel = 1
    }

    public interface IOpenXmlExcelStyleAndData
    {
        object Value { get; set; }

        CellDataType DataType { get; set; }

        CellFont CFont { get; set; }

        /// <summary>
        /// The interface only places this next to FormatCode; nothing here links the two values.
        /// </summary>
        CellFormatType FormatType { get; set; }

        string FormatCode { get; set; }

        CellBorder CBorder { get; set; }

        CellAlignment CAlignment { get; set; }

        CellFill CFill { get; set; }

        string MergedCellsPosition { get; set; }
    }
}
