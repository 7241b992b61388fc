/*
 * Names five phone commands as string constants and defines a command record whose command field
 * is a plain string.
 */
namespace Shared.Api
{
    public static class CommandConstants
    {
        /// <summary>
        /// These are const, so their values are copied into calling code at compile time; changing
        /// one means rebuilding that code.
        /// </summary>
        public const string COMMAND_ACTIVATE_KIOSK = "ActivateKiosk";
        public const string COMMAND_CHANGE_ENDPOINT = "ChangeEndpoint";
        public const string COMMAND_FORCE_UPDATE = "ForceUpdate";
        public const string COMMAND_REASSIGN_KIOSK = "ReassignKiosk";
        public const string COMMAND_CHANGE_OS_ACCESS = "ChangeOsAccess";
    }
    public class ServiceData
    {
        public long phonecommandid { get; set; }
        public string command { get; set; }
        public string args { get; set; }
        public string data { get; set; }
        public bool hasrun { get; set; }
        public long rvno { get; set; }
    }
}
