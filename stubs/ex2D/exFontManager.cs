// Stand-in for the ex2D sprite kit: exFontManager, which puts one bitmap font on the sprite fonts of the scene.
using UnityEngine;

public class exFontManager
{
	private static exFontManager _instance;

	public static exFontManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new exFontManager();
			}
			return _instance;
		}
	}

	public exBitmapFont Font;

	/// <summary>
	/// Gives every sprite font that exists the current Font.
	/// </summary>
	public void ReplaceSceneFonts()
	{
		foreach (exSpriteFont spriteFont in Resources.FindObjectsOfTypeAll<exSpriteFont>())
		{
			spriteFont.fontInfo = Font;
		}
	}
}
