/*
 * Holds settings as named groups of key/value pairs and converts them to and from one
 * semicolon-separated line of "Group.Key=Value" entries. FromIniString cuts the line with
 * SplitParms and sorts each entry into its group, using "Global" when no group is given.
 * ToIniString rebuilds the line by joining the ToString text of each group. Group and key lookups
 * use exact, case-sensitive string equality. The GetValue methods convert stored text to a
 * requested type, and they leave the caller's variable unchanged when a key is missing or its text
 * fails to convert.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;

namespace RENSALIN
{
    public class Parameter
    {
        public string Key;
        public string Value;

        public Parameter(string key, string value)
        {
            Key = key;
            Value = value;
        }

        /// <summary>
        /// Gives the Key=Value text that ParameterGroup.ToString prefixes with the group name and a
        /// dot.
        /// </summary>
        public override string ToString()
        {
            return Key + "=" + Value;
        }
    }

    /// <summary>
    /// An ordered list of parameters under one group name. Add does not check for duplicate keys,
    /// and both Contains and the indexer use the first matching key.
    /// </summary>
    public class ParameterGroup : Collection<Parameter>
    {
        public string Group;

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();

            lock (internalList)
                foreach (Parameter item in internalList)
                {
                    string entry = Group + "." + item;
                    // An entry holding ';' is wrapped in quotes that it doesn't hold itself, so
                    // SplitParms keeps it whole and strips them again.
                    if (entry.Contains(";"))
                        entry = entry.Contains("\"") ? "'" + entry + "'" : "\"" + entry + "\"";
                    builder.Append(";" + entry);
                }

            return builder.Length > 0 ? builder.ToString().Substring(1) : "";
        }

        public void Add(string key, string value)
        {
            this.Add(new Parameter(key, value));
        }

        public void Add(string key_and_value)
        {
            // Splits only at the first '=', so "url=a=b" gives key "url" and value "a=b". Text
            // with no '=' becomes a key with an empty value.
            string[] tmp = key_and_value.Split(new char[] { '=' }, 2);
            this.Add(new Parameter(tmp[0], tmp.Length > 1 ? tmp[1] : ""));
        }

        public ParameterGroup(string group)
            : base(new Parameter[] { })
        {
            this.Group = group;
        }

        public void GetValue<T>(string key, T default_value, ref T value_variable)
        {
            GetValue<T>(key, true, default_value, ref value_variable);
        }

        /// <summary>
        /// With ignore_if_not_exists true, the variable is untouched when the key is missing. With
        /// false, it is set to default_value first, so it also keeps that default when the stored
        /// text later fails to convert. Every exception is caught and ignored.
        /// </summary>
        public void GetValue<T>(string key, bool ignore_if_not_exists, T default_value, ref T value_variable)
        {
            try
            {
                if (!ignore_if_not_exists)
                    value_variable = default_value;

                if (!this.Contains(key))
                    return;

                string value = this[key];

                if (value == null)
                    return;

                if (typeof(T) == typeof(string))
                {
                    value_variable = (T)Convert.ChangeType(value, typeof(T));
                    return;
                }

                // Non-string types see only the first space-separated word, trimmed and
                // lowercased, so " 8080 ms" is converted as "8080".
                value = value.ToLower().Trim().Split(' ')[0].Trim();

                if (typeof(T) == typeof(System.Net.IPAddress))
                {
                    System.Net.IPAddress ipaddress;
                    // Text that is not a valid address leaves the variable as it was.
                    if (System.Net.IPAddress.TryParse(value, out ipaddress))
                        value_variable = (T)Convert.ChangeType(ipaddress, typeof(T));
                    return;
                }

                if (typeof(T) == typeof(bool))
                {
                    // Only "1" or "true" give true. Any other text, such as "yes", stores false
                    // rather than keeping the old value.
                    value_variable = (T)Convert.ChangeType(value.Equals("1") || value.Equals("true"), typeof(T));
                    return;
                }

                try
                {
                    // Other types go through their TypeDescriptor converter. A failed conversion
                    // keeps the variable's previous value.
                    value_variable = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(value);
                }
                catch (Exception) { }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// A null or empty name returns false instead of throwing.
        /// </summary>
        public bool Contains(string parameter)
        {
            if (!string.IsNullOrEmpty(parameter))
                lock (internalList)
                    foreach (Parameter item in internalList)
                        if (item.Key.Equals(parameter)) return true;

            return false;
        }

        public string this[string key]
        {
            get
            {
                // An empty key throws ArgumentNullException, and a key not in the group throws
                // ArgumentOutOfRangeException.
                if (string.IsNullOrEmpty(key))
                    throw new ArgumentNullException();

                lock (internalList)
                    foreach (Parameter item in internalList)
                        if (item.Key.Equals(key)) return item.Value;

                throw new ArgumentOutOfRangeException();
            }
            // The setter only changes a parameter that already exists. An unknown key throws
            // rather than adding a new entry.
            set
            {
                if (string.IsNullOrEmpty(key))
                    throw new ArgumentNullException();

                lock (internalList)
                    foreach (Parameter item in internalList)
                        if (item.Key.Equals(key))
                        {
                            item.Value = value;
                            return;
                        }

                throw new ArgumentOutOfRangeException();
            }
        }
    }

    /// <summary>
    /// Group names are unique within the collection: the Add paths for whole groups reject a name
    /// that is already present.
    /// </summary>
    public class ParameterGroupCollection : Collection<ParameterGroup>
    {
        public ParameterGroupCollection()
            : base(new ParameterGroup[] { })
        {
        }

        public void Add(string group)
        {
            this.Add(new ParameterGroup(group));
        }

        public void Add(ParameterGroup group)
        {
            // Both Add(string) and Add(ParameterGroup) pass through here, so a second group with
            // the same name throws ArgumentException.
            if (Contains(group.Group))
                throw new ArgumentException("Group already exists in this collection");

            base.Add(group);
        }

        public void Add(string group, string key, object value)
        {
            // The value is stored as its ToString text, so it must not be null.
            this.Add(group, key, value.ToString());
        }

        public void Add(string group, string key, string value)
        {
            // Creates the group on first use. The direct base.Add can skip the duplicate check
            // because Contains has just ruled it out.
            if (!this.Contains(group))
                base.Add(new ParameterGroup(group));

            // The key is appended even if it already exists, and later lookups return the first
            // entry with that key.
            this[group].Add(key, value);
        }

        public ParameterGroup this[string group]
        {
            get
            {
                if (string.IsNullOrEmpty(group))
                    throw new ArgumentNullException();

                lock (internalList)
                    foreach (ParameterGroup item in internalList)
                        if (item.Group.Equals(group))
                            return item;

                throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Returns the stored Parameter object itself, so changing its Value changes the
        /// collection. A missing group or key throws ArgumentOutOfRangeException.
        /// </summary>
        public Parameter this[string group, string key]
        {
            get
            {
                if (this.Contains(group, key))
                    lock (internalList)
                        foreach (Parameter item in this[group])
                            if (item.Key.Equals(key))
                                return item;

                throw new ArgumentOutOfRangeException();
            }
        }

        public bool Contains(string group, string key)
        {
            if (!string.IsNullOrEmpty(key) && this.Contains(group))
                lock (internalList)
                    foreach (Parameter item in this[group])
                        if (item.Key.Equals(key)) return true;

            return false;
        }

        public bool Contains(string group)
        {
            if (!string.IsNullOrEmpty(group))
                lock (internalList)
                    foreach (ParameterGroup item in internalList)
                        if (item.Group.Equals(group)) return true;
            
            return false;
        }

        public string[] Groups
        {
            get
            {
                List<string> result = new List<string>();

                lock (internalList)
                    foreach (ParameterGroup item in internalList)
                        result.Add(item.Group);

                return result.ToArray();
            }
        }

        public void GetValue<T>(string group, string key, T default_value, ref T value_variable)
        {
            GetValue<T>(group, key, true, default_value, ref value_variable);
        }

        /// <summary>
        /// Follows the same conversion rules as ParameterGroup.GetValue. A null or empty group
        /// means "Global", which matches where FromIniString puts entries without a dot.
        /// </summary>
        public void GetValue<T>(string group, string key, bool ignore_if_not_exists, T default_value, ref T value_variable)
        {
            try
            {
                if (!ignore_if_not_exists)
                    value_variable = default_value;

                if (!Contains(string.IsNullOrEmpty(group) ? "Global" : group, key))
                    return;

                string value = this[string.IsNullOrEmpty(group) ? "Global" : group, key].Value;

                if (value == null)
                    return;

                if (typeof(T) == typeof(string))
                {
                    value_variable = (T)Convert.ChangeType(value, typeof(T));
                    return;
                }

                value = value.ToLower().Trim().Split(' ')[0].Trim();

                if (typeof(T) == typeof(System.Net.IPAddress))
                {
                    System.Net.IPAddress ipaddress;
                    if (System.Net.IPAddress.TryParse(value, out ipaddress))
                        value_variable = (T)Convert.ChangeType(ipaddress, typeof(T));
                    return;
                }

                if (typeof(T) == typeof(bool))
                {
                    value_variable = (T)Convert.ChangeType(value.Equals("1") || value.Equals("true"), typeof(T));
                    return;
                }

                try
                {
                    value_variable = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(value);
                }
                catch (Exception) { }
            }
            catch (Exception) { }
        }

        public static ParameterGroupCollection FromIniString(string parms)
        {
            ParameterGroupCollection result = new ParameterGroupCollection();

            foreach (string line in SplitParms(parms))
            {
                string[] tmp = line.Split(new char[] { '=' }, 2);
                // Only the first dot separates group from key, so "a.b.c=1" gives group "a" and
                // key "b.c".
                string[] tmp2 = tmp[0].Split(new char[] { '.' }, 2);

                if (tmp2.Length == 1)
                    result.Add("Global", tmp2[0], tmp.Length == 1 ? "" : tmp[1]);
                else
                    result.Add(tmp2[0], tmp2[1], tmp.Length == 1 ? "" : tmp[1]);
            }

            return result;
        }

        public override string ToString()
        {
            return ToIniString();
        }

        /// <summary>
        /// Joins each group's "Group.Key=Value" entries with ';', giving the same form
        /// FromIniString reads.
        /// </summary>
        public string ToIniString()
        {
            StringBuilder builder = new StringBuilder();

            lock (internalList)
                foreach (ParameterGroup item in internalList)
                    builder.Append(";" + item);

            return builder.Length > 0 ? builder.ToString().Substring(1) : "";
        }

        #region parameter split/join methods
        private static string JoinParms(params string[] parms)
        {
            return string.Join(" ", parms);
        }

        /// <summary>
        /// Splits on ';' except inside a pair of matching quotes, then trims each piece and removes
        /// quotes that enclose a whole piece. So a=1;"b=x;y";c gives {"a=1", "b=x;y", "c"}. Null or
        /// blank input returns an empty array, and a quote left open returns null.
        /// </summary>
        private static string[] SplitParms(string parms)
        {
            if (parms == null || parms.Trim().Length == 0)
                return new string[] { };

            List<string> result = new List<string>();

            result.Add("");

            // A space means no quote is open. Otherwise the field holds the quote character that
            // must close the current span.
            char char_wrapper = ' ';

            for (int i = 0; i < parms.Length; i++)
            { //doublequote or singlequote
                if (parms[i] == '"' || parms[i] == '\'')
                {
                    // The first quote of either kind opens a span. Inside it, the other kind of
                    // quote is plain text.
                    if (char_wrapper != '"' && char_wrapper != '\'')
                    {
                        char_wrapper = parms[i];
                        result[result.Count - 1] += parms[i];
                        continue;
                    }
                }

                if (parms[i] == '"' || parms[i] == '\'')
                {
                    // Only the same character that opened the span closes it. The quote characters
                    // themselves stay in the piece until the second pass.
                    if (char_wrapper == parms[i])
                    {
                        char_wrapper = ' ';
                        result[result.Count - 1] += parms[i];
                        continue;
                    }
                }

                // A ';' splits only outside quotes. Inside quotes it is kept, so a quoted entry
                // can hold semicolons.
                if (char_wrapper == ' ' && parms[i] == ';')
                    result.Add("");
                else
                    result[result.Count - 1] += parms[i];
            }

            for (int i = 0; i < result.Count; i++)
            {
                string tmp = result[i].Trim();
                if (tmp.Length > 1)
                {
                    // Quotes are removed only when they surround the whole trimmed piece. k="x;y"
                    // keeps its quotes, which is why ParameterGroup.ToString quotes the entire
                    // entry.
                    if (tmp[0] == '"' || tmp[0] == '\'')
                        if (tmp[tmp.Length - 1] == tmp[0])
                            result[i] = tmp.Substring(1, tmp.Length - 2);
                }
                result[i] = result[i].Trim();
            }

            return char_wrapper == ' ' ? result.ToArray() : null;
        }
        #endregion
    }
}
