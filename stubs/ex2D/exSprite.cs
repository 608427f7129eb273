// Stand-in for the ex2D sprite kit: exSprite, an image from an atlas or a texture. Plain: values are kept, nothing is drawn.
using UnityEngine;

public class exSprite : exSpriteBase
{
	public exAtlas atlas;
	public int index = -1;

	private Texture texture;

	/// <summary>
	/// Shows element index of the atlas.
	/// </summary>
	public void SetSprite(exAtlas atlas, int index, bool useTextureOffset = true)
	{
		this.atlas = atlas;
		this.index = index;
		texture = null;
	}

	/// <summary>
	/// Shows a whole texture instead of an atlas element.
	/// </summary>
	public void SetTexture(Texture texture)
	{
		this.texture = texture;
		atlas = null;
		index = -1;
	}

	/// <summary>
	/// Shows nothing.
	/// </summary>
	public void Clear()
	{
		atlas = null;
		index = -1;
		texture = null;
	}
}
