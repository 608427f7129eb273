// Stand-in for the Prime31 plug-in core (namespace Prime31): action helpers, JSON helpers, HTTPVerb and P31Error.
using System;
using System.Collections.Generic;
using System.Text;
using Pathfinding.Serialization.JsonFx;

namespace Prime31
{
	public static class ActionExtensions
	{
		public static void fire(this Action handler)
		{
			if (handler != null)
			{
				handler();
			}
		}

		public static void fire<T>(this Action<T> handler, T param)
		{
			if (handler != null)
			{
				handler(param);
			}
		}

		public static void fire<T, U>(this Action<T, U> handler, T param1, U param2)
		{
			if (handler != null)
			{
				handler(param1, param2);
			}
		}

		public static void fire<T, U, V>(this Action<T, U, V> handler, T param1, U param2, V param3)
		{
			if (handler != null)
			{
				handler(param1, param2, param3);
			}
		}
	}

	public static class Json
	{
		public static string encode(object obj)
		{
			return JsonWriter.Serialize(obj);
		}
	}

	public static class JsonFormatter
	{
		/// <summary>
		/// Re-indents JSON text, one member or item a line, strings kept as they are.
		/// </summary>
		public static string prettyPrint(string input)
		{
			if (input == null)
			{
				return null;
			}
			StringBuilder output = new StringBuilder(input.Length * 2);
			int depth = 0;
			bool inString = false;
			char quote = '"';
			for (int i = 0; i < input.Length; i++)
			{
				char c = input[i];
				if (inString)
				{
					output.Append(c);
					if (c == '\\' && i + 1 < input.Length)
					{
						output.Append(input[++i]);
					}
					else if (c == quote)
					{
						inString = false;
					}
					continue;
				}
				switch (c)
				{
					case '"':
					case '\'':
						inString = true;
						quote = c;
						output.Append(c);
						break;
					case '{':
					case '[':
						output.Append(c);
						depth++;
						NewLine(output, depth);
						break;
					case '}':
					case ']':
						depth--;
						NewLine(output, depth);
						output.Append(c);
						break;
					case ',':
						output.Append(c);
						NewLine(output, depth);
						break;
					case ':':
						output.Append(": ");
						break;
					default:
						if (!Char.IsWhiteSpace(c))
						{
							output.Append(c);
						}
						break;
				}
			}
			return output.ToString();
		}

		private static void NewLine(StringBuilder output, int depth)
		{
			output.Append('\n');
			output.Append('\t', Math.Max(depth, 0));
		}
	}

	public static class Utils
	{
		/// <summary>
		/// Logs an object (a dictionary, a list or anything JsonWriter can write) as indented JSON.
		/// </summary>
		public static void logObject(object obj)
		{
			UnityEngine.Debug.Log(JsonFormatter.prettyPrint(Json.encode(obj)));
		}
	}

	public enum HTTPVerb
	{
		GET,
		POST
	}

	public class P31Error
	{
		public int code;
		public string domain;
		public string message;
		public Dictionary<string, object> userInfo;

		public override string ToString()
		{
			return string.Format("[P31Error] code: {0}, domain: {1}, message: {2}", code, domain, message);
		}
	}
}
