/*
 * Numeric application identifiers, with zero reserved for Unknown.
 */
namespace PellaTra
{
    public enum ApplicationIdEnum
    {
        Unknown = 0,
        PellaTra = 1,
    }
}
