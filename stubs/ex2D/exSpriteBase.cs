// Stand-in for the ex2D sprite kit: exSpriteBase, the base of sprites, sprite fonts, borders and tiles. Plain: values are kept, nothing is drawn.
using UnityEngine;

public class exSpriteBase : exPlane
{
	public Vector2 scale = new Vector2(1f, 1f);
	public Color color = Color.white;

	/// <summary>
	/// width and height together.
	/// </summary>
	public Vector2 Size
	{
		get { return new Vector2(width, height); }
		set
		{
			width = value.x;
			height = value.y;
		}
	}

	public bool isHFlipped
	{
		get { return scale.x < 0f; }
	}

	/// <summary>
	/// Mirrors the sprite horizontally (negates scale.x).
	/// </summary>
	public void HFlip()
	{
		scale = new Vector2(-scale.x, scale.y);
	}
}
