using System;
using UnityEngine;

namespace PureGUI
{
	/// <summary>
	/// Widget that shows one ex2D sprite or sprite font in its normal state. It also works when
	/// made by code (new GameObject(name).AddComponent&lt;PureSprite&gt;()): the normal state and its
	/// sprite are made on first use.
	/// </summary>
	[Serializable]
	[AddComponentMenu("PureGUI/Sprite")]
	public class PureSprite : PureWidget
	{
		#region Variables
		/// <summary>
		/// Returns the sender's name.<br/>
		/// </summary>
		public static string WidgetName = "Sprite";
		#endregion

		/// <summary>
		/// Text of the normal state's sprite font; without a sprite font it is ignored.
		/// </summary>
		public string Text
		{
			get
			{
				exSpriteFont font = Font;
				return font != null ? font.text : null;
			}
			set
			{
				exSpriteFont font = Font;
				if (font != null)
				{
					font.text = value;
				}
			}
		}

		/// <summary>
		/// The sprite font of the normal state, or null when the sprite shows an image.
		/// </summary>
		public exSpriteFont Font
		{
			get
			{
				return NormalState.gameObject.GetComponent<exSpriteFont>();
			}
		}
	}
}
