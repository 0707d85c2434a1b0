/*
 * Builds three complete HTML pages from one shared chart page and two endings, plus the JSON
 * serializer whose output fills them. The shared page reads the chart from the token ξ and draws
 * it as a table. The print ending calls window.print once the page has loaded. The export ending
 * posts the chart back as JSON, with an exportType of xps or pdf.
 */
using Newtonsoft.Json;

namespace DORBERIA.ZALVITRA.Export.Handle
{
    /// <summary>
    /// The HTML pages of WeltaRelor.ConvertChartToHtml: each shows the chart whose JSON replaces ξ,
    /// then prints it or posts it back for the XPS or PDF export.
    /// </summary>
    public static class PrintHelper
    {
        /// <summary>
        /// The script element is left open so that each ending can add more script before closing
        /// it. A hidden column gets no header or cell, but its values are still read by the
        /// column's full index i, so Values stays aligned with Columns. When TotalRow is present,
        /// it is drawn as the last row.
        /// </summary>
        private const string _chartPage = @"<!DOCTYPE html>
<html>
<head><meta charset=""utf-8"" /><title>Chart</title></head>
<body>
<h2 id=""chartName""></h2>
<h3 id=""chartTitle""></h3>
<table id=""chartGrid"" border=""1"" cellspacing=""0"" cellpadding=""3""></table>
<script type=""text/javascript"">
var chart = ξ;
document.getElementById('chartName').textContent = chart.Name || '';
document.getElementById('chartTitle').textContent = chart.Title || '';
if (chart.Columns && chart.Rows) {
    var grid = document.getElementById('chartGrid'), header = grid.insertRow();
    chart.Columns.forEach(function (column) {
        if (column.Visible) { var th = document.createElement('th'); th.textContent = column.Caption || ''; header.appendChild(th); }
    });
    chart.Rows.concat(chart.TotalRow ? [chart.TotalRow] : []).forEach(function (row) {
        var tr = grid.insertRow();
        chart.Columns.forEach(function (column, i) {
            var cell = (row.Values || [])[i];
            if (column.Visible) { tr.insertCell().textContent = cell && cell.DisplayValue != null ? cell.DisplayValue : ''; }
        });
    });
}
";

        /// <summary>
        /// Begins with a closing script tag because it follows the open script of _chartPage. On
        /// load, the form posts chartData (the chart re-serialised by JSON.stringify) and
        /// exportType. With no action attribute, the form posts to the page's own address.
        /// </summary>
        private const string _exportForm = @"</script>
<form id=""exportForm"" method=""post"">
<input type=""hidden"" name=""chartData"" id=""chartData"" />
<input type=""hidden"" name=""exportType"" value=""{0}"" />
</form>
<script type=""text/javascript"">
document.getElementById('chartData').value = JSON.stringify(chart);
document.getElementById('exportForm').submit();
</script>
</body>
</html>";

        /// <summary>
        /// Closes the open script itself, so printing starts only after the whole page, table
        /// included, has loaded.
        /// </summary>
        public static readonly string _printScript = _chartPage + @"window.onload = function () { window.print(); };
</script>
</body>
</html>";

        /// <summary>
        /// Sets the hidden exportType input to xps; the PDF page differs from this one only in that
        /// value.
        /// </summary>
        public static readonly string _exportXpsScript = _chartPage + _exportForm.Replace("{0}", "xps");

        public static readonly string _exportPdfScript = _chartPage + _exportForm.Replace("{0}", "pdf");

        /// <summary>
        /// The object as JSON that can stand inside a script element.
        /// </summary>
        public static string SerializeJson(object value)
        {
            return JsonConvert.SerializeObject(value, new JsonSerializerSettings() { StringEscapeHandling = StringEscapeHandling.EscapeHtml });
        }
    }
}
