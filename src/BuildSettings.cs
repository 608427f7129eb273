/*
 * Fixed build values; Feature compares per-feature minimum builds against VERSION_NUMBER, and
 * ALWAYS_LATEST_BUILD switches that comparison off.
 */
using UnityEngine;

public class BuildSettings {
	public static readonly string VERSION = "1.48.78";
	public static readonly int    VERSION_NUMBER = 14878;
	public static readonly bool DEVELOP_BUILD = false;
	
	public static readonly string SERVER_URL = "http://game-server.example";
	public const int    AI_VERSION = 12;
	public const int	MIN_AI_VERSION_SUPPORT = 12;
	public const int ALWAYS_LATEST_BUILD = 14878;
}
