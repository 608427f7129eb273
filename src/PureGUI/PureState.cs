using System;
using UnityEngine;

namespace PureGUI
{
	/// <summary>
	/// Component of a widget's state child (e.g. "Play_NormalState"): it holds the ex2D content the
	/// state shows and tints it. A content getter adds its component when the state has none, so a
	/// state made by code is usable at once.
	/// </summary>
	[Serializable]
	[AddComponentMenu("")]
	public class PureState : PureComponent
	{
		[SerializeField]
		private Color color = Color.white;

		private exSpriteBase spriteBase;
		private exSprite sprite;
		private exSpriteFont spriteFont;
		private exSpriteTile spriteTile;

		/// <summary>
		/// Whatever ex2D content the state has; a plain sprite is added when it has none.
		/// </summary>
		public exSpriteBase SpriteBase
		{
			get
			{
				if (spriteBase == null)
				{
					spriteBase = gameObject.GetComponent<exSpriteBase>();
				}
				if (spriteBase == null)
				{
					spriteBase = Sprite;
				}
				return spriteBase;
			}
		}

		public exSprite Sprite
		{
			get
			{
				if (sprite == null)
				{
					sprite = gameObject.GetComponent<exSprite>();
					if (sprite == null)
					{
						sprite = gameObject.AddComponent<exSprite>();
						sprite.color = color;
					}
				}
				return sprite;
			}
		}

		public exSpriteFont SpriteFont
		{
			get
			{
				if (spriteFont == null)
				{
					spriteFont = gameObject.GetComponent<exSpriteFont>();
					if (spriteFont == null)
					{
						spriteFont = gameObject.AddComponent<exSpriteFont>();
						spriteFont.color = color;
					}
				}
				return spriteFont;
			}
		}

		public exSpriteTile SpriteTile
		{
			get
			{
				if (spriteTile == null)
				{
					spriteTile = gameObject.GetComponent<exSpriteTile>();
					if (spriteTile == null)
					{
						spriteTile = gameObject.AddComponent<exSpriteTile>();
						spriteTile.color = color;
					}
				}
				return spriteTile;
			}
		}

		/// <summary>
		/// Tints every piece of ex2D content the state already has; no content is added for it.
		/// </summary>
		public Color Color
		{
			get
			{
				return color;
			}
			set
			{
				color = value;
				foreach (exSpriteBase content in gameObject.GetComponents<exSpriteBase>())
				{
					content.color = value;
				}
			}
		}
	}
}
