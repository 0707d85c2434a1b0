using System.Collections.Generic;

namespace DORBERIA.ZALVITRA.Contracts.DataObjects.FRS
{
    public class EReportDisplayData
    {
        public string Title { get; set; }

        public double[] ColWidths { get; set; }

        public List<ERowDisplayData> DisplayRows { get; set; }
    }

    public class ERowDisplayData
    {
        /// <summary>
        /// One text per entry of ColWidths.
        /// </summary>
        public string[] Cells { get; set; }
    }
}
