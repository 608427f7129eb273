/*
 * Sets the hint text and, when an icon name is given, loads the icon from the atlas list or
 * through FormUtility and places it after the text.
 */
using PureGUI;
using UnityEngine;

public class ResourceHintBubble : MonoBehaviour
{
	//==========
	// VARIABLES
	//==========
	//--- PUBLICS
	public PureSprite HintSprite;
	public PureSprite Icon;
	public float AdditionalIconSpace; 

	//==========
	// CLASS
	//==========
	public void UpdateHint(string text, string icon_name, bool fromAtlas = false)
	{
		HintSprite.Text = text;

		if (Icon != null)
		{
			if (string.IsNullOrEmpty(icon_name) == false)
			{
				// The text width is measured after the new text is set and before the icon is
				// placed.
				float text_width = PureTextHelper.GetTextWidth(HintSprite.NormalState.SpriteFont);

				Icon.Active = true;
                
                if (fromAtlas)
                {
                    MonoSingleton<App>.get.AtlasesList.SetupImage(icon_name, Icon.NormalState.Sprite);
                }
                else
                {
                    FormUtility.SetIcon(ref Icon, icon_name, "PureGUI", true);
                }

				if (Icon.NormalState != null && Icon.NormalState.Sprite != null)
				{
					// The icon's centre is placed half its width past the text plus
					// AdditionalIconSpace, so its left edge starts that extra space after the
					// text.
					Icon.Transform.X = text_width + ( Icon.Transform.Width / 2 ) + AdditionalIconSpace; 
				}

				Icon.Transform.UpdateTransform();
			}
			else
			{
				Icon.Active = false;
			}
		}
	}
}
