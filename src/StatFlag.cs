/*
 * Defines a fixed set of named flag values. Each one serialises to JSON as its short name and can
 * be recovered from that name by an explicit cast.
 */
using System;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;

public sealed class StatFlag : IJsonSerializable
{
	private readonly string name;
	private readonly int value;

	StatFlag(int value, string name)
	{
		this.name = name;
		this.value = value;
		// Registers every flag by its short name, which is what the string cast looks up.
		instance[name] = this;
	}

	/// <summary>
	/// Must stay declared above the flag fields, because static initializers run in text order and
	/// each flag constructor writes into this dictionary.
	/// </summary>
	private static readonly Dictionary<string, StatFlag> instance = new Dictionary<string, StatFlag>();
	public static readonly StatFlag COLLECT = new StatFlag(1, "c");
	public static readonly StatFlag IMMEDIATELY  = new StatFlag(2, "im");
	public static readonly StatFlag APPSFLYER  = new StatFlag(3, "af");
	public static readonly StatFlag FLURRY  = new StatFlag(4, "fl");
	public static readonly StatFlag GA  = new StatFlag(6, "ga");
	public static readonly StatFlag FB  = new StatFlag(7, "fb");
	public static readonly StatFlag Unity  = new StatFlag(8, "u");


	public override string ToString()
	{
		return name;
	}

	public void ReadJson(JsonReader reader)
	{
	}

	public void WriteJson(JsonWriter writer)
	{
		writer.Write(ToString());
	}

	/// <summary>
	/// Example: (StatFlag)"im" returns IMMEDIATELY. An unknown name throws InvalidCastException,
	/// and a null string makes TryGetValue throw ArgumentNullException.
	/// </summary>
	public static explicit operator StatFlag(string str)
	{
		StatFlag res;
		if (instance.TryGetValue(str, out res))
		{
			return res;
		}
		
		throw new InvalidCastException();
	}
}
