/*
 * Carries a machine group's id, name, deleted flag and rvno, with no behaviour.
 */
namespace Shared.Api.Monitor
{
    public class MachineGroupData
    {
        public int id { get; set; }
        public string name { get; set; }
        public bool isdeleted { get; set; }
        public long rvno { get; set; }
    }
}
