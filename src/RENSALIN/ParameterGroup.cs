using System;
using System.Text;
using System.Collections.ObjectModel;

namespace RENSALIN
{
	public partial class ParameterGroup : Collection<Parameter>
	{
		public string Group;
		
		public override string ToString()
		{
			// Every item gets a leading ';', and the first one is cut off after the loop. An empty
			// group gives an empty string.
			StringBuilder sb = new StringBuilder();
			lock (internalList)
				foreach (Parameter p in internalList)
				{
					sb.AppendFormat(";{0}.{1}", Group, p);
				}
			if (sb.Length <= 0)
				return "";
			return sb.ToString().Substring(1);
		}
		
		public void Add(string key, string value)
		{
			Add(new Parameter(key, value));
		}
		
		public void Add(string key_and_value)
		{
			// Splits at the first '=' only, so "path=a=b" gives key "path" and value "a=b". Text
			// without '=' gets an empty value.
			string[] s = key_and_value.Split(new char[] {'='}, 2);
			Add(new Parameter(s[0], s.Length > 1 ? s[1] : ""));
		}
		
		public ParameterGroup(string group) : base(new Parameter[] {})
		{
			Group = group;
		}

		
		public void GetValue<T>(string key, T default_value, ref T value_variable)
		{
			GetValue(key, true, default_value, ref value_variable);
		}
		
		public void GetValue<T>(string key, bool ignore_if_not_exists, T default_value, ref T value_variable)
		{
			// Every exception is swallowed, so the call never throws.
			try
			{
				// When ignore_if_not_exists is false, the variable is reset to the default first,
				// so a missing key or a failed conversion leaves the default. When it is true, the
				// variable keeps its previous value.
				if (!ignore_if_not_exists)
					value_variable = default_value;

				if (!Contains(key))
					return;

				string parm = this[key];
				if (parm == null)
					return;

				if (typeof(T) == typeof(string))
				{
					value_variable = (T)Convert.ChangeType(parm, typeof(T));
				}
				else
				{
					// Non-string types use only the first space-separated word, lowercased. For
					// example, " 30 sec" becomes "30".
					parm = parm.ToLower().Trim().Split(' ')[0].Trim();
					if (typeof(T) == typeof(System.Net.IPAddress))
					{
						System.Net.IPAddress ip;
						if (System.Net.IPAddress.TryParse(parm, out ip))
							value_variable = (T)Convert.ChangeType(ip, typeof(T));
					}
					else if (typeof(T) == typeof(bool))
					{
						// Only "1" and "true", in any case, give true. Any other word, such as
						// "yes", gives false.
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
		
		public bool Contains(string parameter)
		{
			if (!String.IsNullOrEmpty(parameter))
				lock (internalList)
					foreach (Parameter p in internalList)
					{
						if (p.Key.Equals(parameter))
							return true;
					}
			return false;
		}
		
		public string this[string key]
		{
			get
			{ 
				// A missing key throws ArgumentOutOfRangeException instead of returning null. The
				// setter only changes an existing parameter and never adds one.
				if (String.IsNullOrEmpty(key))
					throw new ArgumentNullException();
			
				lock (internalList)
					foreach (Parameter p in internalList)
						if (p.Key.Equals(key))
							return p.Value;
					
				throw new ArgumentOutOfRangeException();
			}
			set
			{ 
				if (String.IsNullOrEmpty(key))
					throw new ArgumentNullException();
				lock (internalList)
					foreach (Parameter p in internalList)
						if (p.Key.Equals(key))
						{
							p.Value = value;
							return;
						}
				throw new ArgumentOutOfRangeException();
			}
		}
	}
}
