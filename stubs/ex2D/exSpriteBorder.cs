// Stand-in for the ex2D sprite kit: exSpriteBorder, a nine-sliced sprite. Plain: values are kept, nothing is drawn.
public class exSpriteBorder : exSpriteBase
{
}
