using System.Collections.Generic;

/// <summary>
/// Follows upgrade chains in the config: each config names the code of the next level under a
/// key (e.g. "UpgradeTo"), and the chain ends where that code finds no config.
/// </summary>
public static class ConfigSearchHelper
{
	/// <summary>
	/// The last config of a unit, hero, hero perk or unit special chain starting at config; config
	/// itself when it has no next level, null when config is null.
	/// </summary>
	public static Dictionary<string, object> GetUnitConfigChain(string key, Dictionary<string, object> config)
	{
		return GetLastInChain(key, config, LibProcessor.GetConfigAllUnitsByCode);
	}

	/// <summary>
	/// The last config of an item (building) chain starting at config.
	/// </summary>
	public static Dictionary<string, object> GetBuildingConfigChain(string key, Dictionary<string, object> config)
	{
		return GetLastInChain(key, config, LibProcessor.GetConfigItemByCode);
	}

	private static Dictionary<string, object> GetLastInChain(string key, Dictionary<string, object> config,
		System.Func<int, Dictionary<string, object>> getByCode)
	{
		if (config == null)
		{
			return null;
		}
		Dictionary<string, object> last = config;
		HashSet<int> seen = new HashSet<int>();
		while (true)
		{
			object next;
			if (!last.TryGetValue(key, out next) || next == null)
			{
				return last;
			}
			int code;
			if (!int.TryParse(next.ToString(), out code) || code == 0 || !seen.Add(code))
			{
				return last;
			}
			Dictionary<string, object> nextConfig = getByCode(code);
			if (nextConfig == null)
			{
				return last;
			}
			last = nextConfig;
		}
	}
}
