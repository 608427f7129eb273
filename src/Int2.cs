using UnityEngine;

/// <summary>
/// A map cell: x is the map's x axis and y is the map's z axis. It is a class, so a position can
/// be null (no position yet), but equality is by value, so cells work as dictionary keys.
/// </summary>
public class Int2
{
	public int x;
	public int y;

	public Int2()
	{
	}

	public Int2(int x, int y)
	{
		this.x = x;
		this.y = y;
	}

	public Int2(Int2 other)
	{
		x = other.x;
		y = other.y;
	}

	/// <summary>
	/// A world point to a cell. Cell centres lie on whole numbers (ToVector3_XZ), so a tapped
	/// point is rounded to the nearest cell; without round the value is truncated toward zero,
	/// which is exact for points that already sit on a cell.
	/// </summary>
	public Int2(float x, float y, bool round = false)
	{
		if (round)
		{
			this.x = Mathf.RoundToInt(x);
			this.y = Mathf.RoundToInt(y);
		}
		else
		{
			this.x = (int)x;
			this.y = (int)y;
		}
	}

	public Vector3 ToVector3_XZ()
	{
		return new Vector3(x, 0f, y);
	}

	public Vector2 ToVector2()
	{
		return new Vector2(x, y);
	}

	/// <summary>
	/// A random cell at the given distance from pos, in a random direction. Used only for idle
	/// looks (turret and unit rotation), so it draws from UnityEngine.Random.
	/// </summary>
	public static Int2 GetRandomPosOnRange(Int2 pos, int range)
	{
		return GetRandomPosOnRange(pos, range, range);
	}

	/// <summary>
	/// A random cell whose distance from pos lies between minRange and maxRange.
	/// </summary>
	public static Int2 GetRandomPosOnRange(Int2 pos, int minRange, int maxRange)
	{
		float angle = Random.Range(0f, Mathf.PI * 2f);
		float distance = Random.Range(Mathf.Min(minRange, maxRange), (float)Mathf.Max(minRange, maxRange));
		return new Int2(pos.x + Mathf.RoundToInt(Mathf.Cos(angle) * distance),
		                pos.y + Mathf.RoundToInt(Mathf.Sin(angle) * distance));
	}

	public override bool Equals(object obj)
	{
		Int2 other = obj as Int2;
		if (ReferenceEquals(other, null))
		{
			return false;
		}
		return x == other.x && y == other.y;
	}

	public override int GetHashCode()
	{
		return (x * 397) ^ y;
	}

	public override string ToString()
	{
		return "(" + x + ", " + y + ")";
	}

	public static bool operator ==(Int2 a, Int2 b)
	{
		if (ReferenceEquals(a, b))
		{
			return true;
		}
		if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
		{
			return false;
		}
		return a.x == b.x && a.y == b.y;
	}

	public static bool operator !=(Int2 a, Int2 b)
	{
		return !(a == b);
	}
}
