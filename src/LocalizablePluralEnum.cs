using System;

/// <summary>
/// Marks an enum member with the locale key of its plural forms.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class LocalizablePluralEnum : Attribute
{
	public string LocalizationKey { get; private set; }

	public LocalizablePluralEnum(string localizationKey)
	{
		LocalizationKey = localizationKey;
	}

	/// <summary>
	/// The locale text of the key; with genitive, the key's "_genetive" version when the locale
	/// has one.
	/// </summary>
	public string GetLocalizedValue(bool genitive)
	{
		return L10N.GetLocalizedL10NInfo(LocalizationKey, genitive);
	}
}
