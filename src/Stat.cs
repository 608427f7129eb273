/*
 * Holds one event record (section, type, subtype, name, value, free-form data and routing flags),
 * stamped with the Unix time when it is built. EqualEvent tells whether two records describe the
 * same event, whatever their value or time.
 */
using System.Linq;
using System.Collections.Generic;

public class Stat
{
	public string section;
	public string type;
	public string subtype;
	public string name;
	public int value;
	public string data;
	public StatFlag[] flags;
	public int ts;
	public Dictionary<string, object> parameters;

	/// <summary>
	/// A null flag becomes a null list, so the main constructor falls back to COLLECT alone.
	/// </summary>
	public Stat (string section, string type, string subtype, string name, int value, string data, StatFlag flag) :
				this (section, type, subtype, name, value, data, flag == null ? null : new List<StatFlag> {flag})
	{
	}

	public Stat(string section, string type, string subtype, string name, int value, string data = "",
		    List<StatFlag> flags = null)
	{
		this.section = section;
		this.type = type;
		this.subtype = subtype;
		this.name = name;
		this.value = value;
		this.data = data;
		if (flags == null)
		{
			flags = new List<StatFlag>{StatFlag.COLLECT};
		}
		this.flags = flags.ToArray();
		// The timestamp is taken at construction, not when the record is sent.
		this.ts = DateTimeUtils.GetCurrentUNIXTimestamp();
	}

	public bool EqualEvent(Stat other)
	{
		// Value, ts and parameters are ignored. Flags are compared after sorting by name, so [c,
		// im] equals [im, c], while [c, c] doesn't equal [c].
		return section == other.section && type == other.type && subtype == other.subtype &&
				name == other.name && data == other.data &&
				flags.OrderBy(f => f.ToString()).SequenceEqual(other.flags.OrderBy(f => f.ToString()));
	}

	public override string ToString()
	{
		return string.Format("[Stat: section={0}, type={1}, subtype={2}, name={3}, value={4}, data={5}, flags={6}]",
		                     section, type, subtype, name, value, data, flags);
	}
}
