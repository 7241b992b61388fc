/*
 * Two kinds of photo link: Survey (0) and Audit (1).
 */
namespace PellaTra.Enums
{
    public enum PhotoLinkType
    {
        Survey,
        Audit
    }
}
