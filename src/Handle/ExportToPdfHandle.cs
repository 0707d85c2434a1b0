using System;
using System.Collections.Generic;
using DORBERIA.ZALVITRA.Contracts.DataObjects.Chart;

namespace DORBERIA.ZALVITRA.Export.Handle
{
    public class ExportToPdfHandle
    {
        public bool ShowRefreshTime { get; set; }

        public void ResetImageNames(string[] imageNames)
        {
            throw new NotImplementedException();
        }

        public byte[] CreatePdfDocument(ChartResultBase chart, string img64Data, Dictionary<string, string> languages, string[] orderColumnNames, string memo)
        {
            throw new NotImplementedException();
        }
    }
}
