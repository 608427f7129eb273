/*
 * Replay screen HUD showing the attack timer, control buttons, resource loot counters, damage,
 * stars, and both players' names and squad badges. The owner writes the public Available*,
 * Gained*, DamageDone and Stars fields, then calls UpdateWidgets to push them into the smooth
 * counters, the star animator and the icons. Button presses arrive in the *_PureMessage methods,
 * which forward to the matching Callback fields only when those are set, so the owner supplies all
 * replay behavior. OnEnable resets stars and damage, fetches the ResourcesLootAnimation component
 * from the same GameObject and fills the fixed label texts; OnDisable relies on that component
 * having been fetched.
 */
using PureGUI;
using UnityEngine;

public class FormPlayingReplay : PureForm
{
    public PureFXFLabelWidget LoadingMessage;
    public PureFXFLabelWidget LiveMessage;
	public Callback OnExitClicked;
    public Callback OnSpeedClicked;
    public Callback OnShareReplay;
    public Callback OnPauseClicked;
	/// <summary>
	/// Loot values set by the owner and copied into the counters only by UpdateWidgets.
	/// </summary>
	[HideInInspector]
	public int AvailableMinerals;
	[HideInInspector]
	public int AvailableUranium;
	[HideInInspector]
	public int AvailableGoldOre;
	[HideInInspector]
	public int AvailableFame;
	
	[HideInInspector]
	public int GainedMinerals;
	[HideInInspector]
	public int GainedUranium;
	[HideInInspector]
	public int GainedGoldOre;
	[HideInInspector]
	public int GainedFame;

	public PureButton SpeedChangeButton;
	public PureButton ReturnHomeButton;
	public PureButton ShareReplayButton;
    public PureButton PauseReplayButton;
    public PureWidget GoldOreAvailableGroup;
    public PureWidget GoldOreGainedLootGroup;
    public PureFXFLabelWidget ReturnHomeButtonText;
    public PureFXFLabelWidget DefenderLabelText;
    public PureFXFLabelWidget AttackerLabelText;
    public PureSprite DefenderTextBack;
    public PureSprite AttackerTextBack;
    private bool _paused = false;
    /// <summary>
    /// Indices 0 and 1 are the pause sprites for the normal and pressed states, and 2 and 3 the
    /// unpause ones; SetupPauseButton uses them only when the array holds exactly four.
    /// </summary>
    private string[] _pauseButtonSpritesNames = new string[] { "btn_pause", "btn_pause_press", "btn_unpause", "btn_unpause_press" };
	public PureFXFLabelWidget SpeedText;
	public PureFXFLabelWidget AttackerNameText;
	public PureFXFLabelWidget DefenderNameText;
	public PureFXFLabelWidget AvailableLootText;
	public PureFXFLabelWidget LootGainedText;
	public PureFXFLabelWidget ReplayText;
	public PureWidget ReplayTextGroup;
	public PureFXFLabelWidget ShareReplayButtonTextSprite;
    public PureWidget AttackerSquad;
    public PureFXFLabelWidget AttackerSquadName;
    public BadgeWidget AttackerBadge;
    public PureWidget DefenderSquad;
    public PureFXFLabelWidget DefenderSquadName;
    public BadgeWidget DefenderBadge;
    /// <summary>
    /// Scale passed to SetScale for both squad badges.
    /// </summary>
    const int badgeScale = 40;
    /// <summary>
    /// Padding added to a name's measured text width to size its background: a name 120 wide gets a
    /// background 150 wide.
    /// </summary>
    private float _replayTextBackOversize = 30;

	public SmoothTextCounter AvailableMineralsCounter;
	public SmoothTextCounter AvailableUraniumCounter;
	public SmoothTextCounter AvailableGoldOreCounter;
	public SmoothTextCounter GainedMineralsCounter;
	public SmoothTextCounter GainedUraniumCounter;
    public SmoothTextCounter GainedGoldOreCounter;
    public PureSprite MineralsGainedIcon;
    public PureSprite UraniumGainedIcon;
    public PureSprite GoldOreGainedIcon;

    public SmoothTextCounter DamageText;
    public FormAttackTimer TimerForm;
    /// <summary>
    /// Setting this restyles the pause and speed buttons right away; reading it just returns the
    /// stored flag.
    /// </summary>
    public bool Paused {
        get {
            return _paused;
        }
        set {
            _paused = value;
            SetupPauseButton(_paused);
            SetupSpeedButton(_paused);
        }
    }

    [HideInInspector]
    public int DamageDone;
    public StarsAnimator starsAnimator;
	[HideInInspector]
	public int Stars;
	[HideInInspector]
	public bool LockEnableSpeedUpButton;

    /// <summary>
    /// Shown on enable only when the FPS counter is enabled.
    /// </summary>
    public PureWidget CheckerDataGroup;

    public Callback SaveTime;
    public Callback LoadTime;

    ResourcesLootAnimation m_resourcesLootAnimation;

    /// <summary>
    /// Forwards to SaveTime when it is assigned and does nothing otherwise; LoadTime_PureMessage
    /// works the same way for LoadTime.
    /// </summary>
    private void SaveTime_PureMessage()
    {
        if (SaveTime != null)
        {
            SaveTime();
        }
    }

    private void LoadTime_PureMessage()
    {
        if (LoadTime != null)
        {
            LoadTime();
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        ReplayTextGroup.Active = true;
        CheckerDataGroup.Active = FpsCounter.FPSEnabled;

		TimerForm.Widget.Active = true;
		ReturnHomeButton.Widget.Active = true;
        // The loot animation component has to exist on this GameObject. Its start flag is cleared
        // so a new replay can trigger it again.
        m_resourcesLootAnimation = this.gameObject.GetComponent<ResourcesLootAnimation>();
        m_resourcesLootAnimation.LootAnimationIsStarts = false;

        ReturnHomeButtonText.Text = GlobalConstants.FormPlayingReplayConstants.ReturnHomeButtonText;

        // Stars and damage start from zero on each enable; the loot fields are not reset here.
        Stars = 0;
        DamageDone = 0;

		// The counter fills {0} with the damage value, so 45 becomes "45% " followed by the damage
		// text.
		DamageText.Mask = "{0}% " + GlobalConstants.FormResourcesInBattleConstants.DamageText;
		AvailableLootText.Text = GlobalConstants.FormPlayingReplayConstants.AvailableLootText;
		LootGainedText.Text = GlobalConstants.FormPlayingReplayConstants.LootGainedText;
		ReplayText.Text = GlobalConstants.FormPlayingReplayConstants.ReplayLabelText;
        ShareReplayButtonTextSprite.Text = GlobalConstants.DialogStrings.ShareReplay;

		DefenderLabelText.Text = GlobalConstants.FormPlayingReplayConstants.DefenderLabelText;
		AttackerLabelText.Text = GlobalConstants.FormPlayingReplayConstants.AttackerLabelText;
        LoadingMessage.Text = GlobalConstants.DialogStrings.Synchronizing;
        LiveMessage.Text = GlobalConstants.DialogStrings.Live;
	}

	public void ShowOrHideSynchronizingText(bool show)
	{
		LoadingMessage.Active = show;
	}

	public void ShowOrHideLiveText(bool show)
	{
		LiveMessage.Active = show;
	}

	/// <summary>
	/// Hides the timer, all buttons, and the replay and checker groups;
	/// ShowTimerAndReturnHomeButton brings back only the timer and the return home button.
	/// </summary>
	public void HideTimerAndButtons() {
		TimerForm.Widget.Active = false;
		SpeedChangeButton.Active = false;
		ShareReplayButton.Active = false;
        PauseReplayButton.Active = false;
		CheckerDataGroup.Active = false;
		ReplayTextGroup.Active = false;
		ReturnHomeButton.Widget.Active = false;
	}

	public void ShowTimerAndReturnHomeButton() {
		TimerForm.Widget.Active = true;
		ReturnHomeButton.Widget.Active = true;
	}

    protected override void OnDisable()
    {
        // The status labels are hidden before base.OnDisable and the loot flag is cleared after
        // it, so the next enable starts with them hidden and the animation not started.
        LoadingMessage.Active = false;
        LiveMessage.Active = false;
        base.OnDisable();
        m_resourcesLootAnimation.LootAnimationIsStarts = false;
    }

	private void Share_PureMessage(object sender) {
        if (OnShareReplay != null) {
            OnShareReplay();
        }
	}

	private void UpdateStars() {
		starsAnimator.UpdateStars(Stars);
	}

	/// <summary>
	/// Unlike HideTimerAndButtons, this toggles ReturnHomeButton itself rather than its Widget, and
	/// it leaves the timer visible.
	/// </summary>
	public void HideButtons() {
		SpeedChangeButton.Active = false;
		ReturnHomeButton.Active = false;
		ShareReplayButton.Active = false;
        PauseReplayButton.Active = false;
    }

	public void ShowButtons() {
		if(LockEnableSpeedUpButton) {
			return;
		}
		SpeedChangeButton.Active = true;
		ReturnHomeButton.Active = true;
		ShareReplayButton.Active = true;
        // The pause button appears only when the show_pause_button_in_replay config value is
        // nonzero.
        PauseReplayButton.Active = ConfigConstants.show_pause_button_in_replay == 0 ? false : true;
    }

	/// <summary>
	/// Shows the speed and pause controls, hides return home and share, and locks later ShowButtons
	/// calls so the layout stays that way.
	/// </summary>
	private void SetupFormForDemo() {
		SpeedChangeButton.Active = true;
        PauseReplayButton.Active = ConfigConstants.show_pause_button_in_replay == 0 ? false : true;
        ReturnHomeButton.Active = false;
		ShareReplayButton.Active = false;
		LockEnableSpeedUpButton = true;
	}

	/// <summary>
	/// Switches smoothing on or off for the damage counter and all six loot counters at once.
	/// </summary>
	public void SetEnableSmoothForCounters(bool value) {
		DamageText.EnableSmooth = value;
		AvailableMineralsCounter.EnableSmooth = value;
		AvailableUraniumCounter.EnableSmooth = value;
		AvailableGoldOreCounter.EnableSmooth = value;
		GainedMineralsCounter.EnableSmooth = value;
		GainedUraniumCounter.EnableSmooth = value;
		GainedGoldOreCounter.EnableSmooth = value;
	}

    public void ShowTime(float timeLeft, bool battleStarted, bool retreat) {
        TimerForm.ShowTime(timeLeft, battleStarted, retreat);
	}

	public override void UpdateWidgets()
	{
        // The gold ore groups follow the feature check again on each update.
        GoldOreGainedLootGroup.Active = Feature.GoldOreGUI();
        GoldOreAvailableGroup.Active = Feature.GoldOreGUI();
       
        UpdateStars();

		if(SpeedText != null) {
			// The speed label reads the current App speed, for example "x 2".
			SpeedText.Text = string.Format("x {0}", App.get.Speed);
		}

		if(DamageText != null) {
			DamageText.CounterValue = DamageDone;
		}

		AvailableMineralsCounter.CounterValue = AvailableMinerals;
		AvailableUraniumCounter.CounterValue = AvailableUranium;
        AvailableGoldOreCounter.CounterValue = AvailableGoldOre;
		GainedMineralsCounter.CounterValue = GainedMinerals;
		GainedUraniumCounter.CounterValue = GainedUranium;
        GainedGoldOreCounter.CounterValue = GainedGoldOre;

		// The loot animation flag is raised the first time Stars is nonzero and stays raised until
		// OnEnable or OnDisable clears it. The gained-resource icons are grayed out while there
		// are no stars.
		bool noStars = Stars == 0;
        if (!m_resourcesLootAnimation.LootAnimationIsStarts && !noStars) {
            m_resourcesLootAnimation.LootAnimationIsStarts = true;
        } 
        MineralsGainedIcon.SetGrayscalesValueForStates(noStars);
		UraniumGainedIcon.SetGrayscalesValueForStates(noStars);
	    GoldOreGainedIcon.SetGrayscalesValueForStates(noStars);

    }

    private void ReturnHomeButtonClicked_PureMessage(object sender)
	{
		if(OnExitClicked != null) {
			OnExitClicked();
		}
	}

	private void SpeedChangeButtonClicked_PureMessage(object sender)
	{
        if (OnSpeedClicked != null)
        {
            OnSpeedClicked();
        }
		// Refreshes right after the callback, so the speed label shows App.get.Speed as it is
		// after the click.
		UpdateWidgets();
    }

    private void Pause_PureMessage(object sender)
    {
        if (OnPauseClicked != null)
        {
            OnPauseClicked();
        }
    }

    /// <summary>
    /// Reads the replay names and squad data from LibModel and sizes each name background to its
    /// text. Each side's squad group is shown only when that side has a badge, and then its name
    /// and badge are filled.
    /// </summary>
    public void SetPlayerNames()
	{
		DefenderNameText.Text = ClassSingleton<LibModel>.get.ReplayDefenderName;
		AttackerNameText.Text = ClassSingleton<LibModel>.get.ReplayAttackerName;

		float defWidth = PureTextHelper.GetTextWidth(DefenderNameText);
		float atkWidth = PureTextHelper.GetTextWidth(AttackerNameText);

		DefenderTextBack.Transform.Width = defWidth + _replayTextBackOversize;
		AttackerTextBack.Transform.Width = atkWidth + _replayTextBackOversize;
        if (ClassSingleton<LibModel>.get.ReplayAttackerSquadBadge != null)
        {
            AttackerSquad.Active = true;
            AttackerSquadName.Text = ClassSingleton<LibModel>.get.ReplayAttackerSquadName;
            AttackerBadge.InitWithBadge(ClassSingleton<LibModel>.get.ReplayAttackerSquadBadge);
            AttackerBadge.SetScale(badgeScale);
        }
        else 
        {
            AttackerSquad.Active = false;
        }

        if (ClassSingleton<LibModel>.get.ReplayDefenderSquadBadge != null)
        {
            DefenderSquad.Active = true;
            DefenderSquadName.Text = ClassSingleton<LibModel>.get.ReplayDefenderSquadName;
            DefenderBadge.InitWithBadge(ClassSingleton<LibModel>.get.ReplayDefenderSquadBadge);
            DefenderBadge.SetScale(badgeScale);
        }
        else
        {
            DefenderSquad.Active = false;
        }
    }

    private void SetupPauseButton(bool pause)
    {
        // When paused, the button shows the unpause sprites; the disabled state reuses the pressed
        // sprite.
        if (_pauseButtonSpritesNames.Length == 4)
        {
            FormUtility.SetImageFromAtlas(PauseReplayButton.NormalState.Sprite, pause ? _pauseButtonSpritesNames[2] : _pauseButtonSpritesNames[0]);
            FormUtility.SetImageFromAtlas(PauseReplayButton.ActiveState.Sprite, pause ? _pauseButtonSpritesNames[3] : _pauseButtonSpritesNames[1]);
            FormUtility.SetImageFromAtlas(PauseReplayButton.DisabledState.Sprite, pause ? _pauseButtonSpritesNames[3] : _pauseButtonSpritesNames[1]);
        }
    }

    private void SetupSpeedButton(bool pause)
    {
        // While paused, the speed button is grayed out and made unclickable.
        SpeedChangeButton.SetGrayscalesValueForStates(pause);
        SpeedChangeButton.Enabled = !pause;
    }

	/// <summary>
	/// Sets the load button label, so LoadButtonText has to be assigned.
	/// </summary>
	internal void SetLoadBtnText(string text)
	{
        LoadButtonText.Text = text;
    }

    public PureFXFLabelWidget LoadButtonText;
    public Callback RunInCheckerCallback;

    /// <summary>
    /// Forwards to RunInCheckerCallback when it is set.
    /// </summary>
    void RunInChecker_PureMessage()
	{
		if ( RunInCheckerCallback != null ) {
			RunInCheckerCallback();
		}
	}	
}
