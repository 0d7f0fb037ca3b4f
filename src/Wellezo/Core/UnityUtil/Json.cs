/*
 * Deserialize runs a Parser, a cursor over one text, and keeps the result only if nothing but
 * whitespace follows it; every FormatException the parser throws becomes a null result. Serialize
 * walks the value recursively through WriteValue, which picks the output form by testing types in
 * a fixed order, and WriteString quotes and escapes all text. The parser's only state is the text
 * and a position that every read moves forward.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Wellezo.Core.UnityUtil
{
	/// <summary>
	/// Reads and writes JSON as plain objects: an object becomes Dictionary&lt;string, object&gt;, an
	/// array List&lt;object&gt;, a whole number long, any other number double, and true/false/null
	/// themselves.
	/// </summary>
	public static class Json
	{
		/// <summary>
		/// The value of a JSON text; null when the text is null or not well-formed JSON.
		/// </summary>
		public static object Deserialize(string json)
		{
			if (json == null)
			{
				return null;
			}
			Parser parser = new Parser(json);
			try
			{
				object value = parser.ParseValue();
				parser.SkipWhitespace();
				// For "1 2", ParseValue returns 1 with the position at the space; after skipping
				// whitespace text remains, so the result is null.
				return parser.AtEnd ? value : null;
			}
			catch (FormatException)
			{
				return null;
			}
		}

		/// <summary>
		/// JSON text of a value built from dictionaries, lists, strings, numbers, bools and null.
		/// Other values are written as the JSON string of their ToString().
		/// </summary>
		public static string Serialize(object value)
		{
			StringBuilder builder = new StringBuilder();
			WriteValue(builder, value);
			return builder.ToString();
		}

		private static void WriteValue(StringBuilder builder, object value)
		{
			if (value == null)
			{
				builder.Append("null");
			}
			else if (value is string)
			{
				WriteString(builder, (string)value);
			}
			else if (value is bool)
			{
				builder.Append((bool)value ? "true" : "false");
			}
			else if (value is IDictionary)
			{
				IDictionary dict = (IDictionary)value;
				builder.Append('{');
				bool first = true;
				IDictionaryEnumerator entry = dict.GetEnumerator();
				while (entry.MoveNext())
				{
					if (!first)
					{
						builder.Append(',');
					}
					first = false;
					// Non-string keys are written as their invariant-culture text, so an int key 5
					// becomes "5".
					WriteString(builder, Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
					builder.Append(':');
					WriteValue(builder, entry.Value);
				}
				builder.Append('}');
			}
			else if (value is IEnumerable)
			{
				builder.Append('[');
				bool first = true;
				foreach (object item in (IEnumerable)value)
				{
					if (!first)
					{
						builder.Append(',');
					}
					first = false;
					WriteValue(builder, item);
				}
				builder.Append(']');
			}
			else if (value is char)
			{
				WriteString(builder, value.ToString());
			}
			else if (value is float)
			{
				// The "R" format keeps enough digits to parse back to the same value, and the
				// invariant culture keeps '.' as the decimal separator.
				builder.Append(((float)value).ToString("R", CultureInfo.InvariantCulture));
			}
			else if (value is double)
			{
				builder.Append(((double)value).ToString("R", CultureInfo.InvariantCulture));
			}
			else if (value is int || value is uint || value is long || value is ulong || value is short
			         || value is ushort || value is byte || value is sbyte || value is decimal)
			{
				// Integer types and decimal are written as bare digits.
				builder.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
			}
			else
			{
				// Any other type, such as an enum, is written as a quoted string of its
				// invariant-culture text.
				WriteString(builder, Convert.ToString(value, CultureInfo.InvariantCulture));
			}
		}

		private static void WriteString(StringBuilder builder, string text)
		{
			builder.Append('"');
			foreach (char c in text)
			{
				switch (c)
				{
					case '"': builder.Append("\\\""); break;
					case '\\': builder.Append("\\\\"); break;
					case '\b': builder.Append("\\b"); break;
					case '\f': builder.Append("\\f"); break;
					case '\n': builder.Append("\\n"); break;
					case '\r': builder.Append("\\r"); break;
					case '\t': builder.Append("\\t"); break;
					default:
						if (c < ' ')
						{
							builder.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
						}
						else
						{
							builder.Append(c);
						}
						break;
				}
			}
			builder.Append('"');
		}

		/// <summary>
		/// A recursive-descent reader over one JSON text; it throws FormatException at the first
		/// character that does not fit.
		/// </summary>
		private class Parser
		{
			private readonly string _text;
			/// <summary>
			/// Index of the next unread character; it only grows and stays between 0 and the text
			/// length.
			/// </summary>
			private int _pos;

			public Parser(string text)
			{
				_text = text;
			}

			public bool AtEnd
			{
				get { return _pos >= _text.Length; }
			}

			public void SkipWhitespace()
			{
				while (_pos < _text.Length && char.IsWhiteSpace(_text[_pos]))
				{
					_pos++;
				}
			}

			/// <summary>
			/// Dispatches on the first non-whitespace character and leaves the position just past
			/// the value it read.
			/// </summary>
			public object ParseValue()
			{
				SkipWhitespace();
				if (AtEnd)
				{
					throw new FormatException("unexpected end of JSON");
				}
				char c = _text[_pos];
				switch (c)
				{
					case '{': return ParseObject();
					case '[': return ParseArray();
					case '"': return ParseString();
					case 't': Expect("true"); return true;
					case 'f': Expect("false"); return false;
					case 'n': Expect("null"); return null;
					default:
						if (c == '-' || (c >= '0' && c <= '9'))
						{
							return ParseNumber();
						}
						throw new FormatException("unexpected character in JSON at " + _pos);
				}
			}

			private Dictionary<string, object> ParseObject()
			{
				Dictionary<string, object> result = new Dictionary<string, object>();
				_pos++;
				SkipWhitespace();
				// Peek throws at the end of the text, so a lone "{" is a FormatException rather
				// than an empty object.
				if (Peek() == '}')
				{
					_pos++;
					return result;
				}
				while (true)
				{
					SkipWhitespace();
					if (Peek() != '"')
					{
						throw new FormatException("expected a key in JSON at " + _pos);
					}
					string key = ParseString();
					SkipWhitespace();
					if (Next() != ':')
					{
						throw new FormatException("expected ':' in JSON at " + _pos);
					}
					// A repeated key keeps the last value read for it.
					result[key] = ParseValue();
					SkipWhitespace();
					// After a ',' the loop demands a quoted key, so {"a":1,} throws when it finds
					// '}' where the key should be.
					char c = Next();
					if (c == '}')
					{
						return result;
					}
					if (c != ',')
					{
						throw new FormatException("expected ',' or '}' in JSON at " + _pos);
					}
				}
			}

			private List<object> ParseArray()
			{
				List<object> result = new List<object>();
				_pos++;
				SkipWhitespace();
				if (Peek() == ']')
				{
					_pos++;
					return result;
				}
				while (true)
				{
					result.Add(ParseValue());
					SkipWhitespace();
					char c = Next();
					if (c == ']')
					{
						return result;
					}
					if (c != ',')
					{
						throw new FormatException("expected ',' or ']' in JSON at " + _pos);
					}
				}
			}

			private string ParseString()
			{
				StringBuilder builder = new StringBuilder();
				// Steps over the opening quote, which the caller has already seen.
				_pos++;
				while (true)
				{
					// Next throws at the end of the text, so an unterminated string makes
					// Deserialize return null.
					char c = Next();
					if (c == '"')
					{
						return builder.ToString();
					}
					if (c != '\\')
					{
						builder.Append(c);
						continue;
					}
					char escape = Next();
					switch (escape)
					{
						case '"': builder.Append('"'); break;
						case '\\': builder.Append('\\'); break;
						case '/': builder.Append('/'); break;
						case 'b': builder.Append('\b'); break;
						case 'f': builder.Append('\f'); break;
						case 'n': builder.Append('\n'); break;
						case 'r': builder.Append('\r'); break;
						case 't': builder.Append('\t'); break;
						case 'u':
							// Four characters must follow the 'u'; non-hex characters make
							// int.Parse throw FormatException, which Deserialize also catches.
							if (_pos + 4 > _text.Length)
							{
								throw new FormatException("short \\u escape in JSON");
							}
							builder.Append((char)int.Parse(_text.Substring(_pos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
							_pos += 4;
							break;
						default:
							throw new FormatException("bad escape in JSON at " + _pos);
					}
				}
			}

			private object ParseNumber()
			{
				int start = _pos;
				bool isWhole = true;
				// Scans greedily over digits, signs, '.', 'e' and 'E', leaving validity to
				// TryParse: "12" gives long 12, "1.5" gives double 1.5, and "99999999999999999999"
				// has no '.' but overflows long, so it falls through to double.
				while (_pos < _text.Length)
				{
					char c = _text[_pos];
					if (c == '.' || c == 'e' || c == 'E')
					{
						isWhole = false;
					}
					else if (!(c == '-' || c == '+' || (c >= '0' && c <= '9')))
					{
						break;
					}
					_pos++;
				}
				string number = _text.Substring(start, _pos - start);
				long whole;
				// Only a leading sign is allowed here, so a sign found later in the text fails as
				// long and is retried as double.
				if (isWhole && long.TryParse(number, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out whole))
				{
					return whole;
				}
				double real;
				if (double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out real))
				{
					return real;
				}
				throw new FormatException("bad number in JSON at " + start);
			}

			private void Expect(string word)
			{
				// Compares word.Length characters starting at the position; any mismatch, such as
				// "tx" where "true" is expected, throws.
				if (string.CompareOrdinal(_text, _pos, word, 0, word.Length) != 0)
				{
					throw new FormatException("unexpected word in JSON at " + _pos);
				}
				_pos += word.Length;
			}

			private char Peek()
			{
				if (AtEnd)
				{
					throw new FormatException("unexpected end of JSON");
				}
				return _text[_pos];
			}

			private char Next()
			{
				// Because Peek checks for the end, reading past the last character throws
				// FormatException instead of IndexOutOfRangeException.
				char c = Peek();
				_pos++;
				return c;
			}
		}
	}
}
