/*
 * Reuses TransScanFragment unchanged under its own type name.
 */
namespace PellaTra.Fragments
{
    public class BiotouchScanFragment : TransScanFragment
    {
    }
}
