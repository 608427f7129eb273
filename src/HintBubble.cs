/*
 * Sets a hint label's text and can place an icon just right of the text. The last icon name and
 * text are cached, so the sprite is reloaded only when the name changes and the icon is
 * repositioned only when the text changes.
 */
using UnityEngine;
using PureGUI;

public class HintBubble : MonoBehaviour
{
	public PureFXFLabelWidget	HintSprite;

	public PureSprite			Icon;		// optional
	public float				AdditionalIconSpace;

	private string				_cashed_icon_name;
	private string				_cashed_text;

	public void UpdateHint(string text, string icon_name)
	{
		HintSprite.TextWithColor = text;

		bool has_icon	= Icon != null;
		// The icon shows whenever both a name and a text are given; an unchanged name keeps the
		// sprite already set.
		bool show_icon	= has_icon && !string.IsNullOrEmpty(icon_name) && !string.IsNullOrEmpty(text);

		if (has_icon)
		{
			Icon.Active = show_icon;
		}

		if (!show_icon)
		{
			// The text is cached even when no icon shows, so a later call with the same text skips
			// repositioning.
			_cashed_text = text;
			return;
		}

		if (_cashed_icon_name != icon_name)
		{
			FormUtility.SetIcon(ref Icon, icon_name, "PureGUI", true);
		}

		if (_cashed_text != text)
		{
			float text_width = PureTextHelper.GetTextWidth(HintSprite);
			if (Icon.NormalState != null && Icon.NormalState.Sprite != null)
			{
				// For example, 120 px of text, a 24 px wide icon and 4 px of spacing put X at 120
				// + 12 + 4 = 136.
				Icon.Transform.X = text_width + Icon.Transform.Width / 2 + AdditionalIconSpace;
			}
			Icon.Transform.UpdateTransform();
		}
		_cashed_icon_name	= icon_name;
		_cashed_text		= text;
	}
}
