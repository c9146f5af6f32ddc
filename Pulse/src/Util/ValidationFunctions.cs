/*
 * Helpers for numeric text entry: the Check methods inspect the text just typed and set e.Handled
 * to block characters outside a format, while ReplaceOldSeperators and CheckMinuses rewrite a
 * TextBox's text and caret so repeated separators or signs collapse to one. Separator and sign
 * tests read the current culture's NumberFormat, so the accepted characters change with the
 * culture.
 */
using System.Windows.Input;

using System.Globalization;
using System.Windows.Controls;
using System.Text.RegularExpressions;
using System.Linq;

namespace Pulse.Util
{
    public static class ValidationFunctions
    {
        /// <summary>
        /// Typed text passes only if it parses as a hexadecimal int, so "7" or "f" pass while "g"
        /// is blocked; hex parsing admits no sign, so "-" is blocked too.
        /// </summary>
        public static void CheckIsHex(TextCompositionEventArgs e)
        {
            if (!(int.TryParse(e.Text, NumberStyles.HexNumber, CultureInfo.CurrentCulture, out _)))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Acts only when the typed text is exactly the culture's separator; it leaves e.Handled
        /// unset, so the typed separator itself is not blocked here.
        /// </summary>
        public static void ReplaceOldSeperators(object sender, TextCompositionEventArgs e)
        {
            //Typing a decimal separator removes any existing ones so only the new one remains
            if (e.Text == CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator)
            {
                TextBox item = sender as TextBox;
                if (item != null)
                {
                    string items_text = item.Text;
                    int caret_index = item.CaretIndex;
                    // Each pass removes the first remaining separator and searches again: "1.2.3"
                    // with the caret at 5 becomes "123" with the caret at 3.
                    int foundind = items_text.IndexOf(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                    while (foundind != -1)
                    {
                        if (foundind < caret_index)
                        {
                            //we removed item before the caret. So caret must be moved back one
                            caret_index--;
                        }
                        items_text = items_text.Remove(foundind, 1);
                        foundind = items_text.IndexOf(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
                    }
                    item.Text = items_text;
                    // The caret is set after Text so the adjusted position is what the box ends
                    // with.
                    item.CaretIndex = caret_index;
                }
            }
        }

        /// <summary>
        /// Digits, the decimal separator and the negative sign pass; a letter or space is blocked.
        /// </summary>
        public static void CheckIsNumeric(TextCompositionEventArgs e)
        {
            if (!(int.TryParse(e.Text, out _)))
            {
                //Not a number
                if ((e.Text != CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator) && (e.Text != CultureInfo.CurrentCulture.NumberFormat.NegativeSign))
                {
                    //Not a decimal separator or negative sign
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Like CheckIsNumeric but without the negative sign.
        /// </summary>
        public static void CheckIsUNumeric(TextCompositionEventArgs e)
        {
            if (!(int.TryParse(e.Text, out _)))
            {
                //Not a number
                if (!(e.Text == CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator))
                {   //Not the correct seperator
                    e.Handled = true;
                }
            }
        }

        public static void CheckIsInt(TextCompositionEventArgs e)
        {
            if (!(int.TryParse(e.Text,  out _)))
            {
                //Not a number
                if (e.Text != CultureInfo.CurrentCulture.NumberFormat.NegativeSign)
                {
                    //Not a negative sign
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Only text that parses as an int passes, so both the separator and a lone sign are
        /// blocked.
        /// </summary>
        public static void CheckIsUInt(TextCompositionEventArgs e)
        {
            if (!(int.TryParse(e.Text,out _)))
            {
                e.Handled = true;
            }
        }

        public static int NumberOfWords(string text)
        {
            // Counts maximal runs of non-whitespace, so "a  b c" gives 3 and an all-space string
            // gives 0.
            return Regex.Matches(text, @"[\S]+").Count;
        }

        public static int NumberOfPeriods(string value)
        {
            if (value == null)
            {
                return 0;
            }
            string checkfor = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            // Splitting on the separator's first character yields one more piece than there are
            // separators: "1.2.3" gives three pieces, so 2.
            return value.Split(checkfor.First()).Length - 1;
        }

        /// <summary>
        /// Blocks a typed separator when value already holds one, so a second "." in "1.5" is
        /// rejected but the first in "15" is allowed; a null value blocks nothing.
        /// </summary>
        public static void CheckPeriods(TextCompositionEventArgs e, string value)
        {
            if (value == null)
            {
                return;
            }

            string checkfor = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            var num = value.Split(checkfor.First()).Length - 1;

            if ((num != 0) && (e.Text == checkfor))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// All existing signs are removed and exactly one is put at the front, so pressing the key
        /// again keeps the text negative. For "-5" with the caret at 2, the sign at 0 is removed
        /// (caret 1, text "5"), then re-added, giving "-5" with the caret back at 2.
        /// </summary>
        public static void CheckMinuses(object sender, TextCompositionEventArgs e)
        {
            if (e.Text.Equals(CultureInfo.CurrentCulture.NumberFormat.NegativeSign))
            {
                TextBox item = sender as TextBox;
                if (item != null)
                {
                    string items_text = item.Text;
                    int caret_index = item.CaretIndex;
                    int foundind = items_text.IndexOf(CultureInfo.CurrentCulture.NumberFormat.NegativeSign);
                    while (foundind != -1)
                    {
                        if (foundind < caret_index)
                        {
                            //we removed item before the caret. So caret must be moved back one
                            caret_index--;
                        }
                        items_text = items_text.Remove(foundind, 1);
                        foundind = items_text.IndexOf(CultureInfo.CurrentCulture.NumberFormat.NegativeSign);
                    }
                    item.Text = CultureInfo.CurrentCulture.NumberFormat.NegativeSign + items_text;
                    item.CaretIndex = caret_index + 1;
                    e.Handled = true; //mark as done. Prevent it from typing its own junk
                }
            }
        }
    }
}
