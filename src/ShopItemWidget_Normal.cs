/*
 * A button holding sprite references for an item's icon, title, cost, time, grey and red cost
 * backs, availability counters and resource icons, plus an info string; it adds no behaviour.
 */
using PureGUI;
using UnityEngine;

[AddComponentMenu("PureGUI/Widgets/ShopItemWidget_Normal")]
public class ShopItemWidget_Normal : PureButton
{
	public static string WidgetName = string.Empty;
	public PureSprite Icon;
	public PureSprite Title;
	public PureSprite Cost;
	public PureSprite Time;
	public PureSprite CostGrey;
	public PureSprite CostRed;
	public PureSprite AvailableCounterCurrent;
	public PureSprite AvailableCounterMax;
	public PureSprite IconMinerals;
	public PureSprite IconUranium;
	public PureSprite IconGems;
	public string InfoText;
}
