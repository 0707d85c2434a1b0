using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace DORBERIA.ZALVITRA.Export.Handle
{
    /// <summary>
    /// Writes a COpenXmlExcelSheet as an .xlsx workbook of one worksheet.
    /// </summary>
    public class ExcelXlsx
    {
        private Stylesheet stylesheet;
        private Dictionary<string, uint> styleIndexs;
        private Dictionary<string, uint> numberFormatIds;

        public void CreatePackage(Stream stream, COpenXmlExcelSheet sheet)
        {
            using (SpreadsheetDocument document = SpreadsheetDocument.Create(stream, SpreadsheetDocumentType.Workbook))
            {
                WorkbookPart workbookPart = document.AddWorkbookPart();
                WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                stylesheet = new Stylesheet(
                    new NumberingFormats(),
                    new Fonts(new Font(new FontSize() { Val = 11 })),
                    new Fills(new Fill(new PatternFill() { PatternType = PatternValues.None }),
                        new Fill(new PatternFill() { PatternType = PatternValues.Gray125 })),
                    new Borders(new Border()),
                    new CellStyleFormats(new CellFormat()),
                    new CellFormats(new CellFormat()));
                styleIndexs = new Dictionary<string, uint>();
                numberFormatIds = new Dictionary<string, uint>();

                Worksheet worksheet = new Worksheet();
                if (sheet.WidthList.Count > 0)
                {
                    Columns columns = new Columns();
                    for (int i = 0; i < sheet.WidthList.Count; i++)
                    {
                        columns.Append(new Column() { Min = (uint)(i + 1), Max = (uint)(i + 1), Width = sheet.WidthList[i] / 7, CustomWidth = true });
                    }
                    worksheet.Append(columns);
                }

                SheetData sheetData = new SheetData();
                List<string> mergedCells = new List<string>();
                for (int r = 0; r < sheet.DataMatrix.Count; r++)
                {
                    Row row = new Row() { RowIndex = (uint)(r + 1) };
                    double height;
                    if (sheet.RowHeightList.TryGetValue(r + 1, out height))
                    {
                        row.Height = height;
                        row.CustomHeight = true;
                    }
                    for (int c = 0; c < sheet.DataMatrix[r].Count; c++)
                    {
                        IOpenXmlExcelStyleAndData data = sheet.DataMatrix[r][c];
                        Cell cell = CreateCell(data);
                        cell.CellReference = ColumnName(c) + (r + 1);
                        row.Append(cell);
                        if (!string.IsNullOrEmpty(data.MergedCellsPosition) && !mergedCells.Contains(data.MergedCellsPosition))
                        {
                            mergedCells.Add(data.MergedCellsPosition);
                        }
                    }
                    sheetData.Append(row);
                }
                worksheet.Append(sheetData);
                if (mergedCells.Count > 0)
                {
                    worksheet.Append(new MergeCells(mergedCells.Select(m => new MergeCell() { Reference = m })));
                }
                worksheetPart.Worksheet = worksheet;

                if (!stylesheet.NumberingFormats.HasChildren)
                {
                    stylesheet.NumberingFormats.Remove();
                }
                workbookPart.AddNewPart<WorkbookStylesPart>().Stylesheet = stylesheet;
                workbookPart.Workbook = new Workbook(new Sheets(new Sheet() { Id = workbookPart.GetIdOfPart(worksheetPart), SheetId = 1, Name = "Sheet1" }));
            }
        }

        private Cell CreateCell(IOpenXmlExcelStyleAndData data)
        {
            Cell cell = new Cell() { StyleIndex = GetStyleIndex(data) };
            if (data.Value == null)
            {
                return cell;
            }
            switch (data.DataType)
            {
                case CellDataType.Integer:
                case CellDataType.Float:
                    cell.CellValue = new CellValue(Convert.ToString(data.Value, CultureInfo.InvariantCulture));
                    break;
                case CellDataType.Date:
                    cell.CellValue = new CellValue(Convert.ToDateTime(data.Value).ToOADate().ToString(CultureInfo.InvariantCulture));
                    break;
                case CellDataType.Bool:
                    cell.DataType = CellValues.Boolean;
                    cell.CellValue = new CellValue(Convert.ToBoolean(data.Value) ? "1" : "0");
                    break;
                default:
                    cell.DataType = CellValues.InlineString;
                    cell.InlineString = new InlineString(new Text(data.Value.ToString()) { Space = SpaceProcessingModeValues.Preserve });
                    break;
            }
            return cell;
        }

        /// <summary>
        /// One cell format for each distinct font, fill, alignment and number format.
        /// </summary>
        private uint GetStyleIndex(IOpenXmlExcelStyleAndData data)
        {
            Font font = null;
            if (data.CFont != null)
            {
                font = new Font();
                if (data.CFont.IsBold)
                {
                    font.Append(new Bold());
                }
                font.Append(new FontSize() { Val = data.CFont.FontSize > 0 ? data.CFont.FontSize : 11 });
                if (!string.IsNullOrEmpty(data.CFont.ForeColor))
                {
                    font.Append(new Color() { Rgb = "FF" + data.CFont.ForeColor });
                }
            }
            Fill fill = null;
            if (data.CFill != null && !string.IsNullOrEmpty(data.CFill.FillColor))
            {
                fill = new Fill(new PatternFill(new ForegroundColor() { Rgb = "FF" + data.CFill.FillColor.TrimStart('#') }) { PatternType = PatternValues.Solid });
            }
            Alignment alignment = data.CAlignment != null && data.CAlignment.Align != null ? (Alignment)data.CAlignment.Align.CloneNode(true) : null;
            string numberFormat = GetNumberFormat(data);

            string key = (font == null ? "" : font.OuterXml) + (fill == null ? "" : fill.OuterXml) + (alignment == null ? "" : alignment.OuterXml) + "|" + numberFormat;
            uint index;
            if (styleIndexs.TryGetValue(key, out index))
            {
                return index;
            }

            CellFormat cellFormat = new CellFormat() { NumberFormatId = GetNumberFormatId(numberFormat), FontId = 0, FillId = 0, BorderId = 0 };
            cellFormat.ApplyNumberFormat = cellFormat.NumberFormatId.Value != 0;
            if (font != null)
            {
                stylesheet.Fonts.Append(font);
                cellFormat.FontId = (uint)stylesheet.Fonts.ChildElements.Count - 1;
                cellFormat.ApplyFont = true;
            }
            if (fill != null)
            {
                stylesheet.Fills.Append(fill);
                cellFormat.FillId = (uint)stylesheet.Fills.ChildElements.Count - 1;
                cellFormat.ApplyFill = true;
            }
            if (alignment != null)
            {
                cellFormat.Append(alignment);
                cellFormat.ApplyAlignment = true;
            }
            stylesheet.CellFormats.Append(cellFormat);
            index = (uint)stylesheet.CellFormats.ChildElements.Count - 1;
            styleIndexs.Add(key, index);
            return index;
        }

        /// <summary>
        /// The Excel code of the cell's format: "{0:X}" gives X, "{0}" and "" give General.
        /// </summary>
        private string GetNumberFormat(IOpenXmlExcelStyleAndData data)
        {
            string code = data.FormatCode ?? "";
            if (data.FormatType == CellFormatType.CSharp)
            {
                Match match = Regex.Match(code, @"^\{0:(.*)\}$");
                code = match.Success ? match.Groups[1].Value : "";
            }
            if (code == "" && data.DataType == CellDataType.Date && data.Value != null)
            {
                code = "m/d/yyyy h:mm";
            }
            return code;
        }

        private uint GetNumberFormatId(string code)
        {
            if (code == "")
            {
                return 0;
            }
            uint id;
            if (!numberFormatIds.TryGetValue(code, out id))
            {
                id = (uint)(164 + numberFormatIds.Count);
                numberFormatIds.Add(code, id);
                stylesheet.NumberingFormats.Append(new NumberingFormat() { NumberFormatId = id, FormatCode = code });
            }
            return id;
        }

        private static string ColumnName(int index)
        {
            string name = "";
            for (index++; index > 0; index = (index - 1) / 26)
            {
                name = (char)('A' + (index - 1) % 26) + name;
            }
            return name;
        }
    }
}
