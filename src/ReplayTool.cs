/// <summary>
/// The tool of a replay or of a watched live defence. It drives FormPlayingReplay: the timer and
/// the loot counters follow the battle view's events, and the form's buttons change the replay
/// speed, pause it, share it and return home.
/// </summary>
public class ReplayTool : ToolBase
{
	/// <summary>
	/// Set when the builder view opens, so the next replay starts with no saved time.
	/// </summary>
	public static bool _resetSavedOffset = true;

	// Replay time (ms from the battle start) kept by the form's save button, across replays.
	private static long _savedOffset;

	private static readonly int[] _speeds = new int[] { 1, 2, 4 };

	private bool _returnHomeClicked;

	public ReplayTool(BattleMapView view)
		: base(view, true)
	{

	}

	public override void SetupTool()
	{
		if (_resetSavedOffset)
		{
			_resetSavedOffset = false;
			_savedOffset = 0;
		}

		base.SetupTool();

		var form = FindForm<FormPlayingReplay>();

		if (form != null)
		{
			form.SetPlayerNames();
			form.ShowOrHideLiveText(ClassSingleton<LibModel>.Instance.StreamingDefence);
			form.Paused = (View as BattleMapView).ReplayPausedByUser;
			form.ShowButtons();
			UpdateLoadButtonText(form);
		}

		BattleTimerHandler();
		ResourcesUpdateHandler();
	}

	public override void AddForm(string type)
	{
		if (type == typeof(FormPlayingReplay).Name)
		{
			var playingReplayForm = MonoSingleton<GUIBehaviour>.Instance.FindForm<FormPlayingReplay>();
			playingReplayForm.OnExitClicked += ReturnHome;
			playingReplayForm.OnSpeedClicked += SpeedHandler;
			playingReplayForm.OnPauseClicked += PauseHandler;
			playingReplayForm.OnShareReplay += ShareHandler;
			playingReplayForm.SaveTime += SaveTimeHandler;
			playingReplayForm.LoadTime += LoadTimeHandler;
			playingReplayForm.SetEnableSmoothForCounters(false);

			Forms.Add(playingReplayForm);
			ShowForm(playingReplayForm);
		}
		else if (type == typeof(FormMessages).Name)
		{
			var messagesForm = MonoSingleton<GUIBehaviour>.Instance.FindForm<FormMessages>();

			Forms.Add(messagesForm);
			ShowForm(messagesForm);
		}
	}

	public override void AddAllForms()
	{
		AddForm(typeof(FormPlayingReplay).Name);
		AddForm(typeof(FormMessages).Name);
	}

	public override void RemoveAllForms()
	{
		var form = FindForm<FormPlayingReplay>();

		if (form != null)
		{
			form.OnExitClicked -= ReturnHome;
			form.OnSpeedClicked -= SpeedHandler;
			form.OnPauseClicked -= PauseHandler;
			form.OnShareReplay -= ShareHandler;
			form.SaveTime -= SaveTimeHandler;
			form.LoadTime -= LoadTimeHandler;
			form.SetEnableSmoothForCounters(false);
		}
	}

	protected override void Initialize()
	{
		var battleView = View as BattleMapView;
		battleView.BattleEnd += BattleEndHandler;
		battleView.BattleBegin += BattleBeginHandler;
		battleView.BattleTimer += BattleTimerHandler;
		battleView.ResourcesUpdate += ResourcesUpdateHandler;
		battleView.StreamingReplayPaused += StreamingReplayPausedHandler;
		battleView.StreamingReplayUnpaused += StreamingReplayUnpausedHandler;
	}

	protected override void UnsubscribeToEvents()
	{
		var battleView = View as BattleMapView;

		if (battleView == null)
		{
			return;
		}

		battleView.BattleEnd -= BattleEndHandler;
		battleView.BattleBegin -= BattleBeginHandler;
		battleView.BattleTimer -= BattleTimerHandler;
		battleView.ResourcesUpdate -= ResourcesUpdateHandler;
		battleView.StreamingReplayPaused -= StreamingReplayPausedHandler;
		battleView.StreamingReplayUnpaused -= StreamingReplayUnpausedHandler;
	}

	/// <summary>
	/// Leaves the replay for the player's base. Only the first call sends the world request; the
	/// replay speed (0 while paused by the user) goes back to 1 first.
	/// </summary>
	public void ReturnHome()
	{
		if (_returnHomeClicked)
		{
			return;
		}

		_returnHomeClicked = true;

		MonoSingleton<App>.Instance.Speed = 1;
		MonoSingleton<App>.Instance.SendNeedWorldRequest(false, false);
		MonoSingleton<App>.Instance.SetBlurScreen(GlobalConstants.LoadingTextStrings.ReturningHome, true, false, false);

		Destroy();
	}

	/// <summary>
	/// Called when a streamed replay got more log: the timer shows the new time left and the
	/// timer and return home button are shown again.
	/// </summary>
	public void CheckTimeAndReturnHomeButton()
	{
		var form = FindForm<FormPlayingReplay>();

		if (form == null)
		{
			return;
		}

		BattleTimerHandler();
		form.ShowTimerAndReturnHomeButton();
	}

	private void BattleTimerHandler()
	{
		var form = FindForm<FormPlayingReplay>();

		if (form == null)
		{
			return;
		}

		var battleView = View as BattleMapView;

		// Times are in milliseconds; the form shows whole seconds.
		if (battleView.BattleBegan)
		{
			form.ShowTime(battleView.TimeLeft / 1000, true, battleView.Retreating());
		}
		else
		{
			form.ShowTime(battleView.TimeLeftBeforeBattleBegins / 1000, false, battleView.Retreating());
		}
	}

	private void ResourcesUpdateHandler()
	{
		var form = FindForm<FormPlayingReplay>();

		if (form == null)
		{
			return;
		}

		var battleView = View as BattleMapView;
		form.AvailableMinerals = battleView.MineralsAvailable;
		form.AvailableUranium = battleView.UraniumAvailable;
		form.AvailableGoldOre = battleView.GoldOreAvailable;
		form.GainedMinerals = battleView.MineralsEarned;
		form.GainedUranium = battleView.UraniumEarned;
		form.GainedGoldOre = battleView.GoldOreEarned;
		form.Stars = battleView.Stars;
		form.DamageDone = battleView.TotalDamage;
		form.UpdateWidgets();
	}

	private void BattleBeginHandler()
	{
		var form = FindForm<FormPlayingReplay>();

		if (form != null)
		{
			form.SetEnableSmoothForCounters(true);
		}

		ResourcesUpdateHandler();
	}

	/// <summary>
	/// The last values are shown, the events are dropped and the buttons stay so the player can
	/// go home.
	/// </summary>
	private void BattleEndHandler()
	{
		ResourcesUpdateHandler();
		BattleTimerHandler();
		UnsubscribeToEvents();

		var form = FindForm<FormPlayingReplay>();

		if (form != null)
		{
			form.ShowOrHideSynchronizingText(false);
			form.ShowButtons();
		}
	}

	private void StreamingReplayPausedHandler()
	{
		var form = FindForm<FormPlayingReplay>();

		if (form != null)
		{
			form.ShowOrHideSynchronizingText(true);
		}
	}

	private void StreamingReplayUnpausedHandler()
	{
		var form = FindForm<FormPlayingReplay>();

		if (form != null)
		{
			form.ShowOrHideSynchronizingText(false);
		}
	}

	/// <summary>
	/// Steps through the speeds 1, 2 and 4; the form refreshes its speed text after this.
	/// </summary>
	private void SpeedHandler()
	{
		var battleView = View as BattleMapView;

		if (battleView.ReplayPausedByUser)
		{
			return;
		}

		int index = System.Array.IndexOf(_speeds, MonoSingleton<App>.Instance.Speed);
		MonoSingleton<App>.Instance.Speed = _speeds[(index + 1) % _speeds.Length];
	}

	private void PauseHandler()
	{
		var battleView = View as BattleMapView;
		battleView.UserReplayPause();

		var form = FindForm<FormPlayingReplay>();

		if (form != null)
		{
			form.Paused = battleView.ReplayPausedByUser;
		}
	}

	/// <summary>
	/// Opens the share dialog for the replay being watched, as the history list does for a listed
	/// attack.
	/// </summary>
	private void ShareHandler()
	{
		LibModel model = ClassSingleton<LibModel>.Instance;

		if (string.IsNullOrEmpty(model.ReplayIdent))
		{
			return;
		}

		bool isAttack = MonoSingleton<UserInfo>.Instance.userName == model.ReplayAttackerName;

		SocialAPI.ShareReplayParams replayParams = new SocialAPI.ShareReplayParams();
		replayParams.attacker_name = model.ReplayAttackerName;
		replayParams.defender_name = model.ReplayDefenderName;
		replayParams.replay_ident = model.ReplayIdent;
		replayParams.opponent_squad = isAttack ? model.ReplayDefenderSquadName : model.ReplayAttackerSquadName;
		replayParams.opponent_squad_badge = isAttack ? model.ReplayDefenderSquadBadge : model.ReplayAttackerSquadBadge;
		replayParams.stars = model.ReplayEarnedStars;
		replayParams.fame_count = isAttack ? model.ReplayAttackerEarnedFame : model.ReplayDefenderEarnedFame;
		replayParams.is_attack = isAttack;
		replayParams.damage_percent = model.ReplayDamagePercent;

		ShareReplayTool tool = new ShareReplayTool(View, replayParams);
		tool.SetupTool();
		AddChildTool(tool);
	}

	/// <summary>
	/// Keeps the current replay time (from the battle start) for the load button.
	/// </summary>
	private void SaveTimeHandler()
	{
		var battleView = View as BattleMapView;

		if (!battleView.BattleBegan)
		{
			return;
		}

		_savedOffset = MonoSingleton<SyncQueue>.Instance.serverTime - battleView.BattleStartedTime;
		UpdateLoadButtonText(FindForm<FormPlayingReplay>());
	}

	/// <summary>
	/// Moves the replay forward to the saved time: server time jumps there and the AI runs the
	/// skipped actions on the next frame. A saved time already passed is ignored.
	/// </summary>
	private void LoadTimeHandler()
	{
		var battleView = View as BattleMapView;

		if (!battleView.BattleBegan || battleView.BattleEnded)
		{
			return;
		}

		long savedTime = battleView.BattleStartedTime + _savedOffset;

		if (savedTime > MonoSingleton<SyncQueue>.Instance.serverTime)
		{
			MonoSingleton<SyncQueue>.Instance.UpdateServerTime(savedTime);
		}
	}

	private void UpdateLoadButtonText(FormPlayingReplay form)
	{
		if (form != null && form.LoadButtonText != null)
		{
			form.SetLoadBtnText(string.Format("{0:0.0}", _savedOffset / 1000f));
		}
	}
}
