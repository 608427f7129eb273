using System;

/// <summary>
/// A closed range of floats, used for camera limits. A struct, so a limit field that the scene
/// does not set reads as 0..0 rather than null.
/// </summary>
[Serializable]
public struct MinMax
{
	public float min;
	public float max;

	public MinMax(float min, float max)
	{
		this.min = min;
		this.max = max;
	}
}
