/*
 * Records a time-ordered list of log-in and log-out events and sums the time spent logged in.
 * LogIn and LogOut add an event only when it changes the state, and Add drops any event older than
 * the last one. A list built through them therefore alternates In, Out, In, starting with In.
 * TotalDuration walks the pairs, moving log-ins later by LogInCorrection and log-outs earlier by
 * LogOutCorrection, and counts an open session up to now. ToIniString and FromIniString convert to
 * and from numbered "n.In=time" and "n.Out=time" entries.
 */
using System;
using System.Text;

namespace RENSALIN
{
	[Serializable]
	public class UsageTimeCollection : Collection<UsageTimeCollection.UsageTime>
	{
		public class UsageTime
		{
			public enum LogActions { LogIn, LogOut };

			public LogActions LogAction;
			public DateTime Time;

			public UsageTime(LogActions action, DateTime time)
			{
				LogAction = action;
				Time = time;
			}

			public string ToIniString()
			{
				// Time.ToString() uses the current culture, as does DateTime.TryParse in
				// FromIniString.
				return (LogAction == LogActions.LogIn ? "In=" : "Out=") + Time.ToString();
			}

			public override string ToString()
			{
				return ToIniString();
			}
		}

		public TimeSpan TimeDifference = TimeSpan.FromTicks(0L);
		public TimeSpan LogInCorrection = TimeSpan.FromTicks(0L);
		public TimeSpan LogOutCorrection = TimeSpan.FromTicks(0L);

		public UsageTimeCollection(TimeSpan log_in_correction, TimeSpan log_out_correction)
			: base(new UsageTime[0])
		{
			LogInCorrection = log_in_correction;
			LogOutCorrection = log_out_correction;
		}

		public UsageTimeCollection(uint log_in_correction_seconds, uint log_out_correction_seconds)
			: this(TimeSpan.FromSeconds(log_in_correction_seconds), TimeSpan.FromSeconds(log_out_correction_seconds)) { }

		public override string ToString()
		{
			return TotalDuration.TotalSeconds.ToString();
		}

		public void Add(UsageTime usagetime)
		{
			// An event at the same time as the last one is still accepted; an earlier one is
			// dropped without notice.
			if (Count == 0 || usagetime.Time >= LastEntry.Time)
			{
				internalList.Add(usagetime);
			}
		}

		public void Add(UsageTime.LogActions log_action, DateTime time)
		{
			Add(new UsageTime(log_action, time));
		}

		public UsageTime LastEntry
		{
			get
			{
				return Count > 0 ? internalList[Count - 1] : null;
			}
		}

		public bool IsLoggedIn
		{
			get
			{
				return Count > 0 && LastEntry.LogAction == UsageTime.LogActions.LogIn;
			}
		}

		public void LogIn()
		{
			LogIn(DateTime.Now);
		}

		public void LogIn(DateTime login)
		{
			if (!IsLoggedIn)
			{
				Add(UsageTime.LogActions.LogIn, login);
			}
		}

		public void LogOut()
		{
			LogOut(DateTime.Now);
		}

		public void LogOut(DateTime logout)
		{
			if (IsLoggedIn)
			{
				Add(UsageTime.LogActions.LogOut, logout);
			}
		}

		public TimeSpan TotalDuration
		{
			get
			{
				long usage = 0L;
				long loginvalue = 0L;
				long login_diff = LogInCorrection.Ticks;
				long logout_diff = LogOutCorrection.Ticks;

				foreach (UsageTime usagetime in internalList)
				{
					if (usagetime.LogAction == UsageTime.LogActions.LogIn)
					{
						// Only the first of consecutive log-ins counts; 0 marks that no session is
						// open.
						if (loginvalue == 0L) loginvalue = usagetime.Time.Ticks + login_diff;
					}
					else
					{
						// Example: In 10:00, Out 10:30, LogInCorrection 60 s and LogOutCorrection
						// 0 count from 10:01 to 10:30, which is 29 minutes. A log-out with no open
						// log-in, or whose corrected time is not after the corrected log-in, adds
						// nothing.
						if (loginvalue > 0L && usagetime.Time.Ticks - logout_diff > loginvalue)
						{
							usage += usagetime.Time.Ticks - loginvalue - logout_diff;
						}
						loginvalue = 0L;
					}
				}
				if (loginvalue > 0L)
				{
					// A session still open is counted up to now, less the log-out correction, plus
					// TimeDifference.
					usage += DateTime.Now.Ticks - loginvalue - logout_diff + TimeDifference.Ticks;
				}

				return TimeSpan.FromTicks(usage);
			}
		}

		public void Sort()
		{
			internalList.Sort(Compare);
		}

		private static int Compare(UsageTime x, UsageTime y)
		{
			// Null entries sort first; all others sort ascending by Time.
			if (x == null && y == null) return 0;
			if (x == null) return -1;
			if (y == null) return 1;
			if (x.Time.Equals(y.Time)) return 0;
			if (x.Time < y.Time) return -1;
			return 1;
		}

		public static UsageTimeCollection FromIniString(string inidata)
		{
			UsageTimeCollection data = new UsageTimeCollection(0u, 0u);

			if (!string.IsNullOrEmpty(inidata))
			{
				string[] datSp = inidata.Split(';');
				string[] dat;
				string[] key;
				DateTime value;
				int index;
				
				foreach (string dataentry in datSp)
				{
					dat = dataentry.Split('=');
					key = dat[0].Split('.');
					if (dat.Length == 2 && key.Length == 2)
					{
						// A time that fails to parse stays DateTime.MinValue; Add keeps such an
						// event only when the list is still empty.
						DateTime.TryParse(dat[1], out value);
						index = 0;
						int.TryParse(key[0], out index);
						if (index > 0) index--;
						// Key names match regardless of case. Each event goes through LogIn or
						// LogOut, so a repeated In or Out in the data is dropped.
						if (key[1].Equals("In", StringComparison.InvariantCultureIgnoreCase))
						{
							data.LogIn(value);
						}
						else if (key[1].Equals("Out", StringComparison.InvariantCultureIgnoreCase))
						{
							data.LogOut(value);
						}
					}
				}
			}

			return data;
		}

		public string ToIniString()
		{
			StringBuilder data = new StringBuilder();

			ushort i = 1;
			foreach (UsageTime usagedat in internalList)
			{
				// Each entry is prefixed with its 1-based position, giving "1.In=..." then
				// "2.Out=...".
				data.Append(";" + i + "." + usagedat.ToIniString().Replace(";", ";" + i + "."));
				i++;
			}

			return data.Length > 0 ? data.ToString().Substring(1) : "";
		}

		public string CheckSum()
		{
			System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
			// MD5 of the ASCII bytes of ToIniString, Base64 encoded.
			return Convert.ToBase64String(md5.ComputeHash(System.Text.Encoding.ASCII.GetBytes(ToIniString())));
		}
	}
}
