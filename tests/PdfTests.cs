/*
 * Renders charts to PDF through WeltaRelor and reads the text back with PdfPig. Words joins each
 * page's words with single spaces, so the assertions compare the drawn text in order. The tests
 * cover grid column order, the total row and trailing memo, message captions, rows carried onto a
 * second page, scorecard level images with hidden cells, and a chart drawn from a base64 image.
 */
using System;
using System.IO;
using System.Linq;
using DORBERIA.ZALVITRA.Contracts.DataObjects.Chart;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using Xunit;

namespace DORBERIA.ZALVITRA.Export.Tests
{
    public class PdfTests
    {
        private static string Words(Page page)
        {
            // Words are taken in the order PdfPig returns them, so the assertions depend on the
            // page being read top to bottom.
            return string.Join(" ", page.GetWords().Select(w => w.Text));
        }

        [Fact]
        public void ConvertChartToPdf_DrawsGridInColumnOrderWithTotalRowAndMemo()
        {
            WeltaRelor relor = new WeltaRelor(ExcelAndHtmlTests.Languages, new[] { "Revenue", "Note", "Region" });
            // The third argument set to true adds As Of with the chart's TempValue after the name;
            // the fourth is the memo text drawn after the grid.
            using (PdfDocument pdf = PdfDocument.Open(relor.ConvertChartToPdf(ExcelAndHtmlTests.Grid(), null, true, "Checked by audit")))
            {
                string text = Words(pdf.GetPage(1));
                // Drawn cells show DisplayValue, so Revenue reads 1,234.50. The extension column
                // repeats see memo on each data row, and the total row comes last.
                Assert.StartsWith("Sales As Of 03/31/2026 18:00:00 Q1 Revenue Note Region 1,234.50 see memo North 99.25 see memo South 1,333.75 Total", text);
                Assert.EndsWith("Checked by audit", text);
                // The hidden column's caption and values are left out entirely.
                Assert.DoesNotContain("Hidden", text);
            }
        }

        [Fact]
        public void ConvertChartToPdf_MessageGridTakesCaptionsFromLanguagesAndColumnsByFieldName()
        {
            // This is the lower-case form of the identifier the Excel test gives in upper case;
            // both forms select the Languages captions.
            GridResult grid = new GridResult()
            {
                Name = "Messages",
                ClassIID = "dd84f196-0028-4e38-a36d-27c214f65c53",
                Pivots = new Pivot[0],
                EColumns = new ExtensionColumn[0],
                Columns = new[]
                {
                    new ChartGridColumn() { FieldName = "Content", Caption = "text", Visible = true },
                    new ChartGridColumn() { FieldName = "Lock", Caption = "lock", Visible = true }
                },
                Rows = new[] { new ChartGridRow() { Values = new[] { ExcelAndHtmlTests.Cell("hello", "hello"), ExcelAndHtmlTests.Cell(1, "1") } } }
            };
            // The order list places Lock before Content even though the grid declares them the
            // other way round, so output columns follow FieldName order.
            WeltaRelor relor = new WeltaRelor(ExcelAndHtmlTests.Languages, new[] { "Lock", "Content" });
            using (PdfDocument pdf = PdfDocument.Open(relor.ConvertChartToPdf(grid, null, false, null)))
            {
                Assert.Equal("Messages Pinned Message True hello", Words(pdf.GetPage(1)));
            }
        }

        [Fact]
        public void ConvertChartToPdf_CarriesRowsThatDoNotFitToNextPageUnderTheHeader()
        {
            GridResult grid = ExcelAndHtmlTests.Grid();
            // Each of the 60 rows has a null value for the hidden column. Together with the
            // header, these rows fill more than one page.
            grid.Rows = Enumerable.Range(1, 60).Select(i => new ChartGridRow() { Values = new[] { ExcelAndHtmlTests.Cell("Row" + i, "Row" + i), null, ExcelAndHtmlTests.Cell(i, i.ToString()) } }).ToArray();
            WeltaRelor relor = new WeltaRelor(ExcelAndHtmlTests.Languages, new[] { "Region", "Revenue" });
            using (PdfDocument pdf = PdfDocument.Open(relor.ConvertChartToPdf(grid, null, false, null)))
            {
                // The rows that do not fit continue onto exactly one more page. As Of is absent
                // because the third argument is false.
                Assert.Equal(2, pdf.NumberOfPages);
                Assert.DoesNotContain("As Of", Words(pdf.GetPage(1)));
                // The second page repeats the header row before the carried rows.
                Assert.Matches(@"^Region Revenue Row\d+ \d+ ", Words(pdf.GetPage(2)));
                // The total row follows the last data row on the final page.
                Assert.EndsWith("Row60 60 Total 1,333.75", Words(pdf.GetPage(2)));
            }
        }

        [Fact]
        public void ConvertChartToPdf_DrawsScorecardLevelCellsAsImagesAndHiddenCellsNot()
        {
            ScorecardResult scorecard = new ScorecardResult()
            {
                Name = "Health",
                Pivots = new Pivot[0],
                Columns = new[]
                {
                    new ScorecardColumn() { Visible = 1, ColumnWidth = 150, FieldName = "KPI" },
                    new ScorecardColumn() { Visible = 0, ColumnWidth = 80, FieldName = "Secret" },
                    new ScorecardColumn() { Visible = 1, ColumnWidth = 60, FieldName = "FI_DT_LEVEL_DOT_FIELD" }
                },
                Rows = new[]
                {
                    new ScorecardRow() { Visible = 1, RowHeight = 24, Cells = new[] { "Uptime", "s1", "3" } },
                    new ScorecardRow() { Visible = 0, RowHeight = 24, Cells = new[] { "Latency", "s2", "1" } },
                    new ScorecardRow() { Visible = 1, RowHeight = 24, Cells = new[] { "Errors", "s3", "0" } }
                }
            };
            // A scorecard takes its widths and heights from each column and row. Visible 0 hides a
            // column or row.
            byte[] bytes = new WeltaRelor(ExcelAndHtmlTests.Languages, new string[0]).ConvertChartToPdf(scorecard, null, false, null);
            using (PdfDocument pdf = PdfDocument.Open(bytes))
            {
                // The Secret column and the Latency row are hidden, and the level column is drawn
                // as images, so only the names and KPI texts remain as words.
                Assert.Equal("Health Uptime Errors", Words(pdf.GetPage(1)));
                // There is one image for each of the two visible rows in the level column.
                Assert.Equal(2, pdf.GetPage(1).GetImages().Count());
            }
        }

        [Fact]
        public void ConvertChartToPdf_DrawsOtherChartFromItsImageAtPageWidthWithoutRefreshTimeForAlert()
        {
            // ClassName Alert leaves out the As Of line even though the third argument passed
            // below is true.
            ChartResultBase chart = new ChartResultBase() { Name = "Trend", ClassName = "Alert", TempValue = "03/31/2026", Pivots = new Pivot[0] };
            // The image is read from the test output folder and passed as base64, as the converter
            // expects for charts drawn from an image.
            string img64Data = Convert.ToBase64String(File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "image", "scorecard", "Warning.png")));
            using (PdfDocument pdf = PdfDocument.Open(new WeltaRelor(ExcelAndHtmlTests.Languages, new string[0]).ConvertChartToPdf(chart, img64Data, true, null)))
            {
                Page page = pdf.GetPage(1);
                Assert.Equal("Trend", Words(page));
                // The image spans the page width less 40 points, compared to one decimal place.
                Assert.Equal(page.Width - 40, page.GetImages().Single().BoundingBox.Width, 1);
            }
        }
    }
}
