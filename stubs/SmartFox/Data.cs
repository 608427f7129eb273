// Stand-in for the SmartFoxServer 2X C# client (Sfs2X.Entities.Data): the typed key/value object and array sent with requests and events.
using System;
using System.Collections.Generic;
using System.Text;

namespace Sfs2X.Entities.Data
{
	public interface ISFSObject
	{
		bool ContainsKey(string key);

		string[] GetKeys();

		int GetInt(string key);

		long GetLong(string key);

		bool GetBool(string key);

		string GetUtfString(string key);

		ISFSObject GetSFSObject(string key);

		ISFSArray GetSFSArray(string key);

		void PutInt(string key, int val);

		void PutBool(string key, bool val);

		void PutUtfString(string key, string val);

		string GetDump(bool format);
	}

	public interface ISFSArray
	{
		int Size();

		ISFSObject GetSFSObject(int index);
	}

	/// <summary>
	/// Keys in the order they were put. A missing key reads as the type's default (0, false, null).
	/// </summary>
	public class SFSObject : ISFSObject
	{
		private readonly Dictionary<string, object> data = new Dictionary<string, object>();

		public bool ContainsKey(string key)
		{
			return data.ContainsKey(key);
		}

		public string[] GetKeys()
		{
			return new List<string>(data.Keys).ToArray();
		}

		public int GetInt(string key)
		{
			object value;
			return data.TryGetValue(key, out value) && value != null ? Convert.ToInt32(value) : 0;
		}

		public long GetLong(string key)
		{
			object value;
			return data.TryGetValue(key, out value) && value != null ? Convert.ToInt64(value) : 0L;
		}

		public bool GetBool(string key)
		{
			object value;
			return data.TryGetValue(key, out value) && value != null && (bool)value;
		}

		public string GetUtfString(string key)
		{
			object value;
			return data.TryGetValue(key, out value) ? (string)value : null;
		}

		public ISFSObject GetSFSObject(string key)
		{
			object value;
			return data.TryGetValue(key, out value) ? (ISFSObject)value : null;
		}

		public ISFSArray GetSFSArray(string key)
		{
			object value;
			return data.TryGetValue(key, out value) ? (ISFSArray)value : null;
		}

		public void PutInt(string key, int val)
		{
			data[key] = val;
		}

		public void PutBool(string key, bool val)
		{
			data[key] = val;
		}

		public void PutUtfString(string key, string val)
		{
			data[key] = val;
		}

		/// <summary>
		/// One "(type) key: value" line per entry; nested objects and arrays indented when format
		/// is set.
		/// </summary>
		public string GetDump(bool format)
		{
			StringBuilder dump = new StringBuilder();
			Dump(dump, format, 0);
			return dump.ToString();
		}

		internal void Dump(StringBuilder dump, bool format, int depth)
		{
			foreach (KeyValuePair<string, object> pair in data)
			{
				DumpEntry(dump, format, depth, pair.Key, pair.Value);
			}
		}

		internal static void DumpEntry(StringBuilder dump, bool format, int depth, string key, object value)
		{
			if (format)
			{
				dump.Append('\t', depth);
			}
			dump.Append('(').Append(TypeName(value)).Append(") ").Append(key).Append(": ");
			SFSObject obj = value as SFSObject;
			SFSArray array = value as SFSArray;
			if (obj != null || array != null)
			{
				dump.Append(format ? "\n" : " ");
				if (obj != null)
				{
					obj.Dump(dump, format, depth + 1);
				}
				else
				{
					array.Dump(dump, format, depth + 1);
				}
				EndLine(dump, format);
				return;
			}
			dump.Append(value == null ? "null" : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
			EndLine(dump, format);
		}

		private static void EndLine(StringBuilder dump, bool format)
		{
			dump.Append(format ? "\n" : "; ");
		}

		private static string TypeName(object value)
		{
			if (value is int)
			{
				return "int";
			}
			if (value is long)
			{
				return "long";
			}
			if (value is bool)
			{
				return "bool";
			}
			if (value is string)
			{
				return "utf_string";
			}
			if (value is SFSObject)
			{
				return "sfs_object";
			}
			if (value is SFSArray)
			{
				return "sfs_array";
			}
			return "null";
		}

		/// <summary>
		/// A deep copy, as a receiver gets it after the trip over the wire.
		/// </summary>
		internal SFSObject Clone()
		{
			SFSObject copy = new SFSObject();
			foreach (KeyValuePair<string, object> pair in data)
			{
				copy.data[pair.Key] = CloneValue(pair.Value);
			}
			return copy;
		}

		internal static object CloneValue(object value)
		{
			SFSObject obj = value as SFSObject;
			if (obj != null)
			{
				return obj.Clone();
			}
			SFSArray array = value as SFSArray;
			if (array != null)
			{
				return array.Clone();
			}
			return value;
		}
	}

	/// <summary>
	/// This array has no way to add items, unlike the library's SFSArray, whose Add methods fill
	/// it.
	/// </summary>
	public class SFSArray : ISFSArray
	{
		private readonly List<object> items = new List<object>();

		public int Size()
		{
			return items.Count;
		}

		public ISFSObject GetSFSObject(int index)
		{
			return (ISFSObject)items[index];
		}

		internal void Dump(StringBuilder dump, bool format, int depth)
		{
			for (int i = 0; i < items.Count; i++)
			{
				SFSObject.DumpEntry(dump, format, depth, i.ToString(), items[i]);
			}
		}

		internal SFSArray Clone()
		{
			SFSArray copy = new SFSArray();
			foreach (object item in items)
			{
				copy.items.Add(SFSObject.CloneValue(item));
			}
			return copy;
		}
	}
}
