using System;
using System.Collections.Generic;

namespace RENSALIN
{
    public partial class ParameterGroup
    {
        public void GetValue(string key, bool fallback, ref bool value)
        {
            bool _value = fallback;
            // When the key is missing or unparsable, the fallback is used, so parse errors never
            // throw.
            if (!ContainsKey(key) || !bool.TryParse(this[key], out _value))
                _value = fallback;
            
            value = _value;
        }
        public void GetValue(string key, ushort fallback, ref ushort value)
        {
            ushort _value = fallback;
            if (!ContainsKey(key)|| !ushort.TryParse(this[key], out _value))
                _value = fallback;
            
            value = _value;
        }
        public void GetValue(string key, uint fallback, ref uint value)
        {
            uint _value = fallback;
            if (!ContainsKey(key)|| !uint.TryParse(this[key], out _value))
                _value = fallback;
            
            value = _value;
        }
        public void GetValue(string key, decimal fallback, ref decimal value)
        {
            decimal _value = fallback;
            // Commas become dots before parsing with the internal format, so both decimal
            // separators are accepted. Digit-group commas would be misread.
            if (!ContainsKey(key) || !decimal.TryParse(this[key].Replace(',','.'), System.Globalization.NumberStyles.Number, Tools.InternalNumberFormat, out _value))
                _value = fallback;
            
            value = _value;
        }

        public void GetValue(string key, string fallback, ref string value)
        {
            string _value = fallback;
            if (!ContainsKey(key))
                _value = fallback;
            else _value = this[key];

            value = _value;
        }
    }
    public class ParameterGroupCollection : List<ParameterGroup>
    {
        /// <summary>
        /// convert *.ini file data to ParameterGroupCollection
        /// </summary>
        /// <param name="ini_data">raw ini file data</param>
        /// <returns>empty if failed</returns>
        public static ParameterGroupCollection FromIniString(string ini_data)
        {
            if (String.IsNullOrEmpty(ini_data))
                return new ParameterGroupCollection();

            // Pairs are separated only by ';', so a value containing ';' is split apart. The value
            // is everything after the first '='.
            string[] pars = ini_data.Split(';');
            ParameterGroupCollection result = new ParameterGroupCollection();

            ParameterGroup current_group = null;

            foreach (string line in pars)
            {

                int index = line.IndexOf('=');
                if (index < 1)
                    continue;


                string key = line.Substring(0, index);
                string value = line.Substring(index + 1, line.Length - index - 1);
                index = key.IndexOf('.');
                if (index < 1)
                    continue;

                string group_name = key.Substring(0, index);

                // A new group starts whenever the numeric prefix changes. A prefix that returns
                // after a different one becomes a second, separate group.
                if (current_group == null || current_group.GroupName != group_name)
                {
                    current_group = new ParameterGroup() { GroupName = group_name };
                    result.Add(current_group);
                }

                int tmp;
                // The group is created before this check, so a non-numeric prefix still adds an
                // empty group.
                if (!int.TryParse(group_name, out tmp))
                    continue;

                string parameter_name = key.Substring(index + 1, key.Length - index - 1);
                if (string.IsNullOrEmpty(parameter_name))
                    continue;
                current_group[parameter_name] = value;
            }
            return result;
        }
    }
}
