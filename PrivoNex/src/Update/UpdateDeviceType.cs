/*
 * Device families an update targets; Any tags the shared no-error code.
 */
namespace PrivoNex.Update
{
    public enum UpdateDeviceType
    {
        Any,
        Unknown,
        ST,
        PPL,
        Link
    }
}
