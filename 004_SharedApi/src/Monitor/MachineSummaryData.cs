/*
 * Pairs a machine id with a machine metric id, an integer status and rvno.
 */
namespace Shared.Api.Monitor
{
    public class MachineSummaryData
    {
        public int machineid { get; set; }
        public int machinemetricid { get; set; }
        public int status { get; set; }
        public long rvno { get; set; }
    }
}
