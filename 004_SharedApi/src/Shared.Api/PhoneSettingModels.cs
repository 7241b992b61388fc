/*
 * Holds one phone setting as a string key and value plus rvno.
 */
namespace Shared.Api
{
    public class PhoneSettingData
    {
        public string key { get; set; }
        public string value { get; set; }
        public long rvno { get; set; }
    }
}
