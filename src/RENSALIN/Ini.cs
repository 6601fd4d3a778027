/*
 * Typed readers for a ParameterGroup's values. Each sets value to the parsed entry for key, or to
 * fallback when the key is missing or fails to parse, so a field passed by ref is always set.
 */
using System;

namespace RENSALIN
{
    public partial class ParameterGroup
    {
        public void GetValue(string key, bool fallback, ref bool value)
        {
            bool _value = fallback;
            // bool.TryParse accepts "True" and "False" in any letter case, the form that
            // bool.ToString writes.
            if (!Contains(key) || !bool.TryParse(this[key], out _value))
                _value = fallback;
            
            value = _value;
        }
        public void GetValue(string key, ushort fallback, ref ushort value)
        {
            ushort _value = fallback;
            if (!Contains(key)|| !ushort.TryParse(this[key], out _value))
                _value = fallback;
            
            value = _value;
        }
        public void GetValue(string key, uint fallback, ref uint value)
        {
            uint _value = fallback;
            if (!Contains(key)|| !uint.TryParse(this[key], out _value))
                _value = fallback;
            
            value = _value;
        }
        public void GetValue(string key, decimal fallback, ref decimal value)
        {
            decimal _value = fallback;
            // Commas become dots first, so "0,1" written under a comma culture is read the same as
            // "0.1".
            if (!Contains(key) || !decimal.TryParse(this[key].Replace(',','.'), System.Globalization.NumberStyles.Number, Tools.InternalNumberFormat, out _value))
                _value = fallback;
            
            value = _value;
        }

        public void GetValue(string key, string fallback, ref string value)
        {
            string _value = fallback;
            // The stored string is returned raw, quotes included; callers strip them.
            if (!Contains(key))
                _value = fallback;
            else _value = this[key];

            value = _value;
        }
    }
}
