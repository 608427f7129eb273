/*
 * Shows a name through TextWithColor and the level through the shop level format, or an empty
 * level text when showLevel is false.
 */
using PureGUI;
using UnityEngine;

public class NameLevelBubble : MonoBehaviour 
{
	public PureFXFLabelWidget NameSprite;
	public PureFXFLabelWidget LevelSprite;

	public void UpdateNameLevel(string name, int level, bool showLevel = true)
	{
		NameSprite.TextWithColor = name;
		LevelSprite.Text = showLevel? string.Format(GlobalConstants.ShopStrings.LevelFormat, level) : string.Empty;
	}
}
