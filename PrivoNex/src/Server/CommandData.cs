/*
 * Holds one request split into string arguments, with a movable Offset that makes index 0 and
 * Length refer only to the arguments not yet consumed. Get converts an argument to a basic type
 * and turns conversion, range, length and word-count failures into ArgumentErrorException "E4",
 * with a sub-code and the absolute argument position. Extra carries the object that the Command
 * helpers act on.
 */
using System;
using System.Linq;

namespace PrivoNex.Server
{
	public class CommandData
	{
		public string[] Data { get; set; }
		/// <summary>
		/// Set by the caller; Command.GetCard requires it to be of the requested type.
		/// </summary>
		public Object? Extra { get; set; }

		public int Offset { get; set; }

		public CommandData(string data)
		{
			// Splits on "~", matching Command.SERPERATOR; for example, "SET~5~7" becomes three
			// sections.
			string[] sections = data.Split('~');
			this.Data = sections;
			this.Offset = 0;
		}

		public CommandData(string[] data)
		{
			this.Data = data;
			this.Offset = 0;
		}

		/// <summary>
		/// None of the offset methods check bounds, so an offset past the end gives a negative
		/// Length.
		/// </summary>
		public void IncrementOffset()
		{
			this.Offset++;
		}

		public void DecrementOffset()
		{
			this.Offset--;
		}

		public void AddOffset(int value)
		{
			this.Offset += value;
		}

		public void SubtractOffset(int value)
		{
			this.Offset -= value;
		}

		public string this[int index]
		{
			// With Offset 1 on "SET~5~7", this[0] is "5"; an index past the end throws
			// IndexOutOfRangeException, which Get does not catch.
			get { return Data[index + Offset]; }
		}
		public int ActualIndex(int index)
		{
			return index + Offset;
		}

		public T Get<T>(int index)
		{
			try
			{
				return ConvertType<T>(this[index]);
			}
			catch(FormatException)
			{
				ArgumentErrorException exception = new ArgumentErrorException("E4");
				// CodeValue reports the position in Data including the offset, not the relative
				// index.
				exception.CodeValue = ActualIndex(index).ToString();
				exception.SubCode = "1";
				throw exception;
			}
			catch(OverflowException)
			{
				ArgumentErrorException exception = new ArgumentErrorException("E4");
				exception.CodeValue = ActualIndex(index).ToString();
				exception.SubCode = "2";
				throw exception;
			}
		}

		/// <summary>
		/// Converts first and then checks inclusive limits: below min gives sub-code "3" and above
		/// max gives sub-code "4", each with the violated limit as SubValue.
		/// </summary>
		public T Get<T>(int index, T min, T max) where T: IComparable<T>
		{
			T argument = Get<T>(index);
			if(argument.CompareTo(min) < 0)
			{
				ArgumentErrorException exception = new ArgumentErrorException("E4");
				exception.CodeValue = ActualIndex(index).ToString();
				exception.SubCode = "3";
				exception.SubValue = min.ToString();
				throw exception;
			}
			if(argument.CompareTo(max) > 0)
			{
				ArgumentErrorException exception = new ArgumentErrorException("E4");
				exception.CodeValue = ActualIndex(index).ToString();
				exception.SubCode = "4";
				exception.SubValue = max.ToString();
				throw exception;
			}
			return argument;
		}

		public string GetString(int index, int maxChars, int maxWords)
		{
			string argument = Get<string>(index);
			// Non-ASCII characters are removed before the checks, so the character limit applies
			// to the stripped text, and that text is what is returned.
			argument = System.Text.RegularExpressions.Regex.Replace(argument, @"[^\u0000-\u007F]", "");
			// A null separator splits on whitespace and keeps empty entries, so "a  b" counts as
			// three words and an empty string as one.
			string[] words = argument.Split((char[])null);
			if(argument.Count() > maxChars)
			{
				ArgumentErrorException exception = new ArgumentErrorException("E4");
				exception.CodeValue = ActualIndex(index).ToString();
				exception.SubCode = "5";
				exception.SubValue = maxChars.ToString();
				throw exception;
			}
			if(words.Count() > maxWords)
			{
				ArgumentErrorException exception = new ArgumentErrorException("E4");
				exception.CodeValue = ActualIndex(index).ToString();
				exception.SubCode = "6";
				exception.SubValue = maxWords.ToString();
				throw exception;
			}
			return argument;
		}

		private static T ConvertType<T>(object value)
		{
			Type destinationType = typeof(T);
			T argument;

			// Strings are returned as they are; every other type goes through Convert, and
			// unsupported types throw InvalidCastException, which Get does not translate.
			if(destinationType == typeof(string))
				argument = ((T)value);
			else
				switch(Type.GetTypeCode(destinationType))
				{
					case TypeCode.Int32:
						argument = (T)((object)Convert.ToInt32(value)); break;
					case TypeCode.UInt32:
						argument = (T)((object)Convert.ToUInt32(value)); break;
					case TypeCode.Int16:
						argument = (T)((object)Convert.ToInt16(value)); break;
					case TypeCode.UInt16:
						argument = (T)((object)Convert.ToUInt16(value)); break;
					case TypeCode.Byte:
						argument = (T)((object)Convert.ToByte(value)); break;
					case TypeCode.Char:
						argument = (T)((object)Convert.ToChar(value)); break;
					case TypeCode.Double:
						argument = (T)((object)Convert.ToDouble(value)); break;
					default:
						// Bools are parsed as unsigned 16-bit numbers: "0" is false and "3" is
						// true, "true" raises FormatException (sub-code "1"), and "-1" raises
						// OverflowException (sub-code "2").
						if(destinationType.Equals(typeof(bool)))
							argument = ((T)((object)(Convert.ToUInt16(value) != 0)));
						else
						{
							throw new InvalidCastException("Cannot convert to given type");
						}
						break;
				}
				
			return argument;
		}

		public string InvalidNumArgs()
		{
			// Returned as response text, not thrown.
			return "E3";
		}

		public int Length
		{
			get { return Data.Length - Offset;}
		}
		
	}
}
