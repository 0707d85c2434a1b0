/*
 * Declares conversions of a chart result into PDF or XPS bytes (with image data, a refresh-time
 * flag and a memo) or HTML text, and of grid results into Excel bytes.
 */
using DORBERIA.ZALVITRA.Contracts.DataObjects.Chart;

namespace DORBERIA.ZALVITRA.Export
{
    public interface IWeltaRelor
    {
        byte[] ConvertChartToPdf(ChartResultBase chart, string img64Data, bool showRefreshTime, string memo);

        string ConvertChartToHtml(ChartResultBase chart, string type);

        byte[] ConvertToExcel(GridResult chart);

        byte[] ConvertToXps(ChartResultBase chart, string img64Data, bool showRefreshTime, string memo);
    }
}
