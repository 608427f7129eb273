using System;

/// <summary>
/// Date and time helpers.
/// </summary>
public static class DateTimeUtils
{
	static readonly DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	/// <summary>
	/// Whole seconds since 1970-01-01 UTC, by the device clock.
	/// </summary>
	public static int GetCurrentUNIXTimestamp()
	{
		return (int)(DateTime.UtcNow - UNIX_EPOCH).TotalSeconds;
	}
}
