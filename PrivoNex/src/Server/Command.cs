/*
 * Turns a parsed request into a response string by pulling a target object of type C from
 * CommandData.Extra, reading typed arguments, and calling a caller-supplied getter or setter. The
 * number of remaining arguments picks the case: zero reads, matching counts write and return ACK.
 * Any other count returns the "E3" text from InvalidNumArgs. A missing or wrongly typed Extra
 * throws instead.
 */
using System;

namespace PrivoNex.Server
{
	public static class Command
	{
		public static C? GetCard<C>(CommandData data) where C : class
		{
			// The pattern fails both when data is null and when Extra is null or not a C, so both
			// cases throw with sub-code "6".
			if(!(data is { Extra: C card }))
			{
				ArgumentErrorException exception = new ArgumentErrorException("E4");
				exception.SubCode = "6";
				throw exception;
			}
			return card;
		}

		public const string ACK = "A";
		public const string SERPERATOR = "~";

		/// <summary>
		/// Joins values with "~", the same character CommandData splits on; for example,
		/// Volatile("5", "7") gives "5~7".
		/// </summary>
		public static string Volatile(params string[] args)
		{
			return string.Join(SERPERATOR, args);
		}

		public static string Action<C>(CommandData data, Action<C> action) where C : class
		{
			// data.Length counts only arguments past the current Offset, so a command name already
			// skipped by the offset is not counted.
			switch(data.Length)
			{
				case 0:
					C card = GetCard<C>(data)!;
					action(card);
					return ACK;
			}
			return data.InvalidNumArgs();
		}

		public static string Action<C, T>(CommandData data, Action<C, T> action) where C : class
		{
			switch(data.Length)
			{
				case 1:
					C card = GetCard<C>(data)!;
					// Conversion failures throw ArgumentErrorException from CommandData.Get rather
					// than returning an error string.
					T value = data.Get<T>(0);
					action(card, value);
					return ACK;
			}
			return data.InvalidNumArgs();
		}

		public static string ActionMulti<C, T>(CommandData data, int size, Action<C, T[]> action) where C : class
		{
			// Arguments are accepted only when their count equals size exactly, and each one is
			// converted to T in order.
			if(data.Length == size)
			{
				C card = GetCard<C>(data)!;
				T[] value = new T[size];
				for(int i = 0; i < size; i++)
				{
					value[i] = data.Get<T>(i);
				}
				action(card, value);
				return ACK;
			}
			return data.InvalidNumArgs();
		}

		public static string Get<C, T>(CommandData data, Func<C, T> get) where C : class
		{
			switch(data.Length)
			{
				case 0:
					C card = GetCard<C>(data)!;
					// Interpolation formats the getter's value with its ToString, and a null
					// result becomes an empty string.
					return $"{get(card)}";
			}
			return data.InvalidNumArgs();
		}

		public static string GetSet<C, T>(CommandData data, Func<C, T> get, Action<C, T> set) where C : class
		{
			switch(data.Length)
			{
				case 0:
					C card = GetCard<C>(data)!;
					return $"{get(card)}";
				case 1:
					card = GetCard<C>(data)!;
					T value = data.Get<T>(0);
					set(card, value);
					return ACK;
			}
			return data.InvalidNumArgs();
		}

		public static string GetSetBool<C>(CommandData data, Func<C, bool> get, Action<C, bool> set) where C : class
		{
			switch(data.Length)
			{
				case 0:
					C card = GetCard<C>(data)!;
					// Booleans are sent as "1" or "0", which Get<bool> reads back as any nonzero
					// or zero number.
					return $"{((get(card)) ? "1" : "0")}";
				case 1:
					card = GetCard<C>(data)!;
					bool value = data.Get<bool>(0);
					set(card, value);
					return ACK;
			}
			return data.InvalidNumArgs();
		}

		public static string GetBool<C>(CommandData data, Func<C, bool> get) where C : class
		{
			switch(data.Length)
			{
				case 0:
					C card = GetCard<C>(data)!;
					return $"{((get(card)) ? "1" : "0")}";
			}
			return data.InvalidNumArgs();
		}

		public static string GetMulti<C, T>(CommandData data, Func<C, T[]> get)  where C : class
		{
			switch(data.Length)
			{
				case 0:
					C card = GetCard<C>(data)!;
					T[] value = get(card);
					// Elements are joined with "~", so three values 1, 2 and 3 come out as
					// "1~2~3".
					return string.Join(SERPERATOR, value);
			}
			return data.InvalidNumArgs();
		}

		public static string GetSetMulti<C, T>(CommandData data, int size, Func<C, T[]> get, Action<C, T[]> set) where C : class
		{
			switch(data.Length)
			{
				// Zero arguments is checked first, so when size is 0 this method only reads.
				case 0:
					C card = GetCard<C>(data)!;
					T[] value = get(card);
					return string.Join<T>(SERPERATOR, value);
				default:
					if(data.Length == size)
					{
						card = GetCard<C>(data)!;
						value = new T[size];
						for(int i = 0; i < size; i++)
						{
							value[i] = data.Get<T>(i);
						}

						set(card, value);
						return ACK;
					}
					break;
			}
			return data.InvalidNumArgs();
		}
	}
}
