// Stand-in for the ex2D sprite kit: exFontFormatTable, the styles of the inline "#x...##" tags by tag character.
using System;
using System.Collections.Generic;

[Serializable]
public class exFontFormatTable
{
	[Serializable]
	public class Entry
	{
		public char Key;
		public exSpriteFontStyle Style;
	}

	public List<Entry> Entries = new List<Entry>();

	/// <summary>
	/// The style of tag character c, or null when the table has none.
	/// </summary>
	public exSpriteFontStyle GetStyle(char c)
	{
		foreach (Entry entry in Entries)
		{
			if (entry.Key == c)
			{
				return entry.Style;
			}
		}
		return null;
	}
}
