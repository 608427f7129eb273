/*
 * Runs the attacker's deployment phase on a battle map view. It attaches handlers to the shared
 * battle forms, keeps those forms in step with battle events, and turns camera taps into deploy
 * requests. Taps, hero-control taps and hero perk requests are only queued when they arrive;
 * nothing is deployed until PerformDeploy drains the queues. Successful deploys lower the
 * remaining counts in _units and _perks. Battle-view events are subscribed in Initialize and
 * dropped when the battle ends, and a delayed job then hands over to a BattleResultTool child. In
 * campaign battles a mission dialog child tool can be attached, which hides the battle buttons
 * until it is removed.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DeployTool : ToolBase
{
	/// <summary>
	/// Makes ReturnHome run at most once, so the world request and the blur screen are not
	/// repeated.
	/// </summary>
	private bool _returnHomeClicked;
	/// <summary>
	/// Set only after a scan action succeeds, so a failed scan can be tried again but a started one
	/// cannot.
	/// </summary>
	private bool _scanClicked;
	/// <summary>
	/// Copy of the model's battle trophies; ResourcesUpdateHandler reads the win and loss fame
	/// values from it.
	/// </summary>
	private Dictionary<string, int> _battleTrophies;
	/// <summary>
	/// When true, InitCampaignDialogs returns without adding a dialog tool.
	/// </summary>
	private bool _campaignDialogsInited;
	/// <summary>
	/// Remaining deploy count per unit class id, built by InitUnits. Keys are sorted ascending,
	/// which SetSelectedUnit relies on to pick a default unit.
	/// </summary>
	private SortedDictionary<int, int> _units;
	/// <summary>
	/// Remaining deploy count per perk class id, also built by InitUnits; Deploy uses this map
	/// instead of _units when the selected class is a perk.
	/// </summary>
	private SortedDictionary<int, int> _perks;
	/// <summary>
	/// Makes YesHandler end the battle only once, however many times the confirmation is accepted.
	/// </summary>
	private bool _yesClicked;
	/// <summary>
	/// Victory value seen on the last resource update. It starts as null, so the first update
	/// always refreshes the end and retreat buttons.
	/// </summary>
	private bool? _lastVictoryFlag;
	/// <summary>
	/// Hero class ids whose perk deploy was requested by clicking an already selected hero;
	/// PerformDeploy drains it.
	/// </summary>
	readonly private Queue<int> _heroPerksDeployQueue = new Queue<int>();
	/// <summary>
	/// World-space hit points from camera taps, waiting for PerformDeploy to turn them into unit or
	/// perk deploys.
	/// </summary>
	readonly private Queue<Vector3> _deployTaps = new Queue<Vector3>();
	/// <summary>
	/// Coroutine job started by BattleEndHandler; Destroy kills it so the result tool is not added
	/// afterwards.
	/// </summary>
	private Job _showResultsJob;

	public DeployTool(MapView view)
		: base(view, true)
	{

	}

	/// <summary>
	/// Pushes the current battle state into the forms (timer, buttons, trophies, resources) and
	/// then tries to attach the campaign dialogs.
	/// </summary>
	public override void SetupTool()
	{
		base.SetupTool();

		// Auto touch stays enabled while this tool is active; Destroy turns it off again.
		if (MonoSingleton<GameCamera>.isInstantinated)
		{
			MonoSingleton<GameCamera>.Instance.dragControl.AutoTouchEnabled = true;
		}

		BattleTimerHandler();
		SetButtons();
		UpdateBattleTrophies();
		ResourcesUpdateHandler();

		// If the view is not initialized yet, this call returns early and ViewInitializedhandler
		// tries again later.
		InitCampaignDialogs();
	}

	private void InitCampaignDialogs()
	{
		// Dialogs are shown only when the tutorial is complete, the view is an initialized non-PVP
		// battle view, and the last scanned mission has a dialog config.
		if (!ClassSingleton<LibModel>.Instance.TutorialCompleted() ||
		    _campaignDialogsInited ||
		    !View.Initialized)
		{
			return;
		}

		var battleMapView = View as BattleMapView;

		if (battleMapView == null ||
		    battleMapView.PVP)
		{
			return;
		}

		var missionConfig = LibProcessor.GetConfigMissionDialogByCode(ClassSingleton<LibProcessor>.Instance.LastScanMission);

		if (missionConfig == null)
		{
			return;
		}

		// An existing MissionDialogsTool child is kept as it is; any other kind of child is
		// replaced by a new dialog tool.
		if (ChildTool == null)
		{
			AddChildTool(GetMissionDialogsTool(missionConfig));
		}
		else if (!(ChildTool is MissionDialogsTool))
		{
			RemoveChildTool();
			AddChildTool(GetMissionDialogsTool(missionConfig));
		}
	}

	public override void AddChildTool(ToolBase nextTool)
	{
		base.AddChildTool(nextTool);

		// A dialog child takes over the screen, so the battle buttons are hidden; OnChildRemoved
		// shows them again.
		if (nextTool is MissionDialogsTool)
		{
			HideBattleButtons();
		}
	}

	protected override void OnChildRemoved()
	{
		base.OnChildRemoved();
		// Recomputes the button states after a child, such as the dialog tool, is removed.
		SetButtons();
	}

	void HideBattleButtons()
	{
		var battleButtonsForm = FindForm<FormBattleButtons>();

		if (battleButtonsForm != null)
		{
			battleButtonsForm.HideButtons();
		}
	}

	/// <summary>
	/// The dialog tool is set up before it is attached as a child.
	/// </summary>
	private MissionDialogsTool GetMissionDialogsTool(Dictionary<string, object> missionConfig)
	{
		var dialogTool = new MissionDialogsTool(View, missionConfig);
		dialogTool.SetupTool();

		return dialogTool;
	}

	/// <summary>
	/// When the model has no trophies, the old _battleTrophies is kept, which is null on the first
	/// call. Missing win or loss keys only produce a warning.
	/// </summary>
	private void UpdateBattleTrophies()
	{
		if (ClassSingleton<LibModel>.Instance.battle_trophies != null)
		{
			_battleTrophies = new Dictionary<string, int>();

			foreach (var s in ClassSingleton<LibModel>.Instance.battle_trophies)
			{
				_battleTrophies.Add(s.Key, s.Value);
			}
		}

		if (_battleTrophies == null ||
			!_battleTrophies.ContainsKey("win_5") ||
			!_battleTrophies.ContainsKey("on_lose_attacker_lose"))
		{
			fxDebug.LogWarning(this, "No battle trophies or battle_trophies doesn't contain win/lose keys!: " +
			(_battleTrophies == null ? null : LogUtils.ToPrettyString(_battleTrophies)));
		}
	}

	private void CloseFormAttackTimerIfNoPVP()
	{
		if (!(View as BattleMapView).PVP)
		{
			CloseForm(FindForm<FormAttackTimer>());
		}
	}

	/// <summary>
	/// Runs a ScanAction with all four flags true only to read back its ScanCost. The form's cost
	/// is updated only when the action produced a value.
	/// </summary>
	private void UpdateScanCost()
	{
		var battleButtonsForm = FindForm<FormBattleButtons>();

		if (battleButtonsForm != null)
		{
			ScanAction sa = new ScanAction(1, null, 1);
			sa.Execute(true, true, true, true);

			if (sa.ScanCost != null)
			{
				battleButtonsForm.ScanCost = sa.ScanCost.Value;
			}

			battleButtonsForm.UpdateWidgets();
		}
	}

	/// <summary>
	/// If nothing is selected (-1), the first key of the sorted _units map is selected, which is
	/// the lowest class id. For example, keys {101, 2005} select 101.
	/// </summary>
	private void SetSelectedUnit()
	{
		var form = FindForm<FormDeployUnits>();

		if (form != null)
		{
			if (form.SelectedUnitClass == -1)
			{
				var firstUnitId = _units.Keys.GetEnumerator();
				firstUnitId.MoveNext();

				var firstUnitClassId = firstUnitId.Current;

				var key = ClassSingleton<LibModel>.Instance.Get("user", "upgrades", firstUnitClassId.ToString ());
				if (key == 0) {
					key = firstUnitClassId + 1;
				}

				// Selection is set before the list is refreshed, so the refreshed widgets show it.
				form.SelectedUnitClass = firstUnitClassId;
			}

			form.RefreshUnitsDataList();
			form.UpdateWidgets();
		}
	}

	/// <summary>
	/// Picks the form by its type name. Each branch takes the shared form instance from
	/// GUIBehaviour, attaches this tool's handlers, adds the form to Forms and, except for the
	/// yes/no box, shows it.
	/// </summary>
	public override void AddForm(string type)
	{
		if (type == typeof(FormDeployUnits).Name)
		{
			var deployUnitsForm = MonoSingleton<GUIBehaviour>.Instance.FindForm<FormDeployUnits>();
			deployUnitsForm.Reset();

			// InitUnits builds new count maps, so it must run before they are handed to the form.
			InitUnits(deployUnitsForm);

			deployUnitsForm.Units = _units;
			deployUnitsForm.Perks = _perks;
			deployUnitsForm.DeployUnitWidgetClicked += DeployUnitItemClickedHandler;
			deployUnitsForm.RequestHeroActualData += RequestHeroActualDataHandler;
			deployUnitsForm.CallbackSelectedItemChanged += SelectedItemChangedHandler;

			deployUnitsForm.ShowTutorialHelpText();
			deployUnitsForm.SetupScroll();

			Forms.Add(deployUnitsForm);
			ShowForm(deployUnitsForm);
			// Falls back to a default selection if InitUnits set none, then refreshes the list.
			SetSelectedUnit();
		}
		else if (type == typeof(FormBattleButtons).Name)
		{
			var battleButtonsForm = MonoSingleton<GUIBehaviour>.Instance.FindForm<FormBattleButtons>();
			battleButtonsForm.OnScanCallback += ScanHandler;
			battleButtonsForm.OnEndBattleCallback += EndButton;

			Forms.Add(battleButtonsForm);
			ShowForm(battleButtonsForm);
			UpdateScanCost();
		}
		else if (type == typeof(FormMessageBoxYesNo).Name)
		{
			var messageBoxYesNoForm = MonoSingleton<GUIBehaviour>.Instance.FindForm<FormMessageBoxYesNo>();
			messageBoxYesNoForm.YesCallback += YesHandler;
			messageBoxYesNoForm.NoCallback += NoHandler;

			// Registered but not shown here; EndButton fills in its text and shows it when needed.
			Forms.Add(messageBoxYesNoForm);
		}
		else if (type == typeof(FormMessages).Name)
		{
			var messagesForm = MonoSingleton<GUIBehaviour>.Instance.FindForm<FormMessages>();

			Forms.Add(messagesForm);
			ShowForm(messagesForm);
		}
		else if (type == typeof(FormResourcesInBattle).Name)
		{
			var resourcesInBattleForm = MonoSingleton<GUIBehaviour>.Instance.FindForm<FormResourcesInBattle>();
			// The damage and loot group stays hidden until the battle begins; SetDamageGroup turns
			// it on.
			resourcesInBattleForm.DamageAndLootGroup.Active = false;
			resourcesInBattleForm.StarsAnimator.ReInit();
			// Counter smoothing starts off and is enabled by BattleBeginHandler.
			resourcesInBattleForm.SetEnableSmoothForCounters(false);

			Forms.Add(resourcesInBattleForm);
			ShowForm(resourcesInBattleForm);
		}
		else if (type == typeof(FormAttackTimer).Name)
		{
			var attackTimerForm = MonoSingleton<GUIBehaviour>.Instance.FindForm<FormAttackTimer>();

			Forms.Add(attackTimerForm);
			ShowForm(attackTimerForm);
			// Outside PVP the timer form is closed right after it is shown, matching
			// BattleTimerHandler, which only updates it in PVP.
			CloseFormAttackTimerIfNoPVP();
		}
		else if (type == typeof(FormWebSettingsButton).Name)
		{
			var formWebSettingsButton = MonoSingleton<GUIBehaviour>.Instance.FindForm<FormWebSettingsButton>();

			Forms.Add(formWebSettingsButton);
			formWebSettingsButton.FullScreenButtonClickedCallback += FullScreenHandler;
			formWebSettingsButton.OnSoundControlButtonClickedCallback += OnSoundControlButtonClickedHandler;
			ShowForm(formWebSettingsButton);
		}
		else if (type == typeof(FormPlayer).Name)
		{
			var formPlayer = MonoSingleton<GUIBehaviour>.Instance.FindForm<FormPlayer>();
			Forms.Add(formPlayer);

			// The level, name and squad come from the visited user's profile.
			var levelInUserProfile = MonoSingleton<UserInfo>.Instance.visitUserLevel;
			int experience = 0;
			int fame = 0;

			// Runs the reads inside the opponent's world, so experience and fame are the
			// opponent's stats.
			ClassSingleton<LibModel>.Instance.ExecuteOnWorld(ClassSingleton<LibModel>.Instance.opponent, () =>
			{
				experience = ClassSingleton<LibModel>.Instance.Get("user", "stats", "exp");
				fame = ClassSingleton<LibModel>.Instance.Get("user", "stats", "fame");
			});

			// The experience bar runs from the previous level's threshold to the current level's;
			// a missing config leaves that bound at 0. For example, level 1 has no level-0 config,
			// so the lower bound is 0.
			var currentLevelConfig = LibProcessor.GetConfigLevelsByCode(levelInUserProfile);
			var previousLevelConfig = LibProcessor.GetConfigLevelsByCode(levelInUserProfile - 1);
			int nextLevelExp = 0;
			int prevLevelExp = 0;

			if (previousLevelConfig != null)
			{
				prevLevelExp = (int)previousLevelConfig["exp"];
			}

			if (currentLevelConfig != null)
			{
				nextLevelExp = (int)currentLevelConfig["exp"];
			}

			string nickname;

			// In campaign battles the name goes through localization and falls back to NoName if
			// the result is empty; in PVP the raw name is used, or NoName if it is null.
			if (!(View as BattleMapView).PVP)
			{
				var localizedNickname = L10N.GetLocalizedL10NInfo(MonoSingleton<UserInfo>.Instance.visitUserName,
				                                                  false);

				nickname = !string.IsNullOrEmpty(localizedNickname) ? localizedNickname : GlobalConstants.QuestsTitles.NoName;
			}
			else
			{
				nickname = MonoSingleton<UserInfo>.Instance.visitUserName ?? GlobalConstants.QuestsTitles.NoName;
			}

			formPlayer.Reset();
			formPlayer.SetupFormValues((View as BattleMapView).PVP ? FormPlayer.Mode.BattlePVP : FormPlayer.Mode.CampaignBattle, 
			                           nextLevelExp,
			                           prevLevelExp,
			                           experience, 
			                           levelInUserProfile, 
			                           fame,
			                           nickname,
			                           MonoSingleton<UserInfo>.Instance.visitSquadBadge,
			                           MonoSingleton<UserInfo>.Instance.visitSquadName,
			                           false);
			formPlayer.UpdateWidgets();
			ShowForm(formPlayer);
		}
	}

	public override void AddAllForms()
	{
		AddForm(typeof(FormDeployUnits).Name);
		AddForm(typeof(FormMessageBoxYesNo).Name);
		AddForm(typeof(FormMessages).Name);
		AddForm(typeof(FormResourcesInBattle).Name);
		AddForm(typeof(FormAttackTimer).Name);
		AddForm(typeof(FormBattleButtons).Name);
		AddForm(typeof(FormPlayer).Name);
	}

	/// <summary>
	/// Only detaches the handlers that AddForm attached with += and turns off counter smoothing.
	/// The forms are shared instances, so without this the handlers would stay attached after this
	/// tool is gone.
	/// </summary>
	public override void RemoveAllForms()
	{
		PureGUI.PureForm form = FindForm<FormDeployUnits>();
		if (form != null)
		{
			((FormDeployUnits)form).DeployUnitWidgetClicked -= DeployUnitItemClickedHandler;
			((FormDeployUnits)form).RequestHeroActualData -= RequestHeroActualDataHandler;
			((FormDeployUnits)form).CallbackSelectedItemChanged -= SelectedItemChangedHandler;
		}

		form = FindForm<FormBattleButtons>();
		if (form != null)
		{
			((FormBattleButtons)form).OnScanCallback -= ScanHandler;
			((FormBattleButtons)form).OnEndBattleCallback -= EndButton;
		}

		form = FindForm<FormMessageBoxYesNo>();
		if (form != null)
		{
			((FormMessageBoxYesNo)form).YesCallback -= YesHandler;
			((FormMessageBoxYesNo)form).NoCallback -= NoHandler;
		}
		
		form = FindForm<FormWebSettingsButton>();

		if (form != null)
		{
			((FormWebSettingsButton)form).FullScreenButtonClickedCallback -= FullScreenHandler;
			((FormWebSettingsButton)form).OnSoundControlButtonClickedCallback -= OnSoundControlButtonClickedHandler;
		}

		SetEnableSmoothForResourcesCounters(false);
	}

	/// <summary>
	/// Returns null when no attacker hero has this class. UseLeftCount is clamped to the range 0 to
	/// UserControls; for example, UserControls 3 with 5 used gives 0.
	/// </summary>
	HeroControlData RequestHeroActualDataHandler(int classId)
	{
		var hero = View.AttackerHeroes.Find(el => el.ClassId == classId) as Hero;

		if (hero == null)
		{
			return null;
		}

		// A hero without a perk config reports perk class 0.
		var perk = LibProcessor.GetConfigHeroPerkByCode(hero.GetHeroPerkCode());

		return new HeroControlData
		{
				HeroClassId = classId,
				HeroPerkClassId = perk == null ? 0 : (int) perk.GetValueOrDefault("class_id", 0),
				IsDeployed = hero.IsDeployed,
			   	HeroPerkUsed = hero.HeroPerkUsed,
				UseControlCount = hero.UserControls,
				UseLeftCount = Mathf.Clamp(hero.UserControls - hero.UserControlsUsed, 0, hero.UserControls)
		};
	}

	/// <summary>
	/// Both raycast hits and auto-touch events go to OnRaycastHit, so both kinds of input take the
	/// same deploy path.
	/// </summary>
	protected override void Initialize()
	{
		SubscribeToOnArrow();

		MonoSingleton<GameCamera>.Instance.raycastControl.OnRaycastHitCallback += OnRaycastHit;
		MonoSingleton<GameCamera>.Instance.raycastControl.OnAutoTouchCallback += OnRaycastHit;
		(View as BattleMapView).BattleEnd += BattleEndHandler;
		(View as BattleMapView).BattleBegin += BattleBeginHandler;
		(View as BattleMapView).BattleTimer += BattleTimerHandler;
		(View as BattleMapView).ResourcesUpdate += ResourcesUpdateHandler;
		(View as BattleMapView).CurrentDeployedUnitsChanged += DeployedUnitsChangedHanlder;
		(View as BattleMapView).PerkCooldownChanged += PerksCooldownChanged;
		(View as BattleMapView).HeroDestroyed += HeroDestroyedHandler;
		View.ViewInitialized += ViewInitializedhandler;
	}

	/// <summary>
	/// BattleEndHandler also calls this, so after the battle ends no taps or battle events reach
	/// this tool. The camera may already be destroyed, hence the checks.
	/// </summary>
	protected override void UnsubscribeToEvents()
	{
		UnsubscribeToOnArrow();

		if (MonoSingleton<GameCamera>.isInstantinated)
		{
			MonoSingleton<GameCamera>.Instance.raycastControl.OnRaycastHitCallback -= OnRaycastHit;
		}

		if (MonoSingleton<GameCamera>.isInstantinated)
		{
			MonoSingleton<GameCamera>.Instance.raycastControl.OnAutoTouchCallback -= OnRaycastHit;
		}

		(View as BattleMapView).BattleEnd -= BattleEndHandler;
		(View as BattleMapView).BattleBegin -= BattleBeginHandler;
		(View as BattleMapView).BattleTimer -= BattleTimerHandler;
		(View as BattleMapView).ResourcesUpdate -= ResourcesUpdateHandler;
		(View as BattleMapView).CurrentDeployedUnitsChanged -= DeployedUnitsChangedHanlder;
		(View as BattleMapView).PerkCooldownChanged -= PerksCooldownChanged;
		(View as BattleMapView).HeroDestroyed -= HeroDestroyedHandler;
		View.ViewInitialized -= ViewInitializedhandler;
	}

	private void ViewInitializedhandler()
	{
		InitCampaignDialogs();
	}

	/// <summary>
	/// Lowers the remaining count for the destroyed hero's class without going below zero, then has
	/// the form lock that hero's perk.
	/// </summary>
	private void HeroDestroyedHandler(MapObject obj)
	{
		var deployUnitsForm = FindForm<FormDeployUnits>();

		if (deployUnitsForm == null)
		{
			return;
		}

		if (_units[obj.ClassId] > 0)
		{
			_units[obj.ClassId]--;
		}

		deployUnitsForm.LockHeroPerkIfDied(obj.ClassId);
	}

	/// <summary>
	/// Only queues the currently selected class; the deploy itself happens in PerformDeploy.
	/// </summary>
	private void DeployHeroPerk()
	{
		var deployUnitsForm = FindForm<FormDeployUnits>();

		if (deployUnitsForm == null)
		{
			return;
		}

		_heroPerksDeployQueue.Enqueue(deployUnitsForm.SelectedUnitClass);
	}

	/// <summary>
	/// A perk deploy passes position (0, 0) instead of a tap position. On failure the denied sound
	/// plays and a message is shown.
	/// </summary>
	private void DeployHeroPerk(int selectedUnitClass)
	{
		// trying to deploy
		if ((View as BattleMapView).DeployUnit(selectedUnitClass, new Int2(0, 0), false, -1))
		{
			if (_units.ContainsKey(selectedUnitClass) && _units[selectedUnitClass] > 0)// enough units
			{
				// A hero's count is lowered only once its perk is used and it has no user controls
				// left; other units always lose one.
				if (NotHeroOrUsedPerk(selectedUnitClass))
				{
					_units[selectedUnitClass]--;
				}
				DeployUnitOfType(selectedUnitClass, false);
			}
		}
		else
		{
			ShowMessageIfCantDeploy();
		}
	}

	private void FullScreenHandler()
	{
		MonoSingleton<FullScreenManager>.Instance.ToggleFullscreen();
	}

	/// <summary>
	/// Heroes are added first with a count of 1, and the first hero becomes the selection. Each
	/// group in View.Units then adds its first element's class with the group size, unless that
	/// class is already there. For example, a group of 12 units of class 7 gives _units[7] = 12.
	/// </summary>
	void InitUnits(FormDeployUnits form)
	{
		_units = new SortedDictionary<int, int>();

		for (var i = 0; i < View.AttackerHeroes.Count; i++)
		{
			if (i == 0)
			{
				form.SelectedUnitClass = View.AttackerHeroes[i].ClassId;
			}

			_units.Add(View.AttackerHeroes[i].ClassId, 1);
		}

		foreach (var unitKey in View.Units.Keys)
		{
			// Every group must be non-empty, because its first element supplies the class id.
			var unitId = View.Units[unitKey][0].ClassId;

			if (!_units.ContainsKey(unitId))
			{
				_units.Add(unitId, View.Units[unitKey].Count);
			}
		}

		_perks = new SortedDictionary<int, int>();
		var battleView = View as BattleMapView;
		
		foreach (var p in battleView.AvailablePerks)
		{
			// Perk ids arrive as strings. A non-numeric id makes int.Parse throw, and a repeated
			// id makes Add throw.
			var intValue = int.Parse(p);
			_perks.Add(intValue, PerksDeployHelper.get_available_for_deploy(intValue));
		}

		if (View.CanDeploySquad())
		{
			// Adds one entry with count 1 when the view allows a squad deploy; Add throws if this
			// key is already present.
			_units.Add(45200, 1);
		}
	}

	private void OnSoundControlButtonClickedHandler(bool soundOn)
	{
		WebSoundController.SoundOn = soundOn;
	}

	private void PerksCooldownChanged(bool cooldownIsActive)
	{
		var form = FindForm<FormDeployUnits>();

		if (form != null)
		{
			form.UpdatePerksCooldown(cooldownIsActive);
		}
	}

	private void DeployedUnitsChangedHanlder()
	{
		var form = FindForm<FormDeployUnits>();

		if (form != null)
		{
			var battleView = (View as BattleMapView);
			// Shows how many units are deployed against the view's online limit.
			form.UpdateOnlineUnitsLimit(battleView.CurrentDeployedUnits, battleView.OnlineUnitsLimit);
		}
	}

	private void NoHandler()
	{
		CloseMessageBoxForm();
	}

	private void YesHandler(object param)
	{
		// The box is closed before the guard, so a repeated Yes still dismisses it.
		CloseMessageBoxForm();

		if (_yesClicked)
		{
			return;
		}

		_yesClicked = true;

		(View as BattleMapView).EndBattleImmediately();

		var form = FindForm<FormBattleButtons>();

		if (form != null)
		{
			form.HideButtons();
		}
	}

	private void CloseMessageBoxForm()
	{
		var form = FindForm<FormMessageBoxYesNo>();

		CloseForm(form);
	}

	/// <summary>
	/// Copies the view's resource, star, damage and crystal values into the resources form, and
	/// keeps an open confirmation box up to date.
	/// </summary>
	private void ResourcesUpdateHandler()
	{
		var battleView = View as BattleMapView;
		var form = FindForm<FormResourcesInBattle>();


		if (form != null)
		{
			form.MineralsLeft = battleView.MineralsAvailable;
			form.UraniumLeft = battleView.UraniumAvailable;
			form.GoldOreLeft = battleView.GoldOreAvailable;
			form.MineralsEarned = battleView.MineralsEarned;
			form.UraniumEarned = battleView.UraniumEarned;
			form.GoldOreEarned = battleView.GoldOreEarned;
			form.Stars = battleView.Stars;

			// The button refresh runs only on the first update or when Victory changes. Any open
			// confirmation box is closed then, because EndButton chose its text from the old
			// Victory value.
			if (!_lastVictoryFlag.HasValue || (_lastVictoryFlag.HasValue && _lastVictoryFlag != battleView.Victory))
			{
				CloseMessageBoxForm();
				UpdateEndBattleButtonAndResourcesWidgets();
				_lastVictoryFlag = battleView.Victory;
			}

			form.DamageDone = battleView.TotalDamage;
			form.PVP = battleView.PVP;
			form.Crystal = battleView.Crystal;
			form.HasLootBuff = battleView.LootBuff != 0;
			form.HasCrystalBuff = battleView.HasCrystalBuff;
			// In PVP the view's drop chance is shown; in campaign it is 100 if the battle has a
			// crystal and 0 otherwise.
			form.CrystalChance = battleView.PVP 
				? battleView.DropChance
				: battleView.Crystal != CrystalType.none ? 100 : 0;

			var fame = 0;
			var lossFame = 0;

			if (_battleTrophies != null)
			{
				fame = _battleTrophies["win_5"];
				// The loss value is negated for display, so a trophy value of -3 shows as 3.
				lossFame = -_battleTrophies["on_lose_attacker_lose"];
			}

			form.Fame = fame;
			form.FameLoss = lossFame;

			form.UpdateWidgets();
		}

		// While a won battle's confirmation box is open, its earned amounts follow the live
		// totals.
		if (battleView.Victory)
		{
			var messageBoxYesNoForm = FindForm<FormMessageBoxYesNo>();

			if (messageBoxYesNoForm != null && messageBoxYesNoForm.Widget.Active)
			{
				messageBoxYesNoForm.Minerals = battleView.MineralsEarned;
				messageBoxYesNoForm.Uraniums = battleView.UraniumEarned;
				messageBoxYesNoForm.GoldOre = battleView.GoldOreEarned;
				messageBoxYesNoForm.UpdateWidgets();
			}
		}
	}

	void ReturnHome()
	{
		if (_returnHomeClicked)
		{
			return;
		}

		_returnHomeClicked = true;

		// Asks for the home world and shows the "returning home" blur before this tool is
		// destroyed.
		MonoSingleton<App>.Instance.SendNeedWorldRequest(false, false);
		MonoSingleton<App>.Instance.SetBlurScreen(GlobalConstants.LoadingTextStrings.ReturningHome, true, false, false);

		Destroy();
	}

	void BattleBeginHandler()
	{
		SetButtons();
		SetDamageGroup();
		// Counters animate smoothly only once the battle is running.
		SetEnableSmoothForResourcesCounters(true);
	}

	void SetEnableSmoothForResourcesCounters(bool value)
	{
		var resourcesInBattleForm = FindForm<FormResourcesInBattle>();

		if (resourcesInBattleForm != null)
		{
			resourcesInBattleForm.SetEnableSmoothForCounters(value);
		}
	}

	/// <summary>
	/// Before the battle begins, the button goes straight home without asking. After that it opens
	/// the yes/no box: retreat text with zero earnings if not yet victorious, or end-battle text
	/// with the earned amounts if victorious.
	/// </summary>
	void EndButton()
	{
		var battleView = View as BattleMapView;

		if (battleView.BattleBegan)
		{
			var messageBoxYesNoForm = FindForm<FormMessageBoxYesNo>();

			if (!battleView.Victory)
			{
				messageBoxYesNoForm.SetMessageWithMineralsUraniumResourcesData(GlobalConstants.FormBattleButtonsConstants.RetreatText,
				                                                               GlobalConstants.DialogStrings.RetreatBattleQuestion,
				                                                               null,
				                                                               GlobalConstants.DialogStrings.YouWillEarn,
				                                                               0,
				                                                               0,
				                                                               0,
				                                                               battleView.PVP, false);
			}
			else
			{
				messageBoxYesNoForm.SetMessageWithMineralsUraniumResourcesData(GlobalConstants.DialogStrings.EndBattleTitle,
				                                                               GlobalConstants.DialogStrings.EndBattleQuestion,
				                                                               null,
				                                                               GlobalConstants.DialogStrings.YouWillEarn,
				                                                               battleView.UraniumEarned,
				                                                               battleView.MineralsEarned,
				                                                               battleView.GoldOreEarned,
				                                                               battleView.PVP,
				                                                               battleView.LootBuff != 0);
			}

			ShowForm(messageBoxYesNoForm);
		}
		else
		{
			MonoSingleton<StatUtils>.Instance.scanReturnHome();
			ReturnHome();
		}
	}

	/// <summary>
	/// Ignored after a scan has started or once the battle has begun.
	/// </summary>
	void ScanHandler()
	{
		if (_scanClicked)
		{
			return;
		}

		var form = View as BattleMapView;

		if (form.BattleBegan)
		{
			return;
		}

		var action = new ScanAction(1, null, 1);

		if (ExecuteAction(action, true))
		{
			_scanClicked = true;
			MonoSingleton<StatUtils>.Instance.scanNext();
			MonoSingleton<StatUtils>.Instance.scanStarted();
			MonoSingleton<App>.Instance.SetBlurScreen(GlobalConstants.LoadingTextStrings.Scanning, true, true, false);
		}
	}

	/// <summary>
	/// Only PVP battles show a timer. Before the battle it counts the time until the battle begins,
	/// and during the battle the time left; both are divided by 1000 before display.
	/// </summary>
	void BattleTimerHandler()
	{
		if (!(View as BattleMapView).PVP)
		{
			return;
		}

		var attackTimerForm = FindForm<FormAttackTimer>();

		if (attackTimerForm != null)
		{
			var battleView = View as BattleMapView;

			if (battleView.BattleBegan) 
			{
				attackTimerForm.ShowTime(battleView.TimeLeft / 1000, true, battleView.Retreating());
			}
			else
			{
				attackTimerForm.ShowTime(battleView.TimeLeftBeforeBattleBegins / 1000, false, battleView.Retreating());
			}
		}
	}

	/// <summary>
	/// Scan is enabled only before the battle starts, in PVP, and when RevengeDay is 0; in every
	/// other state it is disabled.
	/// </summary>
	void SetButtons()
	{
		var battleView = View as BattleMapView;
		var battleButtonsForm = FindForm<FormBattleButtons>();

		if (battleButtonsForm != null)
		{
			UpdateEndBattleButtonAndResourcesWidgets();

			if (!battleView.BattleBegan && !battleView.BattleEnded)
			{
				battleButtonsForm.SetButtonState(battleButtonsForm.ScanButton, battleView.PVP && 
				                                 ClassSingleton<LibModel>.Instance.RevengeDay == 0);
			}
			else if (battleView.BattleBegan && !battleView.BattleEnded)
			{
				battleButtonsForm.SetButtonState(battleButtonsForm.ScanButton, false);
			}
			else if (battleView.BattleEnded)
			{
				battleButtonsForm.SetButtonState(battleButtonsForm.ScanButton, false);
			}
		}
	}

	/// <summary>
	/// Before the battle only Retreat is enabled. During the battle End is enabled once at least
	/// one star is earned, otherwise Retreat (for example, Stars 0 shows Retreat). After the battle
	/// both are disabled.
	/// </summary>
	void UpdateEndBattleButtonAndResourcesWidgets()
	{
		var battleView = View as BattleMapView;
		var battleButtonsForm = FindForm<FormBattleButtons>();
		
		if (battleButtonsForm != null)
		{
			if (!battleView.BattleBegan && !battleView.BattleEnded)
			{
				battleButtonsForm.SetButtonState(battleButtonsForm.EndBattleButton, false);
				battleButtonsForm.SetButtonState(battleButtonsForm.RetreatButton, true);
			}
			else if (battleView.BattleBegan && !battleView.BattleEnded)
			{
				battleButtonsForm.SetButtonState(battleButtonsForm.EndBattleButton, battleView.Stars > 0);
				battleButtonsForm.SetButtonState(battleButtonsForm.RetreatButton, battleView.Stars <= 0);
			}
			else if (battleView.BattleEnded)
			{
				battleButtonsForm.SetButtonState(battleButtonsForm.EndBattleButton, false);
				battleButtonsForm.SetButtonState(battleButtonsForm.RetreatButton, false);
			}
		}
	}

	/// <summary>
	/// Shows the damage group and current damage only while the battle is running.
	/// </summary>
	void SetDamageGroup()
	{
		var battleView = View as BattleMapView;
		var resourcesInBattleForm = FindForm<FormResourcesInBattle>();

		if (resourcesInBattleForm != null)
		{
			if (battleView.BattleBegan && !battleView.BattleEnded)
			{
				resourcesInBattleForm.DamageAndLootGroup.Active = true;
				resourcesInBattleForm.DamageDone = (View as BattleMapView).TotalDamage;
				resourcesInBattleForm.UpdateWidgets();
			}
		}
	}

	void BattleEndHandler()
	{
		// The final resource update comes before unsubscribing, because ResourcesUpdate events
		// stop arriving afterwards.
		ResourcesUpdateHandler();
		ResetCooldownInForm();
		UnsubscribeToEvents();

		SetButtons();

		_showResultsJob = new Job(ShowResults());
	}

	private void ResetCooldownInForm()
	{
		var deployForm = FindForm<FormDeployUnits>();

		if (deployForm != null)
		{
			deployForm.ResetCooldownFlag();
		}
	}

	/// <summary>
	/// Waits using real time, so the delay does not depend on Time.timeScale; for example, a delay
	/// of 2000 gives 2 seconds. It then hides the damage group, closes the forms, keeps only the
	/// messages form, and attaches the result tool.
	/// </summary>
	IEnumerator ShowResults()
	{
		var startedAt = Time.realtimeSinceStartup;
		var delay = BattleMapView.DelayBeforeFormWithResultsAppeared / 1000f;

		while (Time.realtimeSinceStartup < delay + startedAt)
		{
			yield return null;
		}

		var form = FindForm<FormResourcesInBattle>();

		if (form != null)
		{
			form.DamageAndLootGroup.Active = false;
		}

		CloseForms();
		ShowForm(FindForm<FormMessages>());

		var battleResultTool = new BattleResultTool(View);
		battleResultTool.SetupTool();

		AddChildTool(battleResultTool);
	}

	/// <summary>
	/// Applies the queued input in a fixed order: the pending hero-control tap first, then hero
	/// perks, then deploy taps.
	/// </summary>
	public void PerformDeploy()
	{
		if (_heroControlTap != null)
		{
			DeployHeroControlTap();
		}

		while (_heroPerksDeployQueue.Count > 0)
		{
			DeployHeroPerk(_heroPerksDeployQueue.Dequeue ());
		}

		if (_deployTaps.Count == 0)
		{
			return;
		}

		while(_deployTaps.Count > 0)
		{
			Deploy(_deployTaps.Dequeue ());
		}
	}

	/// <summary>
	/// Only one hero-control tap is kept; a newer tap overwrites the pending one.
	/// </summary>
	private class HeroControlTap
	{
		public Vector3 Hit;
		public int HeroClass;
	}

	HeroControlTap _heroControlTap;

	/// <summary>
	/// Sends the pending tap to the view and shows a localized message for each failure result.
	/// Unknown results are reported as Fail. The tap is cleared in every case, even when the view
	/// is not a battle view.
	/// </summary>
	private void DeployHeroControlTap()
	{
		if (_heroControlTap == null)
		{
			return;
		}

		var bmv = View as BattleMapView;

		if (bmv != null)
		{
			var result = bmv.DeployHeroControlByClass(_heroControlTap.Hit, _heroControlTap.HeroClass);

			switch (result)
			{
				case DeployHeroControlResult.Success:
					// On success only the hero's widget is refreshed, so it shows the changed
					// control count.
					RefreshItemByClassId(_heroControlTap.HeroClass);
					break;
				case DeployHeroControlResult.NoObjectsAtPosition:
					ShowMessage(L10N.GetLocalizedEnumDeployHeroControlResult(DeployHeroControlResult.NoObjectsAtPosition),
								MessageDetailsType.Normal);
					break;
				case DeployHeroControlResult.HeroIsBusy:
					ShowMessage(L10N.GetLocalizedEnumDeployHeroControlResult(DeployHeroControlResult.HeroIsBusy),
								MessageDetailsType.Normal);
					break;
				case DeployHeroControlResult.HeroAlreadyAttackingThisTarget:
					ShowMessage(L10N.GetLocalizedEnumDeployHeroControlResult(DeployHeroControlResult.HeroAlreadyAttackingThisTarget),
								MessageDetailsType.Normal);
					break;
				case DeployHeroControlResult.NoMoreControls:
					ShowMessage(L10N.GetLocalizedEnumDeployHeroControlResult(DeployHeroControlResult.NoMoreControls),
								MessageDetailsType.Normal);
					break;
				case DeployHeroControlResult.Fail:
				default:
					ShowMessage(L10N.GetLocalizedEnumDeployHeroControlResult(DeployHeroControlResult.Fail),
					    		MessageDetailsType.Normal);
					break;
			}
		}

		_heroControlTap = null;
	}

	/// <summary>
	/// Checks, in order: active tool, deploy form, selection, energy and cooldown for non-hero
	/// perks, remaining count for non-heroes, and finally whether the view accepts the deploy.
	/// </summary>
	private void Deploy(Vector3 hit)
	{
		// The grid position is built from the hit's x and z; height is not used.
		var tapPosition = new Int2(hit.x, hit.z, true);

		if (View.ActiveTool == null)
		{
			return;
		}

		var form = FindForm<FormDeployUnits>();

		if (form == null)
		{
			return;
		}

		var selectedUnitClass = form.SelectedUnitClass;

		// no unit selected
		if (selectedUnitClass == -1)
		{
			ShowMessage(GlobalConstants.ObjectsManipulationStrings.SelectUnitToDeploy, MessageDetailsType.Normal);
			return;
		}

		var isHero = GlobalConstants.HeroesClassIds.IdsList.Contains(selectedUnitClass);
		var isPerk = _perks.ContainsKey(selectedUnitClass);
		// Perks are counted in _perks and everything else in _units, so the later checks and the
		// decrement use the right map.
		var container = isPerk ? _perks : _units;

		if (isPerk && !isHero)
		{
			if (MonoSingleton<UserInfo>.Instance.energy < PerksDeployHelper.get_energy_for_deploy_perk(selectedUnitClass))
			{
				ShowMessage(GlobalConstants.ObjectsManipulationStrings.NotEnoughEnergy, MessageDetailsType.Normal);
				return;
			}

			if ((View as BattleMapView).PerkCooldownActive)
			{
				ShowMessage(GlobalConstants.ObjectsManipulationStrings.PerkCooldownActive, MessageDetailsType.Normal);
				return;
			}
		}

		// not enough units/perks of this type
		if (!isHero && (!container.ContainsKey(selectedUnitClass) || container[selectedUnitClass] == 0))
		{
			// Tells the player whether everything is used up or only this type.
			if (NoMoreUnits())
			{
				ShowMessage(GlobalConstants.ObjectsManipulationStrings.NoMoreUnits, MessageDetailsType.Normal);
			}
			else
			{
				ShowMessage(GlobalConstants.ObjectsManipulationStrings.NoMoreUnitsOfType, MessageDetailsType.Normal);
			}

			return;
		}

		// trying to deploy
		if ((View as BattleMapView).DeployUnit(selectedUnitClass, tapPosition, false, -1))
		{
			// The count is lowered only while it is still positive, so counts never drop below
			// zero.
			if (container.ContainsKey(selectedUnitClass) && container[selectedUnitClass] > 0)// enough units
			{
				if (NotHeroOrUsedPerk(selectedUnitClass))
				{
					container[selectedUnitClass]--;
				}

				DeployUnitOfType(selectedUnitClass, isPerk);
			}
		}
		else
		{
			ShowMessageIfCantDeploy();
		}
	}

	/// <summary>
	/// Set by BlockGUI; while it is true, taps are ignored.
	/// </summary>
	bool _guiBlocked;
	/// <summary>
	/// True while the selected item is a hero with user controls left; it decides whether a tap
	/// steers that hero or deploys.
	/// </summary>
	private bool _heroControlActive;

	/// <summary>
	/// Only decides where a tap goes, nothing is deployed here. A deployed hero that has an unused
	/// perk and no user control available asks the player to pick its ability. A deployed selected
	/// hero in hero-control mode, with hero_control equal to 1, gets a hero-control tap; any other
	/// tap is queued for deploy.
	/// </summary>
	private void OnRaycastHit(Vector3 hit)
	{
		if (!CameraCallbacksCheck() || _guiBlocked)
		{
			return;
		}

		var deployForm = FindForm<FormDeployUnits>();

		if (deployForm == null)
		{
			return;
		}

		var selectedUnitClass = deployForm.SelectedUnitClass;

		var selectedObject = View.AttackerHeroes.Find(h => h.ClassId == selectedUnitClass) as Hero;

		var noSelectedObject = selectedObject == null;

		var selectedObjectHasUnusedPerk = !noSelectedObject && selectedObject.GetHeroPerkCode() > 0 &&
				!selectedObject.UsedPerk() && !selectedObject.CanPerformUserControl();

		if (!noSelectedObject && selectedObject.IsDeployed && selectedObjectHasUnusedPerk)
		{
			ShowMessage(GlobalConstants.ObjectsManipulationStrings.SelectHeroAbility, MessageDetailsType.Normal);

			return;
		}

		if (_heroControlActive && ConfigConstants.hero_control == 1 &&
		    View.AttackerHeroes.Find(h => h.ClassId == selectedUnitClass && ((Unit) h).IsDeployed) != null)
		{
			_heroControlTap = new HeroControlTap{Hit = hit, HeroClass = selectedUnitClass};
		}

		else
		{
			_deployTaps.Enqueue (hit);
		}
	}

	/// <summary>
	/// True when every hero is deployed with its perk used and the deployed total has reached the
	/// total available at the start. For example, all heroes spent and 30 of 30 units deployed
	/// gives true. A non-battle view also gives true.
	/// </summary>
	private bool NoMoreUnits()
	{
		var bmv = View as BattleMapView;

		if (bmv == null)
		{
			return true;
		}

		var unlimitedHeroArrowCount = bmv.AttackerHeroes.Find(hero => !((Hero) hero).IsDeployed ||
				!((Hero) hero).HeroPerkUsed) != null;

		return !unlimitedHeroArrowCount && !(bmv.GetTotalDeployedUnits() < bmv.GettotalAvailableUnitsAtStart());
	}

	private void ShowMessageIfCantDeploy()
	{
		MapView.PlaySound2D(string.Format("{0}.{1}", "units", "placed_denied"));

		// The limit message is shown when deployed units have reached the online limit; otherwise
		// the place itself is rejected.
		if ((View as BattleMapView).CurrentDeployedUnits >= (View as BattleMapView).OnlineUnitsLimit)
		{
			ShowMessage(GlobalConstants.ObjectsManipulationStrings.MaxDeployedUnitsLimit, MessageDetailsType.Normal);
		}
		else
		{
			ShowMessage(GlobalConstants.ObjectsManipulationStrings.CanNotDeployHere, MessageDetailsType.Normal);
		}
	}

	/// <summary>
	/// True for any class that is not an attacker hero. For a hero it is true only once its perk is
	/// used and no user control can be performed; &amp;&amp; binds tighter than ||.
	/// </summary>
	private bool NotHeroOrUsedPerk(int selectedUnitClass)
	{
		var bmv = View as BattleMapView;

		if (bmv == null)
		{
			return true;
		}

		var hero = bmv.AttackerHeroes.Find(h => h.ClassId == selectedUnitClass) as Hero;

		return hero == null || hero.UsedPerk() && !hero.CanPerformUserControl();
	}

	/// <summary>
	/// Tells the deploy form that a unit or perk was placed and hides the tutorial hint.
	/// </summary>
	public void DeployUnitOfType (int unitType, bool perkToDeploy)
	{
		var deployForm = FindForm<FormDeployUnits>();

		if (deployForm != null)
		{
			deployForm.DeployUnit(perkToDeploy);
			deployForm.HideTutorialHelpText();
		}
	}

	/// <summary>
	/// Returns early while already destroying. Otherwise it clears messages, kills the result job
	/// so it cannot attach a child afterwards, and turns off the auto touch enabled in SetupTool.
	/// </summary>
	public override void Destroy(bool stopAllJobs = false)
	{
		if (_isDestroying)
		{
			return;
		}

		if (MonoSingleton<SocialConnectionHelper>.isInstantinated)
		{
			MonoSingleton<SocialConnectionHelper>.Instance.Reset();
		}

		ClearAllMessagesSelf();

		JobHelper.kill_job(_showResultsJob);

		if (MonoSingleton<GameCamera>.isInstantinated)
		{
			MonoSingleton<GameCamera>.Instance.dragControl.AutoTouchEnabled = false;
		}

		base.Destroy();
	}

	/// <summary>
	/// Stops tap handling, closes the deploy form, and disables the End Battle button.
	/// </summary>
	internal void BlockGUI()
	{
		_guiBlocked = true;
		CloseForm(FindForm<FormDeployUnits>());

		var form = FindForm<FormBattleButtons>();

		if (form != null)
		{
			form.SetButtonState(form.EndBattleButton, false);
		}
	}

	private void DeployUnitItemClickedHandler(DeployUnitWidget item, DeployWidgetState stateBeforeClick, DeployWidgetState stateAfterClick)
	{
		if (item == null)
		{
			return;
		}

		var data = item.ScrollItemData as DeployUnitsInfo;

		if (data == null)
		{
			return;
		}

		// A perk deploy is queued only when a deployed hero with a deployable perk is clicked
		// while it is already selected, that is, on a second click of the selected item.
		if (data.Hero && 
		    data.HeroCurrentState == DeployUnitsInfo.HeroState.HeroDeployed && 
		    data.HeroHasAndCanPerkToDeploy() && 
			stateBeforeClick == DeployWidgetState.Selected && 
			stateAfterClick == DeployWidgetState.Selected)
		{
			DeployHeroPerk();
		}
	}

	private void SelectedItemChangedHandler(DeployUnitWidget item)
	{
		// Reset first, so a cleared selection or a non-hero item leaves hero-control mode.
		_heroControlActive = false;

		if (item == null)
		{
			return;
		}

		var data = item.ScrollItemData as DeployUnitsInfo;

		if (data == null)
		{
			return;
		}

		if (data.Hero && data.UseLeftCount > 0)
		{
			_heroControlActive = true;
		}
	}

	public void RefreshItemByClassId(int classId)
	{
		var deployUnitsForm = FindForm<FormDeployUnits>();

		if (deployUnitsForm != null)
		{
			deployUnitsForm.RefreshItemByClassId(classId);
		}
	}
}
