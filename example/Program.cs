using System;
using System.Collections.Generic;
using System.IO;
using DORBERIA.ZALVITRA.Contracts.DataObjects.Chart;
using DORBERIA.ZALVITRA.Export;

namespace Example
{
    /// <summary>
    /// Writes one export of a small grid: example &lt;xlsx|pdf|xps|html&gt; &lt;file&gt;.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: example <xlsx|pdf|xps|html> <file>");
                return 2;
            }
            Dictionary<string, string> languages = new Dictionary<string, string>()
            {
                { "Pin", "Pin" }, { "Create Time", "Create Time" }, { "Message Content", "Message Content" }, { "Level", "Level" }
            };
            WeltaRelor relor = new WeltaRelor(languages, new[] { "Region", "Product", "Units", "Revenue" }) { ShowRefreshTime = true };
            GridResult grid = CreateGrid();
            switch (args[0])
            {
                case "xlsx":
                    File.WriteAllBytes(args[1], relor.ConvertToExcel(grid));
                    break;
                case "pdf":
                    File.WriteAllBytes(args[1], relor.ConvertChartToPdf(grid, null, true, "Figures are unaudited."));
                    break;
                case "xps":
                    File.WriteAllBytes(args[1], relor.ConvertToXps(grid, null, true, "Figures are unaudited."));
                    break;
                case "html":
                    File.WriteAllText(args[1], relor.ConvertChartToHtml(grid, "print"));
                    break;
                default:
                    Console.Error.WriteLine("unknown export: " + args[0]);
                    return 2;
            }
            Console.WriteLine("wrote " + args[1]);
            return 0;
        }

        private static GridResult CreateGrid()
        {
            return new GridResult()
            {
                Name = "Sales by Region",
                ClassName = "Grid",
                ClassIID = "5A0F8E2C-3B7D-4C1A-9E64-2D8B7F1C0A93",
                Title = "First Quarter",
                TempValue = "03/31/2026 18:00:00",
                Pivots = new[]
                {
                    new Pivot() { Position = 1, Type = PivotType.XAxis, Caption = "Year", SelectedDisplayValues = new[] { "2026" } },
                    new Pivot() { Position = 0, Type = PivotType.ZAxis, Caption = "Currency", DefaultValue = "@all" }
                },
                Columns = new[]
                {
                    new ChartGridColumn() { FieldName = "Region", Caption = "Region", Visible = true, Width = 120 },
                    new ChartGridColumn() { FieldName = "Product", Caption = "Product", Visible = true, Width = 140 },
                    new ChartGridColumn() { FieldName = "Units", Caption = "Units", Visible = true, Width = 80, Alignment = ColumnHorizontalAlignment.Right, Format = "{0:#,##0}" },
                    new ChartGridColumn() { FieldName = "Revenue", Caption = "Revenue", Visible = true, Width = 110, Alignment = ColumnHorizontalAlignment.Right, Format = "{0:#,##0.00}", TotalColumn = true }
                },
                EColumns = new ExtensionColumn[0],
                Rows = new[]
                {
                    Row("North", "Widget", 1200, 15600.5m),
                    Row("South", "Gadget", 830, 9960.25m),
                    Row("West", "Widget", 455, 5915m)
                },
                TotalRow = Row("Total", "", 2485, 31475.75m)
            };
        }

        private static ChartGridRow Row(string region, string product, int units, decimal revenue)
        {
            return new ChartGridRow()
            {
                RowHeight = 20,
                Values = new[]
                {
                    new ChartGridCell() { Value = region, DisplayValue = region },
                    new ChartGridCell() { Value = product, DisplayValue = product },
                    new ChartGridCell() { Value = units, DisplayValue = units.ToString("#,##0") },
                    new ChartGridCell() { Value = revenue, DisplayValue = revenue.ToString("#,##0.00"), Color = revenue < 6000 ? "#C00000" : null }
                }
            };
        }
    }
}
