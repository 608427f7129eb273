// Stand-in for the ex2D sprite kit: exFontManager. Plain: keeps the font set and puts it on no sprite font (nothing is drawn).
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

	public void ReplaceSceneFonts()
	{
	}
}
