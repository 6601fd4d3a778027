/*
 * Stores parameter groups under unique, case-sensitive names and converts them to and from one
 * ';'-separated INI-style string. FromIniString splits the text with SplitParms, which keeps a ';'
 * inside quotes, and passes each "group.key=value" entry to Add. Keys without a dot go to the
 * group "Global". Add(group, key, value) creates a missing group on demand. GetValue finds the
 * value by group and key and converts it the same way as ParameterGroup.GetValue.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RENSALIN
{
	public class ParameterGroupCollection : Collection<ParameterGroup>
	{
		public ParameterGroupCollection() : base(new ParameterGroup[] {})
		{
		}

		public void Add(string group)
		{
			Add(new ParameterGroup(group));
		}
		
		public void Add(ParameterGroup group)
		{
			// Group names are compared case-sensitively, so "Net" and "net" can both exist.
			if (Contains(group.Group))
				throw new ArgumentException("Group already exists in this collection");

			base.Add(group);
		}
		
		public void Add(string group, string key, object value)
		{
			// The value is stored in its ToString form, so a null value throws here.
			Add(group, key, value.ToString());
		}
		
		public void Add(string group, string key, string value)
		{
			if (!Contains(group))
				base.Add(new ParameterGroup(group));
			this[group].Add(key, value);
		}
		
		public ParameterGroup this[string group]
		{
			get
			{
				// A null or empty name throws ArgumentNullException, and an unknown name throws
				// ArgumentOutOfRangeException.
				if (String.IsNullOrEmpty(group))
					throw new ArgumentNullException();
			
				lock (internalList)
					foreach (ParameterGroup g in internalList)
						if (g.Group.Equals(group))
							return g;
					
				throw new ArgumentOutOfRangeException();
			}
		}
		
		public Parameter this[string group, string key]
		{
			get
			{
				// Existence is checked first, so a missing group or key both end in
				// ArgumentOutOfRangeException.
				if (Contains(group, key))
				{
					lock (internalList)
						foreach (Parameter p in this[group])
							if (p.Key.Equals(key))
								return p;
				}
				throw new ArgumentOutOfRangeException();
			}
		}
		
		public bool Contains(string group, string key)
		{
			if (!String.IsNullOrEmpty(key))
				if (Contains(group))
					lock (internalList)
						foreach (Parameter p in this[group])
							if (p.Key.Equals(key))
								return true;
			return false;
		}
		
		public bool Contains(string group)
		{
			if (!String.IsNullOrEmpty(group))
				lock (internalList)
					foreach (ParameterGroup g in internalList)
					{
						if (g.Group.Equals(group))
							return true;
					}
			return false;
		}
		
		
		public string[] Groups
		{
			get
			{
				List<string> groups = new List<string>();
				lock (internalList)
					foreach (ParameterGroup g in internalList)
						groups.Add(g.Group);
				return groups.ToArray();
			}
		}

		
		public void GetValue<T>(string group, string key, T default_value, ref T value_variable)
		{
			GetValue(group, key, true, default_value, ref value_variable);
		}
		
		public void GetValue<T>(string group, string key, bool ignore_if_not_exists, T default_value, ref T value_variable)
		{
			try
			{
				if (!ignore_if_not_exists)
					value_variable = default_value;

				// A null or empty group means "Global", the same group FromIniString uses for keys
				// without a dot.
				if (!Contains(string.IsNullOrEmpty(group) ? "Global" : group, key))
					return;

				string parm = this[string.IsNullOrEmpty(group) ? "Global" : group, key].Value;
				if (parm == null)
					return;

				if (typeof(T) == typeof(string))
				{
					value_variable = (T)Convert.ChangeType(parm, typeof(T));
				}
				else
				{
					parm = parm.ToLower().Trim().Split(' ')[0].Trim();
					if (typeof(T) == typeof(System.Net.IPAddress))
					{
						System.Net.IPAddress ip;
						if (System.Net.IPAddress.TryParse(parm, out ip))
							value_variable = (T)Convert.ChangeType(ip, typeof(T));
					}
					else if (typeof(T) == typeof(bool))
					{
						value_variable = (T)Convert.ChangeType((parm.Equals("1") || parm.Equals("true")), typeof(T));
					}
					else
					{
						try
						{
							value_variable = (T)System.ComponentModel.TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(parm);
						}
						catch (Exception) { }
					}
				}
			}
			catch (Exception)
			{
			}
		}

		#region IniString
		public static ParameterGroupCollection FromIniString(string parms)
		{
			ParameterGroupCollection pgc = new ParameterGroupCollection();
			foreach (string p in SplitParms(parms))
			{
				// For example, "a.b.c=1" splits at the first '=' into "a.b.c" and "1", then at the
				// first '.' of the key into group "a" and key "b.c". "debug" alone becomes key
				// "debug" in "Global" with an empty value.
				string[] kv = p.Split(new char[] { '=' }, 2);
				string[] gp = kv[0].Split(new char[] { '.' }, 2);
				if (gp.Length == 1)
					pgc.Add("Global", gp[0], kv.Length == 1 ? "" : kv[1]);
				else
					pgc.Add(gp[0], gp[1], kv.Length == 1 ? "" : kv[1]);
			}
			return pgc;
		}
		
		public override string ToString()
		{
			return ToIniString();
		}

		public string ToIniString()
		{
			StringBuilder sb = new StringBuilder();
			// Each group's string already joins its own parameters with ';', so the result is one
			// flat list such as "Global.<p1>;net.<p2>".
			lock (internalList)
				foreach (ParameterGroup g in internalList)
					sb.Append(";" + g);
			if (sb.Length <= 0)
				return "";
			return sb.ToString().Substring(1);
		}
		#endregion

		#region Private Methods
		private static string JoinParms(params string[] parms)
		{
			return string.Join(" ", parms);
		}
		
		private static string[] SplitParms(string parms)
		{
			// Null or blank input gives an empty array.
			if (parms == null || parms.Trim().Length == 0)
				return new string[] {};
			
			List<string> words;
			words = new List<string>();
			words.Add("");
			char quote = ' ';
			for (int i = 0; i < parms.Length; i++)
			{
				// Either quote character opens a quoted part, and only the same character closes
				// it. Inside it, ';' and the other quote character are plain text, and the quotes
				// stay in the word.
				if (parms[i] == '"' || parms[i] == '\'')
				{
					if (quote != '"' && quote != '\'')
					{
						quote = parms[i];
						words[words.Count - 1] += parms[i];
						continue;
					}
				}
				if ((parms[i] == '"' || parms[i] == '\'') && quote == parms[i])
				{
					quote = ' ';
					words[words.Count - 1] += parms[i];
				}
				else if (quote == ' ' && parms[i] == ';')
				{
					// A ';' outside quotes starts a new word, so "a=1;;b=2" yields an empty word
					// between the two entries.
					words.Add("");
				}
				else
				{
					words[words.Count - 1] += parms[i];
				}
			}
			for (int i = 0; i < words.Count; i++)
			{
				string s = words[i].Trim();
				if (s.Length > 1)
				{
					// A word that starts and ends with the same quote after trimming loses both
					// quotes. For example, "x;y" in quotes becomes x;y, while b="x;y" keeps its
					// quotes because it starts with b.
					if (s[0] == '"' || s[0] == '\'')
					{
						if (s[s.Length - 1] == s[0])
						{
							words[i] = s.Substring(1, s.Length - 2);
						}
					}
				}
				words[i] = words[i].Trim();
			}
			
			// An unclosed quote makes the whole result null.
			if (quote != ' ')
				return null;
	
			return words.ToArray();
		}
		#endregion
	}
}
