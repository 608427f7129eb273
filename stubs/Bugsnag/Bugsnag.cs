// Stand-in for the Bugsnag Unity notifier (global static class Bugsnag): plain, nothing is reported.
using System.Collections.Generic;

public static class Bugsnag
{
	private static readonly Dictionary<string, Dictionary<string, string>> tabs = new Dictionary<string, Dictionary<string, string>>();

	/// <summary>
	/// The area of the app that errors would be reported from.
	/// </summary>
	public static string Context { get; set; }

	public static void initBugsnag()
	{
	}

	public static void leaveBreadcrumb(string breadcrumb)
	{
	}

	/// <summary>
	/// Keeps the value under tab and key, as metadata for a report that is never sent.
	/// </summary>
	public static void AddToTab(string tabName, string attributeName, string attributeValue)
	{
		Dictionary<string, string> tab;
		if (!tabs.TryGetValue(tabName, out tab))
		{
			tab = new Dictionary<string, string>();
			tabs[tabName] = tab;
		}
		tab[attributeName] = attributeValue;
	}
}
