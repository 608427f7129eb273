// Stand-in for the JsonFx 1.x fork (Pathfinding.Serialization.JsonFx): the JSON writer (compact output).
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace Pathfinding.Serialization.JsonFx
{
	/// <summary>
	/// Writes compact JSON: dictionaries as objects (keys in their order), other enumerables as
	/// arrays, enums as their names, numbers in invariant round-trip form, other objects through
	/// their settable public properties and then their public fields (under their [JsonName]).
	/// An IJsonSerializable writes itself.
	/// </summary>
	public class JsonWriter
	{
		/// <summary>
		/// JsonFx's default limit on nesting, which stops a cycle in the object graph.
		/// </summary>
		private const int MaxDepth = 25;

		private readonly TextWriter writer;
		private int depth;

		/// <summary>
		/// The constructor is private here, so output can only come from the static Serialize, as a
		/// compact string. JsonFx itself also has public constructors over a TextWriter or a
		/// StringBuilder, and takes writer settings such as pretty printing; this stub offers none
		/// of these.
		/// </summary>
		private JsonWriter(TextWriter output)
		{
			writer = output;
		}

		public static string Serialize(object value)
		{
			StringWriter output = new StringWriter(CultureInfo.InvariantCulture);
			new JsonWriter(output).Write(value);
			return output.ToString();
		}

		/// <summary>
		/// Writes a JSON string (null as null).
		/// </summary>
		public void Write(string value)
		{
			if (value == null)
			{
				writer.Write("null");
				return;
			}
			writer.Write('"');
			foreach (char c in value)
			{
				switch (c)
				{
					case '"':
						writer.Write("\\\"");
						break;
					case '\\':
						writer.Write("\\\\");
						break;
					case '\b':
						writer.Write("\\b");
						break;
					case '\f':
						writer.Write("\\f");
						break;
					case '\n':
						writer.Write("\\n");
						break;
					case '\r':
						writer.Write("\\r");
						break;
					case '\t':
						writer.Write("\\t");
						break;
					default:
						if (c < ' ' || c >= 127)
						{
							// JsonFx writes everything outside printable ASCII as \uXXXX
							writer.Write("\\u");
							writer.Write(((int)c).ToString("X4", CultureInfo.InvariantCulture));
						}
						else
						{
							writer.Write(c);
						}
						break;
				}
			}
			writer.Write('"');
		}

		public void Write(object value)
		{
			if (value == null)
			{
				writer.Write("null");
				return;
			}
			IJsonSerializable serializable = value as IJsonSerializable;
			if (serializable != null)
			{
				serializable.WriteJson(this);
				return;
			}
			Type type = value.GetType();
			if (type.IsEnum)
			{
				WriteEnum((Enum)value);
				return;
			}
			switch (Type.GetTypeCode(type))
			{
				case TypeCode.Boolean:
					writer.Write((bool)value ? "true" : "false");
					return;
				case TypeCode.Byte:
				case TypeCode.SByte:
				case TypeCode.Int16:
				case TypeCode.UInt16:
				case TypeCode.Int32:
				case TypeCode.UInt32:
					writer.Write(((IFormattable)value).ToString("g", CultureInfo.InvariantCulture));
					return;
				case TypeCode.Int64:
				case TypeCode.UInt64:
				case TypeCode.Decimal:
					WriteWide((IFormattable)value);
					return;
				case TypeCode.Single:
					WriteFloating((float)value);
					return;
				case TypeCode.Double:
					WriteFloating((double)value);
					return;
				case TypeCode.Char:
				case TypeCode.String:
					Write(value.ToString());
					return;
				case TypeCode.DateTime:
					Write(((DateTime)value).ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss.FFFFFFF'Z'", CultureInfo.InvariantCulture));
					return;
			}
			if (value is Guid || value is Uri || value is TimeSpan || value is Version)
			{
				Write(Convert.ToString(value, CultureInfo.InvariantCulture));
				return;
			}
			IDictionary dictionary = value as IDictionary;
			if (dictionary != null)
			{
				WriteDictionary(dictionary);
				return;
			}
			IEnumerable enumerable = value as IEnumerable;
			if (enumerable != null)
			{
				WriteArray(enumerable);
				return;
			}
			WriteObject(value, type);
		}

		private void WriteEnum(Enum value)
		{
			string name = value.ToString();
			FieldInfo field = value.GetType().GetField(name, BindingFlags.Public | BindingFlags.Static);
			string jsonName = field == null ? null : JsonNameAttribute.GetJsonName(field);
			Write(jsonName ?? name);
		}

		/// <summary>
		/// A 64-bit or decimal number that a double cannot hold exactly goes out as a string, as
		/// JsonFx does.
		/// </summary>
		private void WriteWide(IFormattable value)
		{
			string text = value.ToString("g", CultureInfo.InvariantCulture);
			decimal exact = Convert.ToDecimal(value, CultureInfo.InvariantCulture);
			bool fits;
			try
			{
				fits = (decimal)(double)exact == exact;
			}
			catch (OverflowException)
			{
				fits = false;
			}
			if (fits)
			{
				writer.Write(text);
			}
			else
			{
				Write(text);
			}
		}

		private void WriteFloating(double value)
		{
			if (Double.IsNaN(value) || Double.IsInfinity(value))
			{
				writer.Write("null");
				return;
			}
			writer.Write(value.ToString("r", CultureInfo.InvariantCulture));
		}

		private void WriteFloating(float value)
		{
			if (Single.IsNaN(value) || Single.IsInfinity(value))
			{
				writer.Write("null");
				return;
			}
			writer.Write(value.ToString("r", CultureInfo.InvariantCulture));
		}

		private void WriteDictionary(IDictionary value)
		{
			Enter();
			writer.Write('{');
			bool first = true;
			foreach (DictionaryEntry entry in value)
			{
				if (!first)
				{
					writer.Write(',');
				}
				first = false;
				object key = entry.Key;
				Write(key is Enum ? key.ToString() : Convert.ToString(key, CultureInfo.InvariantCulture));
				writer.Write(':');
				Write(entry.Value);
			}
			depth--;
			writer.Write('}');
		}

		private void WriteArray(IEnumerable value)
		{
			Enter();
			writer.Write('[');
			bool first = true;
			foreach (object item in value)
			{
				if (!first)
				{
					writer.Write(',');
				}
				first = false;
				Write(item);
			}
			depth--;
			writer.Write(']');
		}

		private void WriteObject(object value, Type type)
		{
			Enter();
			writer.Write('{');
			bool first = true;
			foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				if (!property.CanRead || !property.CanWrite || property.GetGetMethod() == null || property.GetIndexParameters().Length != 0)
				{
					continue;
				}
				WriteMember(ref first, JsonNameAttribute.GetJsonName(property) ?? property.Name, property.GetValue(value, null));
			}
			foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				WriteMember(ref first, JsonNameAttribute.GetJsonName(field) ?? field.Name, field.GetValue(value));
			}
			depth--;
			writer.Write('}');
		}

		private void Enter()
		{
			depth++;
			if (depth > MaxDepth)
			{
				throw new JsonSerializationException("The maximum depth of " + MaxDepth + " was exceeded. Check for cycles in object graph.");
			}
		}

		private void WriteMember(ref bool first, string name, object value)
		{
			if (!first)
			{
				writer.Write(',');
			}
			first = false;
			Write(name);
			writer.Write(':');
			Write(value);
		}
	}
}
