using System;

/// <summary>
/// Marks a Dictionary&lt;string, string&gt; field that L10N fills with the localized names of an
/// enum's members: the locale key of a member is CodePref followed by the member's name.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class LocalizationCodePref : Attribute
{
	public Type EnumTypeToLocalize { get; private set; }
	public string CodePref { get; private set; }

	public LocalizationCodePref(Type enumTypeToLocalize, string codePref)
	{
		EnumTypeToLocalize = enumTypeToLocalize;
		CodePref = codePref;
	}
}
