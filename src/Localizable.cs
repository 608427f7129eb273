using System;

/// <summary>
/// Marks a static string field whose value L10N replaces with the text of LocalizationKey from
/// the locale.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class Localizable : Attribute
{
	public string LocalizationKey { get; private set; }

	public Localizable(string localizationKey)
	{
		LocalizationKey = localizationKey;
	}
}
