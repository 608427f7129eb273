using System;

/// <summary>
/// Easing curves over a linear step from 0 to 1. Step jumps at the half, Sine follows a quarter
/// or half sine wave, and the power curves use the power of their name (2 to 5).
/// </summary>
public static class Easing
{
	public static float EaseOut(float linearStep, EasingType type)
	{
		switch (type)
		{
		case EasingType.Step:
			return linearStep < 0.5f ? 0f : 1f;
		case EasingType.Linear:
			return linearStep;
		case EasingType.Sine:
			return (float)Math.Sin(linearStep * Math.PI / 2);
		default:
			return 1f - (float)Math.Pow(1f - linearStep, Power(type));
		}
	}

	public static float EaseInOut(float linearStep, EasingType type)
	{
		switch (type)
		{
		case EasingType.Step:
			return linearStep < 0.5f ? 0f : 1f;
		case EasingType.Linear:
			return linearStep;
		case EasingType.Sine:
			return (float)(Math.Sin(linearStep * Math.PI - Math.PI / 2) / 2 + 0.5);
		default:
			int power = Power(type);
			if (linearStep < 0.5f)
			{
				return (float)(Math.Pow(linearStep * 2, power) / 2);
			}
			return (float)(1 - Math.Pow((1 - linearStep) * 2, power) / 2);
		}
	}

	private static int Power(EasingType type)
	{
		switch (type)
		{
		case EasingType.Quadratic:
			return 2;
		case EasingType.Cubic:
			return 3;
		case EasingType.Quartic:
			return 4;
		default:
			return 5;
		}
	}
}
