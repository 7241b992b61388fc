/*
 * Describes a metric attached to a machine; both thresholds are raw strings, and the two nullable
 * check-interval forms, minutes and TimeSpan, are set independently of each other.
 */
using System;

namespace Shared.Api.Monitor
{
    public class MachineMetricData
    {
        public int id { get; set; }
        public int metricid { get; set; }
        public long rvno { get; set; }
        public bool isactive { get; set; }
        public bool isdeleted { get; set; }
        public string lowerthreshold { get; set; }
        public string upperthreshold { get; set; }
        public int? checkintervalminutes { get; set; }
        public TimeSpan? checkintervaltime { get; set; }
    }
}
