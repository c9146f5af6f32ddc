/*
 * Parity settings stored in one byte, numbered from None as 0.
 */
namespace PrivoNex
{
    public enum Parity : byte
    {
        None,
        Odd,
        Even,
        Mark,
        Space
    }
}
