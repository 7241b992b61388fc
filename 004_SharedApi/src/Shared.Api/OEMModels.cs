/*
 * Holds an OEM phone's serial number, user id and password as plain strings, with master, active
 * and deleted flags.
 */
namespace Shared.Api
{
    public class OEMPhoneData
    {
        public long id { get; set; }
        public string serialno { get; set; }
        public string userid { get; set; }
        public string password { get; set; }
        public bool ismaster { get; set; }
        public bool isactive { get; set; }
        public bool isdeleted { get; set; }
    }
}
