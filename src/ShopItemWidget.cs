/*
 * Displays one shop entry from a ShopItemDetails as a reusable scroll-list cell. Refresh is the
 * entry point: it decides between the normal, locked and info panels, fills the price, timer,
 * availability and lock-reason texts, and loads a 3D icon model under IconRoot through UpdateIcon.
 * Refresh also sets _needToControlSelection, so the next LateUpdate applies the highlight pulse
 * once. Each Update then re-rotates IconRoot by combining the base tilt that UpdateIcon stores in
 * m_localAngleRotation with a time-based yaw. IsLocked and item are shared between Refresh,
 * UpdateIcon and the rotation code.
 */
using System;
using System.Collections.Generic;
using PureGUI;
using UnityEngine;

[AddComponentMenu("PureGUI/Widgets/ShopItemWidget")]
public class ShopItemWidget : PureScrollItem
{
	public static string WidgetName = string.Empty;
	private const float SHIELD_ROTATION_SPEED_OVERRIDE = 0.5f;
	public PureWidget NormalItemsGroup;
	public PureWidget LockedItemsGroup;
	public PureWidget InfoItemsGroup;
	public PureWidget BilletGroup;
	public PureWidget CounterNewGroup;
	public PureFXFLabelWidget CounterNew;
	public PureWidget AvailableCostGroup;
	public PureWidget UnavailableCostGroup;
	public PureWidget PriceGroup;
	public SpritePulse Selection;
	public PureWidget SelectionWidget;
	public SmoothTextCounter Cost;
	public SmoothTextCounter CostUnavailable;
	public PureFXFLabelWidget TitleNormal;
	public PureFXFLabelWidget TitleLocked;
	public PureFXFLabelWidget TitleInfo;
	public PureFXFLabelWidget CostLocalized;
	public PureFXFLabelWidget Time;
	public PureWidget TimerGroup;
	public PureWidget CooldownGroup;
	public PureFXFLabelWidget CooldownCounter;
	public PureFXFLabelWidget CooldownText;
	public PureWidget ExpLevelGroup;
	public PureFXFLabelWidget ExpLevelCounter;
	public PureSprite Icon;
	public PureButton ShopButton;
	public PureButton InfoButton;
	public PureButton InfoButtonLockedGroup;
	public PureButton InfoBackButton;
	public PureFXFLabelWidget InfoText;
	public PureSprite CostGreyBack;
	public PureSprite CostRedBack;
	public PureSprite GemsAmountBack;
	public PureWidget AvailableGroup;
	public PureFXFLabelWidget AvailableText;
	public PureFXFLabelWidget AvailableCounter;
	public PureFXFLabelWidget LockedText1;
	public PureFXFLabelWidget LockedText2;
	public PureSprite IconMinerals;
	public PureSprite IconUranium;
	public PureSprite IconGems;
	public PureSprite IconGoldOre;
	public PureWidget BuyGemsGroup;
	public SmoothTextCounter CounterGems;
	public PureWidget CounterGemsGroupNotSale;
	public PureWidget CounterGemsSaleOldGroup;
	public SmoothTextCounter CounterGemsSaleOld;
	public PureFXFLabelWidget CounterGemsSaleNew;
	public PureSprite RedLineSale;
	public PureSprite SaleSprite;
	/// <summary>
	/// Extra width added to the old-price counter's back width when Refresh sizes the sale
	/// strike-through line.
	/// </summary>
	public int RedLineOversize;
	public exSpriteFontStyle FBSaleNewPriceFontStyle;
	public exSpriteFontStyle HalloweenSaleNewPriceFontStyle;
	public Color FBSaleLineColor;
	public Color HalloweenSaleLineColor;
	public PureFXFLabelWidget CounterBuyResources;
	public GameObject IconRoot;
	/// <summary>
	/// True swings the icon by a sine of at most ±PingPongRotationAngle degrees; false spins it
	/// continuously at the speed UpdateIcon captured from the 3D renderer layer.
	/// </summary>
	public bool EnablePingPongRotation;
	/// <summary>
	/// Base tilt chosen per item by UpdateIcon; UpdateItemRotation multiplies the yaw on its right,
	/// so the yaw turns the model inside this tilted frame.
	/// </summary>
	private Quaternion m_localAngleRotation = Quaternion.identity;
	public float PingPongRotationSpeed = 5f;
	public float PingPongRotationAngle = 30f;
	/// <summary>
	/// Model scale used when the model has no PureRendererConfig or its IconSize is not positive.
	/// </summary>
	private float defaultIconSize = 40f;
	private float iconXAngle = 45f;
	/// <summary>
	/// UpdateIcon places IconRoot at minus this local z; locked items get the positive value
	/// instead.
	/// </summary>
	private float modelOffsetZ = 250f;
	/// <summary>
	/// Set by Refresh; UpdateIcon reads it, so Refresh must compute it before calling UpdateIcon.
	/// </summary>
	public bool IsLocked;
	private bool _limitReached;
	private bool _maxLimitReached;
	private bool _insufficientUserLevel;
	private ShopItemDetails item;
	/// <summary>
	/// Design-time X of AvailableText, cached once so each Refresh positions the label from a fixed
	/// origin instead of shifting it further left each time.
	/// </summary>
	private float _availableTextPosX;
	/// <summary>
	/// Raised by Refresh and cleared by LateUpdate, so the highlight is applied once per refresh,
	/// after that frame's updates.
	/// </summary>
	private bool _needToControlSelection;
	private float m_iconTurnCacheSpeed;
	protected override void Awake()
	{
		_availableTextPosX = AvailableText.Transform.X;
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		CooldownText.Text = GlobalConstants.ShopStrings.CooldownText;
		AvailableText.Text = GlobalConstants.ShopStrings.AvailableText;
		// Rebuilds the cell when its current item holds no model reference, so a re-enabled cell
		// fills its texts and reloads its icon.
		if (item != null && item.ItemObject == null)
		{
			Refresh(item);
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		// The pulse stops while the cell is hidden; ControlSelection restarts it after the next
		// Refresh if the item is highlighted.
		Selection.StopPulse();
	}

	private void LateUpdate()
	{
		if (_needToControlSelection)
		{
			ControlSelection();
			_needToControlSelection = false;
		}
	}

	public override void Refresh(IScrollItemData data)
	{
		// Cells are reused, so the previous item's model is hidden only while it still hangs under
		// this cell's IconRoot; a model that another cell has since taken is left alone.
		if (item != null && item.ItemObject != null && IconRoot.transform == item.ItemObject.transform.parent)
		{
			item.ItemObject.SetActive(false);
		}
		// data is expected to be a ShopItemDetails; for any other type the as-cast yields null.
		item = (data as ShopItemDetails);
		_needToControlSelection = true;
		SelectionWidget.Active = false;
		// The "new" badge shows whenever the last seen limit differs from the current one; a last
		// seen value of 0 or less shows the new-item text, otherwise the gain, for example 2 seen
		// and 4 now gives "+2".
		CounterNewGroup.Active = (item.LastSeenMaxBuildings != item.MaxBuildingsCurrentLevel);
		if (item.LastSeenMaxBuildings <= 0)
		{
			CounterNew.Text = GlobalConstants.ShopStrings.NewText;
		}
		else
		{
			CounterNew.Text = $"+{item.MaxBuildingsCurrentLevel - item.LastSeenMaxBuildings}";
		}
		if (item.CostUpdate != null)
		{
			// Lets the item recompute its cost before the cost fields are read below.
			item.CostUpdate(item);
		}
		// For example, with 3 built and a current-level maximum of 3, _limitReached is true; any
		// one of the six conditions on the next lines locks the item.
		_limitReached = (item.BuildingsCount >= item.MaxBuildingsCurrentLevel);
		_maxLimitReached = (item.BuildingsCount >= item.MaxBuildingsMaxLevel);
		_insufficientUserLevel = (item.RequiredUserLevel > UserInfo.get.level);
		bool disabledInLibrary = !LibModel.get.ItemEnabled(item.ItemCode.ToString());
		IsLocked = (disabledInLibrary || item.RequiredLevel > item.CurrentCommandCenterLevel || _insufficientUserLevel || _limitReached || _maxLimitReached || item.Disabled);
		TitleNormal.Text = item.ItemName;
		TitleLocked.Text = item.ItemName;
		TitleInfo.Text = item.ItemName;
		ExpLevelGroup.Active = (item.Experience > 0);
		// TrimStart with an empty character array strips leading white space.
		ExpLevelCounter.Text = string.Format(GlobalConstants.FormBuildingUpgradeConstants.ExperienceCounterFormat.TrimStart(new char[0]), PureTextHelper.ToDigitNumber(item.Experience));
		// Defaults are reset on every refresh because the cell may still show state from a
		// previous item; the category branches below override them.
		NormalItemsGroup.Active = true;
		InfoItemsGroup.Active = false;
		LockedItemsGroup.Active = false;
		bool hasInfoButton = item.OpenedShopCategory != ShopCategory.Decorations && item.OpenedShopCategory != ShopCategory.Req && item.OpenedShopCategory != ShopCategory.Shield;
		InfoButton.Active = hasInfoButton;
		InfoButtonLockedGroup.Active = hasInfoButton;
		AvailableGroup.Active = true;
		TimerGroup.Active = true;
		PriceGroup.Active = true;
		CooldownGroup.Active = true;
		BuyGemsGroup.Active = false;
		CostLocalized.Active = false;
		CounterBuyResources.Active = false;
		// Any non-empty SaleType counts as a sale; "fb" selects the FB sprite, font and line
		// colour, and every other value selects the Halloween set.
		bool isSale = !string.IsNullOrEmpty(DeviceFeatures.SaleType);
		if (item.OpenedShopCategory == ShopCategory.Shield)
		{
			AvailableGroup.Active = false;
			TimerGroup.Active = false;
			CooldownGroup.Active = false;
		}
		else if (item.OpenedShopCategory == ShopCategory.Req)
		{
			AvailableGroup.Active = false;
			TimerGroup.Active = false;
			PriceGroup.Active = false;
			CooldownGroup.Active = false;
			// Currency means a real-money pack, shown as a gem amount; any other cost type is
			// shown as a pluralized resource amount text.
			if (item.ItemCost.Type == ResourceType.currency)
			{
				BuyGemsGroup.Active = true;
				GemsAmountBack.Active = true;
				CounterGemsGroupNotSale.Active = !isSale;
				CounterGems.CounterValue = item.ResourceAmount;
				CounterGemsSaleOldGroup.Active = isSale;
				if (isSale)
				{
					FormUtility.SetImageFromAtlas(SaleSprite.NormalState.Sprite, (!(DeviceFeatures.SaleType == "fb")) ? "icon_shop_sale_helloween" : "fb_sale_sml");
					CounterGemsSaleNew.FontStyle = ((!(DeviceFeatures.SaleType == "fb")) ? HalloweenSaleNewPriceFontStyle : FBSaleNewPriceFontStyle);
					CounterGemsSaleNew.Text = PureTextHelper.ToDigitNumber(item.ResourceAmount);
					CounterGemsSaleOld.CounterValue = item.ResourceAmountOld;
					RedLineSale.Color = ((!(DeviceFeatures.SaleType == "fb")) ? HalloweenSaleLineColor : FBSaleLineColor);
					// For example, an old-price back 60 wide with RedLineOversize 10 gives a
					// 70-wide line.
					RedLineSale.Transform.Width = CounterGemsSaleOld.Back.Transform.Width + RedLineOversize;
					RedLineSale.Transform.UpdateTransform();
				}
			}
			else
			{
				BuyGemsGroup.Active = false;
				PriceGroup.Active = true;
				CounterBuyResources.Active = true;
				if (item.ItemCost.Type == ResourceType.minerals)
				{
					CounterBuyResources.Text = L10N.GetPluralized(GlobalConstants.ShopStrings.MineralsCount, PureTextHelper.ToDigitNumber(item.ResourceAmount));
				}
				else if (item.ItemCost.Type == ResourceType.uranium)
				{
					CounterBuyResources.Text = L10N.GetPluralized(GlobalConstants.ShopStrings.UraniumsCount, PureTextHelper.ToDigitNumber(item.ResourceAmount));
				}
				else if (item.ItemCost.Type == ResourceType.spice)
				{
					CounterBuyResources.Text = $"{PureTextHelper.ToDigitNumber(item.ResourceAmount)}";
				}
			}
			GemsAmountBack.Active = false;
			// Centres the gem group, pulled back by half the sale sprite during a sale: back width
			// 100 gives X = -50, and with a 40-wide sale sprite it gives -(100 - 20) / 2 = -40.
			BuyGemsGroup.Transform.X = (0f - (GemsAmountBack.Transform.Width - ((!isSale) ? 0f : (SaleSprite.Transform.Width / 2f))))  / 2f;
			if (item.ItemCost.Type == ResourceType.currency)
			{
				CostLocalized.Active = true;
			}
			else
			{
				CostLocalized.Active = false;
			}
			if (!item.HasLocalizedCost)
			{
				// Without a store-localized text, the value is read as cents: 499 becomes $4.99.
				CostLocalized.Text = $"${item.ItemCost.Value / 100f:N2}";
			}
			else
			{
				CostLocalized.Text = item.TextCost;
			}
		}
		else
		{
			TimerGroup.Active = true;
			CooldownGroup.Active = false;
		}
		// A textual cost takes precedence, so the numeric counters show 0 whenever TextCost is
		// set.
		Cost.CounterValue = (string.IsNullOrEmpty(item.TextCost) ? item.ItemCost.Value : 0);
		CostUnavailable.CounterValue = (string.IsNullOrEmpty(item.TextCost) ? item.ItemCost.Value : 0);
		string text = FormUtility.FormatSecondsWithoutZeros(item.BuildTime, true, false);
		// When the formatter returns an empty string, the none text is shown.
		Time.Text = ((text != string.Empty) ? text : GlobalConstants.ShopStrings.NoneText);
		// At most one resource icon is shown; currency costs show none of the four.
		IconMinerals.Active = (item.ItemCost.Type == ResourceType.minerals);
		IconUranium.Active = (item.ItemCost.Type == ResourceType.uranium);
		IconGems.Active = (item.ItemCost.Type == ResourceType.spice);
		IconGoldOre.Active = (item.ItemCost.Type == ResourceType.gold_ore);
		InfoButton.Content.ContentString = item.ItemCode.ToString();
		InfoBackButton.Content.ContentString = item.ItemCode.ToString();
		// A flipped card shows only the info panel; otherwise IsLocked picks the locked or normal
		// panel.
		if (item.Flipped)
		{
			NormalItemsGroup.Active = false;
			LockedItemsGroup.Active = false;
			InfoItemsGroup.Active = true;
			SetInfoText();
		}
		else
		{
			InfoItemsGroup.Active = false;
			NormalItemsGroup.Active = !IsLocked;
			LockedItemsGroup.Active = IsLocked;
		}
		// The lock texts are filled even for unlocked items, and the first matching case wins:
		// disabled in the library, Disabled with its sub-cases, max limit, current limit with
		// buildings present, user level, and finally command center level.
		if (disabledInLibrary)
		{
			LockedText1.Text = GlobalConstants.ShopStrings.NotAvailable;
			LockedText2.Text = GlobalConstants.ShopStrings.ItemIsLockedNow;
		}
		else if (item.Disabled)
		{
			if (_insufficientUserLevel)
			{
				LockedText1.Text = GlobalConstants.ShopStrings.NotAvailable;
				LockedText2.Text = string.Format(GlobalConstants.ShopStrings.RiseUserLevelFormat, item.RequiredUserLevel);
			}
			else if (item.OpenedShopCategory == ShopCategory.Shield)
			{
				LockedText1.SetEmptyTimerStrings();
				// Clears the label's timer strings, then puts item.Cooldown combined with the
				// library's user/shield entry for this code inside the label's #@…## markup.
				LockedText1.TextWithColor = $"#@{item.Cooldown + LibModel.get.Get("user", "shield", item.ItemCode.ToString())}##";
				LockedText2.Text = GlobalConstants.ShopStrings.WaitForCooldown;
			}
			else if (item.OpenedShopCategory == ShopCategory.Req)
			{
				Dictionary<string, object> configItemByCode = LibProcessor.GetConfigItemByCode(item.ItemCode);
				string resource = (configItemByCode != null) ? (string)DictionaryUtils.GetValueOrDefault<string, object>(configItemByCode, "Resource", string.Empty) : string.Empty;
				if (resource == ResourceType.gold_ore.ToString())
				{
					LockedText1.Text = string.Empty;
					// With no building of code 30600 the ore-storage-needed text is shown;
					// otherwise the storages-are-filled text is shown.
					LockedText2.Text = ((LibModel.get.GetBuildingsCount(30600.ToString()) <= 0) ? GlobalConstants.ShopStrings.OreStorageNeededText : GlobalConstants.ShopStrings.StoragesAreFilled);
				}
				else
				{
					LockedText1.Text = string.Empty;
					LockedText2.Text = GlobalConstants.ShopStrings.StoragesAreFilled;
				}
			}
			else if (item.ItemClass == 50200 && !string.IsNullOrEmpty(item.LockedReason1) && !string.IsNullOrEmpty(item.LockedReason2))
			{
				if (_maxLimitReached)
				{
					LockedText1.Text = GlobalConstants.ShopStrings.LimitReached;
					LockedText2.Text = GlobalConstants.ShopStrings.LimitReachedFull;
				}
				else
				{
					LockedText1.Text = item.LockedReason1;
					LockedText2.Text = item.LockedReason2;
				}
			}
			else
			{
				LockedText1.Text = GlobalConstants.ShopStrings.LimitReached;
				LockedText2.Text = GlobalConstants.ShopStrings.CantGetMoreThanLimit;
			}
		}
		else if (_maxLimitReached)
		{
			if (item.OpenedShopCategory == ShopCategory.Decorations)
			{
				LockedText1.Text = GlobalConstants.ShopStrings.LimitReached;
				LockedText2.Text = string.Empty;
			}
			else
			{
				LockedText1.Text = GlobalConstants.ShopStrings.LimitReached;
				LockedText2.Text = GlobalConstants.ShopStrings.LimitReachedFull;
			}
		}
		else if (_limitReached && item.BuildingsCount > 0)
		{
			LockedText1.Text = GlobalConstants.ShopStrings.LimitReached;
			LockedText2.Text = string.Format(GlobalConstants.ShopStrings.BuildMoreCommandCenterLevelFormat, item.CommandCenterToIncreaseLimit);
		}
		else if (_insufficientUserLevel)
		{
			LockedText1.Text = GlobalConstants.ShopStrings.NotAvailable;
			LockedText2.Text = string.Format(GlobalConstants.ShopStrings.RiseUserLevelFormat, item.RequiredUserLevel);
		}
		else
		{
			LockedText1.Text = GlobalConstants.ShopStrings.NotAvailable;
			LockedText2.Text = string.Format(GlobalConstants.ShopStrings.UnlockCommandCenterLevelFormat, item.RequiredLevel);
		}
		AvailableCounter.Text = $"{item.BuildingsCount}/{item.MaxBuildingsCurrentLevel}";
		// For example, with a cached X of 100 and a counter 30 wide, the label moves to 60,
		// placing it 10 units left of the counter text.
		AvailableText.Transform.X = _availableTextPosX - PureTextHelper.GetTextWidth(AvailableCounter) - 10f;
		AvailableText.Transform.UpdateTransform();
		// Real-money items skip the affordability check; for resources the price group is centred
		// from the red back's width plus 20, so a width of 60 gives X = -40.
		if (item.ItemCost.Type != ResourceType.currency)
		{
			SetResourcesEnough(item.ItemCost.Value, AvailableCostGroup, UnavailableCostGroup, item.ItemCost.Type);
			float priceWidth = 20f + CostRedBack.Transform.Width;
			PriceGroup.Transform.X = (0f - priceWidth) / 2f;
		}
		ShopButton.Content.ContentString = item.ItemCode.ToString();
		// Icons load only when ShowShopIcons is set; otherwise the model cleared above is not
		// replaced.
		if (GlobalConstants.ShowShopIcons)
		{
			UpdateIcon(item);
		}
	}

	/// <summary>
	/// Clears the highlight first so a reused cell does not keep an old highlight; the pulse starts
	/// only for highlighted items and OnDisable stops it.
	/// </summary>
	private void ControlSelection()
	{
		SelectionWidget.Active = false;
		if (item == null)
		{
			return;
		}
		SelectionWidget.Active = item.Highlight;
		if (item.Highlight)
		{
			Selection.StartPulse();
		}
	}

	public void SetInfoText()
	{
		InfoText.Text = item.InfoText;
	}

	/// <summary>
	/// Creates IconRoot under RootWidget if none is assigned, and resets its position on every call
	/// so the offsets added below do not build up.
	/// </summary>
	private void UpdateIcon(ShopItemDetails in_item)
	{
		if (IconRoot == null)
		{
			IconRoot = new GameObject("IconRoot");
			IconRoot.transform.parent = RootWidget.transform;
		}
		IconRoot.transform.localPosition = new Vector3(0f, 0f, 0f - modelOffsetZ);
		m_iconTurnCacheSpeed = PureCamera.Renderer3DLayer.ObjectRotationSpeed;
		in_item.ItemObject = ShopItemIconCollection.get.Load(in_item.ItemCode.ToString(), in_item.OpenedShopCategory, "1");
		if (in_item.ItemObject != null)
		{
			PureRendererConfig component = in_item.ItemObject.GetComponent<PureRendererConfig>();
			in_item.ItemObject.transform.parent = IconRoot.transform;
			in_item.ItemObject.transform.localRotation = Quaternion.identity;
			in_item.ItemObject.transform.localPosition = Vector3.zero;
			// The model copies this widget's layer so it renders with the widget, and it stays
			// hidden while the card shows its info side.
			in_item.ItemObject.transform.localScale = Vector3.one * ((component != null && component.IconSize > 0f) ? component.IconSize : defaultIconSize);
			in_item.ItemObject.SetActive(true);
			ObjectLayer.SetLayerMask(item.ItemObject, base.gameObject.layer, true);
			IconRoot.SetActive(!item.Flipped);
			// Shields are only turned 180° about Y; other models are tilted by -iconXAngle about X
			// and get an extra 180° yaw when a config exists whose NeedRotate180 is false.
			if (in_item.OpenedShopCategory == ShopCategory.Shield)
			{
				m_localAngleRotation = Quaternion.Euler(0f, 180f, 0f);
			}
			else
			{
				m_localAngleRotation = Quaternion.Euler(0f - iconXAngle, 0f, 0f);
				if (component != null && !component.NeedRotate180)
				{
					m_localAngleRotation *= Quaternion.Euler(0f, 180f, 0f);
				}
			}
			// Applied at once so the model does not appear unrotated until the next Update.
			UpdateItemRotation();
			Vector3 localPosition = IconRoot.transform.localPosition;
			IconRoot.transform.localPosition = new Vector3(localPosition.x, localPosition.y + ((component != null) ? component.OffsetY : 0f), localPosition.z);
			if (IsLocked)
			{
				// At this point z is -modelOffsetZ, so a locked item's icon is moved to
				// +modelOffsetZ, for example from -250 to 250.
				IconRoot.transform.localPosition = new Vector3(localPosition.x, localPosition.y + ((component != null) ? component.OffsetY : 0f), 0f - localPosition.z);
			}
		}
	}

	private void Update()
	{
		UpdateItemRotation();
	}

	/// <summary>
	/// The yaw comes from real time since startup, so it keeps moving while the game is paused. In
	/// ping-pong mode, t = 1 s at speed 5 gives Mathf.Sin(5 radians) ≈ -0.96, which is about -28.8°
	/// at a 30° swing. In spin mode, t = 10 s at speed 20 gives 200°.
	/// </summary>
	private void UpdateItemRotation()
	{
		if (item != null)
		{
			float yAngle;
			if (EnablePingPongRotation)
			{
				float phase = UnityEngine.Time.realtimeSinceStartup % 360f;
				// Shields swing at a fixed rate of 0.5 instead of PingPongRotationSpeed.
				phase = ((item.OpenedShopCategory != ShopCategory.Shield) ? (phase * PingPongRotationSpeed) : (phase * 0.5f));
				yAngle = Mathf.Sin(phase) * PingPongRotationAngle;
			}
			else
			{
				yAngle = UnityEngine.Time.realtimeSinceStartup % 360f * m_iconTurnCacheSpeed;
			}
			Quaternion quaternion = Quaternion.Euler(0f, yAngle, 0f);
			IconRoot.transform.localRotation = m_localAngleRotation * quaternion;
		}
	}

	/// <summary>
	/// The grey (affordable) group is active when the user holds at least the cost of that
	/// resource, and the red group always takes the opposite state. Other resource types leave grey
	/// as it was. Refresh ignores the returned value.
	/// </summary>
	private bool SetResourcesEnough(int cost, PureWidget grey, PureWidget red, ResourceType resource)
	{
		switch (resource)
		{
		case ResourceType.minerals:
			grey.Active = (UserInfo.get.minerals >= cost);
			break;
		case ResourceType.uranium:
			grey.Active = (UserInfo.get.uranium >= cost);
			break;
		case ResourceType.spice:
			grey.Active = (UserInfo.get.spice >= cost);
			break;
		case ResourceType.gold_ore:
			grey.Active = (UserInfo.get.gold_ore >= cost);
			break;
		}
		red.Active = !grey.Active;
		return grey.Active;
	}
}
