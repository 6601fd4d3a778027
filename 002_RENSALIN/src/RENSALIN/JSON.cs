using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Net.Sockets;
using System.Collections;
using System.Diagnostics;

namespace RENSALIN
{
    public class JSON
    {
        /// <summary>
        /// Either a plain Value or a nested JSON_values is set; ToString checks JSON_values first.
        /// </summary>
        public class JSON_Value
        {
            public JSON_Value(String Key, String Value)
            {
                this.Key = Key;
                this.Value = Value;
                this.JSON_values = null;
            }
            public JSON_Value(String Key, JSON_Value[] json_values)
            {
                this.Key = Key;
                this.Value = null;
                this.JSON_values = new JSON_Values(json_values);
            }
            public JSON_Value(String Key, JSON_Values json_values)
            {
                this.Key = Key;
                this.Value = null;
                this.JSON_values = json_values;
            }
            /// <summary>
            /// Nested values print as Key:[...]. The output has no quotes, so it is not parsed back
            /// identically.
            /// </summary>
            public String ToString()
            {
                if (this.JSON_values != null)
                    return Key + ":[" + this.JSON_values.ToString() + "]";
                return Key + ":" + Value;
            }
            public String Key;
            public String Value;
            public JSON_Values JSON_values;
        }
        public class JSON_Values : IEnumerable
        {
            public JSON_Values()
            {
            }
            public JSON_Values(JSON_Values json_values)
            {
                this.Add(json_values);
            }
            public JSON_Values(JSON_Value[] json_values)
            {
                this.Add(json_values);
            }
            public JSON_Values(String json_values)
            {
                this.Add(JSON.Parse(ref json_values));
            }
            public void Add(JSON_Value[] json_values)
            {
                foreach (JSON_Value item in json_values)
                    this.Add(item);
            }
            public void Add(JSON_Values json_values)
            {
                foreach (JSON_Value item in json_values)
                    this.Add(item);
            }

            /// <summary>
            /// Keys must be unique, ignoring case. Entries with a null key, such as array elements,
            /// are always accepted.
            /// </summary>
            public void Add(JSON_Value json_value)
            {
                if ((json_value.Key != null) && (this.Contains(json_value.Key)))
                    throw new Exception("JSON item with double key name");
                internalList.Add(json_value);
            }

            public void Clear()
            {
                internalList.Clear();
            }

            public Int32 Count { get { return internalList.Count; } }

            public JSON_Value[] ToArray()
            {
                lock (lObj)
                {
                    return internalList.ToArray();
                }
            }

            public Boolean Contains(String keyname)
            {
                return this[keyname] != null;
            }
            public JSON_Value this[String keyname]
            {
                get
                {
                    // Compares keys case-insensitively, so "ArtNo" matches "artno". Array
                    // elements have no key and match no name.
                    lock (lObj)
                    {
                        foreach (JSON_Value item in internalList)
                            if ((item.Key != null) && item.Key.ToLower().Equals(keyname.ToLower()))
                                return item;
                    }
                    return null;
                }
            }

            public System.Collections.IEnumerator GetEnumerator()
            {
                // Enumerates a snapshot array, so changing the list while enumerating does not
                // break the loop.
                return new JSON_ValueEnum(internalList.ToArray());
            }

            /// <summary>
            /// Joins entries as "Key:Value, ...". Nested entries print an empty value here, unlike
            /// JSON_Value.ToString.
            /// </summary>
            public new String ToString()
            {
                StringBuilder ret = new StringBuilder();
                foreach (JSON_Value item in internalList)
                    ret.Append((ret.Length > 0 ? ", " : "") + item.Key + ":" + item.Value);
                return ret.ToString();
            }
            private List<JSON_Value> internalList = new List<JSON_Value>();
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private object lObj = new object();
        }
        public class JSON_ValueEnum : IEnumerator
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private JSON_Value[] _values;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private int position = -1;

            public JSON_ValueEnum(JSON_Value[] array)
            {
                _values = array;
            }
            public JSON_ValueEnum(List<JSON_Value> list)
                : this(list.ToArray()) { }
            public bool MoveNext()
            {
                position++;
                return (position < _values.Length);
            }
            public void Reset()
            {
                position = -1;
            }
            public object Current
            {
                get
                {
                    try
                    {
                        return _values[position];
                    }
                    catch (IndexOutOfRangeException)
                    {
                        // Current before MoveNext or past the end raises
                        // InvalidOperationException, as IEnumerator requires.
                        throw new InvalidOperationException();
                    }
                }
            }
        }
        /// <summary>
        /// Consumes text as it parses, and on return text holds what is left unread. Keys and
        /// values are collected one character at a time; quotes only switch string mode and are not
        /// stored, unless escaped with a backslash.
        /// </summary>
        public static JSON_Values Parse(ref String text)
        {
            return Parse(ref text, false);
        }

        static JSON_Values Parse(ref String text, Boolean IsArray)
        {
            // Only the outer whitespace is trimmed. Whitespace outside quotes is skipped later,
            // character by character.
            text = text.Trim(); // Alle Blanks als Anfang am Ende löschen

            JSON_Values ret = new JSON_Values();
            Boolean hasbraces = false;
            Boolean inString = false;
            Boolean readingKey = true;

            String aKey = "";
            String aValue = "";
            text.Clone();
            while (text.Length > 0)
            {
                Char c = text[0];
                text = text.Substring(1);
                // Inside a string, a backslash takes a following quote or backslash as it is, so
                // \" does not end the string.
                Boolean escaped = inString && (c == '\\') && (text.Length > 0) && ((text[0] == '\"') || (text[0] == '\\'));
                if (escaped)
                {
                    c = text[0];
                    text = text.Substring(1);
                }

                #region // The parsing part 1

                // A colon outside quotes ends the key. A second colon in the same pair is rejected.
                if ((c == ':') && !inString)
                {
                    if (!readingKey)
                        throw new ArgumentException("Invalid JSON string");
                    readingKey = false;
                    continue; // Next char
                }
                // Inside an array, bare items arrive as keys with no colon and are stored under
                // the keys "1", "2", ... from their position. Example: [a,b] gives 1:a, 2:b.
                if ((c == ',') && !inString)
                {
                    if (readingKey || (aKey.Length == 0))
                    {
                        if ((!IsArray) || (aKey.Length == 0))
                            throw new ArgumentException("Invalid JSON string");
                        // we are parsing an array
                        ret.Add(new JSON_Value((ret.Count + 1).ToString(), aKey));
                    }
                    else
                        ret.Add(new JSON_Value(aKey, aValue));
                    readingKey = true;
                    aKey = "";
                    aValue = "";
                    continue; // Next char
                }
                if ((c == '\"') && !escaped)
                {
                    inString = !inString;
                    if (!inString)
                    {
                        text = text.TrimStart(new char[] {});
                        // After a closing quote, a key (or an array's item) must be followed by
                        // : , [ { or ], and a value by a comma, } or ]. A closing quote at the end
                        // of text raises IndexOutOfRangeException.
                        if ((readingKey && !(
                              (text[0] == ':') ||
                              (text[0] == ',') ||
                              (text[0] == '[') ||
                              (text[0] == '{') ||
                              (text[0] == ']'))) ||
                            (!readingKey && (text[0] != ',') && (text[0] != '}') && (text[0] != ']')))
                            throw new ArgumentException("Invalid JSON string");
                    }
                    continue; // Next char
                }
                if (!inString)
                {
                    if (Char.IsWhiteSpace(c))
                        continue;
                    if (c == '[')
                    {
                        List<JSON_Value> l = new List<JSON_Value>();
                        Boolean objects = text.TrimStart().StartsWith("{");
                        for (; ; )
                        {
                            // Each element is parsed recursively in array mode until no comma
                            // follows, and each result is wrapped as an entry with a null key.
                            // Bare items end with the ']' that the nested call took: a comma
                            // after it belongs to this object, not to the array.
                            l.Add(new JSON_Value(null, Parse(ref text, true)));
                            text = text.TrimStart(new char[] {});
                            if ((text.Length == 0) || (text[0] != ',') || !objects)
                                break;
                            if (text[0] == ',')
                                text = text.Substring(1);
                        }
                        if ((text.Length > 0) && (text[0] == ']'))
                            text = text.Substring(1);
                        if ((text.Length > 0) && (text[0] == ','))
                            text = text.Substring(1);
                        // Bare items come back as one element, which is flattened so the key
                        // holds them directly; an array of one object keeps its element.
                        if ((l.Count == 1) && (String.IsNullOrEmpty(l[0].Key)) && !objects)
                            ret.Add(new JSON_Value(aKey, l[0].JSON_values.ToArray()));
                        else
                            ret.Add(new JSON_Value(aKey, l.ToArray()));
                        readingKey = true;
                        aKey = "";
                        aValue = "";
                        continue; // Next char
                    }
                    if (c == ']')
                    {
                        if (!IsArray)
                            throw new ArgumentException("Invalid JSON string");
                        // Stores a last bare item or key:value pair that was not followed by a
                        // comma, then returns to the caller that handled the '['.
                        if (readingKey && (aKey.Length > 0))
                            ret.Add(new JSON_Value((ret.Count + 1).ToString(), aKey));
                        else if (aKey.Length > 0)
                            ret.Add(new JSON_Value(aKey, aValue));
                        return ret;
                    }
                    if (c == '{')
                    {
                        // The first '{' only opens the current object. A later '{' starts a nested
                        // object under the pending key, and the brace is pushed back so the
                        // recursive call treats it as its opening brace.
                        if (!hasbraces)
                        {
                            hasbraces = true;
                            continue; // Next char
                        }
                        if (readingKey || (aKey.Length == 0))
                            throw new ArgumentException("Invalid JSON string");
                        text = c + text;
                        {
                            ret.Add(new JSON_Value(aKey, Parse(ref text)));
                            readingKey = true;
                            aKey = "";
                            aValue = "";
                            if (text[0] != ',')
                                continue; // Next char
                            text = text.Substring(1);
                            continue; // Next char
                        }
                    }
                    if (c == '}')
                    {
                        if (hasbraces)
                        {
                            // Stores the last pair, which has no trailing comma, then stops. Any
                            // text after the '}' is left in text.
                            if (aKey.Length > 0)
                                ret.Add(new JSON_Value(aKey, aValue));
                            break;
                        }
                        throw new ArgumentException("Invalid JSON string");
                    }
                }
                #endregion

                if (readingKey)
                    aKey = aKey + c;
                else
                    aValue = aValue + c;
            }
            return ret;
        }
    }

}
