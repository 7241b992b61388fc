/*
 * Enum with a single member, All, whose value is 0.
 */
namespace PellaTra.Enums
{
    public enum PermissionRequest
    {
        All
    }
}
