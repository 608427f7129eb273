using System;

public static class MathUtil
{
	/// <summary>
	/// Rounds down to a multiple of step. Example: 1234 with step 250 gives 1000.
	/// </summary>
	public static int roundToNumberFloor(int value, int step)
	{
		return (int)Math.Floor(value / (double)step) * step;
	}
}
