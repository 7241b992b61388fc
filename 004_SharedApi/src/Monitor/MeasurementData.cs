/*
 * Holds one measured value as text, with its loggedat timestamp also kept as an unparsed string.
 */
namespace Shared.Api.Monitor
{
    public class MeasurementData
    {
        public long id { get; set; }
        public int machinemetricid { get; set; }
        public string value { get; set; }
        public long rvno { get; set; }
        public string loggedat { get; set; }
    }
}
