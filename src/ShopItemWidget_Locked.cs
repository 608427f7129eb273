/*
 * The locked form of the normal item button, adding a level text and its sprite.
 */
using PureGUI;
using UnityEngine;

[AddComponentMenu("PureGUI/Widgets/ShopItemWidget_Locked")]
public class ShopItemWidget_Locked : ShopItemWidget_Normal
{
	public static string WidgetName = string.Empty;
	public string LevelText;
	public PureSprite LevelTextWidget;
}
