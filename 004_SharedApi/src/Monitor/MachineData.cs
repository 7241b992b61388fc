/*
 * Carries one machine record as plain get/set properties; machinegroupid is nullable, so a machine
 * can carry no group id at all.
 */
namespace Shared.Api.Monitor
{
    public class MachineData
    {
        public int id { get; set; }
        public int machinetypeid { get; set; }
        public int? machinegroupid { get; set; }
        public bool isactive { get; set; }
        public bool isdeleted { get; set; }
        public string name { get; set; }
        public long rvno { get; set; }
    }
}
