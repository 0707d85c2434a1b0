/*
 * Turns chart results into export documents: print, XPS-export and PDF-export scripts that carry
 * the chart as JSON, PDF bytes through a PDF handle, XPS bytes through an XPS writer, and XLSX
 * bytes through an Open XML package writer. Grid exports first pick and order the visible columns
 * by matching the names given at construction. The picks and their value positions go into two
 * instance lists that the row builders then read, so the column pass must run before any row is
 * built. An Excel sheet is laid out as a list of rows of styled cells, and a running row counter
 * keys each row height and merge range. Pivot selections become caption and value pairs placed
 * above or below the table, and message grids take their captions from the language dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Text.RegularExpressions;
using DORBERIA.ZALVITRA.Export.Handle;
using DORBERIA.ZALVITRA.Contracts.DataObjects.Chart;
using DORBERIA.ZALVITRA.Contracts.DataObjects.FRS;

namespace DORBERIA.ZALVITRA.Export
{
    /// <summary>
    /// Each PDF or XPS call resets and then sets IsCommit and RetByte, and the grid paths rebuild
    /// OrderColumn and ColumnValueIndexs, so an instance holds the state of its most recent export.
    /// </summary>
    public class WeltaRelor : IWeltaRelor
    {
        /// <summary>
        /// Placeholder character in the print and export script templates; ConvertChartToHtml
        /// replaces every occurrence of it with the chart serialized as JSON.
        /// </summary>
        private const string splchar = "ξ";

        /// <summary>
        /// The ClassIID of the message grid, whose Pin, CreateTime and Content columns take their captions from Languages.
        /// </summary>
        internal const string MessageGridIID = "DD84F196-0028-4E38-A36D-27C214F65C53";

        /// <summary>
        /// Bytes of the last finished PDF or XPS export, set just before IsCommit becomes true; the
        /// Excel path returns its bytes without storing them here.
        /// </summary>
        public byte[] RetByte;

        //FIC图片的名称
        public string[] ImageNames;

        /// <summary>
        /// False while a PDF or XPS conversion runs and true once its bytes are stored; if the
        /// writer throws, it stays false.
        /// </summary>
        public bool IsCommit;

        /// <summary>
        /// Caption lookups by key ("Pin", "Create Time", "Message Content", "Level"); the indexer
        /// throws KeyNotFoundException for an absent key, so the dictionary must carry every key
        /// that the chosen export path reads.
        /// </summary>
        private Dictionary<string, string> Languages;
        #region 全局变量
        //在表格上将column name换成对应的列头名称
        private string[] OrderColumnNames;
        /// <summary>
        /// Columns chosen for the current grid export, in output order; each entry is either a
        /// ChartGridColumn or an ExtensionColumn, and the row builders branch on that type.
        /// </summary>
        private List<object> OrderColumn;
        /// <summary>
        /// Parallel to OrderColumn. For a grid column it holds the position in chart.Columns,
        /// counted over hidden columns too, which is also the position in each row's Values. For an
        /// extension column it holds 0, which the row builders never read.
        /// </summary>
        private List<int> ColumnValueIndexs;
        #endregion

        //current refresh time
        public bool ShowRefreshTime { get; set; }

        public string ErrorMessage = "";

        /// <summary>
        /// real export class
        /// </summary>
        /// <param name="languages">the language's name and the language's value</param>
        /// <param name="orderColumnNames">realy display's column names</param>
        public WeltaRelor(Dictionary<string, string> languages, string[] orderColumnNames)
        {
            // Both references are kept as given, so later changes that the caller makes to the
            // dictionary or the array show up in the exports that follow.
            Languages = languages;
            OrderColumnNames = orderColumnNames;
        }

        /// <summary>
        /// convert to html
        /// </summary>
        /// <param name="chart">chart object </param>
        /// <param name="type">type</param>
        public virtual string ConvertChartToHtml(ChartResultBase chart, string type)
        {
            // A type string matching none of the cases, which are compared exactly and with case,
            // leaves this empty string as the result.
            String returnStr = String.Empty;
            switch (type)
            {
                case "print":
                    // The chart is serialized only inside a matching case, and the JSON text
                    // replaces every placeholder in the chosen template.
                    returnStr = PrintHelper._printScript.Replace(splchar, PrintHelper.SerializeJson(chart));
                    break;
                case "exportToXps":
                    returnStr = PrintHelper._exportXpsScript.Replace(splchar, PrintHelper.SerializeJson(chart));
                    break;
                case "exportToPdf":
                    returnStr = PrintHelper._exportPdfScript.Replace(splchar, PrintHelper.SerializeJson(chart));
                    break;
            }

            return returnStr;
        }

        public virtual byte[] ConvertChartToPdf(ChartResultBase chart, string img64Data, bool showRefreshTime, string memo = null)
        {
            byte[] returnByte = null;
            this.IsCommit = false;
            // A fresh handle is made per call; ResetImageNames is called only when ImageNames has
            // been set.
            ExportToPdfHandle exportHandle = new ExportToPdfHandle();
            if (this.ImageNames != null)
            {
                exportHandle.ResetImageNames(this.ImageNames);
            }
            exportHandle.ShowRefreshTime = showRefreshTime;

            // The handle receives the same language dictionary and column-name order that this
            // instance's grid paths use.
            returnByte = exportHandle.CreatePdfDocument(chart, img64Data, Languages, OrderColumnNames, memo);
            this.RetByte = returnByte;
            this.IsCommit = true;
            return returnByte;
        }

        public virtual byte[] ConvertToExcel(GridResult chart)
        {
            byte[] returnByte = null;

            // The whole sheet model is built before the memory stream is opened.
            COpenXmlExcelSheet excelSheet = ConvertToOpenXmlObject(chart);
            MemoryStream ms = null;
            try
            {
                ms = new MemoryStream();
                ExcelXlsx excelXlsx = new ExcelXlsx();
                excelXlsx.CreatePackage(ms, excelSheet);
                // Writing advances the stream position, so it is rewound first; if it were left at
                // the end, Read would return 0 every time and the loop below would not finish.
                ms.Position = 0;
                returnByte = new byte[ms.Length];
                int read = 0;
                // Stream.Read may return fewer bytes than asked for, so reading repeats, each time
                // at the offset already filled, until the array is full.
                while (read < returnByte.Length)
                {
                    read += ms.Read(returnByte, read, returnByte.Length - read);
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                // The stream is closed in finally, whether the package writer succeeds or throws.
                if (ms != null)
                {
                    ms.Close();
                }
            }
            return returnByte;
        }

        public virtual byte[] ConvertToXps(ChartResultBase chart, string img64Data, bool showRefreshTime, string memo = null)
        {
            byte[] returnByte = null;
            this.IsCommit = false;

            XpsObject chartObject = null;
            // The runtime type picks the builder, with GridResult tested first; any other chart
            // type is exported as the rendered image passed in img64Data.
            if (chart is GridResult)
            {
                chartObject = GetChartXpsTableObject(chart as GridResult);
            }
            else if (chart is ScorecardResult)
            {
                chartObject = GetXpsFreeChartObject(chart as ScorecardResult);
            }
            else if (chart is FrptChartDataResult)
            {
                chartObject = GetXpsFrptChartObject(chart as FrptChartDataResult);
            }
            else
            {
                chartObject = GetChartXpsImgObject(img64Data);
            }
            // These settings apply to whichever builder produced the object; the title height of
            // 30 and the margins of 5 on each side are fixed.
            chartObject.Caption = chart.Name;
            chartObject.TitleHeight = 30;

            chartObject.XZPivotList = this.GetXZPivotList(chart);
            chartObject.RefreshTime = chart.TempValue;
            // The refresh time is dropped when the caller turns it off, for Alert charts, or when
            // TempValue equals the current-culture text of new DateTime(), the default date.
            if ((!showRefreshTime) || chart.ClassName == "Alert" || chart.TempValue == new DateTime().ToString())
            {
                chartObject.RefreshTime = null;
            }
            chartObject.PageMargin = new Margin() { Left = 5, Right = 5, Bottom = 5, Top = 5 };

            ExportToXPS exportToxps = new ExportToXPS();
            returnByte = exportToxps.CreateXpsDocument(chartObject, memo);
            this.RetByte = returnByte;
            this.IsCommit = true;
            return returnByte;
        }
        /// <summary>
        /// 集成XPS Image Object
        /// </summary>
        /// <param name="img64Data"></param>
        /// <returns></returns>
        private XpsObject GetChartXpsImgObject(string img64Data)
        {
            XpsImageObject imgObject = new XpsImageObject();
            // 816 by 1056 is 8.5 by 11 inches at 96 units per inch (8.5 × 96 = 816, 11 × 96 =
            // 1056), the unit WPF uses for sizes.
            var mediaBoxWidth = 816; //Size(8.5" x 11") 
            var mediaBoxHeight = 1056;

            // FromBase64String throws on null or malformed input, and that exception leaves the
            // export with IsCommit still false.
            imgObject.Data = Convert.FromBase64String(img64Data);
            imgObject.IsGrid = false;
            imgObject.PageSize = new Size() { Width = mediaBoxWidth, Height = mediaBoxHeight };
            return imgObject;
        }
        /// <summary>
        /// 集成XPS Table Objecet
        /// </summary>
        /// <param name="chart">chart lib object</param>
        /// <returns>Converted Object</returns>
        private XpsObject GetChartXpsTableObject(GridResult chart)
        {
            XpsTableObject tableObject = new XpsTableObject();
            tableObject.IsGrid = true;
            // Filled below with the output positions, not the source positions, of columns flagged
            // TotalColumn.
            tableObject.TotalColumnIndexs = new List<int>();

            #region 处理表列
            // For the message grid the chart's own column objects are changed in place, so the new
            // captions also take part in the column matching below and stay on the chart after the
            // export. ToUpper makes the comparison ignore the case of the incoming ClassIID.
            if (chart.ClassIID.ToUpper() == MessageGridIID)
            {
                var lockColumnIndex = 0;
                for (int j = 0; j < chart.Columns.Length; j++)
                {
                    if (chart.Columns[j].FieldName.Equals("lock", StringComparison.OrdinalIgnoreCase))
                    {
                        chart.Columns[j].Caption = Languages["Pin"];
                        chart.Columns[j].Alignment = ColumnHorizontalAlignment.Center;

                        lockColumnIndex = j;
                        continue;
                    }
                    else if (chart.Columns[j].FieldName.Equals("CreateTime", StringComparison.OrdinalIgnoreCase))
                    {
                        chart.Columns[j].Caption = Languages["Create Time"];
                        continue;
                    }
                    else if (chart.Columns[j].FieldName.Equals("Content", StringComparison.OrdinalIgnoreCase))
                    {
                        chart.Columns[j].Caption = Languages["Message Content"];
                        continue;
                    }
                }
                foreach (var row in chart.Rows)
                {
                    // The lock cell's display text becomes "True" when its raw value prints as "1"
                    // and "False" otherwise.
                    row.Values[lockColumnIndex].DisplayValue = ((row.Values[lockColumnIndex].Value).ToString() == "1").ToString();
                }
            }
            // Both lists are rebuilt on every grid export; GetRDataRow reads them, so they must be
            // complete before any row is converted.
            OrderColumn = new List<object>();
            ColumnValueIndexs = new List<int>();
            bool FindOut = false;
            // For each requested name, in the requested order, the first visible grid column with
            // that caption is taken, and for the message grid a matching FieldName also counts.
            // For example, names ["Region", "Sales"] against columns [Id (hidden), Region, Sales]
            // yield positions 1 and 2. A name that matches nothing adds no column, and a name
            // listed twice adds its column twice.
            foreach (string s in this.OrderColumnNames)
            {
                FindOut = false;
                int index = 0;
                foreach (ChartGridColumn cgc in chart.Columns)
                {
                    if (cgc.Visible == true)
                    {
                        if (((chart.ClassIID.ToUpper() == MessageGridIID) && cgc.FieldName == s) ||
                            (cgc.Caption == s))
                        {
                            OrderColumn.Add(cgc);
                            ColumnValueIndexs.Add(index);
                            FindOut = true;
                            break;
                        }
                    }
                    // The counter also advances over hidden columns, so the stored index lines up
                    // with the row's Values array.
                    index++;
                }
                //如果在rdt.columns的caption属性下没有找到
                //那么就继续找在extension下有没有
                if (FindOut == false)
                {
                    // Extension columns are searched only when no visible grid column matched, and
                    // only the first one with that header is used.
                    foreach (ExtensionColumn ext in chart.EColumns)
                    {
                        if (ext.ColumnHeader == s)
                        {
                            OrderColumn.Add(ext);
                            ColumnValueIndexs.Add(0);
                            break;
                        }
                    }
                }
            }
            // Sum of the column widths, where a width of zero or less counts as 100; for example,
            // widths 0 and 150 give 250, which the minimum below raises to 535.5.
            decimal MaxWidth = 0;
            RDataTable rdt = new RDataTable();
            for (int i = 0; i < OrderColumn.Count; i++)
            {
                object o = OrderColumn[i];
                RDataColumn rdc = new RDataColumn();
                if (o is ChartGridColumn)
                {
                    rdc.Caption = ((ChartGridColumn)o).Caption;
                    rdc.ColumnName = ((ChartGridColumn)o).Caption;
                    rdc.Attributes = new Dictionary<string, string>();
                    // Uses the same fallback of 100 as MaxWidth, stored as text because Attributes
                    // holds strings.
                    rdc.Attributes.Add("Width", ((ChartGridColumn)o).Width > 0 ? ((ChartGridColumn)o).Width.ToString() : "100");
                    rdc.Attributes.Add("Alignment", ((ChartGridColumn)o).Alignment.ToString());
                    MaxWidth += ((ChartGridColumn)o).Width > 0 ? ((ChartGridColumn)o).Width : 100;
                    if (((ChartGridColumn)o).TotalColumn)
                    {
                        // i is the position in the output table, so these indexes refer to
                        // rdt.Columns, not chart.Columns.
                        tableObject.TotalColumnIndexs.Add(i);
                    }
                }
                else if (o is ExtensionColumn)
                {
                    rdc.Caption = ((ExtensionColumn)o).ColumnHeader;
                    rdc.ColumnName = ((ExtensionColumn)o).ColumnHeader;
                    rdc.Attributes = new Dictionary<string, string>();
                    rdc.Attributes.Add("Width", ((ExtensionColumn)o).Width > 0 ? ((ExtensionColumn)o).Width.ToString() : "100");
                    MaxWidth += ((ExtensionColumn)o).Width > 0 ? ((ExtensionColumn)o).Width : 100;
                }
                rdt.Columns.Add(rdc);
            }
            #endregion

            #region 处理表行
            foreach (ChartGridRow cgr in chart.Rows)
            {
                // Data rows come first, and the total row, if present, is appended last with
                // HasTotalRow set.
                rdt.Rows.Add(GetRDataRow(cgr, false));
            }
            if (chart.TotalRow != null)
            {
                rdt.Rows.Add(GetRDataRow(chart.TotalRow, true));
                tableObject.HasTotalRow = true;
            }
            #endregion

            tableObject.Data = rdt;

            #region 设置表格标题
            tableObject.Title = chart.Title;
            #endregion

            #region 自定义行数据
            if (chart.Rows.Length > 0)
            {
                // Only the first row's height is used for the whole table; with no rows, RowHeight
                // keeps its default.
                tableObject.RowHeight = Convert.ToDouble(chart.Rows[0].RowHeight);
            }
            #endregion

            tableObject.PageSize = new Size();
            tableObject.PageSize.Width = Convert.ToDouble(MaxWidth);
            // The height allows 25 units per row, the total row included; for example, 50 rows
            // give 1250, while 10 rows give 250 and are raised to 1056 below.
            tableObject.PageSize.Height = (rdt.Rows.Count) * 25; //用于计算PageSize.Height
            // 535.5 and 1056 are lower bounds, so small tables still get at least this page size,
            // while larger tables keep their computed size.
            if (tableObject.PageSize.Width < 535.5)
            {
                tableObject.PageSize.Width = 535.5;
            }
            if (tableObject.PageSize.Height < 1056)
            {
                tableObject.PageSize.Height = 1056;
            }
            return tableObject;
        }

        /// <summary>
        /// 转换自由表到被导出的对象,比如Alert.
        /// </summary>
        /// <param name="chart">库提供的FreeXtraChart对象</param>
        /// <returns></returns>
        private XpsObject GetXpsFreeChartObject(ScorecardResult chart)
        {
            XpsFreeChartObject freeObject = new XpsFreeChartObject();

            // The scorecard itself is passed through; only the sizes, title and display settings
            // are set here.
            freeObject.FreeChartModel = chart;
            freeObject.DefaultCellContentType = CellContentType.RTextBlock;
            freeObject.Language = "en-US";
            freeObject.SpecifyFieldName = "FI_DT_LEVEL_DOT_FIELD";
            // These six relative image paths are used only when no ImageNames were supplied, in
            // the order listed.
            if (this.ImageNames == null)
            {
                freeObject.ImageNames = new[]{
                    "image\\scorecard\\Critical.png", 
                    "image\\scorecard\\Dangerous.png", 
                    "image\\scorecard\\Warning.png", 
                    "image\\scorecard\\Standard.png", 
                    "image\\scorecard\\AboveStandard.png",
                    "image\\scorecard\\DangerousAbove.png"
                };
            }
            else
            {
                freeObject.ImageNames = this.ImageNames;
            }

            // Hidden columns keep a zero entry instead of being removed, so each array index still
            // matches its source column. Visible is compared with the number 1 here, unlike the
            // grid's bool.
            double[] cw = new double[chart.Columns.Length];
            double sumcw = 0;
            for (int i = 0; i < cw.Length; i++)
            {
                if (chart.Columns[i].Visible == 1)
                {
                    cw[i] = chart.Columns[i].ColumnWidth;
                }
                else
                    cw[i] = 0;
                sumcw += cw[i];
            }

            double[] rh = new double[chart.Rows.Length];
            double sumrh = 0;
            // Rows follow the same rule: hidden rows stay in the array with height 0.
            for (int i = 0; i < rh.Length; i++)
            {
                if (chart.Rows[i].Visible == 1)
                {
                    rh[i] = chart.Rows[i].RowHeight;
                }
                else
                    rh[i] = 0;
                sumrh += rh[i];
            }
            freeObject.ColumnWidths = cw;
            freeObject.RowHeights = rh;
            freeObject.Title = chart.Title;

            freeObject.PageSize = new Size();
            // The height adds 100 to the visible row heights, and the width is the plain sum of
            // the visible column widths; for example, rows of 20, 30 (hidden) and 40 give a height
            // of 160. Unlike the grid and report builders, no minimum page size is applied.
            freeObject.PageSize.Height = sumrh + 100;
            freeObject.PageSize.Width = sumcw;
            return freeObject;
        }

        /// <summary>
        /// 转换FRPT报表到被导出的对象.
        /// </summary>
        /// <param name="chart">FRPT图表结果对象</param>
        /// <returns></returns>
        private XpsObject GetXpsFrptChartObject(FrptChartDataResult chart)
        {
            XpsFRPTObject freeObject = new XpsFRPTObject();
            // Data is set only when the report payload is an EReportDisplayData; otherwise it
            // stays null, and the page falls back to the minimum size below.
            if (chart.FrptData != null && chart.FrptData.FIFRSData is EReportDisplayData)
                freeObject.Data = chart.FrptData.FIFRSData as EReportDisplayData;

            freeObject.Title = chart.Title;
            freeObject.ShowAllZeroData = chart.ShowAllZeroData;
            freeObject.ShowTitleType = chart.ShowTitleType;

            var rowheight = new List<double>();
            double sumcw = 0;
            double sumrh = 0;
            if (freeObject.Data != null)
            {
                // A null DisplayRows is replaced with an empty list on the report data object
                // itself, so the row count below is 0 instead of throwing.
                if (freeObject.Data.DisplayRows == null)
                    freeObject.Data.DisplayRows = new List<ERowDisplayData>();
                freeObject.DataTitle = freeObject.Data.Title;
                freeObject.ColWidths = freeObject.Data.ColWidths;
                sumcw = freeObject.ColWidths.Sum();
                // Every display row gets a fixed height of 25, whatever its content.
                for (int i = 0; i < freeObject.Data.DisplayRows.Count; i++)
                {
                    rowheight.Add(25);
                }
                sumrh = rowheight.Sum();
            }
            freeObject.RowHeights = rowheight.ToArray();

            freeObject.PageSize = new Size();
            // The width adds 50 and the height adds 100 before the minimums apply. For example,
            // three columns of 100 give 350, raised to 535.5, and 40 rows give 1000 + 100 = 1100,
            // which is kept.
            freeObject.PageSize.Width = sumcw + 50;
            freeObject.PageSize.Height = sumrh + 100;
            if (freeObject.PageSize.Width < 535.5)
            {
                freeObject.PageSize.Width = 535.5;
            }
            if (freeObject.PageSize.Height < 1056)
            {
                freeObject.PageSize.Height = 1056;
            }
            return freeObject;
        }

        /// <summary>
        /// 根据一个ChartLib的row对象得到该行的导出文件的表述
        /// </summary>
        /// <param name="cgr">ChartLib row</param>
        /// <param name="isTotalRow">是否是提供的总行对象</param>
        /// <returns></returns>
        private RDataRow GetRDataRow(ChartGridRow cgr, bool isTotalRow)
        {
            RDataRow ret = new RDataRow();
            // Adds one value and one color per OrderColumn entry, so Values and Colors stay
            // parallel to the table's columns.
            for (int i = 0; i < OrderColumn.Count; i++)
            {
                if (OrderColumn[i] is ChartGridColumn)
                {
                    ChartGridColumn cg = (ChartGridColumn)OrderColumn[i];
                    // A null cell becomes an empty string; otherwise DisplayValue is used, never
                    // the raw Value.
                    string value = (cgr.Values[ColumnValueIndexs[i]] != null) ? cgr.Values[ColumnValueIndexs[i]].DisplayValue : "";
                    // Non-empty link cells in data rows show the column's HyperlinkDisplayText
                    // instead of their own text; total rows keep their text.
                    if (!isTotalRow && cg.IsURL == 1 && !String.IsNullOrEmpty(value))
                    {
                        value = cg.HyperlinkDisplayText;
                    }
                    if (isTotalRow)
                    {
                        // In the total row, each "<br/>" in the text becomes a line break.
                        value = value.Replace("<br/>", "\r\n");
                    }
                    ret.Values.Add(value);
                    // A cell with a color string gets that color converted to a WPF color; a cell
                    // without one is drawn black.
                    if (cgr.Values[ColumnValueIndexs[i]] != null && !string.IsNullOrEmpty(cgr.Values[ColumnValueIndexs[i]].Color))
                    { ret.Colors.Add(String2Color(cgr.Values[ColumnValueIndexs[i]].Color)); }
                    else
                        ret.Colors.Add(Colors.Black);
                }
                else if (OrderColumn[i] is ExtensionColumn)
                {
                    ExtensionColumn ec = (ExtensionColumn)OrderColumn[i];
                    // An extension column shows the column's ColumnTitle in every data row and
                    // stays blank in the total row.
                    if (!isTotalRow)
                    {
                        ret.Values.Add(ec.ColumnTitle);
                    }
                    else
                    {
                        ret.Values.Add("");
                    }
                    ret.Colors.Add(Colors.Black);
                }
            }
            return ret;
        }
        /// <summary>
        /// .NET Color转换成WPF Color
        /// </summary>
        /// <param name="f"></param>
        /// <returns></returns>
        private System.Windows.Media.Color String2Color(string f)
        {
            // FromHtml reads "#RRGGBB" hex and named colors; for example, "#FF0000" gives A 255, R
            // 255, G 0, B 0, which are copied channel by channel into the WPF color.
            System.Drawing.Color clr = System.Drawing.ColorTranslator.FromHtml(f);
            return System.Windows.Media.Color.FromArgb(clr.A, clr.R, clr.G, clr.B);
        }
        /// <summary>
        /// 得到XPS导出的时候的带导出文件的XZ标签半晌对象列表
        /// </summary>
        /// <param name="chart">ZALVITRAChart对象</param>
        /// <returns></returns>
        private List<XpsXZPivotObject> GetXZPivotList(ChartResultBase chart)
        {
            // Builds one entry per pivot, plus an extra entry for every pivot that has levels;
            // Y-axis pivots are inserted at the front and all others appended.
            List<XpsXZPivotObject> list = new List<XpsXZPivotObject>();
            foreach (Pivot p in chart.Pivots)
            {
                XpsXZPivotObject xpo = new XpsXZPivotObject();
                xpo.IsInTop = (p.Position == 1);
                xpo.Caption = p.Caption;
                string value = "";

                //首先到selecteddisplayvalue里面找
                //再根据selecteddisplayvalue里面的值到selectedvalue里面找
                if (p.SelectedDisplayValues != null)
                {
                    // Values are joined with commas and the trailing comma is cut off; for
                    // example, ["East", "West"] builds "East,West," and ends as "East,West".
                    foreach (string s in p.SelectedDisplayValues) { value += s + ","; }

                    if (!string.IsNullOrEmpty(value))
                    {
                        value = value.Substring(0, value.Length - 1);
                    }
                }
                // SelectedValues is read only when the display values produced nothing.
                if (string.IsNullOrEmpty(value) && p.SelectedValues != null)
                {
                    foreach (string s in p.SelectedValues) { value += s + ","; }

                    if (!string.IsNullOrEmpty(value))
                    {
                        value = value.Substring(0, value.Length - 1); //去除后面的","
                    }
                }
                /// 如果为Y轴并且IsInTop=true
                /// 要求导出到PDF的时候
                /// Y轴Value用SelectCaption
                if (xpo.IsInTop && p.Type == PivotType.YAxis)
                {
                    // A Y-axis pivot in the top area is labelled "Y", and its SelectCaption
                    // replaces the joined values.
                    xpo.Caption = "Y";
                    value = p.SelectCaption;
                }

                // When no value was found, DefaultValue is used, and the token "@all" is shown as
                // "( All )".
                xpo.Value = !string.IsNullOrEmpty(value) ? value : p.DefaultValue;
                if (xpo.Value == "@all")
                {
                    xpo.Value = "( All )";
                }

                // An empty caption sets CaptionVisible to false instead of showing a blank label.
                if (string.IsNullOrEmpty(xpo.Caption))
                {
                    xpo.CaptionVisible = false;
                }
                else { xpo.CaptionVisible = true; }

                if (p.Type == PivotType.YAxis)
                {
                    // For FRPT results, a Y-axis pivot is left out when its PivotItemList holds
                    // zero or one item; for other chart types it is always included. Because each
                    // one is inserted at index 0, several Y-axis pivots end up in reverse order.
                    if (!(chart is FrptChartDataResult) || p.PivotItemList == null || p.PivotItemList.Length > 1)
                        //YAxis加入从指定的索引加入
                        list.Insert(0, xpo);
                }
                else
                {
                    list.Add(xpo);
                }
                //Level
                if (p.Level != null && p.Level.Length > 0)
                {
                    XpsXZPivotObject xpoLevel = new XpsXZPivotObject();
                    xpoLevel.IsInTop = true;
                    xpoLevel.CaptionVisible = true;
                    xpoLevel.Caption = Languages["Level"];
                    xpoLevel.Value = p.SelectedLevel;
                    list.Add(xpoLevel);
                }
            }
            return list;
        }

        /// <summary>
        /// 转换报表为Open Xml Excel的格式
        /// </summary>
        /// <param name="chart"></param>
        /// <returns></returns>
        private COpenXmlExcelSheet ConvertToOpenXmlObject(GridResult chart)
        {
            COpenXmlExcelSheet sheet = new COpenXmlExcelSheet();

            List<List<IOpenXmlExcelStyleAndData>> rl = new List<List<IOpenXmlExcelStyleAndData>>();
            // sheet.DataMatrix refers to rl, so each row added to rl below lands in the sheet
            // directly.
            sheet.DataMatrix = rl;
            List<IOpenXmlExcelStyleAndData> lie = null;
            ChartFormatedData chartformateddata = null;
            ChartGridRow rdr = null;

            #region treatment of the header of Grid column
            // Applies the same in-place message-grid changes as the XPS path, plus formats. The
            // lock column's "showdatasourcename" makes AddRealRowData write the "True"/"False"
            // display text instead of the raw value, and CreateTime gets a month/day/year format
            // with a 24-hour clock.
            if (chart.ClassIID.ToUpper() == MessageGridIID)
            {
                var lockColumnIndex = 0;
                for (int j = 0; j < chart.Columns.Length; j++)
                {
                    if (chart.Columns[j].FieldName.Equals("lock", StringComparison.OrdinalIgnoreCase))
                    {
                        chart.Columns[j].Caption = Languages["Pin"];
                        chart.Columns[j].Alignment = ColumnHorizontalAlignment.Center;
                        chart.Columns[j].Format = "showdatasourcename";

                        lockColumnIndex = j;
                        continue;
                    }
                    else if (chart.Columns[j].FieldName.Equals("CreateTime", StringComparison.OrdinalIgnoreCase))
                    {
                        chart.Columns[j].Caption = Languages["Create Time"];
                        chart.Columns[j].Format = "{0:MM/dd/yyyy HH:mm:ss}";
                        continue;
                    }
                    else if (chart.Columns[j].FieldName.Equals("Content", StringComparison.OrdinalIgnoreCase))
                    {
                        chart.Columns[j].Caption = Languages["Message Content"];
                        continue;
                    }
                }
                foreach (var row in chart.Rows)
                {

                    row.Values[lockColumnIndex].DisplayValue = ((row.Values[lockColumnIndex].Value).ToString() == "1").ToString();
                }
            }
            // Uses the same matching as the XPS table path; the lists are rebuilt here because
            // AddRealRowData reads them.
            OrderColumn = new List<object>();
            ColumnValueIndexs = new List<int>();
            bool FindOut = false;
            foreach (string s in this.OrderColumnNames)
            {
                FindOut = false;
                int index = 0;
                foreach (ChartGridColumn cgc in chart.Columns)
                {
                    if (cgc.Visible == true)
                    {
                        if (((chart.ClassIID.ToUpper() == MessageGridIID) && cgc.FieldName == s) ||
                            (cgc.Caption == s))
                        {
                            OrderColumn.Add(cgc);
                            ColumnValueIndexs.Add(index);
                            FindOut = true;
                            break;
                        }
                    }
                    index++;
                }
                //如果在rdt.columns的caption属性下没有找到
                //那么就继续找在extension下有没有
                if (FindOut == false)
                {
                    foreach (ExtensionColumn ext in chart.EColumns)
                    {
                        if (ext.ColumnHeader == s)
                        {
                            OrderColumn.Add(ext);
                            ColumnValueIndexs.Add(0);
                            break;
                        }
                    }
                }
            }

            // columnCount sets the end of every merge range; for example, 3 columns give the
            // letter C and the range "A1:C1".
            var columnCount = OrderColumn.Count;
            foreach (object o in OrderColumn)
            {
                if (o is ChartGridColumn)
                {
                    // The width list follows output order, with the same fallback of 100 for
                    // widths of zero or less.
                    sheet.WidthList.Add((((ChartGridColumn)o).Width > 0) ? Convert.ToDouble(((ChartGridColumn)o).Width) : 100); //可以自动到串
                }
                else if (o is ExtensionColumn)
                {
                    sheet.WidthList.Add((((ExtensionColumn)o).Width > 0) ? Convert.ToDouble(((ExtensionColumn)o).Width) : 100);
                }
            }
            #endregion

            //报表标题
            /// <summary>
            /// 完成当前正在处理的行
            /// 非常重要:正在当前的时候处理，就要给行标加上完成后的行数
            /// 例如 :如果是处理Title行，就要在处理完成后 rowcount+1
            /// 这样才能add到正确的行位置
            /// </summary>
            var currentRowIndex = 0;

            // currentRowIndex is the 1-based number of the last row written. It is raised as each
            // row is added, so RowHeightList keys and merge ranges use Excel row numbers. Without
            // a Name, no title rows are written and the content starts at row 1.
            if (!string.IsNullOrEmpty(chart.Name))
            {
                lie = new List<IOpenXmlExcelStyleAndData>();
                chartformateddata = new ChartFormatedData();
                chartformateddata.CAlignment = new CellAlignment();
                chartformateddata.CAlignment.Align = GetAlignment("");
                chartformateddata.DataType = CellDataType.String;
                chartformateddata.FormatCode = "";
                chartformateddata.CFont = new CellFont();
                chartformateddata.CFont.FontSize = 14;
                // The "As Of" time is appended only when ShowRefreshTime is set and the chart is
                // not the message grid; this is the only place the class reads that property.
                if (this.ShowRefreshTime && chart.ClassIID.ToUpper() != MessageGridIID)
                {
                    chartformateddata.Value = chart.Name + "   As Of " + chart.TempValue;
                }
                else
                    chartformateddata.Value = chart.Name;

                chartformateddata.MergedCellsPosition = "A1:" + ConvertColNumber(columnCount) + "1";
                lie.Add(chartformateddata);
                currentRowIndex++;
                rl.Add(lie);
                // Row 1 is given a height of 23; the blank row 2 and the spacer rows further down
                // get no RowHeightList entry of their own.
                sheet.RowHeightList.Add(currentRowIndex, 23d);

                //第二行空白处理，功能是完全占据第一行
                lie = new List<IOpenXmlExcelStyleAndData>();
                chartformateddata = new ChartFormatedData();
                // A second merged row with no value, spanning the same columns, leaves a blank row
                // under the name.
                chartformateddata.MergedCellsPosition = "A2:" + ConvertColNumber(columnCount) + "2";
                lie.Add(chartformateddata);
                currentRowIndex++;
                rl.Add(lie);
            }

            #region treatment of "Selected YZX Pivot"

            //Y轴的切片
            if (chart.Pivots != null)
            {
                foreach (Pivot p in chart.Pivots)
                {
                    // Each top Y-axis pivot produces a two-cell row: a label, which is "Selected
                    // Report" when ClassIID is FRPT in any case and "Selected Y" otherwise,
                    // followed by the pivot's SelectCaption.
                    if (p.Position == 1 && p.Type ==  PivotType.YAxis)
                    {
                        lie = new List<IOpenXmlExcelStyleAndData>();
                        chartformateddata = new ChartFormatedData();
                        chartformateddata.CAlignment = new CellAlignment();
                        chartformateddata.CAlignment.Align = GetAlignment("");
                        chartformateddata.DataType = CellDataType.String;
                        chartformateddata.FormatCode = "";
                        chartformateddata.Value = "FRPT".Equals(chart.ClassIID, StringComparison.OrdinalIgnoreCase)?"Selected Report":"Selected Y";
                        lie.Add(chartformateddata);

                        chartformateddata = new ChartFormatedData();
                        chartformateddata.CAlignment = new CellAlignment();
                        chartformateddata.CAlignment.Align = GetAlignment("");
                        chartformateddata.DataType = CellDataType.String;
                        chartformateddata.FormatCode = "";
                        chartformateddata.Value = p.SelectCaption;
                        lie.Add(chartformateddata);
                        currentRowIndex++;
                        sheet.RowHeightList.Add(currentRowIndex, 18d);
                        rl.Add(lie);
                    }
                }
                //as 具有Y轴切片后还随有一行换行符						
                var haveYPivot = false;
                // This second pass writes the other top pivots through AddPivotRow, each followed
                // by a level row when the pivot has levels; haveYPivot becomes true as soon as one
                // such pivot row is written.
                foreach (Pivot p in chart.Pivots)
                {
                    if (p.Position == 1 && p.Type != PivotType.YAxis)
                    {
                        haveYPivot = true;
                        lie = AddPivotRow(p);
                        currentRowIndex++;
                        sheet.RowHeightList.Add(currentRowIndex, 18d);
                        rl.Add(lie);
                        //Add Level
                        if (p.Level != null && p.Level.Length > 0)
                        {
                            lie = new List<IOpenXmlExcelStyleAndData>();
                            chartformateddata = new ChartFormatedData();
                            chartformateddata.CAlignment = new CellAlignment();
                            chartformateddata.CAlignment.Align = GetAlignment("");
                            chartformateddata.DataType = CellDataType.String;
                            chartformateddata.FormatCode = "";
                            chartformateddata.Value = Languages["Level"];
                            lie.Add(chartformateddata);
                            chartformateddata = new ChartFormatedData();
                            chartformateddata.CAlignment = new CellAlignment();
                            chartformateddata.CAlignment.Align = GetAlignment("");
                            chartformateddata.DataType = CellDataType.String;
                            chartformateddata.FormatCode = "";
                            chartformateddata.Value = p.SelectedLevel;
                            lie.Add(chartformateddata);
                            currentRowIndex++;
                            sheet.RowHeightList.Add(currentRowIndex, 18d);
                            rl.Add(lie);
                        }
                    }
                }
                // A single empty row follows the pivot rows from the second pass.
                if (haveYPivot)
                {
                    lie = new List<IOpenXmlExcelStyleAndData>();
                    currentRowIndex++;
                    rl.Add(lie);
                }
            }
            #endregion

            #region treatment of "Chart Title"
            if (!string.IsNullOrEmpty(chart.Title))
            {
                //报表标题
                lie = new List<IOpenXmlExcelStyleAndData>();
                chartformateddata = new ChartFormatedData();
                // The counter rises before the range is built, because the merge must name this
                // row's own number; for example, with a Name and no pivots, the title lands on row
                // 3 as "A3:C3" for three columns.
                currentRowIndex++;
                chartformateddata.CAlignment = new CellAlignment();
                chartformateddata.CAlignment.Align = GetAlignment("center");
                chartformateddata.DataType = CellDataType.String;
                chartformateddata.FormatCode = "";
                chartformateddata.CFont = new CellFont();
                chartformateddata.CFont.FontSize = 14;
                chartformateddata.Value = chart.Title;
                chartformateddata.MergedCellsPosition = "A" + currentRowIndex + ":" + ConvertColNumber(columnCount) + currentRowIndex;
                lie.Add(chartformateddata);
                rl.Add(lie);
                sheet.RowHeightList.Add(currentRowIndex, 20d);
            }
            #endregion

            #region treatment of "real header of Table-wise"
            //报表具体列头
            lie = new List<IOpenXmlExcelStyleAndData>();
            // Header cells follow OrderColumn; extension headers pass "", which GetAlignment maps
            // to left.
            foreach (object o in OrderColumn)
            {
                if (o is ChartGridColumn)
                {
                    chartformateddata = CreateHeaderCell(((ChartGridColumn)o).Caption, ((ChartGridColumn)o).Alignment.ToString());
                }
                else if (o is ExtensionColumn)
                {
                    chartformateddata = CreateHeaderCell(((ExtensionColumn)o).ColumnHeader, "");
                }
                lie.Add(chartformateddata);
            }
            currentRowIndex++;
            sheet.RowHeightList.Add(currentRowIndex, 18d);
            rl.Add(lie);
            #endregion

            #region treatment of "real body of Table-wise"
            // Each data row is built by AddRealRowData in OrderColumn order and given a height of
            // 18.
            for (int i = 0; i < chart.Rows.Length; i++)
            {
                rdr = chart.Rows[i];
                lie = AddRealRowData(rdr, false);
                currentRowIndex++;
                sheet.RowHeightList.Add(currentRowIndex, 18d);
                rl.Add(lie);
            }
            #endregion

            #region treatment of "TotalRow-wise"
            if (chart.TotalRow != null)
            {
                lie = AddRealRowData(chart.TotalRow, true);
                currentRowIndex++;
                // The total row uses its own height from the chart instead of 18.
                sheet.RowHeightList.Add(currentRowIndex, Convert.ToDouble(chart.TotalRow.RowHeight));
                rl.Add(lie);
            }
            #endregion


            #region treatment of "Selected XZ Pivot"
            //固定加在最底部
            if (chart.Pivots != null)
            {
                // Bottom pivots (Position 0) come after a blank row; nothing is written when there
                // are none.
                if (chart.Pivots.Where(p => p.Position == 0).Count() > 0)
                {
                    lie = new List<IOpenXmlExcelStyleAndData>();
                    currentRowIndex++;
                    rl.Add(lie);

                    foreach (Pivot p in chart.Pivots)
                    {
                        if (p.Position == 0)
                        {
                            lie = AddPivotRow(p);
                            currentRowIndex++;
                            sheet.RowHeightList.Add(currentRowIndex, 18d);
                            rl.Add(lie);
                        }
                    }
                }
            }
            #endregion

            return sheet;
        }

        //创建表头Cell
        private ChartFormatedData CreateHeaderCell(string value, string align)
        {
            // Header cells are bold and have a fixed fill color; they are left-aligned unless
            // align is "center" or "right".
            ChartFormatedData chartformateddata = new ChartFormatedData();
            chartformateddata.CAlignment = new CellAlignment();
            chartformateddata.CAlignment.Align = GetAlignment(align);
            chartformateddata.CFont = new CellFont();
            chartformateddata.CFont.IsBold = true;
            chartformateddata.CFill = new CellFill();
            chartformateddata.CFill.FillColor = "#68686B";
            chartformateddata.DataType = CellDataType.String;
            chartformateddata.FormatCode = "";
            chartformateddata.Value = value;
            return chartformateddata;
        }

        private List<IOpenXmlExcelStyleAndData> AddPivotRow(Pivot pvt)
        {
            // Returns a two-cell row holding the pivot caption and its selected values, chosen in
            // the same order as in GetXZPivotList but without the Y-axis override.
            List<IOpenXmlExcelStyleAndData> lie = new List<IOpenXmlExcelStyleAndData>();
            ChartFormatedData chartformateddata = new ChartFormatedData();
            chartformateddata.CAlignment = new CellAlignment();
            chartformateddata.CAlignment.Align = GetAlignment("");
            chartformateddata.DataType = CellDataType.String;
            chartformateddata.FormatCode = "";
            chartformateddata.Value = pvt.Caption;
            lie.Add(chartformateddata);

            string value = "";
            if (pvt.SelectedDisplayValues != null)
            {
                foreach (string s in pvt.SelectedDisplayValues) { value += s + ","; }
                if (!string.IsNullOrEmpty(value))
                {
                    value = value.Substring(0, value.Length - 1);
                }
            }

            if (string.IsNullOrEmpty(value) && pvt.SelectedValues != null)
            {
                foreach (string s in pvt.SelectedValues) { value += s + ","; }
                if (!string.IsNullOrEmpty(value))
                {
                    value = value.Substring(0, value.Length - 1);
                }
            }
            // DefaultValue is used when nothing was selected, and "@all" is shown as "( All )".
            value = !string.IsNullOrEmpty(value) ? value : pvt.DefaultValue;
            if (value == "@all")
            {
                value = "( All )";
            }
            chartformateddata = new ChartFormatedData();
            chartformateddata.CAlignment = new CellAlignment();
            chartformateddata.CAlignment.Align = GetAlignment("");
            chartformateddata.DataType = CellDataType.String;
            chartformateddata.FormatCode = "";
            chartformateddata.Value = value;
            lie.Add(chartformateddata);
            return lie;
        }

        /// <summary>
        /// 清除无效字符
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private object ConvertIvalidChars(object s)
        {
            // Null and non-string values pass through untouched.
            if (s == null)
            {
                return s;
            }
            if (s.GetType() != typeof(string))
            {
                return s;
            }
            // Removes vertical tab, bell and NUL, plus every character in the Unicode Other
            // category (control, format, private-use, surrogate and unassigned). CR, LF and tab
            // are controls, so they are removed too; total-row values never reach this step, so
            // their converted line breaks remain.
            s = Regex.Replace(s as string, @"[\v\a\0\p{C}]", "");
            return s;
        }

        /// <summary>
        /// 处理格式字符
        /// </summary>
        /// <param name="format"></param>
        /// <param name="cellDataType"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private string ProcessFormat(string format, CellDataType cellDataType, object value)
        {
            // A null or empty format is returned as it is.
            string rtnFormat = format;
            if (String.IsNullOrEmpty(rtnFormat)) return rtnFormat;
            // Literal "*" and "@" characters are wrapped in double quotes; for example, {0:0 *}
            // becomes {0:0 "*"}.
            if (format.IndexOf("*") >= 0)
            {
                rtnFormat = rtnFormat.Replace("*", "\"*\"");
            }
            if (format.IndexOf("@") >= 0)
            {
                rtnFormat = rtnFormat.Replace("@", "\"@\"");
            }

            // For integer values, decimal placeholders written with "#" are dropped; for example,
            // "{0:#,##0.##}" becomes "{0:#,##0}", while a ".00" part is kept.
            if (cellDataType == CellDataType.Integer && Regex.IsMatch(rtnFormat, @"[.][#]+"))
            {
                rtnFormat = Regex.Replace(rtnFormat, @"[.][#]+", "");
            }
            else if (cellDataType == CellDataType.Float)
            {
                // For floats, the format is tried on the value, and when the result shows no '.',
                // the decimal section is cut. For example, "{0:0.##}" on 5.0 formats as "5", so
                // the format becomes "{0:0}". A format that throws when applied is left unchanged.
                try
                {
                    if (string.Format(rtnFormat, value).IndexOf('.') < 0)
                    {
                        rtnFormat = Regex.Replace(rtnFormat, @"[.][0#]*(.*)[}]","$1}");
                    }
                }
                catch { }
            }


            return rtnFormat;
        }

        /// <summary>
        /// 处理json date
        /// </summary>
        /// <param name="val"></param>
        /// <param name="format"></param>
        /// <returns></returns>
        private object ProcessSpecialFormat(object val, string format, out bool isProcessed)
        {
            object rtnValue = val;
            isProcessed = false;
            // Null values and blank formats come back unchanged, with isProcessed false.
            if (val == null || string.IsNullOrWhiteSpace(format)) return rtnValue;
            // A string value under the "{0:MMM-yyyy}" format (spaces ignored) is read as four year
            // digits followed by two month digits. It becomes the first day of that month,
            // formatted with the given format. isProcessed then tells the caller to drop the
            // format, because the value is already text.
            if (GetDataType(rtnValue.GetType()) == CellDataType.String && string.Equals(format.Replace(" ", ""), "{0:MMM-yyyy}"))
            {
                string dataTime = rtnValue.ToString();
                // Values of any other length, and digits that do not form a valid date, are left
                // as they were.
                if (dataTime.Length == 6)
                {
                    try
                    {
                        rtnValue = new DateTime(Convert.ToInt32(dataTime.Substring(0, 4)), Convert.ToInt32(dataTime.Substring(4)), 1);
                        rtnValue = string.Format(format, rtnValue);
                        isProcessed = true;
                    }
                    catch { }
                }
            }
            else //检查是是时间戳格式
            {
                // Any other value whose text contains a timestamp shaped like yyyy-MM-ddTHH:mm:ss
                // anywhere (the pattern is not anchored) is parsed into a DateTime. isProcessed
                // stays false, so the column format still applies, and a failed parse keeps the
                // original value.
                string s = rtnValue.ToString();
                if (Regex.Match(s, @"\d{4}-[01]\d-[0-3]\dT[0-2]\d:[0-5]\d:[0-5]\d").Success)
                {
                    try
                    {
                        rtnValue = DateTime.Parse(s);
                    }
                    catch { }
                }

            }

            return rtnValue;
        }

        private List<IOpenXmlExcelStyleAndData> AddRealRowData(ChartGridRow rdr, bool isTotalRow)
        {
            List<IOpenXmlExcelStyleAndData> lie = new List<IOpenXmlExcelStyleAndData>();
            ChartFormatedData chartformateddata = null;
            ChartGridColumn colobj = null;
            // Builds one cell per OrderColumn entry, in the same order as the header row.
            for (int j = 0; j < OrderColumn.Count; j++)
            {
                chartformateddata = new ChartFormatedData();

                if (OrderColumn[j] is ChartGridColumn)
                {
                    colobj = (ChartGridColumn)OrderColumn[j];
                    // ColumnValueIndexs maps the output position back to the matching cell in the
                    // row's Values.
                    var  displayData = rdr.Values[ColumnValueIndexs[j]];
                    #region 数据源显示名称格式
                    var format = colobj.Format;
                    // Clock-formatted and "showdatasourcename" columns prefer the display text and
                    // fall back to the raw value; all other columns prefer the raw value, which
                    // keeps its own type for GetDataType.
                    if (colobj.ClockFormat>0)
                    {
                        chartformateddata.Value =  displayData == null ? "" : displayData.DisplayValue ?? displayData.Value;
                    }
                    else if ("showdatasourcename".Equals(format,StringComparison.OrdinalIgnoreCase))
                    {
                        chartformateddata.Value =  displayData == null ? "" : displayData.DisplayValue ?? displayData.Value;
                    }
                    else
                        chartformateddata.Value = displayData == null ? "" : displayData.Value ?? displayData.DisplayValue;
                    #endregion

                    if (displayData!=null && !string.IsNullOrEmpty(displayData.Color))
                    {
                        var clr = System.Drawing.ColorTranslator.FromHtml(displayData.Color);
                        chartformateddata.CFont = new CellFont();
                        // The color's alpha is masked off and the rest written as six hex digits;
                        // for example, "#1A2B3C" gives "1A2B3C". Colored cells are also made bold.
                        chartformateddata.CFont.ForeColor = (clr.ToArgb() & 0x00FFFFFF).ToString("X6");
                        chartformateddata.CFont.IsBold = true;
                    }

                    if (isTotalRow)
                    {
                        // Total-row values become strings with each "<br/>" turned into a line
                        // break, and they skip the link, date and character steps.
                        chartformateddata.Value = chartformateddata.Value.ToString().Replace("<br/>", "\r\n");
                    }
                    else if (colobj.IsURL == 1 && !String.IsNullOrEmpty(chartformateddata.Value.ToString()))
                    {
                        chartformateddata.Value = colobj.HyperlinkDisplayText;
                    }
                    else
                    {
                        // Data cells go through date handling first, then invalid-character
                        // removal; when the date step already produced formatted text, the column
                        // format is cleared so it is not applied a second time.
                        bool processd;
                        chartformateddata.Value = ConvertIvalidChars(ProcessSpecialFormat(chartformateddata.Value, format, out processd));
                        if (processd)
                        {
                            format = "";
                        }
                    }

                    //set data type
                    chartformateddata.DataType = this.GetDataType(chartformateddata.Value == null ? typeof(string) : chartformateddata.Value.GetType());


                    //processing data format
                    chartformateddata.FormatCode = ProcessFormat(format, chartformateddata.DataType, chartformateddata.Value);
                    //set real decimal format
                    if (chartformateddata.DataType == CellDataType.Integer || chartformateddata.DataType == CellDataType.Float)
                    {
                        // A bare "{0}" on a number is replaced by a format with as many decimals
                        // as DisplayValue shows. Element 3 of decimal.GetBits holds the scale in
                        // bits 16 to 23, so "12.340" gives scale 3 and "{0:0.000}". A missing or
                        // unparsable DisplayValue leaves "{0}".
                        if (chartformateddata.FormatCode == "{0}")
                        {
                            try
                            {
                                int decimalLen = (decimal.GetBits(decimal.Parse(displayData.DisplayValue))[3] >> 16) & 0x7FFF;
                                if (decimalLen > 0)
                                {
                                    chartformateddata.FormatCode = "{0:0." + new string('0', decimalLen) + "}";
                                }
                            }
                            catch { }
                        }
                    }


                    //set format alignment
                    if (colobj != null)
                    {
                        // colobj is always set in this branch, so every grid cell takes its
                        // column's alignment.
                        chartformateddata.CAlignment = new CellAlignment();
                        chartformateddata.CAlignment.Align = GetAlignment(colobj.Alignment.ToString());
                    }

                    //total column
                    if (colobj.TotalColumn)
                    {
                        // Cells in columns flagged TotalColumn get a fixed fill color.
                        chartformateddata.CFill = new CellFill();
                        chartformateddata.CFill.FillColor = "#C4C4C5";
                    }
                }
                else if (OrderColumn[j] is ExtensionColumn)
                {
                    ExtensionColumn ecolobj = (ExtensionColumn)OrderColumn[j];
                    // Extension cells carry ColumnTitle, or "" in the total row, and are
                    // left-aligned.
                    chartformateddata.Value = isTotalRow ? "" : ecolobj.ColumnTitle;
                    chartformateddata.DataType = GetDataType(chartformateddata.Value == null ? typeof(string) : chartformateddata.Value.GetType());
                    chartformateddata.CAlignment = new CellAlignment();
                    chartformateddata.CAlignment.Align = GetAlignment("");
                }

                //设置总行
                if (isTotalRow)
                {
                    // Every cell of the total row gets the same fill as the total columns,
                    // replacing any fill set above.
                    chartformateddata.CFill = new CellFill();
                    chartformateddata.CFill.FillColor = "#C4C4C5";
                }
                lie.Add(chartformateddata);
            }
            return lie;
        }

        private DocumentFormat.OpenXml.Spreadsheet.Alignment GetAlignment(string align)
        {
            // Left alignment with wrapping is the default. "center" and "right" match without
            // regard to case, and any other text, null included, stays left.
            DocumentFormat.OpenXml.Spreadsheet.Alignment alignment =
                new DocumentFormat.OpenXml.Spreadsheet.Alignment()
                {
                    Horizontal = DocumentFormat.OpenXml.Spreadsheet.HorizontalAlignmentValues.Left,
                    WrapText = true
                };
            if (string.Equals(align, "center", StringComparison.OrdinalIgnoreCase))
            {
                alignment =
                new DocumentFormat.OpenXml.Spreadsheet.Alignment()
                {
                    Horizontal = DocumentFormat.OpenXml.Spreadsheet.HorizontalAlignmentValues.Center,
                    WrapText = true
                };
            }
            else if (string.Equals(align, "right", StringComparison.OrdinalIgnoreCase))
            {
                alignment =
                new DocumentFormat.OpenXml.Spreadsheet.Alignment()
                {
                    Horizontal = DocumentFormat.OpenXml.Spreadsheet.HorizontalAlignmentValues.Right,
                    WrapText = true
                };
            }

            return alignment;
        }
        private string ConvertColNumber(int colnum)
        {
            // Counts up from "" one label per step, in the style of Excel column names: 3 gives
            // "C", 26 gives "Z", 27 turns "Z" into "AA", and 53 turns "AZ" into "BA". A count of
            // zero gives "".
            Regex rgx = new Regex("Z+");
            string ret = "";
            MatchCollection matches = null;
            for (int i = 0; i < colnum; i++)
            {
                matches = rgx.Matches(ret);
                // A run of Z's means a carry. If the run starts the label, every Z becomes A and
                // one more A is added; otherwise the letter before the run goes up by one and the
                // Z's become A.
                if (matches.Count > 0)
                {
                    string s = ret.Substring(0, matches[0].Index);
                    if (String.IsNullOrEmpty(s))
                    {
                        ret = ret.Replace('Z', 'A') + 'A';
                    }
                    else
                    {
                        char lastchar = s[s.Length - 1];
                        lastchar = (char)(lastchar + 1);
                        ret = lastchar.ToString() + ret.Substring(matches[0].Index).Replace('Z', 'A');
                    }
                }
                else
                {
                    // Without a Z, the last letter simply goes up by one; for example, "AB"
                    // becomes "AC".
                    if (String.IsNullOrEmpty(ret))
                    {
                        ret = "A";
                    }
                    else
                    {
                        char lastchar = ret[ret.Length - 1];
                        lastchar = (char)(lastchar + 1);
                        ret = ret.Substring(0, ret.Length - 1) + lastchar.ToString();
                    }
                }
            }
            return ret;
        }

        private CellDataType GetDataType(Type typ)
        {
            // Types not listed, such as string, byte, char and object, map to String.
            CellDataType cellDataType = CellDataType.String;
            // Type.GetTypeCode reports an enum as its underlying integer type, so enum values map
            // to Integer.
            switch (Type.GetTypeCode(typ))
            {
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                    cellDataType = CellDataType.Integer;
                    break;
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    cellDataType = CellDataType.Float;
                    break;
                case TypeCode.DateTime:
                    cellDataType = CellDataType.Date;
                    break;
                case TypeCode.Boolean:
                    cellDataType = CellDataType.Bool;
                    break;
            }
            return cellDataType;
        }
    }
}
