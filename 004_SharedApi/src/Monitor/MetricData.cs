/*
 * Defines a metric whose collector class name and parameters are plain strings, while measurement
 * type and check-interval type are bare integer ids rather than enums, so nothing here limits
 * their range.
 */
namespace Shared.Api.Monitor
{
    public class MetricData
    {
        public int id { get; set; }
        public string name { get; set; }
        public string collectorclassname { get; set; }
        public string parameters { get; set; }
        public string uom { get; set; }
        public long rvno { get; set; }
        public bool isactive { get; set; }
        public bool isdeleted { get; set; }
        public int measurementtypeid { get; set; }
        public int checkintervaltypeid { get; set; }
    }
}
