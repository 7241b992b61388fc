/*
 * Audit signature choices; None has value 0, so it is the default.
 */
namespace PellaTra.Enums
{
    public enum AuditSignatureType
    {
        None,
        People,
        PeopleAndSite
    }

}
