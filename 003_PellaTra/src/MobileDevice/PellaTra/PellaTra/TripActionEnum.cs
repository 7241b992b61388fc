/*
 * Trip action codes with explicit values: Ignore 0, Start 3, End 4; no member has 1 or 2.
 */
namespace PellaTra
{
    enum TripActionEnum : int
    {
        Ignore = 0,
        Start = 3,
        End = 4
    }
}
