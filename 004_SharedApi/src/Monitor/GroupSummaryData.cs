/*
 * Holds one status row pairing a machine group id with a machine id, plus a deleted flag and rvno,
 * with no logic of its own.
 */
namespace Shared.Api.Monitor
{
    public class GroupSummaryData
    {
        public int machinegroupid { get; set; }
        public int machineid { get; set; }
        public int status { get; set; }
        public bool isdeleted { get; set; }
        public long rvno { get; set; }
    }
}
