/*
 * Checks WeltaRelor's Excel and HTML output against one shared fixture grid and one message grid.
 * Each Excel test reopens the returned bytes with the Open XML SDK and looks cells up by
 * reference. Row numbers in the assertions give the expected layout: the name first, then pivots,
 * title, header, data rows and the total row. In the fixture, the Currency pivot appears after the
 * total row. The HTML tests check which page each export type selects and that the chart JSON is
 * embedded with escaping. Grid and Cell are also used by the PDF tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using DORBERIA.ZALVITRA.Contracts.DataObjects.Chart;
using DORBERIA.ZALVITRA.Export;
using Xunit;

namespace DORBERIA.ZALVITRA.Export.Tests
{
    public class ExcelAndHtmlTests
    {
        /// <summary>
        /// Keys are the captions the converter looks up for the message grid, and values are the
        /// captions expected in its output. The message tests assert Pinned, Created and Message.
        /// </summary>
        internal static readonly Dictionary<string, string> Languages = new Dictionary<string, string>()
        {
            { "Pin", "Pinned" }, { "Create Time", "Created" }, { "Message Content", "Message" }, { "Level", "Level" }
        };

        /// <summary>
        /// Value is what lands in the Excel cell, DisplayValue is the text drawn in HTML and PDF,
        /// and Color is a #RRGGBB font colour.
        /// </summary>
        internal static ChartGridCell Cell(object value, string display, string color = null)
        {
            return new ChartGridCell() { Value = value, DisplayValue = display, Color = color };
        }

        internal static GridResult Grid()
        {
            // The fixture has three columns, one of them hidden, plus an extension column Note. It
            // has two data rows and a total row 30 high. Year is an X-axis pivot with two selected
            // values; Currency is a Z-axis pivot whose default is @all.
            return new GridResult()
            {
                Name = "Sales",
                ClassIID = "5a0f8e2c-3b7d-4c1a-9e64-2d8b7f1c0a93",
                Title = "Q1",
                TempValue = "03/31/2026 18:00:00",
                Pivots = new[]
                {
                    new Pivot() { Position = 1, Type = PivotType.XAxis, Caption = "Year", SelectedValues = new[] { "2025", "2026" } },
                    new Pivot() { Position = 0, Type = PivotType.ZAxis, Caption = "Currency", DefaultValue = "@all" }
                },
                Columns = new[]
                {
                    new ChartGridColumn() { FieldName = "Region", Caption = "Region", Visible = true, Width = 140 },
                    new ChartGridColumn() { FieldName = "Hidden", Caption = "Hidden", Visible = false },
                    new ChartGridColumn() { FieldName = "Revenue", Caption = "Revenue", Visible = true, Format = "{0:#,##0.00}", Alignment = ColumnHorizontalAlignment.Right }
                },
                EColumns = new[] { new ExtensionColumn() { ColumnHeader = "Note", ColumnTitle = "see memo" } },
                Rows = new[]
                {
                    new ChartGridRow() { Values = new[] { Cell("North", "North"), Cell("x", "x"), Cell(1234.5, "1,234.50", "#C00000") } },
                    new ChartGridRow() { Values = new[] { Cell("South", "South"), Cell("y", "y"), Cell(99.25, "99.25") } }
                },
                TotalRow = new ChartGridRow() { RowHeight = 30, Values = new[] { Cell("Total", "Total"), Cell("", ""), Cell(1333.75, "1,333.75") } }
            };
        }

        /// <summary>
        /// Opens the workbook read-only and hands the document back for the caller to dispose.
        /// Single requires exactly one worksheet, and ToDictionary throws if a cell reference such
        /// as A7 appears twice.
        /// </summary>
        private static Dictionary<string, Cell> ReadCells(byte[] xlsx, out SpreadsheetDocument document)
        {
            document = SpreadsheetDocument.Open(new MemoryStream(xlsx), false);
            return document.WorkbookPart.WorksheetParts.Single().Worksheet.Descendants<Cell>().ToDictionary(c => c.CellReference.Value);
        }

        private static CellFormat Format(SpreadsheetDocument document, Cell cell)
        {
            // StyleIndex is a position in CellFormats, so this throws for a cell that has no
            // style.
            return document.WorkbookPart.WorkbookStylesPart.Stylesheet.CellFormats.Elements<CellFormat>().ElementAt((int)cell.StyleIndex.Value);
        }

        [Fact]
        public void ConvertToExcel_WritesNamePivotsHeaderRowsAndTotal()
        {
            // The second argument sets the output column order, and the extension column is placed
            // by its header Note. Header row 6 expects Revenue, Note, Region.
            WeltaRelor relor = new WeltaRelor(Languages, new[] { "Revenue", "Note", "Region" });
            SpreadsheetDocument document;
            Dictionary<string, Cell> cells = ReadCells(relor.ConvertToExcel(Grid()), out document);
            using (document)
            {
                Stylesheet styles = document.WorkbookPart.WorkbookStylesPart.Stylesheet;
                // Each merge spans A to C, one cell per output column. The name, row 2 and the
                // title are merged; the pivot and data rows are not.
                Assert.Equal(new[] { "A1:C1", "A2:C2", "A5:C5" }, document.WorkbookPart.WorksheetParts.Single().Worksheet.Descendants<MergeCell>().Select(m => m.Reference.Value));
                Assert.Equal("Sales", cells["A1"].InnerText);
                // The two selected values of the Year pivot are joined with a comma next to its
                // caption.
                Assert.Equal(new[] { "Year", "2025,2026" }, new[] { cells["A3"].InnerText, cells["B3"].InnerText });
                Assert.Equal("Q1", cells["A5"].InnerText);
                Assert.Equal(new[] { "Revenue", "Note", "Region" }, new[] { cells["A6"].InnerText, cells["B6"].InnerText, cells["C6"].InnerText });

                // Revenue keeps the raw 1234.5 as a number (no DataType) rather than the text
                // 1,234.50. The format {0:#,##0.00} is reduced to the code #,##0.00, and #C00000
                // becomes the ARGB FFC00000.
                Assert.Equal("1234.5", cells["A7"].CellValue.Text);
                Assert.Null(cells["A7"].DataType);
                CellFormat revenue = Format(document, cells["A7"]);
                Assert.Equal("#,##0.00", styles.NumberingFormats.Elements<NumberingFormat>().Single(n => n.NumberFormatId.Value == revenue.NumberFormatId.Value).FormatCode.Value);
                Assert.Equal("FFC00000", styles.Fonts.Elements<Font>().ElementAt((int)revenue.FontId.Value).Color.Rgb.Value);
                Assert.Equal(HorizontalAlignmentValues.Right, revenue.Alignment.Horizontal.Value);
                // The extension column repeats its ColumnTitle, see memo, on every data row.
                Assert.Equal(new[] { "see memo", "South" }, new[] { cells["B8"].InnerText, cells["C8"].InnerText });

                // Row 9 is the total row: grey fill FFC4C4C5 and the TotalRow's RowHeight of 30.
                Assert.Equal("Total", cells["C9"].InnerText);
                CellFormat total = Format(document, cells["C9"]);
                Assert.Equal("FFC4C4C5", styles.Fills.Elements<Fill>().ElementAt((int)total.FillId.Value).PatternFill.ForegroundColor.Rgb.Value);
                Assert.Equal(30, document.WorkbookPart.WorksheetParts.Single().Worksheet.Descendants<Row>().Single(r => r.RowIndex.Value == 9).Height.Value);
                // The Z-axis pivot comes after the total row and a blank row 10, and its @all
                // default is shown as ( All ).
                Assert.Equal(new[] { "Currency", "( All )" }, new[] { cells["A11"].InnerText, cells["B11"].InnerText });
            }
        }

        [Fact]
        public void ConvertToExcel_MessageGridTakesCaptionsFromLanguagesAndShowsCreateTimeWithMinutesBeforeSeconds()
        {
            // With this identifier the captions come from Languages, not from the columns' own
            // Caption values.
            GridResult grid = new GridResult()
            {
                Name = "Messages",
                ClassIID = "DD84F196-0028-4E38-A36D-27C214F65C53",
                Pivots = new Pivot[0],
                EColumns = new ExtensionColumn[0],
                Columns = new[]
                {
                    new ChartGridColumn() { FieldName = "Lock", Caption = "lock", Visible = true },
                    new ChartGridColumn() { FieldName = "CreateTime", Caption = "time", Visible = true },
                    new ChartGridColumn() { FieldName = "Content", Caption = "text", Visible = true }
                },
                Rows = new[]
                {
                    new ChartGridRow() { Values = new[] { Cell(1, "1"), Cell("2026-01-05T09:15:30", "x"), Cell("hello", "hello") } },
                    new ChartGridRow() { Values = new[] { Cell(0, "0"), Cell(new DateTime(2026, 1, 6, 10, 20, 40), "y"), Cell("bye", "bye") } }
                }
            };
            // With no pivots and no title, the header moves up to row 3 and the data to rows 4 and
            // 5.
            WeltaRelor relor = new WeltaRelor(Languages, new[] { "Lock", "CreateTime", "Content" }) { ShowRefreshTime = true };
            SpreadsheetDocument document;
            Dictionary<string, Cell> cells = ReadCells(relor.ConvertToExcel(grid), out document);
            using (document)
            {
                Assert.Equal("Messages", cells["A1"].InnerText);
                Assert.Equal(new[] { "Pinned", "Created", "Message" }, new[] { cells["A3"].InnerText, cells["B3"].InnerText, cells["C3"].InnerText });
                // Lock values 1 and 0 are written as True and False.
                Assert.Equal(new[] { "True", "False" }, new[] { cells["A4"].InnerText, cells["A5"].InnerText });
                // The ISO string and the DateTime are both stored as an OLE Automation date. It is
                // parsed back with the invariant culture because the cell text uses a dot as the
                // decimal separator.
                Assert.Equal(new DateTime(2026, 1, 5, 9, 15, 30), DateTime.FromOADate(double.Parse(cells["B4"].CellValue.Text, System.Globalization.CultureInfo.InvariantCulture)));
                uint formatId = Format(document, cells["B5"]).NumberFormatId.Value;
                // The date format code puts minutes (mm) before seconds (ss), with MM for the
                // month.
                Assert.Equal("MM/dd/yyyy HH:mm:ss", document.WorkbookPart.WorkbookStylesPart.Stylesheet.NumberingFormats.Elements<NumberingFormat>().Single(n => n.NumberFormatId.Value == formatId).FormatCode.Value);
            }
        }

        [Theory]
        [InlineData("print", "window.print()")]
        [InlineData("exportToXps", "value=\"xps\"")]
        [InlineData("exportToPdf", "value=\"pdf\"")]
        public void ConvertChartToHtml_EmbedsChartJsonAndItsAction(string type, string action)
        {
            GridResult grid = Grid();
            // The title carries a closing script tag so the test can check that the JSON is
            // escaped.
            grid.Title = "Q1 </script>";
            string html = new WeltaRelor(Languages, new string[0]).ConvertChartToHtml(grid, type);
            // Columns is the first serialised property of the chart, so the JSON is expected to
            // begin with the Region column.
            Assert.Contains("var chart = {\"Columns\":[{\"FieldName\":\"Region\"", html);
            Assert.Contains("\"Title\":\"Q1 \\u003c/script\\u003e\"", html);
            Assert.Contains(action, html);
            Assert.DoesNotContain("ξ", html);
        }

        [Fact]
        public void ConvertChartToHtml_OtherTypeGivesEmptyText()
        {
            // Any type other than print, exportToXps or exportToPdf yields the empty string, not a
            // page.
            Assert.Equal("", new WeltaRelor(Languages, new string[0]).ConvertChartToHtml(Grid(), "exportToWord"));
        }
    }
}
