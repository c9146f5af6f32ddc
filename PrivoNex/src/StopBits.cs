/*
 * Stop bit settings stored in one byte, with One as 0 and Two as 2.
 */
namespace PrivoNex
{
    public enum StopBits : byte
    {
        One,
        Two = 0x02
    }

}
