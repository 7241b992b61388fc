/*
 * Carries one photo with its bytes, an optional site id and link id, a short link type and the
 * date taken as text.
 */
namespace Shared.Api
{
    public class PhotoData
    {
        public long id { get; set; }
        public long? siteid { get; set; }
        public long peopleid { get; set; }
        public byte[] imagedata { get; set; }
        public string notes { get; set; }
        public long? linkid { get; set; }
        public short linktype { get; set; }
        public string datetaken { get; set; }
    }
}
