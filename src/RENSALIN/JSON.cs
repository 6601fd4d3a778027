/*
 * Parses a compact JSON-like text into a tree of key/value nodes and holds those nodes in a keyed
 * collection. Parse takes the text by ref and consumes it character by character. It calls itself
 * for nested objects and arrays, so after each call the string holds what follows the part just
 * read. A JSON_Value holds either a string Value or children in JSON_values. Array elements have a
 * null key, and bare array items get numbered keys "1", "2" and so on. JSON_Values rejects
 * duplicate keys regardless of case and enumerates a snapshot through JSON_ValueEnum.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;

namespace RENSALIN
{
	public class JSON
	{
		#region JSON structure classes
		/// <summary>
		/// The string constructor sets Value and leaves JSON_values null, while the others set
		/// Value to null. ToString chooses its form by checking JSON_values.
		/// </summary>
		public class JSON_Value
		{
			public string Key;
			public string Value;
			public JSON_Values JSON_values;
			
			public JSON_Value(string Key, string Value)
			{
				this.Key = Key;
				this.Value = Value;
				this.JSON_values = null;
			}
			
			public JSON_Value(string Key, JSON_Value[] json_values)
			{
				this.Key = Key;
				this.Value = null;
				this.JSON_values = new JSON_Values(json_values);
			}
			
			public JSON_Value(string Key, JSON_Values json_values)
			{
				this.Key = Key;
				this.Value = null;
				this.JSON_values = json_values;
			}
			
			public string ToString()
			{
				if (this.JSON_values != null)
					return Key + ":[" + JSON_values.ToString() + "]";
				else
					return Key + ":" + Value;
			}
		}
		
		public class JSON_ValueEnum : IEnumerator
		{
			[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
			private JSON_Value[] _values;
			[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
			int position = -1;
			
			
			/// <summary>
			/// The position starts before the first element, so the first MoveNext moves to index 0
			/// and returns false for an empty array.
			/// </summary>
			public JSON_ValueEnum(JSON_Value[] array)
			{
				this._values = array;
			}
			
			public JSON_ValueEnum(List<JSON_Value> list) : this(list.ToArray()) {}
			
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
					// Reading Current before the first MoveNext or past the end turns the index
					// error into InvalidOperationException, as the IEnumerator contract expects.
					try
					{
						return _values[position];
					}
					catch (IndexOutOfRangeException)
					{
						throw new InvalidOperationException();
					}
				}
			}
		}
		
		public class JSON_Values : IEnumerable
		{
			[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
			private object lObj = new object();
			private List<JSON_Value> internalList = new List<JSON_Value>();
			
			#region Constructor
			public JSON_Values() {}
			
			public JSON_Values(JSON_Values json_values)
			{
				this.Add(json_values);
			}
			
			public JSON_Values(JSON_Value[] json_values)
			{
				this.Add(json_values);
			}
			
			public JSON_Values(string json_values)
			{
				// Parse shortens only this parameter's copy of the reference, not the caller's
				// variable.
				this.Add(JSON.Parse(ref json_values));
			}

			#endregion
			#region Add methods
			public void Add(JSON_Value[] json_values)
			{
				foreach (JSON_Value j in json_values)
					this.Add(j);
			}
			public void Add(JSON_Values json_values)
			{
				foreach (JSON_Value j in json_values)
					this.Add(j);
			}
			public void Add(JSON_Value json_value)
			{
				// Keyless items, which are array elements, skip this check, so any number of them
				// may be added. A key matching an existing one regardless of case throws, for
				// example "Price" after "price".
				if (json_value.Key != null && this.Contains(json_value.Key))
					throw new Exception("JSON item with double key name");

				this.internalList.Add(json_value);
			}
			#endregion
			
			public void Clear()
			{
				this.internalList.Clear();
			}
			
			public int Count
			{
				get
				{
					return this.internalList.Count;
				}
			}
			
			public JSON_Value[] ToArray()
			{
				JSON_Value[] al;
				lock (lObj)
				{
					al = this.internalList.ToArray();
				}
				return al;
			}
			
			public bool Contains(string keyname)
			{
				return (this[keyname] != null);
			}

			public JSON_Value this[string keyname]
			{
				get
				{
					lock (lObj)
					{
						// Array elements have no key and match no name.
						foreach (JSON_Value j in this.internalList)
							if (j.Key != null && j.Key.ToLower().Equals(keyname.ToLower()))
								return j;
					}
					return null;
				}
			}
			
			public System.Collections.IEnumerator GetEnumerator()
			{
				// Enumerates a copy of the list, so items added during a foreach do not disturb
				// it.
				return new JSON_ValueEnum(this.internalList.ToArray());
			}

			public string ToString()
			{
				StringBuilder sb = new StringBuilder();
				foreach (JSON_Value j in internalList)
				{
					// Only Key and Value are printed, so an entry holding children shows its key
					// with an empty value.
					sb.Append(((sb.Length > 0) ? ", " : "") + j.Key + ":" + j.Value);
				}
				return sb.ToString();
			}
		}
		#endregion
		#region Public static methods
		/// <summary>
		/// Top-level entry point. The text should be wrapped in braces, because a pending pair is
		/// stored only at a ',' or at the closing '}'. Without braces, "a:1" yields nothing.
		/// </summary>
		public static JSON_Values Parse(ref String text)
		{
			return Parse(ref text, false);
		}
		#endregion
		#region Private static methods
		/// <summary>
		/// key and value collect characters, and the quote characters themselves are dropped.
		/// readingKey switches off at ':' and back on after each stored pair. While inQuote is set,
		/// ':', ',', braces and brackets are ordinary characters.
		/// </summary>
		private static JSON_Values Parse(ref String text, bool IsArray)
		{
			text = text.Trim();
			JSON_Values values = new JSON_Values();
			bool inBrackets = false;
			bool inQuote = false;
			bool readingKey = true;
			string key = "";
			string value = "";

			while (text.Length > 0)
			{
				char c = text[0];
				// Each character is removed before it is handled, so text always holds the unread
				// rest, which nested calls continue from.
				text = text.Substring(1);

				if (c == ':' && !inQuote)
				{
					if (!readingKey)
						throw new ArgumentException("Invalid JSON string");
					readingKey = false;
				}
				else if (c == ',' && !inQuote)
				{
					// In an array call, a bare item (one with no ':') is stored under its 1-based
					// position, so [7,8] gives "1":"7", then "2":"8" at the ']'. Outside arrays, a
					// missing ':' or an empty key throws.
					if (readingKey || key.Length == 0)
					{
						if (!IsArray || key.Length == 0)
							throw new ArgumentException("Invalid JSON string");
						values.Add(new JSON_Value("" + (values.Count + 1), key));
					}
					else
						values.Add(new JSON_Value(key, value));
					readingKey = true;
					key = "";
					value = "";
				}
				else if (c == '\"')
				{
					inQuote = !inQuote;
					if (!inQuote)
					{
						text = text.TrimStart();
						// After a closing quote in a key (or an array's item), only ':', ',', '[',
						// '{' or ']' may follow. After a closing quote in a value, only ',', '}' or
						// ']' may follow. A closing quote at the very end of the text makes text[0] throw.
						if ( readingKey && (text[0] != ':' && text[0] != ',' && text[0] != '[' && text[0] != '{' && text[0] != ']')
							|| !readingKey &&(text[0] != ',' && text[0] != '}' && text[0] != ']'))
							throw new ArgumentException("Invalid JSON string");
					}
				}
				else
				{
					if (!inQuote)
					{
						if (char.IsWhiteSpace(c))
							continue;
						else if (c == '[')
						{
							List<JSON_Value> array = new List<JSON_Value>();
							// Whether the array holds objects is judged by its first non-blank
							// character only. For example, {a:[1,2]} gives "a" with children
							// "1":"1" and "2":"2". {a:[{x:1},{y:2}]} gives "a" with two keyless
							// children holding one pair each.
							bool objects = text.TrimStart().StartsWith("{");
							while (true)
							{
								// Each nested call reads either one {...} object, stopping after
								// its '}', or all bare items up to and including the closing ']'.
								array.Add(new JSON_Value(null, Parse(ref text, true)));
								text = text.TrimStart();
								// Bare items end with the ']' that the nested call took: a ',' after
								// it belongs to this object, not to the array.
								if (text.Length == 0 || text[0] != ',' || !objects)
									break;
								if (text[0] == ',')
									text = text.Substring(1);
							}
							// After a list of objects the ']' is still unread and is consumed
							// here, together with a ',' separating this entry from the next.
							if (text.Length > 0 && text[0] == ']')
								text = text.Substring(1);
							if (text.Length > 0 && text[0] == ',')
								text = text.Substring(1);
							// Bare items come back as one element, which is flattened so they become
							// the value's children directly; an array of one object keeps its element.
							if (array.Count == 1 && String.IsNullOrEmpty(array[0].Key) && !objects)
								values.Add(new JSON_Value(key, array[0].JSON_values.ToArray()));
							else
								values.Add(new JSON_Value(key, array.ToArray()));
							// The array is already stored, so the pair state is reset and continue
							// skips the character append below.
							readingKey = true;
							key = "";
							value = "";
							continue;
						}
						else if (c == ']')
						{
							// A ']' is valid only in an array call and throws at top level.
							if (!IsArray)
								throw new ArgumentException("Invalid JSON string");
							
							// The last item has no trailing ',': a bare item or a key:value pair.
							if (readingKey && key.Length > 0)
								values.Add(new JSON_Value("" + (values.Count + 1), key));
							else if (key.Length > 0)
								values.Add(new JSON_Value(key, value));
							return values;
						}
						else if (c == '{')
						{
							// The first '{' only opens this level. Any later '{' must follow a key
							// and ':', and starts a nested object.
							if (!inBrackets)
							{
								inBrackets = true;
								continue;
							}
							else if (readingKey || key.Length == 0)
								throw new ArgumentException("Invalid JSON string");
							// The brace is pushed back so the nested call sees it as its own
							// opening brace. That call returns after the matching '}'.
							text = c + text;
							values.Add(new JSON_Value(key, Parse(ref text)));
							readingKey = true;
							key = "";
							value = "";
							
							// The pair is already stored, so a ',' right after the nested object
							// is skipped here.
							if (text[0] == ',')
								text = text.Substring(1);
							continue;
						}
						else if (c == '}')
						{
							// A '}' without an opening '{' throws. Otherwise the last pending pair
							// is stored and this level ends, leaving the text after the '}' for
							// the caller.
							if (!inBrackets)
								throw new ArgumentException("Invalid JSON string");
							if (key.Length > 0)
								values.Add(new JSON_Value(key, value));
							break;
						}
					}
					else if (c == '\\' && text.Length > 0 && (text[0] == '\"' || text[0] == '\\'))
					{
						// Inside quotes, \" and \\ stand for " and \ (as Article.JSON writes them).
						c = text[0];
						text = text.Substring(1);
					}

					if (readingKey)
						key += c;
					else
						value += c;
				}
			}
			return values;
		}
		#endregion
	}
}
