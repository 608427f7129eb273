/*
 * Fills a battle result screen from public fields that callers set before UpdateWidgets runs:
 * damage and resource counters, fame, stars, both sides' names, levels and fame, a title, a scroll
 * list of lost units and, on victory, a vertical stack of earned-resource groups. UpdateWidgets is
 * the single entry point and calls the helpers in a fixed order. UpdateTitleAndLabels may empty
 * LostUnits before SetupScroll reads it, and SetupCrystalSprite resets the crystal widgets before
 * the resource groups are positioned. StreamingReplayMode flips the point of view: earned amounts
 * and fame are negated, the victory flag is inverted and replay-specific label texts are used. The
 * exit and share buttons reach callers through the two Callback fields, and a null callback is
 * ignored.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;
using PureGUI;
using PureTextHelper = PureGUI.PureTextHelper;

public class FormBattleResult : PureGUI.PureForm
{
	public Callback ExitBattleCallback;

	public Callback ShareCallback;

	public PureGUI.PureWidget ResourcesGroup;

	public PureGUI.PureWidget GotNothingGroup;

	public PureGUI.PureFXFLabelWidget GotNothingLabel;

	public PureGUI.PureFXFLabelWidget GotNothingReasonLabel;

	public Vector2 GotNothingGroupXNoFameWithFame;

	public PureGUI.PureWidget ResourcesMineralsGroup;

	public PureGUI.PureWidget ResourcesUraniumGroup;

	public PureGUI.PureWidget ResourcesGoldOreGroup;

	public PureGUI.PureWidget ResourcesCrystalGroup;

	/// <summary>
	/// X given to the crystal group when the build hint may be shown beside it, in place of the
	/// minerals group X.
	/// </summary>
	public int ResourcesCrystalGroupWithHintX;

	public PureGUI.PureFXFLabelWidget BuildLaboratoryHint;

	/// <summary>
	/// Gap between the right edge of the crystal icon and the left edge of BuildLaboratoryHint.
	/// </summary>
	public int BuildLaboratoryHintOffset;

	public PureGUI.PureSprite CrystalSmallSprite;

	public PureGUI.PureSprite CrystalMiddleSprite;

	public PureGUI.PureSprite CrystalBigSprite;

	public PureGUI.PureSprite CrystalBoostSprite;

	/// <summary>
	/// Vertical gap between stacked earned-resource groups, chosen by group count; any count other
	/// than two or three uses ResourcesFourGroupsOffset.
	/// </summary>
	public int ResourcesTwoGroupsOffset;

	public int ResourcesThreeGroupsOffset;

	public int ResourcesFourGroupsOffset;

	/// <summary>
	/// When set, earned amounts and fame are negated, the victory flag is inverted, replay label
	/// texts are used and crystals are left out of the stack.
	/// </summary>
	[HideInInspector]
	public bool StreamingReplayMode;

	[HideInInspector]
	public int OverallDamage = 0;

	[HideInInspector]
	public int MineralsEarned = 0;

	[HideInInspector]
	public int UraniumEarned = 0;

	[HideInInspector]
	public int GoldOreEarned = 0;

	[HideInInspector]
	public CrystalType CrystalEarned;

	[HideInInspector]
	public bool HasLootBuff = false;

	[HideInInspector]
	public bool HasCrystalBuff = false;

	[HideInInspector]
	public bool Victory = false;

	[HideInInspector]
	public int AttackerOriginalFame = 0;

	[HideInInspector]
	public int Fame = 0;

	[HideInInspector]
	public int Stars = 0;

	[HideInInspector]
	public string AttackerName = string.Empty;

	[HideInInspector]
	public string AttackerLevel = string.Empty;

	[HideInInspector]
	public bool PVP = false;

	[HideInInspector]
	public string DefenderName = string.Empty;

	[HideInInspector]
	public string DefenderFame = string.Empty;

	[HideInInspector]
	public string DefenderLevel = string.Empty;

	/// <summary>
	/// Read by LostAnyUnits, which clears it when no entry records a loss, and by SetupScroll,
	/// which builds the list items from it.
	/// </summary>
	[HideInInspector]
	public List<DeployedUnits> LostUnits;

	public SmoothTextCounter overallDamageSprite;

	public SmoothTextCounter mineralsSprite;

	public SmoothTextCounter uraniumSprite;

	public SmoothTextCounter goldOreSprite;

	public SmoothTextCounter fameSprite;

	public SmoothTextCounter crystalSprite;

	public PureGUI.PureFXFLabelWidget attackerFame;

	public PureGUI.PureFXFLabelWidget defenderFame;

	public PureGUI.PureFXFLabelWidget victorySprite;

	public PureGUI.PureSprite titleGreen;

	public PureGUI.PureSprite titleRed;

	public PureGUI.PureFXFLabelWidget attackerName;

	public PureGUI.PureFXFLabelWidget defenderName;

	public PureGUI.PureFXFLabelWidget attackerLevel;

	public PureGUI.PureFXFLabelWidget defenderLevel;

	public PureGUI.PureWidget fameGroup;

	public PureGUI.PureFXFLabelWidget LoadingText;

	public PureGUI.PureWidget withFbButtons;

	public PureGUI.PureWidget withoutFbButtons;

	public PureGUI.PureScrollList DeployedUnitsList;

	public StarsAnimator StarsAnimator;

	/// <summary>
	/// Longer names are cut to 17 characters plus "...", keeping the shown length at 20.
	/// </summary>
	private int _maxUserNameLength = 20;

	public exSpriteFontStyle FameColorDefeat;

	public exSpriteFontStyle FameColorVictory;

	public exSpriteFontStyle TitleVictoryColorStyle;

	public exSpriteFontStyle TitleDefeatColorStyle;

	public PureGUI.PureButton ContinueButton;

	public PureGUI.PureFXFLabelWidget ContinueButtonText;

	public PureGUI.PureFXFLabelWidget FBContinueButtonText;

	public PureGUI.PureButton ShareFBButton;

	public PureGUI.PureFXFLabelWidget ShareFBButtonText;

	public PureGUI.PureButton ShareFBGrayButton;

	public PureGUI.PureFXFLabelWidget ShareFBButtonGrayText;

	public PureGUI.PureFXFLabelWidget UnitsExpendedLabelText;

	public PureGUI.PureFXFLabelWidget OveralDamageLabelText;

	public PureGUI.PureFXFLabelWidget YouGotLabelText;

	public exSpriteFontStyle NormalCounterStyle;

	public exSpriteFontStyle BuffCounterStyle;

	/// <summary>
	/// X of the unit list captured on the first UpdateWidgets call; centring is always computed
	/// from this value, so repeated calls do not drift.
	/// </summary>
	private float? _scrollPosition;

	/// <summary>
	/// Prevents adding ScrollListInitizalized to the callback more than once; cleared again on
	/// unsubscribe.
	/// </summary>
	private bool _subscribedToScrollIitialized;

	private void SubscribeToScrollIitialized()
	{
		if (_subscribedToScrollIitialized)
		{
			return;
		}
		
		DeployedUnitsList.ScrollInitializedCallback += ScrollListInitizalized;
		
		_subscribedToScrollIitialized = true;
	}

	private void SetDefaultTextValues()
	{
		OveralDamageLabelText.Text = GlobalConstants.FormBattleResultConstants.OveralDamageLabelText;
		YouGotLabelText.Text = GlobalConstants.FormBattleResultConstants.YouGotLabelText;
		ContinueButtonText.Text = GlobalConstants.FormBattleResultConstants.ContinueButtonText;
		FBContinueButtonText.Text = GlobalConstants.FormBattleResultConstants.ContinueButtonText;
		LoadingText.Text = GlobalConstants.DialogStrings.Loading;
		GotNothingLabel.Text = GlobalConstants.FormBattleResultConstants.GotNothing;
		GotNothingReasonLabel.Text = GlobalConstants.FormBattleResultConstants.GotNothingReason;
		BuildLaboratoryHint.Text = GlobalConstants.FormBattleResultConstants.BuildLaboratoryHint;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		
		// Detaching here lets the next SetupScroll subscribe again exactly once.
		UnsubscribeFromScrollIitialized();
	}
	
	private void UnsubscribeFromScrollIitialized()
	{
		DeployedUnitsList.ScrollInitializedCallback -= ScrollListInitizalized;
		
		_subscribedToScrollIitialized = false;
	}
	
	private void ScrollListInitizalized(object obj)
	{
		// Hides the loading text that SetupScroll shows, once the list reports it is initialized.
		LoadingText.Active = false;
	}
	
	public void ChangeShareButtonState(bool gray)
	{
		// Exactly one of the normal and gray share buttons is active.
		ShareFBButton.Active = !gray;
		ShareFBGrayButton.Active = gray;
	}
	
	public void ShowShareReplayButton(bool visible, bool shareButtonEnabled)
	{
		withFbButtons.Active = visible;
		withoutFbButtons.Active = !visible;
		
		ShareFBButtonText.Text = GlobalConstants.DialogStrings.ShareReplay;
		ShareFBButtonGrayText.Text = GlobalConstants.DialogStrings.ShareReplay;
	}
	
	public override void UpdateWidgets()
	{
		// Captured only once, before SetupScroll moves the list for centring.
		if (!_scrollPosition.HasValue)
		{
			_scrollPosition = DeployedUnitsList.Transform.X;
		}
		
		UpdateResourcesAndDamageCounters();
		
		StarsAnimator.UpdateStars(Stars);
		SetupEarnedFame();
		UpdateTitleAndLabels(Victory);
		
		// Until the tutorial is completed, the generic player text is shown whatever AttackerName
		// holds.
		if (ClassSingleton<LibModel>.get.TutorialCompleted())
		{
			if (!string.IsNullOrEmpty(AttackerName))
			{
				string shortName = string.Empty;
				string userName = AttackerName;
				// E.g. a 25-character name: Remove(17) keeps the first 17 characters and "..."
				// brings it to 20; a name of exactly 20 is shown whole.
				if (userName.Length > _maxUserNameLength)
				{
					shortName = userName.Remove(_maxUserNameLength - 3);
					shortName += "...";
					attackerName.Text = shortName;
				}
				else
				{
					attackerName.Text = userName;
				}
			}
			else
			{
				attackerName.Text = GlobalConstants.FormBattleResultConstants.PlayerText;
			}
		}
		else
		{
			attackerName.Text = GlobalConstants.FormBattleResultConstants.PlayerText;
		}

		attackerFame.Text = PureTextHelper.ToDigitNumber(AttackerOriginalFame);
		attackerLevel.Text = AttackerLevel;
		if (!PVP)
		{
			// Outside PvP the name goes through L10N; an empty or null result falls back to the
			// undefined title.
			string name = L10N.GetLocalizedL10NInfo(DefenderName, false);
			
			if(!string.IsNullOrEmpty(name))
			{
				string shortName = string.Empty;
				
				if (name.Length > _maxUserNameLength)
				{
					shortName = name.Remove(_maxUserNameLength - 3);
					shortName += "...";
					defenderName.Text = shortName;
				}
				else
				{
					defenderName.Text = name;
				}
			}
			else
			{
				defenderName.Text = GlobalConstants.QuestsTitles.Undefined;
			}
		}
		else
		{
			// In PvP the raw name is shown untruncated; only null falls back, while an empty
			// string is shown as is.
			defenderName.Text = DefenderName ?? GlobalConstants.QuestsTitles.Undefined;
		}
		
		defenderFame.Text = PureTextHelper.ToDigitNumber(DefenderFame);
		defenderLevel.Text = DefenderLevel;
		// The defender level label is visible only in PvP.
		defenderLevel.Active = PVP;
		
		// Runs after UpdateTitleAndLabels, whose LostAnyUnits call may already have cleared
		// LostUnits, so a battle with no losses shows an empty list.
		SetupScroll();
		
		if (Victory)
		{
			// In replay mode the crystal widgets are neither reset nor filled here, and the
			// stacking step leaves the crystal group out.
			if (!StreamingReplayMode)
			{
				SetupCrystalSprite();
			}
			
			SetupYPositionToResourcesEarnedGroups();
		}
	}
	
	private void UpdateResourcesAndDamageCounters()
	{
		overallDamageSprite.Mask = "{0}% " + GlobalConstants.FormResourcesInBattleConstants.DamageText;
		// Every counter is zeroed before the real value is assigned, so each assignment below is a
		// change from zero.
		overallDamageSprite.CounterValue = 0;
		mineralsSprite.CounterValue = 0;
		uraniumSprite.CounterValue = 0;
		goldOreSprite.CounterValue = 0;
		fameSprite.CounterValue = 0;
		
		overallDamageSprite.CounterValue = OverallDamage;
			
		// In replay mode amounts are shown negated, e.g. MineralsEarned 500 appears as -500.
		mineralsSprite.CounterValue = StreamingReplayMode ? (-1) * MineralsEarned : MineralsEarned;
		uraniumSprite.CounterValue = StreamingReplayMode ? (-1) * UraniumEarned : UraniumEarned;
		goldOreSprite.CounterValue = StreamingReplayMode ? (-1) * GoldOreEarned : GoldOreEarned;
		// Replay mode always uses the defeat style; otherwise the buff style marks a loot buff.
		exSpriteFontStyle stileStyle = StreamingReplayMode ? FameColorDefeat : (HasLootBuff ? BuffCounterStyle : NormalCounterStyle);
		mineralsSprite.SetFontStyle(stileStyle);
		uraniumSprite.SetFontStyle(stileStyle);
		goldOreSprite.SetFontStyle(stileStyle);
	}
	
	private void SetupEarnedFame()
	{
		// The fame group is shown only in PvP, though the counter is set either way.
		fameGroup.Active = PVP;
		
		int fameValue = StreamingReplayMode ? (-1) * Fame : Fame;
		
		// E.g. Fame 15 shows with the victory style and plus mask, but in replay mode becomes -15
		// with the defeat style; zero also takes the defeat style.
		if (fameValue > 0)
		{
			fameSprite.FxfSprite.FontStyle = FameColorVictory;
			fameSprite.Mask = "+{0}";
		}
		else
		{
			fameSprite.FxfSprite.FontStyle = FameColorDefeat;
			fameSprite.Mask = string.Empty;
		}

		fameSprite.CounterValue = fameValue;
	}
	
	private bool LostAnyUnits()
	{
		// Stops at the first entry that adds a loss, since only a non-zero total matters; a hero
		// entry counts as one loss even when its UnitsLost is zero.
		int unitsCount = 0;
		if (LostUnits != null)
		{
			for (int i = 0; i < LostUnits.Count; i++)
			{
				unitsCount += LostUnits[i].UnitsLost;
				if (LostUnits[i].IsHero)
				{
					++unitsCount;
				}
				
				if (unitsCount > 0)
				{
					break;
				}
			}
			
			// When no entry records a loss the list is emptied as a side effect, which SetupScroll
			// then sees.
			if (unitsCount == 0)
			{
				LostUnits.Clear();
			}
		}
		
		// Null, empty or all-zero input returns false.
		return LostUnits != null && LostUnits.Count > 0 && unitsCount > 0;
	}
	
	private void UpdateTitleAndLabels(bool victory)
	{
		// The flag is inverted in replay mode so the title matches the negated counters.
		victory = StreamingReplayMode ? !victory : victory;
		
		victorySprite.FontStyle = victory ? TitleVictoryColorStyle : TitleDefeatColorStyle;
		victorySprite.Text = victory ? GlobalConstants.FormBattleResultConstants.VictoryTitleText : GlobalConstants.FormBattleResultConstants.DefeatTitleText;
		titleGreen.Active = victory;
		titleRed.Active = !victory;
		
		UpdateLabels();
	}
	
	private void UpdateLabels()
	{
		// Resets every text to its default first, then overrides the three that depend on replay
		// mode and on losses.
		SetDefaultTextValues();
		GotNothingReasonLabel.Text = StreamingReplayMode ? GlobalConstants.FormBattleResultConstants.StreamingReplayGotNothingReason : GlobalConstants.FormBattleResultConstants.GotNothingReason;
		
		UnitsExpendedLabelText.Text = LostAnyUnits() ? (StreamingReplayMode ? GlobalConstants.FormBattleResultConstants.StreamingReplayUnitsExpendedLabelText : GlobalConstants.FormBattleResultConstants.UnitsExpendedLabelText) : GlobalConstants.FormBattleResultConstants.NoUnitsExpendedLabelText;
		YouGotLabelText.Text = StreamingReplayMode ? GlobalConstants.FormBattleResultConstants.EnemyGotLabelText : GlobalConstants.FormBattleResultConstants.YouGotLabelText;
	}
	
	private void SetupScroll()
	{
		List<PureGUI.IScrollItemData> list = new List<PureGUI.IScrollItemData>();

		// How many items fit without scrolling, e.g. width 600 with element size 100 gives 6.
		int maxItems = (int)(DeployedUnitsList.Transform.Width / DeployedUnitsList.ElementDefaultSize);
		if (LostUnits != null)
		{
			for (int index = 0; index < LostUnits.Count; index++)
			{
				var userUnit = LostUnits[index];
				// Each entry is rebuilt as a new DeployedUnits item with the clipping layer and
				// fixed flags, keeping the stored entries out of the list.
				list.Add(new DeployedUnits(userUnit.UnitClass, userUnit.UnitsCount, userUnit.UnitsLost, userUnit.UnitLevel, "PureGUI_Clipping", true, false, userUnit.IsHero));
			}
			
			// A list that fits is locked and centred: with width 600, item width 100 and 4 items,
			// X = start + 300 - 200 = start + 100.
			bool lockScroll = LostUnits.Count <= maxItems;
			DeployedUnitsList.Locked = lockScroll;
			DeployedUnitsList.Transform.X = lockScroll ? _scrollPosition.Value + DeployedUnitsList.Transform.Width / 2f - DeployedUnitsList.Item.Transform.Width * LostUnits.Count / 2f : _scrollPosition.Value;
		}
		else
		{
			// With no list the scroll is locked and X stays where it was.
			DeployedUnitsList.Locked = true;
		}
		
		// Shown until ScrollListInitizalized hides it.
		LoadingText.Active = true;
		SubscribeToScrollIitialized();
		DeployedUnitsList.ResetScrollPosAndBaseItem();
		
		// Sorted by the items' own comparison, then handed over as a new copy of the list.
		list.Sort();
		DeployedUnitsList.Refresh(new List<PureGUI.IScrollItemData>(list));
	}
	
	private void Exit_PureMessage()
	{
		if (ExitBattleCallback != null)
		{
			ExitBattleCallback();
		}
	}
	
	private void Share_PureMessage()
	{
		if (ShareCallback != null)
		{
			ShareCallback();
		}
	}
	
	/// <summary>
	/// Element 1 of the vector is the X used for PvP, where the fame group is shown. Element 0 is
	/// the X used otherwise.
	/// </summary>
	public void UpdateResourcesGroup(bool victory, bool PVP)
	{
		// Exactly one of the resource stack and the got-nothing group is active.
		ResourcesGroup.Active = victory;
		GotNothingGroup.Active = !victory;
		GotNothingGroup.Transform.X = PVP ? GotNothingGroupXNoFameWithFame[1] : GotNothingGroupXNoFameWithFame[0];
		GotNothingGroup.Transform.UpdateTransform();
	}
	
	private void SetupCrystalSprite()
	{
		// Runs first so a previous battle's crystal icon, group and hint do not stay visible.
		ResetCrystalGroup();
		
		if (CrystalEarned == CrystalType.none)
			return;
		
		// The buff style marks a crystal buff, as the loot buff does for the other counters.
		exSpriteFontStyle counterStyle = HasCrystalBuff ? BuffCounterStyle : NormalCounterStyle;
		crystalSprite.SetFontStyle(counterStyle);
		// One of the four sprites is picked for the crystal type; a null result leaves the counter
		// without an icon, which also keeps the build hint hidden later.
		PureSprite crystalIcon = FormUtility.ChooseCrystalObject (CrystalEarned, CrystalSmallSprite, CrystalMiddleSprite, CrystalBigSprite, CrystalBoostSprite);
		if (crystalIcon != null) 
		{
			FormUtility.SetupImageToCrystalIcon (CrystalEarned, crystalIcon);
			crystalIcon.Active = true;
			crystalSprite.Icon = crystalIcon;
		}
	}
	
	private void SetYPositionsToResourcesEarned(List<PureGUI.PureWidget> groups)
	{
		if (groups == null || groups.Count == 0)
		{
			return;
		}
		
		// The caller always passes two to four groups, so the last branch covers four.
		int offset = groups.Count == 2 ? ResourcesTwoGroupsOffset : groups.Count == 3 ? ResourcesThreeGroupsOffset : ResourcesFourGroupsOffset;
		float groupHeight = groups[0].Transform.Height;
		// E.g. three groups of height 40 with offset 10: needed height 140, first Y = -70 + 20 =
		// -50, then 0 and 50, centred on zero.
		float neededHeight = groups.Count * groupHeight + (groups.Count - 1) * offset;
		float yPos = (-neededHeight / 2f) + (groupHeight / 2f);
		for (int i = 0; i < groups.Count; i++)
		{
			PureGUI.PureWidget group = groups[i];
			group.Transform.Y = yPos;
			// Every group starts at the minerals group X; the crystal group may then be moved
			// before its transform is applied.
			group.Transform.X = ResourcesMineralsGroup.Transform.X;
			ControlCrystalGroupBuildLaboratoryHint(group);
			group.Transform.UpdateTransform();
			yPos += groupHeight + offset;
		}
	}
	
	private void ControlCrystalGroupBuildLaboratoryHint(PureWidget group)
	{
		if (group != ResourcesCrystalGroup)
		{
			return;
		}
		
		// The user's count under building key 75100 decides the layout: above zero, the crystal
		// group lines up with the other groups and no hint is shown.
		int crystalBuilding = ClassSingleton<LibModel>.get.GetFromOurWorldNoDry("user", "buildings", 75100.ToString());
		group.Transform.X = (crystalBuilding > 0) ? 
				ResourcesMineralsGroup.Transform.X : 
				ResourcesCrystalGroupWithHintX;
		
		// Without a crystal icon there is nothing to anchor the hint to, so it stays hidden as
		// ResetCrystalGroup left it.
		if (crystalBuilding > 0 || crystalSprite.Icon == null)
		{
			return;
		}
		
		BuildLaboratoryHint.Active = true;
		// Places the hint's left edge BuildLaboratoryHintOffset past the icon's right edge, e.g.
		// icon X 100, width 40, offset 8, hint width 120: 100 + 20 + 8 + 60 = 188.
		BuildLaboratoryHint.Transform.X = crystalSprite.Icon.Transform.X + 
				crystalSprite.Icon.Transform.Width / 2f + 
				BuildLaboratoryHintOffset + 
				BuildLaboratoryHint.Transform.Width / 2f;
		BuildLaboratoryHint.Transform.UpdateTransform();
	}
	
	private void SetupYPositionToResourcesEarnedGroups()
	{
		// Minerals and uranium are always stacked; gold ore only with the feature on and in PvP,
		// crystals only outside replay mode with a crystal earned, in that order from lowest Y
		// upward.
		List<PureGUI.PureWidget> groups = new List<PureGUI.PureWidget>();
		groups.Add(ResourcesMineralsGroup);
		groups.Add(ResourcesUraniumGroup);
		if (Feature.GoldOreGUI() && PVP)
		{
			ResourcesGoldOreGroup.Active = true;
			groups.Add(ResourcesGoldOreGroup);
		}
		else
		{
			ResourcesGoldOreGroup.Active = false;
		}

		if (!StreamingReplayMode && (CrystalEarned != CrystalType.none))
		{
			ResourcesCrystalGroup.Active = true;
			groups.Add(ResourcesCrystalGroup);
		}
		
		SetYPositionsToResourcesEarned(groups);
	}
	
	/// <summary>
	/// Hides the crystal group, all four crystal icons and the build hint; SetupCrystalSprite and
	/// the stacking step turn back on only what this battle needs.
	/// </summary>
	private void ResetCrystalGroup()
    {
		ResourcesCrystalGroup.Active = false;
		CrystalSmallSprite.Active = false;
		CrystalMiddleSprite.Active = false;
		CrystalBigSprite.Active = false;
		CrystalBoostSprite.Active = false;
		
		BuildLaboratoryHint.Active = false;
    }
}
