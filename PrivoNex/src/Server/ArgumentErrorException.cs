/*
 * An exception holding a main code plus an optional value, sub code and sub value, which ErrorCode
 * joins into one string of the form Code:CodeValue-SubCode:SubValue, leaving out any part that is
 * null or whitespace.
 */
using System;
using System.Text;

namespace PrivoNex.Server
{
    public class ArgumentErrorException : Exception
    {
        public string Code { get; set; }
        public string CodeValue { get; set; }
        public string SubCode { get; set; }
        public string SubValue { get; set; }

        public ArgumentErrorException(string code)
        {
            Code = code;
        }

        /// <summary>
        /// Each part is checked on its own, so Code "E1", CodeValue "x", an empty SubCode and
        /// SubValue "y" give "E1:x:y", with the dash dropped but the last colon kept.
        /// </summary>
        public string ErrorCode
        {
            get
            {
                StringBuilder builder= new StringBuilder();
                builder.Append(Code);
                if (!string.IsNullOrWhiteSpace(CodeValue))
                {
                    builder.Append(":");
                    builder.Append(CodeValue);
                }
                if (!string.IsNullOrWhiteSpace(SubCode))
                {
                    builder.Append("-");
                    builder.Append(SubCode);
                }
                if (!string.IsNullOrWhiteSpace(SubValue))
                {
                    builder.Append(":");
                    builder.Append(SubValue);
                }

                return builder.ToString();
            }
        }
    }
}
