using System;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;

/**
 * Обертка над fxSupport плагином (Android, iOS) и покаывает диалог
 * с предложением поставить оценку рейтинга игры.
 * 
 * Варианты реакции на диалог:
 *  - пользователь выбрал опцию Open (он собирается поставить оценку) (перенаправление в маркет) 
 *  - пользователь выбрал опцию Never (He показывает больше диалог)
 *  - пользователь выбрал опцию Later (Когда диалог сработает в следующий раз, не важно как он сработает: вручную или автоматически, увеличится счетчик попыток минимум на 1)
 *  - диалог не был виден. Например, не работали SSL сертификаты Xsolla или TPS сервер. Счетчик попыток не увеличивается!
 * */
public class AskForReviewSupport {
	
	// NOTE: было решено активировать как только потребуется!
	public static bool ShowRateMeThisSession = true; // Для полностью деактивации на сессию
	public static bool JustFromBattleAndWon;         // Для индикации того, что игрок получил уровень между его открытием в запуском диалога
	public static bool FirstTimeUpdateControlForRateMe = true;

	private static bool _subscribedToFxSupportManagerEvents = false; // Подписались ли мы на диалоговые события?
	
	// Проверка на возможность показа диалога оценки рейтинга
	private static void CheckAskForReviewDialog(Action<bool> cb) {
		// All gates run before any prefs are read; the callback always fires exactly once with
		// false, so callers never wait.
		if (!App.isInstantinated ||
			App.Instance.AppState != AppState.Builder ||
		    App.Instance.IsSyncInProgress ||
			(Time.realtimeSinceStartup - TouchControl.Instance.LastTouchTime) < LibProcessor.GetReviewOpts("min_unactive_seconds_interval", 5)
		) {
			cb.Invoke(false);
			return;
		}
		
		string installedFromRateMeString = PlayerPrefsManager.GetString(StatUtils.PREFS_KEY_INSTALLED_FOR_RATE);
		// Тут не ограничиваем на кол-во часов, достаточно значения дней, если не установлено значение минимальных часов(по умолчанию 0) показываем диалог
		if (!string.IsNullOrEmpty(installedFromRateMeString)) {
			// The stored value is a UNIX timestamp in seconds; a non-numeric value throws here.
			// Example: installed 3 days ago with the default of 5 gives tsStart.Days 3, so the
			// dialog is blocked for the rest of the session.
			int tsOfFirstStart = int.Parse(installedFromRateMeString);
			TimeSpan tsStart = new TimeSpan(0, 0, DateTimeUtils.GetCurrentUNIXTimestamp() - tsOfFirstStart);
			if (tsStart.Days < LibProcessor.GetReviewOpts("min_days_difference_after_game_first_start_time", 5)) {
				AskForReviewSupport.ResetJustFromBattleAndWonFlag();
				AskForReviewSupport.ShowRateMeThisSession = false;
				cb.Invoke(false);
				return;
			}
		}

		// The callback from ReadAskForReviewPrefs may run later; every branch below must invoke cb
		// once.
		AskForReviewSupport.ReadAskForReviewPrefs((AskForReviewData data) => {
			// Еще не было запусков
			bool showWasntRunning = false;
			if (data != null) {
				// After an update, the install time is restamped and the saved data is emptied, so
				// the day threshold restarts from now.
				if (data.version_number != BuildSettings.VERSION_NUMBER) { // При обновлении игры обнуляем настройки
					// Сразу же помечаем, что мы установили
					PlayerPrefsManager.SetString(StatUtils.PREFS_KEY_INSTALLED_FOR_RATE, DateTimeUtils.GetCurrentUNIXTimestamp().ToString());
					cb.Invoke(false);
					AskForReviewSupport.ResetJustFromBattleAndWonFlag();
					// An empty string makes ReadAskForReviewPrefs return null next time, which
					// counts as "never asked".
					PlayerPrefsManager.SetStringEncrypted("ask_for_review_data", string.Empty, delegate {});
					return;
				}
			} else {
				showWasntRunning = true;
			}
				
			// [Надо] С текущим уровнем его завершения в бою
			if (!AskForReviewSupport.JustFromBattleAndWon) {
				cb.Invoke(false);
				return;
			}
			// Активируем только один раз, для того чтобы не было повторного запуска
			AskForReviewSupport.ShowRateMeThisSession = false;
			
			// First ask: only fame is checked, with no interval. The flag is reset in both
			// outcomes so the next check needs a new won battle.
			if (showWasntRunning || (data != null && data.ask_count == 0)) {
				if (ClassSingleton<LibProcessor>.Instance.fame() < LibProcessor.GetReviewOpts<int>("min_fame_count", 500)) {
					cb.Invoke(false);
				} else {
					cb.Invoke(true);
				}
				AskForReviewSupport.ResetJustFromBattleAndWonFlag();
				return;
			}
			// Если уже ставил отзыв или выбрал never, то сразу отмена
			if (data.already_reviewed || data.never_chosen) {
				AskForReviewSupport.ResetJustFromBattleAndWonFlag();
				cb.Invoke(false);
				return;
			}
			// Уровень фамы
			if (ClassSingleton<LibProcessor>.Instance.fame() < LibProcessor.GetReviewOpts<int>("min_fame_count", 500)) {
				cb.Invoke(false);
				return;
			}
			
			// Интервал
			TimeSpan interval = new TimeSpan(0, 0, DateTimeUtils.GetCurrentUNIXTimestamp() - data.lastAskDate);
			// Проверка на интервал
			string[] rate_me_days_interval_to_show = LibProcessor.GetReviewOpts<string[]>("rate_me_days_interval_to_show", GlobalConstants.AskForReviewConstants.RateMeDaysIntervalToShow);
			// An empty interval list means no waiting between asks.
			if (rate_me_days_interval_to_show.Length == 0) {
				cb.Invoke(true);
				return;
			}
			// ask_count starts at 1 after the first answer, so index ask_count - 1 picks the
			// interval for that attempt; past the end, the last value repeats. Example: ["3","7"]
			// with ask_count 5 uses 7 days.
			int days = int.Parse(data.ask_count - 1 < rate_me_days_interval_to_show.Length ? rate_me_days_interval_to_show[data.ask_count - 1] : rate_me_days_interval_to_show[rate_me_days_interval_to_show.Length - 1]);
			if (interval.Days >= days) {
				cb.Invoke(true);
				return;
			}
			cb.Invoke(false);
		});
	}
	
	// Отмена диалога Rate me
	private static void OnAskForReviewDontAskAgain() {
		UnsubscribeFromFxSupportManagerEvents();
		// The date argument is not used; the callee stores the current UNIX time itself.
		SetAskForReviewDataPrefsAfterDialogFinished(DateTime.Now, false, true); 
		MonoSingleton<StatUtils>.Instance.sendRateMeDialogDontAskAgain();
	}
	private static void OnAskForReviewRemindMeLater() {
		UnsubscribeFromFxSupportManagerEvents();
		SetAskForReviewDataPrefsAfterDialogFinished(DateTime.Now, false); 
		MonoSingleton<StatUtils>.Instance.sendRateMeDialogRemindMeLater();
	}
	private static void OnAskForReviewOpenMarket() {
		UnsubscribeFromFxSupportManagerEvents();
		SetAskForReviewDataPrefsAfterDialogFinished(DateTime.Now, true); 
		MonoSingleton<StatUtils>.Instance.sendRateMeDialogOpenMarket();
	}
	
	#region Привязки событий
	
	// Подключить слушали EVENT из fxSupportManager
	private static void SubscribeToFxSupportManagerEvents() {
		// The guard stops handlers being added twice, which would record each answer twice.
		if (_subscribedToFxSupportManagerEvents) {
			return;
		}
		fxSupportManager.askForReviewDontAskAgainEvent += OnAskForReviewDontAskAgain;
		fxSupportManager.askForReviewRemindMeLaterEvent += OnAskForReviewRemindMeLater;
		fxSupportManager.askForReviewWillOpenMarketEvent += OnAskForReviewOpenMarket;
		_subscribedToFxSupportManagerEvents = true;
	}

	// Отключить слушали EVENT из fxSupportManager
	private static void UnsubscribeFromFxSupportManagerEvents() {
		// Each answer handler unsubscribes first, so only one answer is handled per shown dialog.
		fxSupportManager.askForReviewDontAskAgainEvent -= OnAskForReviewDontAskAgain;
		fxSupportManager.askForReviewRemindMeLaterEvent -= OnAskForReviewRemindMeLater;
		fxSupportManager.askForReviewWillOpenMarketEvent -= OnAskForReviewOpenMarket;
		_subscribedToFxSupportManagerEvents = false;
	}
	
	#endregion
	
	#region General public methods called from everywhere
	
	/**
	 * Покажем диалог об оценке рейтинга игры.
	 * Первый параметр: при значении false, проверяем на true интервал и кол-во начатых игр
	 */
	public static void ShowRateMeDialogIfNeed(bool force = false) {
		// Force skips every gate, including the per-session flag.
		if (force) {
			ShowAskForReviewDialog();
			return;
		}
		
		if (!ShowRateMeThisSession) {
			return;
		}
		
		CheckAskForReviewDialog((bool res) => {
			if (res) {
				ShowAskForReviewDialog();
			}
		});
	}
	
	// Обертка над диалогом для облегчения главного функционала
	private static void ShowAskForReviewDialog() {
		// Handlers are attached before the dialog is shown so no answer is missed. When the dialog
		// is not shown they stay attached until the next answer.
		SubscribeToFxSupportManagerEvents();
		
		string error;
		bool dialogWasShown = MonoSingleton<fxSupportManager>.Instance.askForReview(
			GlobalConstants.AskForReviewConstants.DialogTitle,
			GlobalConstants.AskForReviewConstants.DialogDescription,
			GlobalConstants.AskForReviewConstants.OpenButtonText,
			GlobalConstants.AskForReviewConstants.LaterButtonText,
			GlobalConstants.AskForReviewConstants.NeverButtonText,
			out error
		);
		if (!dialogWasShown) {
			fxLog.Error("[AskForReviewSupport -> ShowRateMeDialogIfNeed -> CheckAskForReviewDialog -> dialogWasShown == false]", error);
			MonoSingleton<StatUtils>.Instance.sendRateMeDialogShowError(error);
		} else {
			MonoSingleton<StatUtils>.Instance.sendRateMeDialogShowSuccess();
		}
	}
	
	// Обертка для сохранения префов в Ask for review
	private static void SetAskForReviewDataPrefsAfterDialogFinished(DateTime date, bool opened = false, bool never = false) {
		// Получим который уже есть, не обязательно они могут быть
		ReadAskForReviewPrefs((AskForReviewData data) => {
			// Missing data counts as a first answer, and version_number of a new object will not
			// match, so ask_count becomes 1.
			data = data == null ? new AskForReviewData() : data;
			// При обновлении игры сбрасывается счетчик попыток
			data.ask_count = data.version_number != BuildSettings.VERSION_NUMBER ? 1 : data.ask_count + 1;
			
			// Обновляем дату
			data.lastAskDate = DateTimeUtils.GetCurrentUNIXTimestamp();
			// Both flags are overwritten each time, so a later "later" answer clears an earlier
			// "never".
			data.never_chosen = never;
			data.already_reviewed = opened;
			// Параметры чтобы при обновлении игры обнулять счетчики попыток
			data.version_number = BuildSettings.VERSION_NUMBER;
			
			string jsonDataOfAskForReview = JsonWriter.Serialize(data);
			PlayerPrefsManager.SetStringEncrypted("ask_for_review_data", jsonDataOfAskForReview, () => {});
		});
	}
	
	/*
	 * Прочитать и разложить по полочкам настройки из prefs
	 */ 
	public static void ReadAskForReviewPrefs (Action<AskForReviewData> cb) {
		// A missing key and an empty stored value both yield null.
		if (!PlayerPrefsManager.HasKey("ask_for_review_data")) {
			cb(null);
			return;
		}

		PlayerPrefsManager.GetStringEncrypted("ask_for_review_data", (string val) => {
			if(string.IsNullOrEmpty(val)){
				cb(null);
				return;
			}
			
			AskForReviewData data = (AskForReviewData)JsonReader.Deserialize(val, 0, typeof(AskForReviewData));
			cb(data);
		});
	}
	
	public static void ResetJustFromBattleAndWonFlag() {
		AskForReviewSupport.JustFromBattleAndWon = false;
	}
	
	public static void SetJustFromBattleAndWonFlag() {
		AskForReviewSupport.JustFromBattleAndWon = true;
		// Raising this flag also re-enables the first-update control.
		AskForReviewSupport.FirstTimeUpdateControlForRateMe = true;
	}
	#endregion
}
