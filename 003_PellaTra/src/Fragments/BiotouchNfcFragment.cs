/*
 * Reuses TransNfcFragment unchanged under its own type name.
 */
namespace PellaTra.Fragments
{
    public class BiotouchNfcFragment : TransNfcFragment
    {
    }
}
