/*
 * Returns an activation outcome as a result flag, a message and a separate invalid flag.
 */
namespace Shared.Api
{
    public class ActivationResultData
    {
        public bool result { get; set; }
        public string message { get; set; }
        public bool invalid { get; set; }
    }
}
