/*
 * Task identifiers from 0 to 11; Unknown is 0, so it is the default.
 */
namespace PellaTra.Tasks
{
    public enum TaskEnum
    {
        Unknown,
        AppLog,
        DataSync,
        QuerySite,
        AutoUpdate,
        GcmRegistration,
        Location,
        BiotouchEnrollment,
        ActivatePhone,
        RegisterPhone,
        ActivationCode,
        VersionInfo
    }
}
