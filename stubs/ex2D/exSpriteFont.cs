// Stand-in for the ex2D sprite kit: exSpriteFont, text in a bitmap font. Plain: values are kept, nothing is drawn or laid out.
public class exSpriteFont : exSpriteBase
{
	public string text = string.Empty;
	public float opacity = 1f;
	public exSpriteFontStyle fontStyle;
	public exFontFormatTable fontFormatTable;
}
