/*
 * Sends a company reference and an integer PIN together with an error count.
 */
namespace Shared.Api
{
    public class RegistrationRequestData
    {
        public string companyreferenceno { get; set; }
        public int pin { get; set; }
        public int errorcount { get; set; }
    }
}
