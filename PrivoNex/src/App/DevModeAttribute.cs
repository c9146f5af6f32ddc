/*
 * A description attribute that also carries an unsigned code, which is left at zero when only the
 * description text is given.
 */
using System.ComponentModel;

namespace PrivoNex.App
{
    public class DevModeAttribute : DescriptionAttribute
    {
        public uint code;

        public DevModeAttribute(string i)
            : base(i)
        {
            code = 0;
        }

        public DevModeAttribute(string i, uint c)
            : base(i)
        {
            code = c;
        }

        public uint Code
        {
            get { return code; }
        }
    }
}
