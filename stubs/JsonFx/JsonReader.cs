// Stand-in for the JsonFx 1.x fork (Pathfinding.Serialization.JsonFx): the JSON reader, with JsonFx's untyped shapes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Pathfinding.Serialization.JsonFx
{
	/// <summary>
	/// Reads JSON text. Untyped, an object comes back as Dictionary&lt;string,object&gt; in the order of
	/// its keys; a whole number as a boxed int (long, then double, only when it does not fit); a
	/// number with a fraction or an exponent as a double; an array whose items all have one type as
	/// an array of that type (string[], int[], Dictionary&lt;string,object&gt;[] ...), any other array
	/// as object[]. With a target type the untyped value is bound to it (TypeCoercion).
	/// </summary>
	public class JsonReader
	{
		private readonly string source;
		private int index;

		/// <summary>
		/// The constructor is private here, so the static Deserialize calls are the only way to get
		/// a reader. JsonFx itself also has public constructors over a string or a TextReader, plus
		/// an instance Deserialize, and this stub has none of these.
		/// </summary>
		private JsonReader(string input)
		{
			source = input ?? String.Empty;
		}

		private object Read(int start, Type type)
		{
			index = start;
			SkipWhitespace();
			if (index >= source.Length)
			{
				return TypeCoercion.CoerceType(type, null);
			}
			object value = ReadValue();
			return TypeCoercion.CoerceType(type, value);
		}

		public static T Deserialize<T>(string value)
		{
			return (T)Deserialize(value, 0, typeof(T));
		}

		public static object Deserialize(string value, int start, Type type)
		{
			return new JsonReader(value).Read(start, type);
		}

		private object ReadValue()
		{
			SkipWhitespace();
			if (index >= source.Length)
			{
				throw new JsonDeserializationException("Unexpected end of JSON input.", index);
			}
			char c = source[index];
			switch (c)
			{
				case '{':
					return ReadObject();
				case '[':
					return ReadArray();
				case '"':
				case '\'':
					return ReadString();
			}
			if (c == '-' || (c >= '0' && c <= '9'))
			{
				if (ReadLiteral("-Infinity"))
				{
					return Double.NegativeInfinity;
				}
				return ReadNumber();
			}
			if (ReadLiteral("true"))
			{
				return true;
			}
			if (ReadLiteral("false"))
			{
				return false;
			}
			if (ReadLiteral("null") || ReadLiteral("undefined"))
			{
				return null;
			}
			if (ReadLiteral("NaN"))
			{
				return Double.NaN;
			}
			if (ReadLiteral("Infinity"))
			{
				return Double.PositiveInfinity;
			}
			throw new JsonDeserializationException("Illegal JSON sequence.", index);
		}

		private bool ReadLiteral(string literal)
		{
			if (String.CompareOrdinal(source, index, literal, 0, literal.Length) == 0)
			{
				index += literal.Length;
				return true;
			}
			return false;
		}

		private Dictionary<string, object> ReadObject()
		{
			Dictionary<string, object> result = new Dictionary<string, object>();
			// consume '{'
			index++;
			SkipWhitespace();
			if (index < source.Length && source[index] == '}')
			{
				index++;
				return result;
			}
			while (true)
			{
				SkipWhitespace();
				if (index >= source.Length)
				{
					throw new JsonDeserializationException("Unterminated JSON object.", index);
				}
				string name = source[index] == '"' || source[index] == '\'' ? ReadString() : ReadUnquotedKey();
				SkipWhitespace();
				if (index >= source.Length || source[index] != ':')
				{
					throw new JsonDeserializationException("Expected JSON object property name delimiter.", index);
				}
				index++;
				// a repeated key keeps the last value, as JsonFx does
				result[name] = ReadValue();
				SkipWhitespace();
				if (index >= source.Length)
				{
					throw new JsonDeserializationException("Unterminated JSON object.", index);
				}
				if (source[index] == ',')
				{
					index++;
					continue;
				}
				if (source[index] == '}')
				{
					index++;
					return result;
				}
				throw new JsonDeserializationException("Unterminated JSON object.", index);
			}
		}

		private string ReadUnquotedKey()
		{
			int start = index;
			while (index < source.Length && (Char.IsLetterOrDigit(source[index]) || source[index] == '_' || source[index] == '$'))
			{
				index++;
			}
			if (index == start)
			{
				throw new JsonDeserializationException("Expected JSON object property name.", index);
			}
			return source.Substring(start, index - start);
		}

		private Array ReadArray()
		{
			List<object> items = new List<object>();
			// The common type of the items: set by the first item, widened to a base type when a
			// later item is of a base type, dropped (object[]) when the types differ. A null item
			// keeps a reference type and drops a value type.
			Type itemType = null;
			bool itemTypeSet = false;
			// consume '['
			index++;
			SkipWhitespace();
			if (index < source.Length && source[index] == ']')
			{
				index++;
				return new object[0];
			}
			while (true)
			{
				object value = ReadValue();
				items.Add(value);
				if (value == null)
				{
					if (itemType != null && itemType.IsValueType)
					{
						itemType = null;
					}
					itemTypeSet = true;
				}
				else if (itemType != null && !itemType.IsAssignableFrom(value.GetType()))
				{
					if (value.GetType().IsAssignableFrom(itemType))
					{
						itemType = value.GetType();
					}
					else
					{
						itemType = null;
						itemTypeSet = true;
					}
				}
				else if (!itemTypeSet)
				{
					itemType = value.GetType();
					itemTypeSet = true;
				}

				SkipWhitespace();
				if (index >= source.Length)
				{
					throw new JsonDeserializationException("Unterminated JSON array.", index);
				}
				if (source[index] == ',')
				{
					index++;
					continue;
				}
				if (source[index] == ']')
				{
					index++;
					break;
				}
				throw new JsonDeserializationException("Unterminated JSON array.", index);
			}

			if (itemType != null && itemType != typeof(object))
			{
				Array typed = Array.CreateInstance(itemType, items.Count);
				for (int i = 0; i < items.Count; i++)
				{
					typed.SetValue(items[i], i);
				}
				return typed;
			}
			return items.ToArray();
		}

		private string ReadString()
		{
			char quote = source[index];
			index++;
			StringBuilder builder = new StringBuilder();
			while (true)
			{
				if (index >= source.Length)
				{
					throw new JsonDeserializationException("Unterminated JSON string.", index);
				}
				char c = source[index];
				if (c == quote)
				{
					index++;
					return builder.ToString();
				}
				if (c != '\\')
				{
					builder.Append(c);
					index++;
					continue;
				}
				index++;
				if (index >= source.Length)
				{
					throw new JsonDeserializationException("Unterminated JSON string.", index);
				}
				c = source[index];
				switch (c)
				{
					case '0':
						// a NUL char is dropped
						break;
					case 'b':
						builder.Append('\b');
						break;
					case 'f':
						builder.Append('\f');
						break;
					case 'n':
						builder.Append('\n');
						break;
					case 'r':
						builder.Append('\r');
						break;
					case 't':
						builder.Append('\t');
						break;
					case 'u':
						int code;
						if (index + 4 < source.Length &&
							Int32.TryParse(source.Substring(index + 1, 4), NumberStyles.AllowHexSpecifier, NumberFormatInfo.InvariantInfo, out code))
						{
							builder.Append((char)code);
							index += 4;
						}
						else
						{
							builder.Append(c);
						}
						break;
					default:
						builder.Append(c);
						break;
				}
				index++;
			}
		}

		private object ReadNumber()
		{
			int start = index;
			bool hasDecimal = false;
			bool hasExponent = false;
			if (source[index] == '-')
			{
				index++;
			}
			while (index < source.Length && Char.IsDigit(source[index]))
			{
				index++;
			}
			if (index < source.Length && source[index] == '.')
			{
				hasDecimal = true;
				index++;
				while (index < source.Length && Char.IsDigit(source[index]))
				{
					index++;
				}
			}
			if (index < source.Length && (source[index] == 'e' || source[index] == 'E'))
			{
				hasExponent = true;
				index++;
				if (index < source.Length && (source[index] == '+' || source[index] == '-'))
				{
					index++;
				}
				while (index < source.Length && Char.IsDigit(source[index]))
				{
					index++;
				}
			}
			string text = source.Substring(start, index - start);
			if (!hasDecimal && !hasExponent)
			{
				int i;
				if (Int32.TryParse(text, NumberStyles.AllowLeadingSign, NumberFormatInfo.InvariantInfo, out i))
				{
					return i;
				}
				long l;
				if (Int64.TryParse(text, NumberStyles.AllowLeadingSign, NumberFormatInfo.InvariantInfo, out l))
				{
					return l;
				}
			}
			double d;
			if (!Double.TryParse(text, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out d))
			{
				throw new JsonDeserializationException("Illegal JSON number.", start);
			}
			return d;
		}

		private void SkipWhitespace()
		{
			while (index < source.Length)
			{
				char c = source[index];
				if (Char.IsWhiteSpace(c))
				{
					index++;
				}
				else if (c == '/' && index + 1 < source.Length && source[index + 1] == '/')
				{
					while (index < source.Length && source[index] != '\n')
					{
						index++;
					}
				}
				else if (c == '/' && index + 1 < source.Length && source[index + 1] == '*')
				{
					int end = source.IndexOf("*/", index + 2, StringComparison.Ordinal);
					if (end < 0)
					{
						throw new JsonDeserializationException("Unterminated comment block.", index);
					}
					index = end + 2;
				}
				else
				{
					return;
				}
			}
		}
	}
}
