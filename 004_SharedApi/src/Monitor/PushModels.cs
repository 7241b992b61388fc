/*
 * Holds only a channel URI; Shared.Api has a wider PushChannelData, so code importing both
 * namespaces must qualify the name.
 */
namespace Shared.Api.Monitor
{
    public class PushChannelData
    {
        public string channeluri { get; set; }
    }
}
