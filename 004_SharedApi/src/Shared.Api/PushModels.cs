/*
 * Registers a push channel URI along with the app id, version and OS.
 */
namespace Shared.Api
{
    public class PushChannelData
    {
        public string channeluri { get; set; }
        public int appid { get; set; }
        public string version { get; set; }
        public string os { get; set; }
    }
}
