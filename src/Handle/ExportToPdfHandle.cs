using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DORBERIA.ZALVITRA.Contracts.DataObjects.Chart;
using PdfSharpCore.Drawing;
using PdfSharpCore.Drawing.Layout;
using PdfSharpCore.Drawing.Layout.enums;
using PdfSharpCore.Pdf;

namespace DORBERIA.ZALVITRA.Export.Handle
{
    /// <summary>
    /// Draws a chart on PDF pages: its heading, then a grid as a table, a scorecard as its cells,
    /// any other chart as its image, then the memo.
    /// </summary>
    public class ExportToPdfHandle
    {
        private const double PageMargin = 20;
        private const double DefaultRowHeight = 20;
        //Arial where it is installed (Windows), else the DejaVu fonts of Linux
        private static readonly string FontName = Environment.OSVersion.Platform == PlatformID.Unix ? "DejaVu Sans" : "Arial";

        private string[] imageNames = new[]{
            "image\\scorecard\\Critical.png",
            "image\\scorecard\\Dangerous.png",
            "image\\scorecard\\Warning.png",
            "image\\scorecard\\Standard.png",
            "image\\scorecard\\AboveStandard.png",
            "image\\scorecard\\DangerousAbove.png"
        };

        private readonly XFont font = new XFont(FontName, 9);
        private readonly XFont boldFont = new XFont(FontName, 9, XFontStyle.Bold);
        private PdfDocument document;
        private XGraphics gfx;
        private double pageWidth;
        private double y;
        //the grid's header and column alignments, drawn again at the top of each new page
        private string[] header;
        private XParagraphAlignment[] alignments;

        public bool ShowRefreshTime { get; set; }

        public void ResetImageNames(string[] imageNames)
        {
            this.imageNames = imageNames;
        }

        public byte[] CreatePdfDocument(ChartResultBase chart, string img64Data, Dictionary<string, string> languages, string[] orderColumnNames, string memo)
        {
            document = new PdfDocument();
            pageWidth = 612;
            if (chart is GridResult)
            {
                DrawGrid(chart as GridResult, languages, orderColumnNames);
            }
            else if (chart is ScorecardResult)
            {
                DrawScorecard(chart as ScorecardResult);
            }
            else
            {
                NewPage();
                DrawHeading(chart);
                XImage image = XImage.FromStream(() => new MemoryStream(Convert.FromBase64String(img64Data)));
                double width = pageWidth - 2 * PageMargin;
                double height = width * image.PixelHeight / image.PixelWidth;
                NextLine(height);
                gfx.DrawImage(image, PageMargin, y, width, height);
                y += height;
            }
            if (!string.IsNullOrEmpty(memo))
            {
                y += 10;
                header = null;
                alignments = null;
                DrawRow(new[] { memo }, new[] { pageWidth - 2 * PageMargin }, font, false);
            }
            using (MemoryStream ms = new MemoryStream())
            {
                document.Save(ms, false);
                return ms.ToArray();
            }
        }

        private void NewPage()
        {
            PdfPage page = document.AddPage();
            page.Width = pageWidth;
            page.Height = 792;
            if (gfx != null)
            {
                gfx.Dispose();
            }
            gfx = XGraphics.FromPdfPage(page);
            y = PageMargin;
        }

        /// <summary>
        /// Starts a new page when a line of this height does not fit on the page.
        /// </summary>
        private bool NextLine(double height)
        {
            if (y + height <= gfx.PageSize.Height - PageMargin || y == PageMargin)
            {
                return false;
            }
            NewPage();
            return true;
        }

        private void DrawHeading(ChartResultBase chart)
        {
            List<string> lines = new List<string>() { chart.Name };
            if (ShowRefreshTime && chart.ClassName != "Alert" && chart.TempValue != new DateTime().ToString())
            {
                lines.Add("As Of " + chart.TempValue);
            }
            lines.Add(chart.Title);
            foreach (string line in lines.Where(l => !string.IsNullOrEmpty(l)))
            {
                gfx.DrawString(line, line == chart.Name ? new XFont(FontName, 14, XFontStyle.Bold) : boldFont, XBrushes.Black, new XRect(PageMargin, y, pageWidth - 2 * PageMargin, 20), XStringFormats.TopLeft);
                y += 20;
            }
            y += 5;
        }

        /// <summary>
        /// Draws one row of cells from the left margin, with a border round each cell where asked, and gives its height.
        /// </summary>
        private double DrawRow(string[] texts, double[] widths, XFont cellFont, bool border, double height = 0, XBrush[] brushes = null)
        {
            double lines = texts.Max(t => (t ?? "").Split('\n').Length);
            height = Math.Max(height, lines * cellFont.GetHeight() + 6);
            if (NextLine(height) && header != null)
            {
                DrawRow(header, widths, boldFont, true);
            }
            double x = PageMargin;
            XTextFormatter formatter = new XTextFormatter(gfx);
            for (int i = 0; i < texts.Length; i++)
            {
                if (border)
                {
                    gfx.DrawRectangle(XPens.Gray, x, y, widths[i], height);
                }
                TextFormatAlignment alignment = new TextFormatAlignment() { Horizontal = alignments == null ? XParagraphAlignment.Left : alignments[i], Vertical = XVerticalAlignment.Top };
                formatter.DrawString(texts[i] ?? "", cellFont, brushes == null ? XBrushes.Black : brushes[i], new XRect(x + 3, y + 3, widths[i] - 6, height - 6), alignment, null);
                x += widths[i];
            }
            y += height;
            return height;
        }

        private void DrawGrid(GridResult chart, Dictionary<string, string> languages, string[] orderColumnNames)
        {
            bool messageGrid = string.Equals(chart.ClassIID, WeltaRelor.MessageGridIID, StringComparison.OrdinalIgnoreCase);
            if (messageGrid)
            {
                for (int j = 0; j < chart.Columns.Length; j++)
                {
                    if (chart.Columns[j].FieldName.Equals("lock", StringComparison.OrdinalIgnoreCase))
                    {
                        chart.Columns[j].Caption = languages["Pin"];
                        chart.Columns[j].Alignment = ColumnHorizontalAlignment.Center;
                        foreach (ChartGridRow row in chart.Rows)
                        {
                            row.Values[j].DisplayValue = (row.Values[j].Value.ToString() == "1").ToString();
                        }
                    }
                    else if (chart.Columns[j].FieldName.Equals("CreateTime", StringComparison.OrdinalIgnoreCase))
                    {
                        chart.Columns[j].Caption = languages["Create Time"];
                    }
                    else if (chart.Columns[j].FieldName.Equals("Content", StringComparison.OrdinalIgnoreCase))
                    {
                        chart.Columns[j].Caption = languages["Message Content"];
                    }
                }
            }

            //the visible columns by caption (by field name in the message grid), else the extension columns by header
            List<object> columns = new List<object>();
            List<int> indexs = new List<int>();
            foreach (string name in orderColumnNames)
            {
                int index = Array.FindIndex(chart.Columns, c => c.Visible && ((messageGrid && c.FieldName == name) || c.Caption == name));
                object column = index >= 0 ? (object)chart.Columns[index] : chart.EColumns.FirstOrDefault(e => e.ColumnHeader == name);
                if (column != null)
                {
                    columns.Add(column);
                    indexs.Add(index);
                }
            }
            double[] widths = columns.Select(c => (double)(c is ChartGridColumn ? ((ChartGridColumn)c).Width : ((ExtensionColumn)c).Width)).Select(w => w > 0 ? w : 100).ToArray();
            header = columns.Select(c => c is ChartGridColumn ? ((ChartGridColumn)c).Caption : ((ExtensionColumn)c).ColumnHeader).ToArray();
            alignments = columns.Select(c => c is ChartGridColumn ? (XParagraphAlignment)((int)((ChartGridColumn)c).Alignment + 1) : XParagraphAlignment.Left).ToArray();

            pageWidth = Math.Max(pageWidth, widths.Sum() + 2 * PageMargin);
            NewPage();
            DrawHeading(chart);
            DrawRow(header, widths, boldFont, true);
            List<ChartGridRow> rows = chart.Rows.ToList();
            if (chart.TotalRow != null)
            {
                rows.Add(chart.TotalRow);
            }
            foreach (ChartGridRow row in rows)
            {
                bool isTotalRow = row == chart.TotalRow;
                string[] texts = new string[columns.Count];
                XBrush[] brushes = new XBrush[columns.Count];
                for (int i = 0; i < columns.Count; i++)
                {
                    ChartGridColumn column = columns[i] as ChartGridColumn;
                    ChartGridCell cell = column == null ? null : row.Values[indexs[i]];
                    texts[i] = column == null ? (isTotalRow ? "" : ((ExtensionColumn)columns[i]).ColumnTitle) : (cell == null ? "" : cell.DisplayValue ?? "");
                    if (column != null && !isTotalRow && column.IsURL == 1 && texts[i] != "")
                    {
                        texts[i] = column.HyperlinkDisplayText;
                    }
                    if (isTotalRow)
                    {
                        texts[i] = texts[i].Replace("<br/>", "\n");
                    }
                    brushes[i] = cell != null && !string.IsNullOrEmpty(cell.Color) ? new XSolidBrush(XColor.FromArgb(System.Drawing.ColorTranslator.FromHtml(cell.Color).ToArgb())) : XBrushes.Black;
                }
                DrawRow(texts, widths, isTotalRow ? boldFont : font, true, Math.Max(row.RowHeight, DefaultRowHeight), brushes);
            }
        }

        private void DrawScorecard(ScorecardResult chart)
        {
            List<int> columns = Enumerable.Range(0, chart.Columns.Length).Where(i => chart.Columns[i].Visible == 1).ToList();
            double[] widths = columns.Select(i => chart.Columns[i].ColumnWidth).ToArray();
            int levelColumn = columns.FindIndex(i => chart.Columns[i].FieldName == "FI_DT_LEVEL_DOT_FIELD");
            pageWidth = Math.Max(pageWidth, widths.Sum() + 2 * PageMargin);
            NewPage();
            DrawHeading(chart);
            foreach (ScorecardRow row in chart.Rows.Where(r => r.Visible == 1))
            {
                string[] texts = columns.Select(i => row.Cells[i]).ToArray();
                int level = 0;
                bool isLevel = levelColumn >= 0 && int.TryParse(texts[levelColumn], out level);
                if (isLevel)
                {
                    texts[levelColumn] = "";
                }
                double height = DrawRow(texts, widths, font, true, row.RowHeight);
                if (isLevel)
                {
                    string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, imageNames[level]);
                    XImage image = XImage.FromStream(() => new MemoryStream(File.ReadAllBytes(path)));
                    double size = Math.Min(12, height - 4);
                    gfx.DrawImage(image, PageMargin + widths.Take(levelColumn).Sum() + (widths[levelColumn] - size) / 2, y - (height + size) / 2, size, size);
                }
            }
        }
    }
}
