using UnityEngine;

/// <summary>
/// Shader property ids shared by the view code, looked up once at start (App.Awake).
/// </summary>
public static class ShaderPropertyIDHolder
{
	public static int Opacity;
	public static int Color2;
	public static int TintColor;
	public static int NoiseMapAnimationOffset;

	public static void InitPropertyID()
	{
		Opacity = Shader.PropertyToID("_Opacity");
		Color2 = Shader.PropertyToID("_Color2");
		TintColor = Shader.PropertyToID("_TintColor");
		NoiseMapAnimationOffset = Shader.PropertyToID("_NoiseMapAnimationOffset");
	}
}
