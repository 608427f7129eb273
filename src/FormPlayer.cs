/*
 * Drives the player info panel. A caller stores level, experience, fame, name and an optional
 * squad badge with SetupFormValues, and UpdateWidgets later pushes them into labels, the badge
 * icons and a circular experience bar. The mode set in SetupFormValues chooses which of three
 * widget groups is shown, and the name, squad and level properties each write one value into the
 * labels of several modes. In every LateUpdate the player name label is stretched between two
 * marker widgets, but only when the screen size or the left marker has changed. Clicks on the
 * level and fame icons build popup parameter dictionaries for the OnIcon*Clicked handlers, and
 * only in the Builder app state.
 */
using UnityEngine;
using PureGUI;
using System.Collections.Generic;

public class FormPlayer : PureGUI.PureForm 
{
	public PureWidget CityModeGroupWidget;
	public PureWidget CampaignModeGroupWidget;
	public PureWidget BattleModeGroupWidget;

	/// <summary>
	/// Each value maps to exactly one of the three group widgets made active in SetupCurrentMode.
	/// </summary>
	public enum Mode { Normal, CampaignBattle, BattlePVP };

	public PureGUI.PureFXFLabelWidget LevelCounter;
    public PureGUI.PureFXFLabelWidget LevelCounterBattleMode;
	public PureGUI.PureFXFLabelWidget PlayerName;
	public PureGUI.PureFXFLabelWidget PlayerNameBattleMode;
    public PureGUI.PureFXFLabelWidget SquadNameBattleMode;
    public BadgeWidget SquadBadgeBattleMode;
    public PureGUI.PureFXFLabelWidget CampaignName;
	public PureGUI.PureFXFLabelWidget FameCounter;
	public PureGUI.PureWidget RightBoundMarkerWidget;
	public PureGUI.PureWidget LeftBoundMarkerWidget;
	public PureGUI.PureWidget IconFameTriggerWidget;
    public PureGUI.PureWidget IconLvlTriggerWidget;
    public PureGUI.PureWidget IconWithCircleForBadgeGroupPvPBattle;
    public PureGUI.PureSprite IconNoCircleForBadgePvPBattle;

    /// <summary>
    /// Experience thresholds of the previous and next level; UpdateWidgets places m_currentExp
    /// between them to fill the progress bar.
    /// </summary>
    private int m_nextLevelExp;
	private int m_prevLevelExp;
	private int m_currentExp;
	private int m_currentLvl;
	private int m_fame;
	private SyncData.Badge m_badge;
	private string m_squad_name = string.Empty;
	private string m_name;
    /// <summary>
    /// When true, the level and fame go through the digit formatting helpers instead of a plain
    /// ToString.
    /// </summary>
    public bool ToDigitNumber = true;
	public PureProgressWidgetCircle CircleProgressBar;
	/// <summary>
	/// Bar fill set by the previous UpdateWidgets, used to tell a drop from a rise; it starts at 1.
	/// </summary>
	private float m_lastValue = 1f;

	private Mode _currentMode;
	private string _name = string.Empty;
	private string _squadName = string.Empty;
	private string _level = string.Empty;

	/// <summary>
	/// Cache for DynamicControlPlayerNameWidgetWidth: the name label is laid out again only when
	/// the screen size or the left marker x differs from these values.
	/// </summary>
	private bool _initedPlayerNameWidth = false;
	private int _lastScreenWidth;
	private int _lastScreenHeight;
	private float _lastLeftMarkerPosition;

	/// <summary>
	/// True until the first UpdateWidgets after creation, Reset or OnDisable, so that call sets the
	/// bar directly instead of animating it from its old value.
	/// </summary>
	private bool m_firstInit = true;

	public void Reset() {
		m_firstInit=true;
	}

	public OnClickedForPopup OnIconLvlClicked;
	public OnClickedForPopup OnIconFameClicked;

	/// <summary>
	/// Setting the mode toggles the group widgets at once, so the switch needs no UpdateWidgets
	/// call.
	/// </summary>
	public Mode CurrentMode {
		get { return _currentMode;}
		private set {
			_currentMode = value;
			SetupCurrentMode(_currentMode);
		}
	}
	/// <summary>
	/// Writes the same text to the city, battle and campaign name labels.
	/// </summary>
	public string Name {
		get { return _name;}
		private set{
			_name = value;
			PlayerName.Text = _name;
			PlayerNameBattleMode.Text = _name;
			CampaignName.Text = _name;
		}
	}

	public string SquadName {
		get { return _squadName;}
		private set{
			_squadName = value;
            SquadNameBattleMode.Text = _squadName;
		}
	}
	public string Level {
		get { return _level;}
		private set {
			_level = value;
			LevelCounter.Text = _level;
            LevelCounterBattleMode.Text = _level;
		}
	}

	/// <summary>
	/// Screen size and marker x are cached here, but _initedPlayerNameWidth stays false, so the
	/// first LateUpdate still lays out the name.
	/// </summary>
	void Awake() {
        IconLvlTriggerWidget.Clicked += IconLvlClicked;
        IconFameTriggerWidget.Clicked += IconFameSpriteClicked;
		_lastScreenWidth = Screen.width;
		_lastScreenHeight = Screen.height;
		_lastLeftMarkerPosition = LeftBoundMarkerWidget.transform.position.x;
	}

	void LateUpdate() {
		DynamicControlPlayerNameWidgetWidth();
	}

	void SetupCurrentMode(Mode mode) {
		switch(mode) {
		case Mode.Normal:
			CityModeGroupWidget.Active = true;
			CampaignModeGroupWidget.Active = false;
            BattleModeGroupWidget.Active = false;
            break;
		case Mode.CampaignBattle:
			CityModeGroupWidget.Active = false;
			CampaignModeGroupWidget.Active = true;
            BattleModeGroupWidget.Active = false;
            break;
        case Mode.BattlePVP:
            CityModeGroupWidget.Active = false;
            CampaignModeGroupWidget.Active = false;
            BattleModeGroupWidget.Active = true;
            break;
		default:
				break;
		}
	}

	/// <summary>
	/// Runs every frame from LateUpdate. Nothing happens in CampaignBattle mode or when the name is
	/// not clipped. Otherwise the first call, and any call after a screen resize or a move of the
	/// left marker, refreshes the cache and resizes the label.
	/// </summary>
	void DynamicControlPlayerNameWidgetWidth() {
		if(CurrentMode == Mode.CampaignBattle) {
			return;
		}
		if(PlayerName.GetClipType() == TEXT_CLIP_BY_LIMIT_ENUM.NO_CLIP) {
			return;
		}
		if(_initedPlayerNameWidth) {
			if(_lastScreenWidth == Screen.width && _lastScreenHeight == Screen.height) {
				if(_lastLeftMarkerPosition == LeftBoundMarkerWidget.transform.position.x) {
					return;
				}
			}
		}
		_initedPlayerNameWidth = true;
		_lastScreenWidth = Screen.width;
		_lastScreenHeight = Screen.height;
		_lastLeftMarkerPosition = LeftBoundMarkerWidget.transform.position.x;

		SetupPlayerNameWidthAndPosition();
	}

	void SetupPlayerNameWidthAndPosition() {
		// Example: markers at x 10 and 110 give a width of 100; a label 60 wide gives widthDif 20,
		// so the label becomes 100 wide and its X moves right by 20, half the growth.
		float width = RightBoundMarkerWidget.transform.position.x - LeftBoundMarkerWidget.transform.position.x;
		float widthDif = (width - PlayerName.Transform.Width) / 2;
		PlayerName.Transform.Width = width;
		PlayerName.Transform.X += widthDif;
		PlayerName.Transform.UpdateTransform();
	}

	/// <summary>
	/// Stores the values only; apart from the mode groups and the clip types, widgets change when
	/// UpdateWidgets runs afterwards.
	/// </summary>
	public void SetupFormValues(Mode in_mode,
	                            int in_nextLevelExp,
	                            int in_prevLevelExp,
	                            int in_currentExp,
	                            int in_currentLvl,
	                            int in_fame, 
	                            string in_userName,
	                            SyncData.Badge in_badge = null,
	                            string in_squad_name = null,
	                            bool noClipForPlayerName = false
								)
	{
		CurrentMode = in_mode;
		m_nextLevelExp = in_nextLevelExp;
		m_prevLevelExp = in_prevLevelExp;
		m_currentExp = in_currentExp;
		m_currentLvl = in_currentLvl;
		m_fame = in_fame;
		m_name = in_userName;
        m_badge = in_badge;
		m_squad_name = in_squad_name;
        // NO_CLIP also turns off the per-frame name resizing, which returns early for that clip
        // type.
        TEXT_CLIP_BY_LIMIT_ENUM clip_type = noClipForPlayerName ? TEXT_CLIP_BY_LIMIT_ENUM.NO_CLIP : TEXT_CLIP_BY_LIMIT_ENUM.ATTACH_POINT;
        PlayerName.SetClipType(clip_type);
        PlayerNameBattleMode.SetClipType(clip_type);
    }

	public override void UpdateWidgets()
	{
		// A null or empty name shows the NoNameText placeholder.
		Name = string.IsNullOrEmpty(m_name) ? GlobalConstants.GuiButtons.NoNameText : m_name;
		Level = ToDigitNumber ? PureTextHelper.ToDigitNumber(m_currentLvl) : m_currentLvl.ToString();
        ControlBadgeForPvPBattleMode(m_badge);
		SquadName = string.IsNullOrEmpty(m_squad_name) ? string.Empty : m_squad_name;

		if (CircleProgressBar != null) {
			float current = m_currentExp;
			// Fraction of the way from the previous level to the next: prev 100, next 200 and
			// current 150 give (150 - 100) / 100 = 0.5.
			float delta = (current - m_prevLevelExp)/(m_nextLevelExp - m_prevLevelExp);
			if(m_firstInit) {
				m_firstInit=false;
				CircleProgressBar.SetValue(delta);
			} else {
				// A lower value than last time means the bar wrapped to a new level, so it snaps
				// to 0 and animates up instead of sliding backwards.
				if(m_lastValue > delta) {
					CircleProgressBar.SetValue(0f);
					CircleProgressBar.SetValueSmooth(delta);
				} else {
					CircleProgressBar.SetValueSmooth(delta);
				}
			}
			m_lastValue = delta;
		}
		
		if (FameCounter != null) {
			FormUtility.ControlFormatedDigitsText(FameCounter, m_fame.ToString(), ToDigitNumber);
		}
	}

    /// <summary>
    /// Both badge icons are hidden first so that exactly one ends up active: the plain icon when
    /// there is no badge, or the circled group with the badge drawn at the configured scale.
    /// </summary>
    private void ControlBadgeForPvPBattleMode(SyncData.Badge data) {
        IconWithCircleForBadgeGroupPvPBattle.Active = false;
        IconNoCircleForBadgePvPBattle.Active = false;
        if (data == null) {
            IconNoCircleForBadgePvPBattle.Active = true;
            return;
        }
        IconWithCircleForBadgeGroupPvPBattle.Active = true;
        SquadBadgeBattleMode.InitWithBadge(data);
        SquadBadgeBattleMode.SetScale(ConfigConstants.badge_battle_widget_scale);
    }

    public void UpdatePlayerName()
    {
        // Keeps the stored name when the user info name is empty, and unlike UpdateWidgets sets
        // Name without the NoNameText fallback.
        m_name = string.IsNullOrEmpty(UserInfo.get.userName) ? m_name : UserInfo.get.userName;
        Name = m_name;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Makes the next UpdateWidgets after re-enabling set the bar directly.
        m_firstInit = true;
    }

    /// <summary>
    /// Raises OnIconLvlClicked only in the Builder state. The hint receives the next level and the
    /// remaining experience, so m_nextLevelExp 500 with m_currentExp 320 passes "180". The level
    /// shown in the title and hint comes from UserInfo rather than m_currentLvl.
    /// </summary>
    public void IconLvlClicked(object obj)
    {
        if (OnIconLvlClicked != null && MonoSingleton<App>.get.AppState == AppState.Builder)
        {
            var popupParameters = new Dictionary<string, object>();
            popupParameters.Add("title", string.Format(GlobalConstants.GuiButtons.LevelText, UserInfo.get.level));
            popupParameters.Add("message_code", L10N.GetPluralized(GlobalConstants.GuiHintsButtons.HintLevel, (UserInfo.get.level + 1).ToString(), (m_nextLevelExp - m_currentExp).ToString()));
            popupParameters.Add("buttonText", GlobalConstants.DialogStrings.Ok);

            OnIconLvlClicked(popupParameters);
        }
    }

    /// <summary>
    /// Uses the same Builder-state gate as IconLvlClicked, with fixed title and hint texts.
    /// </summary>
    void IconFameSpriteClicked(object obj)
    {
        if (OnIconFameClicked != null && MonoSingleton<App>.get.AppState == AppState.Builder)
        {
            var popupParameters = new Dictionary<string, object>();
            popupParameters.Add("title", GlobalConstants.GuiButtons.FameText);
            popupParameters.Add("message_code", GlobalConstants.GuiHintsButtons.HintFame);
            popupParameters.Add("buttonText", GlobalConstants.DialogStrings.Ok);

            OnIconFameClicked(popupParameters);
        }
    }
}
