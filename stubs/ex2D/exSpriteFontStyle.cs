// Stand-in for the ex2D sprite kit: exSpriteFontStyle, a text style (colours, outline, shadow, size factor) that sprite fonts and FXF labels take.
using System;
using UnityEngine;

[Serializable]
public class exSpriteFontStyle
{
	public Color TopColor = Color.white;
	public Color BotColor = Color.white;
	public bool OutlineEnable;
	public float OutlineWidth = 1f;
	public Color OutlineColor = Color.black;
	public bool ShadowEnable;
	public Vector3 ShadowOffset;
	public Color ShadowColor = Color.black;
	/// <summary>
	/// Factor on the base font size.
	/// </summary>
	public float ExtraSize = 1f;
}
