/*
 * Runs the attack history and scan window: it attaches handlers to a history form and two message
 * boxes, loads the defence list or the attacks-by-us list from the shared model, and starts scans,
 * revenge scans, replays, visits and child tools. Loading is asynchronous: a load action is fired
 * only while the model's state is EMPTY, and a polling job waits for LOADED before filling the
 * form. Click flags stop repeated presses. InitAttacks does nothing until SetupTool has set
 * _initialized, so forms added earlier get their lists only once setup runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;

public class ScanAndHistoryTool : ToolBase
{
	/// <summary>
	/// Click guards: once set, the matching handler ignores further clicks. The visit, replay and
	/// close flags are not cleared here because those handlers destroy the tool; scan and revenge
	/// are cleared by ResetFlags.
	/// </summary>
	private bool _visitClicked;
	private bool _replayClicked;
	private bool _revengeClicked;
	private bool _scanClicked;

	private bool _closeLastAttacksClicked;
	private bool _shareReplayClicked;

	/// <summary>
	/// Polling jobs for the two lists. Both are killed before either is restarted, so only one list
	/// can be waiting to write into the form.
	/// </summary>
	private Job _checkAttacksLoadedJob;
	private Job _checkAttacksByUsLoadedJob;

	private bool _openDefenceSheet;
	private bool _initialized;

	/// <summary>
	/// OnChildRemoved reads this flag; when it is set, the history form is not shown again after a
	/// child tool goes away.
	/// </summary>
	public bool CloseClicked;

	/// <summary>
	/// Holds the scan between the first attempt and the shield confirmation, so OnApproveScan can
	/// rerun the same action.
	/// </summary>
	private ScanAction _action;
	private bool _approveScanClicked;

	/// <summary>
	/// The three form types this tool drives; AddAllForms adds them in this order.
	/// </summary>
	public static Type[] ToolForms = new Type[]
	{
		typeof(FormScanAndHistory),
		typeof(FormMessageBoxYesNo),
		typeof(FormMessageBox)
	};

	public ScanAndHistoryTool(MapView view, bool openDefenceSheet = false) :
		base(view, true)
	{
		_openDefenceSheet = openDefenceSheet;
	}

	public override void CheckMarker()
	{
		// когда подчинённый инструмент снесён, его не нужно восстанавливать, так как мы закрыли всё окно атак
		if (_isDestroying)
		{
			return;
		}
		// Highlighting runs only after the tutorial; if no widget gets highlighted, the view's
		// highlight class and action are reset.
		if (ClassSingleton<LibModel>.get.TutorialCompleted())
		{
			if (!HighlightWidgets())
			{
				View.ResetHighlightClassAndAction();
			}
		}
	}

	public override void Destroy(bool stopAllJobs = false)
	{
		View.ResetHighglightFormsAndWidgets();

		base.Destroy(stopAllJobs);
	}

	/// <summary>
	/// The defence tab is chosen before _initialized is set and InitAttacks runs, so InitAttacks
	/// picks the loader from the already switched mode.
	/// </summary>
	public override void SetupTool()
	{
		base.SetupTool();

		if (_openDefenceSheet)
		{
			SetDefenceSheet();
		}

		_initialized = true;

		InitAttacks();
	}

	private void InitAttacks()
	{
		// Нужно, чтобы не вызывалась инициализация в конструкторе еще до SetupTool-а, иначе в AddForm выскакивает NullException.
		if (!_initialized)
		{
			return;
		}

		// Defence mode loads incoming attacks; any other mode loads the attacks-by-us list.
		var form = FindForm<FormScanAndHistory>();
		if (form != null)
		{
			if (form.HistoryMode == FormScanAndHistory.AttackHistoryMode.Defence)
			{
				InitDefenceAttacksWithLoading();
			}
			else
			{
				InitAttacksByUsWithLoading();
			}
		}
	}

	private void SetDefenceSheet()
	{
		var form = FindForm<FormScanAndHistory>();
		if (form != null && form.HistoryMode != FormScanAndHistory.AttackHistoryMode.Defence)
		{
			form.HistoryMode = FormScanAndHistory.AttackHistoryMode.Defence;
		}
	}

	private void InitDefenceAttacks()
	{
		var form = FindForm<FormScanAndHistory>();
		// The list is written only if it exists and the form still shows the Defence tab, so a job
		// that finishes after a tab switch leaves the other list alone.
		if (form != null && ClassSingleton<LibModel>.get.Attacks != null && form.HistoryMode == FormScanAndHistory.AttackHistoryMode.Defence)
		{
			form.SetAttacks(ClassSingleton<LibModel>.get.Attacks);
			form.RefreshScroll();
		}
	}

	private void InitAttacksByUs()
	{
		var form = FindForm<FormScanAndHistory>();
		if (form != null && ClassSingleton<LibModel>.get.AttacksByUs != null && form.HistoryMode == FormScanAndHistory.AttackHistoryMode.Attack)
		{
			// Same checks as InitDefenceAttacks, for the Attack tab; the extra true is passed only
			// for the by-us list.
			form.SetAttacks(ClassSingleton<LibModel>.get.AttacksByUs, true);
			form.RefreshScroll();
		}
	}

	private void InitDefenceAttacksWithLoading()
	{
		KillDefenceAttacksLoadingJob();
		KillAttacksByUsLoadingJob();

		// A request is sent only from EMPTY. Marking LOADING first means a second open during the
		// request skips straight to waiting, while the form shows an empty list and a loading
		// message.
		if (ClassSingleton<LibModel>.get.AttacksLoadingState == LoadingStateEnum.EMPTY)
		{
			fxLog.Debug(this, "Last attacks was not loaded. Loading");

			ClassSingleton<LibModel>.get.AttacksLoadingState = LoadingStateEnum.LOADING;

			LoadReplaysAction action = new LoadReplaysAction(false);
			action.Execute(false);

			// message
			var form = FindForm<FormScanAndHistory>();
			if (form != null)
			{
				form.SetAttacks(new SyncData.Attack[0]);
				form.SetLoadingMessage();
				form.UpdateWidgets();
			}
		}

		// The job starts in every case; if the state is already LOADED, the loop is skipped and
		// the form fills on the job's first step.
		_checkAttacksLoadedJob = new Job(waitForDefenceAttacksReplays(), true);
	}

	private void InitAttacksByUsWithLoading()
	{
		KillDefenceAttacksLoadingJob();
		KillAttacksByUsLoadingJob();

		if (ClassSingleton<LibModel>.get.AttacksByUsLoadingState == LoadingStateEnum.EMPTY)
		{
			fxLog.Debug(this, "Last attacks by us were not loaded. Loading");

			ClassSingleton<LibModel>.get.AttacksByUsLoadingState = LoadingStateEnum.LOADING;

			LoadReplaysAction action = new LoadReplaysAction(true);
			action.Execute(false);

			// message
			var form = FindForm<FormScanAndHistory>();
			if (form != null)
			{
				form.SetAttacks(new SyncData.Attack[0], true);
				form.SetLoadingMessage();
				form.UpdateWidgets();
			}
		}

		_checkAttacksByUsLoadedJob = new Job(waitForAttacksByUsReplays(), true);
	}

	private IEnumerator waitForDefenceAttacksReplays()
	{
		// Yields null on each step until the state is LOADED; if it never gets there, the job
		// keeps waiting until it is killed.
		while (ClassSingleton<LibModel>.get.AttacksLoadingState != LoadingStateEnum.LOADED)
		{
			yield return null;
		}

		InitDefenceAttacks();
	}

	private IEnumerator waitForAttacksByUsReplays()
	{
		while (ClassSingleton<LibModel>.get.AttacksByUsLoadingState != LoadingStateEnum.LOADED)
		{
			yield return null;
		}

		InitAttacksByUs();
	}

	private void UpdateScanCost()
	{
		var form = FindForm<FormScanAndHistory>();
		if (form != null)
		{
			// A dry run makes this a read-only probe. The same 1/null/1 arguments as
			// OnScan are used, so the cost shown matches what a plain scan would charge.
			ScanAction action = new ScanAction(1, null, 1);
			action.Execute(true, true);
			CostValueType cost = action.ScanCost;
			// The cost is overwritten only if the dry run reports one; otherwise the form keeps
			// its previous value.
			if (cost != null)
			{
				form.ScanCost = cost.Value;
			}

			// Fame is read from the model path user/stats/fame and sent with the cost in a single
			// UpdateWidgets.
			int fame = ClassSingleton<LibModel>.get.Get("user",
			                                            "stats",
			                                            "fame");
			form.Fame = fame;
			form.UpdateWidgets();
		}
	}

	public override void AddForm(string type)
	{
		// Forms are matched by the short type name string that AddAllForms passes.
		if (type.Equals(typeof(FormScanAndHistory).Name))
		{
			var form = MonoSingleton<GUIBehaviour>.get.FindForm<FormScanAndHistory>();

			Forms.Add(form);

			form.ReplayClickedCallback += OnReplayShow;
			form.CloseClickedCallback += OnCloseLastAttacks;
			form.RevengeClickedCallback += OnRevenge;
			form.ScanCallback += OnScan;
			form.ShareClickedCallback += OnShare;
			form.VisitClickedCallback += OnVisit;
			form.ViewSquadCallback += OnViewSquad;
			form.DefenceAttacksLogButtonClickedCallback += OnDefenceAttacksLogButtonClicked;
			form.AttacksByUsLogButtonClickedCallback += OnAttacksByUsLogButtonClicked;

			// The form is shown first; the attack lists are then loaded and the scan cost probed.
			ShowForm(form);

			InitAttacks();
			UpdateScanCost();
		}
		else if (type.Equals(typeof(FormMessageBoxYesNo).Name))
		{
			var form = MonoSingleton<GUIBehaviour>.get.FindForm<FormMessageBoxYesNo>();
			form.YesCallback += YesHandler;
			form.NoCallback += OnCancel;
			Forms.Add(form);
		}
		else if (type.Equals(typeof(FormMessageBox).Name))
		{
			var form = MonoSingleton<GUIBehaviour>.get.FindForm<FormMessageBox>();
			form.OnClose += CloseMessageBoxHandler;
			form.OnOk += CloseMessageBoxHandler;
			Forms.Add(form);
		}
	}

	private void CloseMessageBoxHandler(object obj)
	{
		// Ignored while a child tool exists, as in YesHandler and OnCancel.
		if (ChildTool != null)
		{
			return;
		}

		var form = FindForm<FormMessageBox>();
		CloseForm(form);
	}

	private void OnDefenceAttacksLogButtonClicked()
	{
		// Any state other than LOADED (EMPTY or LOADING) goes through the loading path; otherwise
		// the list is filled at once.
		if (ClassSingleton<LibModel>.get.AttacksLoadingState != LoadingStateEnum.LOADED)
		{
			InitDefenceAttacksWithLoading();
		}
		else
		{
			InitDefenceAttacks();
		}
	}

	private void OnAttacksByUsLogButtonClicked()
	{
		if (ClassSingleton<LibModel>.get.AttacksByUsLoadingState != LoadingStateEnum.LOADED)
		{
			InitAttacksByUsWithLoading();
		}
		else
		{
			InitAttacksByUs();
		}
	}

	public override void AddAllForms()
	{
		AddForm(typeof(FormScanAndHistory).Name);
		AddForm(typeof(FormMessageBoxYesNo).Name);
		AddForm(typeof(FormMessageBox).Name);
	}

	/// <summary>
	/// Removes the same handlers AddForm attached. The forms come from the shared GUIBehaviour, so
	/// handlers left attached would keep calling into this tool.
	/// </summary>
	public override void RemoveAllForms()
	{
		var form = FindForm<FormScanAndHistory>();
		if (form != null)
		{
			form.ReplayClickedCallback -= OnReplayShow;
			form.CloseClickedCallback -= OnCloseLastAttacks;
			form.RevengeClickedCallback -= OnRevenge;
			form.ScanCallback -= OnScan;
			form.ShareClickedCallback -= OnShare;
			form.VisitClickedCallback -= OnVisit;
			form.ViewSquadCallback -= OnViewSquad;
			form.DefenceAttacksLogButtonClickedCallback -= OnDefenceAttacksLogButtonClicked;
			form.AttacksByUsLogButtonClickedCallback -= OnAttacksByUsLogButtonClicked;
		}

		var formYesNoBox = FindForm<FormMessageBoxYesNo>();
		if (formYesNoBox != null)
		{
			formYesNoBox.YesCallback -= YesHandler;
			formYesNoBox.NoCallback -= OnCancel;
		}

		var formBox = FindForm<FormMessageBox>();
		if (formBox != null)
		{
			formBox.OnOk -= CloseMessageBoxHandler;
			formBox.OnClose -= CloseMessageBoxHandler;
		}
	}

	protected override void Initialize()
	{
	}

	protected override void UnsubscribeToEvents()
	{
	}

	private void OnViewSquad(int squadId)
	{
		// This tool's forms are closed and any child is removed. Squad info opens only if the
		// login check passes; the history form comes back through OnChildRemoved.
		if (View.ActiveTool != null)
		{
			CloseForms();
			RemoveChildTool();

			if (View.ActiveTool.OpenLoginCheck())
			{
				var tool = new SquadInfoTool(View, null, squadId,
			                             FormSquadInfo.Mode.View, FormSquadInfo.ContentType.Members);

				tool.SetupTool();
				AddChildTool(tool);
			}
		}
	}

	protected override void OnChildRemoved()
	{
		// The form is not shown again while the map view is being destroyed or after close was
		// clicked.
		if ((View as BuilderMapView).Destroying || CloseClicked)
		{
			return;
		}

		var form = FindForm<FormScanAndHistory>();
		if (form != null)
		{
			ShowForm(form);
		}
	}

	private void OnVisit(string attackerUid, bool isBot)
	{
		if (_visitClicked)
		{
			return;
		}
		else
		{
			// The flag is set only when ExecuteAction succeeds, so a visit that fails can be tried
			// again.
			VisitAction action = new VisitAction(attackerUid, isBot);
			if (ExecuteAction(action))
			{
				_visitClicked = true;
				MonoSingleton<App>.get.SetBlurScreen(GlobalConstants.LoadingTextStrings.Loading, true, true, false);
				Destroy();
			}
		}
	}

	private void OnShare(SyncData.Attack attack)
	{
		if (attack == null)
			return;

		SocialAPI.ShareReplayParams replayParams = new SocialAPI.ShareReplayParams();
		replayParams.attacker_name = attack.attacker_name;
		replayParams.defender_name = attack.defender_name;
		replayParams.replay_ident = attack.ident;
		replayParams.opponent_squad = attack.squad_name;
		replayParams.opponent_squad_badge = attack.squad_badge;
		replayParams.stars = attack.stars;
		// For our own attacks, the attacker's fame is shared; otherwise fame is used. For example,
		// attacks_by_us true sends fame_for_attacker.
		replayParams.fame_count = attack.attacks_by_us ? attack.fame_for_attacker : attack.fame;
		replayParams.is_attack = attack.attacks_by_us;
		replayParams.damage_percent = attack.damage_percent;

		ShareReplayTool tool = new ShareReplayTool(View, replayParams);
		tool.SetupTool();
		AddChildTool(tool);
	}

	private void OnScan()
	{
		if (_scanClicked)
		{
			return;
		}

		_scanClicked = true;
		_action = new ScanAction(1, null, 1);
		ExecuteScanAction();
	}

	private void OnRevenge(int id, int day)
	{
		if (_revengeClicked)
		{
			return;
		}
		
		_revengeClicked = true;
		// The same scan as OnScan, but aimed at the replay's attacker through the replay id and
		// day.
		_action = new ScanAction(1, new RevengeT{replay_id = id, replay_day = day}, 1);
		ExecuteScanAction();
	}

	/// <summary>
	/// Runs after Yes on the shield prompt; the stored action is rerun after passing 0 to
	/// SetCheckShield.
	/// </summary>
	private void OnApproveScan()
	{
		CloseMessageBoxForm();
		
		if (_approveScanClicked)
		{
			return;
		}
		_approveScanClicked = true;

		if (_action == null)
		{
			Destroy();
		}

		_action.SetCheckShield(0);

		ExecuteScanAction();
	}

	private void YesHandler(object param)
	{
		if (ChildTool != null)
		{
			return;
		}

		// The param is compared by its string form with ApproveScan, the value set when the shield
		// prompt is shown. Any other param starts a Facebook connect and closes the box.
		if (param.ToString() == ScanYesParam.ApproveScan.ToString())
		{
			OnApproveScan();
		}
		else
		{
			MonoSingleton<SocialConnectionHelper>.get.ConnectToFacebookWithoutDialog();
			CloseMessageBoxForm();
		}
	}

	/// <summary>
	/// Cancelling clears the scan flags, so scan and revenge can be pressed again.
	/// </summary>
	private void OnCancel()
	{
		if (ChildTool != null)
		{
			return;
		}

		CloseMessageBoxForm();

		ResetFlags();
	}

	private void ResetFlags()
	{
		_approveScanClicked = false;
		_revengeClicked = false;
		_scanClicked = false;
	}

	private void CloseMessageBoxForm()
	{
		var form = FindForm<FormMessageBoxYesNo>();
		CloseForm(form);
	}

	/// <summary>
	/// Runs the scan as a dry run first, then for real only if that returned no
	/// errors. Flags are reset first, so each attempt leaves scan and revenge clickable again. A
	/// shield error asks for confirmation; on Yes, OnApproveScan retries with SetCheckShield(0).
	/// </summary>
	private void ExecuteScanAction()
	{
		string errors = String.Empty;

		if (_action == null)
		{
			return;
		}

		ResetFlags();

		errors = _action.Execute(true);

		if (String.IsNullOrEmpty(errors))
		{
			// Only a dry run with no errors leads to the real run, followed by the scan-started
			// effects.
			_action.Execute(false);
			ScanStarted(null);
		}
		else if (_action.ErrorCode(_action.GetFirstError()) == "you have active shield")
		{
			var form = FindForm<FormMessageBoxYesNo>();
			if (form != null)
			{
				form.SetMessage(GlobalConstants.DialogStrings.AreYouSure,
				                GlobalConstants.DialogStrings.LoseActiveShield, ScanYesParam.ApproveScan);
				ShowForm(form);
			}
		}
		else
		{
			if (_action.ErrorCode(_action.GetFirstError()) == "insufficient_resource" && View.ActiveTool != null)
			{
				// A lack of resources goes to the active tool's check-and-prompt path, with
				// ScanStarted as the callback once the scan goes ahead.
				View.ActiveTool.ExecuteActionWithChecksAndPrompts(_action, ScanStarted);
			}
			else
			{
				// For other errors, the plain text is shown unless highlighting set both a class
				// id of 0 or more and an action, and BeginnersHelpLimitMessage returns true.
				HighlightWithDialog(_action, String.Empty, true);

				if (View.HighlightClassId < 0 ||
				    String.IsNullOrEmpty(View.HighlightAction) || 
				    !Feature.BeginnersHelpLimitMessage())
				{
					ShowMessage(errors, MessageDetailsType.Normal);
				}
			}
		}
	}

	/// <summary>
	/// The param is not read; it exists so the method fits the callback that
	/// ExecuteActionWithChecksAndPrompts takes.
	/// </summary>
	private void ScanStarted(object param)
	{
		MonoSingleton<StatUtils>.get.scanStarted();
		MonoSingleton<MusicManager>.get.StartScanMusic();
		MonoSingleton<App>.get.SetBlurScreen(GlobalConstants.LoadingTextStrings.Scanning, false, true, true);
	}	

	private void StartReplay(string replay_ident)
	{
		// The replay id is sent as JSON, encrypted once the protocol is ready, and turned into
		// URL-friendly base64. The same string is passed as both arguments of ProcessUrlAction.
		Dictionary<string, string> param = new Dictionary<string, string>() {
			{"replay_ident", replay_ident}
		};

		MonoSingleton<ProtocolCipher>.get.waitForProtocolOrExecuteImmediately(() => {
			MonoSingleton<ProtocolCipher>.get.Encrypt(JsonWriter.Serialize(param), ciphertext => {
				string urlSafeCipher = CryptoUtils.ConvertBase64ToUrlFriendly(Convert.ToBase64String(ciphertext));

				ProcessUrlAction action = new ProcessUrlAction(urlSafeCipher, urlSafeCipher);
				action.Execute(false);
			});
		});
	}

	private void OnReplayShow(int value, int day, bool attackedByUs)
	{
		if (_replayClicked)
		{
			return;
		}

		// The guard stays set because the tool is destroyed right after the replay starts.
		_replayClicked = true;

		var action = new ReplayAction(value, day, attackedByUs);
		action.Execute(false);
		MonoSingleton<App>.get.SetBlurScreen(GlobalConstants.LoadingTextStrings.Loading, true, true, false);
		Destroy();
	}

	private void KillDefenceAttacksLoadingJob()
	{
		if (_checkAttacksLoadedJob != null)
		{
			_checkAttacksLoadedJob.kill();
		}
	}

	private void KillAttacksByUsLoadingJob()
	{
		if (_checkAttacksByUsLoadedJob != null)
		{
			_checkAttacksByUsLoadedJob.kill();
		}
	}

	private void OnCloseLastAttacks()
	{
		// Что б не срабатывало несколько раз
		if (_closeLastAttacksClicked)
		{
			return;
		}
		_closeLastAttacksClicked = true;

		// Both polling jobs are killed before Destroy, so neither fills a form after the tool is
		// gone.
		KillDefenceAttacksLoadingJob();
		KillAttacksByUsLoadingJob();
		
		// закрыть таблицу атак и инструмент
		Destroy();
	}
}
