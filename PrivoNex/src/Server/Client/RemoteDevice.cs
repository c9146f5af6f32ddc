/*
 * Serves as the base for one remote device reached through a CommandClient, which it polls on a
 * timer. Each network helper builds a line of the form Prefix~ID~command, with arguments after
 * further '~' separators. It sends that line with SendLineGetLine and converts the reply where one
 * is read back. A subclass supplies Prefix and registers a refresh action through
 * SetRefreshMethod, and the timer calls it every RefreshInterval milliseconds until Paused is set
 * or the action is cleared.
 */
using System;
using System.Linq;
using System.Threading;
using System.Timers;
using PrivoNex.Util;
using System.ComponentModel;

namespace PrivoNex.Server.Client
{
	/// <summary>
	/// This is a base class that all shared resources can use
	/// It is a placeholder for all public variables and methods
	/// that are required by the end user control
	/// </summary>
	public abstract class RemoteDevice : INotifyPropertyChanged
	{
		protected CommandClient _Client;
		protected int _ID;
		private Action _RefreshMethod;
		private System.Timers.Timer _Timer;
		private int _RefreshInterval;
		private bool _RefreshPaused;
		/// <summary>
		/// Held during each refresh so that overlapping timer ticks skip the action instead of
		/// running it twice at once.
		/// </summary>
		private object _RefreshLock;

		public event PropertyChangedEventHandler PropertyChanged;
		public abstract string Prefix { get; }
		#region Constructors

		/// <summary>
		/// Generic Constuctor
		/// </summary>
		public RemoteDevice()
		{
			_Timer = new System.Timers.Timer();
			// Polling defaults to 100 ms, but the timer stays stopped until a refresh method is
			// set.
			_RefreshInterval = 100;
			_Timer.Interval = _RefreshInterval;
			_Timer.Elapsed += _Timer_Elapsed;
			_RefreshLock = new object();
		}


		/// <summary>
		/// Generic Constuctor
		/// </summary>
		public RemoteDevice(CommandClient client, int id)
			: this()
		{
			_Client = client;
			_ID = id;
		}
		#endregion

		#region Properties
		public bool Paused
		{
			get => _RefreshPaused;
			set
			{
				_RefreshPaused = value;
				// Re-evaluated at once, so pausing stops the timer and unpausing restarts it if a
				// refresh method exists.
				CheckTimerStatus();
			}
		}

		public int RefreshInterval
		{
			get => _RefreshInterval;
			set
			{
				_RefreshInterval = value;
				// System.Timers.Timer throws for an interval of zero or less.
				_Timer.Interval = value;

			}
		}
		#endregion
		protected void SetRefreshMethod(Action method)
		{
			_RefreshMethod = method;
			CheckTimerStatus();
		}

		private void CheckTimerStatus()
		{
			// A null method or Paused stops polling, and the Enabled check avoids restarting a
			// running timer.
			if (_RefreshMethod == null || Paused)
				_Timer.Stop();
			else if(!_Timer.Enabled) _Timer.Start();
		}
		private void _Timer_Elapsed(object sender, ElapsedEventArgs e)
		{
			// TryEnter does not wait: if the previous refresh still holds the lock, this tick is
			// dropped.
			if (Monitor.TryEnter(_RefreshLock))
			{
				try
				{
					_RefreshMethod?.Invoke();
				}
				finally
				{
					Monitor.Exit(_RefreshLock);
				}
			}
		}
		#region network commands
		public string SendLineGetLine(string command)
		{
			return _Client.SendLineGetLine($"{Prefix}~{_ID}~{command}");
		}

		public T Getter<T>(string command)
		{
			// Without a client, the result is whatever "0" converts to for T.
			if (_Client == null)
				return TypeConvert.FromStringTo<T>("0");
			string result = _Client.SendLineGetLine($"{Prefix}~{_ID}~{command}");
			return TypeConvert.FromStringTo<T>(result);
		}

		public void Setter<T>(string command, T value)
		{
			string sval;
			Type typ = typeof(T);
			// Booleans go out as "0" or "1": true gives ToUInt16 of 1, so it is sent as "1".
			if (typ.Equals(typeof(bool)))
				sval = (Convert.ToUInt16(value) == 0) ? "0" : "1";
			else sval = value.ToString();

			_Client.SendLineGetLine($"{Prefix}~{_ID}~{command}~{sval}");
		}

		public T[] GetMulti<T>(string command)
		{
			string result = _Client.SendLineGetLine($"{Prefix}~{_ID}~{command}");
			// A reply of "1~2~3" yields a three-element array, one converted value per field.
			string[] split = result.Split('~');
			T[] ret = new T[split.Length];
			for (int i = 0; i < split.Length; i++)
			{
				ret[i] = TypeConvert.FromStringTo<T>(split[i]);
			}
			return ret;
		}

		public void SetMulti<T>(string command, T[] values)
		{
			// Values [1, 2] become "1~2", so the line sent is Prefix~ID~command~1~2.
			string strval = string.Join("~", values);
			_Client.SendLineGetLine($"{Prefix}~{_ID}~{command}~{strval}");
		}

		public void Method(string command)
		{
			_Client.SendLineGetLine($"{Prefix}~{_ID}~{command}");
		}

		public void Method<T>(string command, T arg1)
		{
			_Client.SendLineGetLine($"{Prefix}~{_ID}~{command}~{arg1}");
		}

		public void Method<T>(string command, T arg1, T arg2, T arg3)
		{
			_Client.SendLineGetLine($"{Prefix}~{_ID}~{command}~{arg1}~{arg2}~{arg3}");
		}

		public void Method<T>(string command, T arg1, T arg2, T arg3, T arg4)
		{
			_Client.SendLineGetLine($"{Prefix}~{_ID}~{command}~{arg1}~{arg2}~{arg3}~{arg4}");
		}
		#endregion
		/// <summary>
		/// Lets subclasses raise PropertyChanged, and does nothing when there are no subscribers.
		/// </summary>
		protected void NotifyPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
