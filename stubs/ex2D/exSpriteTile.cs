// Stand-in for the ex2D sprite kit: exSpriteTile, a tiled sprite. Plain: values are kept, nothing is drawn.
public class exSpriteTile : exSpriteBase
{
}
