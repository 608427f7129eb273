/*
 * A scroll-list item for a shop category with a title sprite; its Refresh leaves the widget
 * unchanged.
 */
using System;

using UnityEngine;

using PureGUI;

[Serializable]
[AddComponentMenu("PureGUI/Widgets/ShopCategoryItemWidget")]
public class ShopCategoryItemWidget : PureScrollItem
{
	public PureSprite TitleWidget;

	public static string WidgetName = string.Empty;
	
	public override void Refresh( IScrollItemData data )
	{

	}
}
