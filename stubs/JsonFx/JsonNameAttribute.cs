// Stand-in for the JsonFx 1.x fork (Pathfinding.Serialization.JsonFx): the attribute that renames a member in JSON.
using System;
using System.Reflection;

namespace Pathfinding.Serialization.JsonFx
{
	/// <summary>
	/// Gives a field, property or enum member another name in JSON.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
	public class JsonNameAttribute : Attribute
	{
		private readonly string jsonName;

		public JsonNameAttribute(string jsonName)
		{
			this.jsonName = jsonName;
		}

		/// <summary>
		/// The JSON name of a member, or null when it has no [JsonName].
		/// </summary>
		internal static string GetJsonName(MemberInfo member)
		{
			JsonNameAttribute attribute = (JsonNameAttribute)GetCustomAttribute(member, typeof(JsonNameAttribute));
			return attribute == null || String.IsNullOrEmpty(attribute.jsonName) ? null : attribute.jsonName;
		}
	}
}
