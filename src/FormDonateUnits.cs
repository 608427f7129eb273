/*
 * Shows a window of units that can be donated for a chat message. UpdateUnitsInfo replaces the
 * UnitDetails list and calls Refresh, which hides the info buttons, creates or updates one pooled
 * widget per class id, then lays out the widgets whose class is listed as a grid and sizes the
 * bordered window to fit. Clicks reach CloseClicked_PureMessage and
 * OnDonateUnitClicked_PureMessage and are forwarded to the callbacks, the donate one together with
 * the stored Message.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PureGUI;

[System.Serializable]
public class FormDonateUnits : PureForm
{
	public Callback OnCloseClickedCallback;
	public CallbackUnitDetailChatMessage OnDonateUnitClickedCallback;
	public DonateUnitsItemWidget DonateUnitsPrefab;
	public PureFXFLabelWidget DonateUnitsLabelSprite;
	public PureFXFLabelWidget DonateUnitsCounterSprite;
	public PureWidget UnitsGroup;
	public PureWidget DonatedunitsCounterGroup;
	private BorderedWindowSizeManager _sizeManager;
	public BorderedWindowSizeManager SizeManager
	{
		get
		{
			// Looked up once on first use and then cached.
			if (_sizeManager == null) _sizeManager = GetComponent<BorderedWindowSizeManager>();
			return _sizeManager;
		}
	}

	public float UnitsHeight;
	public float UnitsWidth;
	public float UnitsOffsetX;
	public float UnitsRowsOffsetY;
	public int UnitsCountInTheRow;
	public float DonateUnitsCounterOffsetY;
	public float WindowContentOffset;

	private List<UnitDetails> _unitsInfo = new List<UnitDetails>();
	public List<UnitDetails> UnitsInfo
	{
		get { return _unitsInfo; }
		private set { _unitsInfo = value; }
	}

	[HideInInspector]
	public SyncData.ChatMessage Message;
	private List<DonateUnitsItemWidget> _allDonateUnits = new List<DonateUnitsItemWidget>();

	public string DonateUnitsCounterText
	{
		get { return DonateUnitsCounterSprite.Text; }
		set { DonateUnitsCounterSprite.Text = value; }
	}

	#region PureForm API
	protected override void OnEnable()
	{
		base.OnEnable();
        DonateUnitsLabelSprite.Text = GlobalConstants.FormDonateUnitsConstants.DonateUnitsLabelText;
        // The donated counters on every pooled widget are cleared each time the form is shown or
        // hidden.
        ClearDonatedUnitsCounters();
	}

    protected override void OnDisable()
    {
        base.OnDisable();
        ClearDonatedUnitsCounters();
    }

    private void ClearDonatedUnitsCounters()
    {
        if (_allDonateUnits == null) return;
        for (int i = 0; i < _allDonateUnits.Count; i++)
        {
            _allDonateUnits[i].ClearDonatedUnitsCounter();
        }
    }
		
	private void CloseClicked_PureMessage(object sender)
	{
		if (OnCloseClickedCallback!=null)
		{
			OnCloseClickedCallback();
		}
	}
	#endregion

	#region API
	public void Refresh(int maxUnits, int unitsDonated, int spaceLeft, bool canDonate, SyncData.ChatMessage message)
	{
		DisableAllWidgets();
		SetupUnitsParameters(spaceLeft, canDonate);
		SizeManager.SetSize(PlaceDonateUnits(maxUnits, unitsDonated, message));
	}

	public void UpdateUnitsDonated(int maxUnits, int unitsDonated)
	{
        DonateUnitsLabelSprite.Text = GlobalConstants.FormDonateUnitsConstants.DonateUnitsLabelText;
		DonateUnitsCounterText = string.Format("{0}/{1}", unitsDonated, maxUnits);
	}

	public void UpdateUnitsInfo(UnitDetails[] unitsInfo, int maxUnits, int unitsDonated, int spaceLeft, bool canDonate, SyncData.ChatMessage message)
	{
		UnitsInfo.Clear();
		// A null array empties the list but skips Refresh, so the widgets keep their last layout.
		if (unitsInfo == null) return;
		UnitsInfo.AddRange(unitsInfo);
		Refresh(maxUnits, unitsDonated, spaceLeft, canDonate, message);
	}

	private void SetupUnitsParameters(int spaceLeft, bool canDonate)
	{
		for (int i = 0; i < UnitsInfo.Count; i++)
		{
			var unitDetail = UnitsInfo[i];
			// Widgets are keyed by ClassId and never removed; classes missing from UnitsInfo
			// are hidden when the widgets are placed.
			var item = _allDonateUnits.Find(el => el.ClassId == unitDetail.ClassId);
			if (item == null)
			{
				item = CreateDonateUnit();
				_allDonateUnits.Add(item);
				FormUtility.SetIcon(ref item.Icon, unitDetail.ClassId, LayerMask.LayerToName(UnitsGroup.gameObject.layer), true);
				item.ClassId = unitDetail.ClassId;
			}
			// Space left and donate permission are applied to every listed unit, new or reused.
			item.SpaceLeft = spaceLeft;
			item.CanDonate = canDonate;
			item.Refresh(unitDetail);
		}
	}

	public void RefreshOneUnit(string code, bool donated, int spaceLeft, bool canDonate)
	{
		// code must be numeric, since int.Parse throws on anything else, and it runs before the
		// LibProcessor check.
		int codeInt = int.Parse(code);

		if (!ClassSingleton<LibProcessor>.isInstantinated) return;
		var config = LibProcessor.GetConfigUnitByCode(codeInt);
		if (config == null)
			return;

		// The unit code is mapped to its class_id, where 0 means no match and nothing changes.
		// Only widgets already created are updated, and they are refreshed with their own current
		// data.
		var classId = (int)config.GetValueOrDefault("class_id", 0);
		if (classId == 0) return;
		var item = _allDonateUnits.Find(el => el.ClassId == classId);
		if (item != null)
		{
			if (donated)
				item.IncrementDonatedUnitsCount();
			item.SpaceLeft = spaceLeft;
			item.CanDonate = canDonate;
			item.Refresh(item.ScrollItemData);
		}
	}

    private void OnDonateUnitClicked_PureMessage(object sender)
	{
		var item = FindParentDonateUnitWidget(sender as PureWidget);
		if (item == null) return;
		// The sending state is shown before the callback is invoked.
		item.ShowSendingMessage();
        var itemData = item.ScrollItemData as UnitDetails;

		if (OnDonateUnitClickedCallback != null) OnDonateUnitClickedCallback(item, itemData, Message);
	}

	private static DonateUnitsItemWidget FindParentDonateUnitWidget(PureWidget senderAsWidget)
	{
		PureTransform newTransform = senderAsWidget.Transform;
		if (newTransform == null) return null;
		// Walks up the parents until it meets a DonateUnitsItemWidget or the root; if the root is
		// not one, null is returned.
		while (newTransform.Parent != null
			&& !(newTransform.Widget is DonateUnitsItemWidget))
		{
			newTransform = newTransform.Parent;
		}

		return (newTransform.Widget as DonateUnitsItemWidget);
	}

	private void DisableAllWidgets()
	{
		for (int i = 0; i < _allDonateUnits.Count; i++)
		{
			var item = _allDonateUnits[i];
			// Only the info buttons are hidden here; widget visibility is set during placement.
			item.InfoButton.Active = false;
		}
	}

	private Vector2 PlaceDonateUnits(int maxUnits, int unitsDonated, SyncData.ChatMessage message)
	{
		Message = message;
		UpdateUnitsDonated(maxUnits, unitsDonated);
		var fromX = 0f;
		var fromY = 0f;
		var placed = 0;
		for (int i = 0; i < _allDonateUnits.Count; i++)
		{
			var item = _allDonateUnits[i];
			var shown = UnitsInfo.Exists(u => u.ClassId == item.ClassId);
			item.Active = shown;
			if (!shown) continue;
			// A new row starts after every UnitsCountInTheRow placed widgets, resetting X and
			// moving Y down one row.
			if (placed > 0 && placed % UnitsCountInTheRow == 0)
			{
				fromX = 0;
				fromY += UnitsHeight + UnitsRowsOffsetY;
			}
			item.Transform.X = fromX;
			item.Transform.Y = fromY;
			item.Transform.UpdateTransform();
			fromX += UnitsWidth + UnitsOffsetX;
			placed++;
		}
		// Rows round up: 5 widgets with 3 per row give 2 rows, a width of 3 item widths plus 2
		// gaps, and a height of 2 item heights plus one row gap.
		var totalRows = placed % UnitsCountInTheRow > 0 ? placed / UnitsCountInTheRow + 1 : placed / UnitsCountInTheRow;
		var unitCountersHeight = totalRows * UnitsHeight + (totalRows - 1) * UnitsRowsOffsetY;
		var unitCountersWidth = placed < UnitsCountInTheRow
			? placed * UnitsWidth + UnitsOffsetX * (placed - 1)
			: UnitsCountInTheRow * UnitsWidth + UnitsOffsetX * (UnitsCountInTheRow - 1);
		var donateUnitsCounterHeight = DonateUnitsCounterSprite.GetTextHeight();
		// The counter line adds its height plus DonateUnitsCounterOffsetY only when its text has
		// height.
		var donateUnitsCounterOffset = (donateUnitsCounterHeight > 0)
			? donateUnitsCounterHeight + DonateUnitsCounterOffsetY
			: donateUnitsCounterHeight;
		unitCountersHeight += donateUnitsCounterOffset;
		// Widget positions are item centers measured from the group origin, so the group moves
		// left by half the grid width and back by half an item to center the grid.
		UnitsGroup.Transform.X = -unitCountersWidth / 2 + UnitsWidth / 2 ;
		UnitsGroup.Transform.Y = -unitCountersHeight / 2 + UnitsHeight / 2 + donateUnitsCounterOffset;
		UnitsGroup.Transform.UpdateTransform();
		DonatedunitsCounterGroup.Transform.X = -unitCountersWidth / 2 + DonateUnitsLabelSprite.GetTextWidth();
		DonatedunitsCounterGroup.Transform.Y = -unitCountersHeight / 2;
		DonatedunitsCounterGroup.Transform.UpdateTransform();
		// The size is padded by WindowContentOffset in both directions for the window.
		return new Vector2(unitCountersWidth + WindowContentOffset, unitCountersHeight + WindowContentOffset);
	}

	private DonateUnitsItemWidget CreateDonateUnit()
	{
		var item = Instantiate(DonateUnitsPrefab) as DonateUnitsItemWidget;
		item.Transform.Parent = UnitsGroup.Transform;
		return item;
	}
	#endregion
}
