/*
 * Asks the player for a login, checks it with the server through /choose_name and stores the
 * accepted name. AddForm shows the login form and subscribes to the input manager, prefilling the
 * social user's name when it fits the allowed pattern. Typed text is filtered and capped at 15
 * characters, and OK is enabled from three characters. OK or Enter sets check_login, and the
 * completed input, or OK directly when the manager does not work, starts a short wait-message job.
 * That job's completion sends the request, and the response decides which message is shown. OK on
 * a success message destroys the tool, and Destroy saves the name as the user name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Pathfinding.Serialization.JsonFx;

public class LoginInputTool : ToolBase
{
    /// <summary>
    /// Outcome of the /choose_name check: wait covers the wait message and request, success means
    /// the server answered "true", login_exists means "false", and error covers everything else.
    /// The state is set to none just before the request body is built.
    /// </summary>
    private enum ResponseState
    {
        none = 0,
        wait = 1,
        success = 2,
        login_exists = 3,
        error = 4,
    }

    /// <summary>
    /// Dialogue stage: none while typing, check_login once a check is requested, view_message while
    /// a result is shown, and success after a free name is accepted.
    /// </summary>
    private enum InputState
    {
        none = 0,
        check_login = 1,
        success = 2,
        view_message = 3,
    }

    /// <summary>
    /// Request and response body for /choose_name: uid and name are sent, and result is read back
    /// as the string "true" or "false".
    /// </summary>
    private class ContainsNameRequest
    {
        public string uid;
        public string name;
        public string result;
    }

    private FormLoginInput _loginInputForm;

    private Job _checkLoginJob;

    private Job _showWaitMessageJob;

    /// <summary>
    /// Holds the filtered text being typed and, after a check, the name that was sent; Destroy
    /// saves it on success.
    /// </summary>
    private string _loginValue = string.Empty;

    /// <summary>
    /// Either the standard prompt text or the prefilled social name; when it still equals
    /// _loginValue, the prefill has not been touched.
    /// </summary>
    private string _prompt = string.Empty;

    private InputString _input;

    private InputState _inputState;

    private ResponseState _checkLoginResponseState;

    /// <summary>
    /// Set whenever the form pauses or resumes. The next input completion is then ignored once, and
    /// typing or Enter clears the flag.
    /// </summary>
    private bool _justAfterPause;

    private bool _hasSocialName;

    /// <summary>
    /// Ensures the input-started statistic is sent only once per tool.
    /// </summary>
    private bool _inputStarted;

    public LoginInputTool(MapView view)
        : base(view, true)
    {
        CameraCallbacksHere = true;
    }

    protected override void Initialize()
    {

    }

    protected override void UnsubscribeToEvents()
    {
    }

    public override void AddForm(string type)
    {
        if (type == typeof(FormLoginInput).Name)
        {
            FormLoginInput form =
                MonoSingleton<GUIBehaviour>.get.FindForm<FormLoginInput>();
            form.OnOkCallback += OnOkPressed;
            form.OnLaterCallback += OnLaterPressed;
            form.OnPaused += OnLoginInputFormPaused;
            form.OnInputBoxPressedCallback += OnLoginInputFormInputBoxPressed;

            form.ViewMode = FormLoginInput.Mode.LoginInput;

            Dictionary<string, object> res = new Dictionary<string, object>();
            res.Add("title", GlobalConstants.FormLoginInputConstants.Title);
            form.ApplyParams(res);

            Forms.Add(form);
            ShowForm(form);

            // The field must be set before the input manager is hooked up, because every manager
            // handler uses it.
            _loginInputForm = form;

            InitializeInputLogicParamsSubscribeToManagerEventsAndStartInput();
        }
    }

    public override void AddAllForms()
    {
        AddForm(typeof(FormLoginInput).Name);
    }

    public override void RemoveAllForms()
    {
        FormLoginInput form = FindForm<FormLoginInput>();
        if (form != null)
        {
            form.OnOkCallback -= OnOkPressed;
            form.OnLaterCallback -= OnLaterPressed;
            form.OnPaused -= OnLoginInputFormPaused;
            form.OnInputBoxPressedCallback -= OnLoginInputFormInputBoxPressed;
        }
        // _input is only assigned when the login form was added; without it there are no manager
        // handlers to remove.
        if (_input != null)
        {
            UnsubscribeFromInputManagerEvents();
        }
        // Also stops the input manager, since stopManager defaults to true.
        ClearLoginInputFormParams();
    }

    private void OnInputStarted()
    {
        _loginInputForm.Selected = true;
        _loginInputForm.Cursor.StartCursor(false);
        _loginInputForm.HidePrompt();
    }

    /// <summary>
    /// Answers the manager's CheckStopInput query and returns true only while a check requested by
    /// OK or Enter is pending.
    /// </summary>
    private bool OnCheckStopInput()
    {
        return _inputState == InputState.check_login;
    }

    private string OnInputStringChanged(string text)
    {
        MonoSingleton<TouchControl>.get.LastTouchTime =
            UnityEngine.Time.realtimeSinceStartup;

        SendMobileInputStartedStatistic();

        if (_justAfterPause)
        {
            _justAfterPause = false;
        }

        // Regex.Match takes the first run of word characters, and the flag becomes true when that
        // run holds anything other than ASCII digits, letters or underscore. For example, "Ölaf"
        // gives true and "ab Ölaf" gives false. A true value shows the TypeInEnglish hint below
        // the box.
        bool usedOnlyEnglish = Regex.IsMatch(Regex.Match(text, @"((\w+)(?=(.*?)))+").Value, @"[^\dA-Za-z_]");

        // Filtering also stores the cleaned text in _loginValue, which the description shows and a
        // later check sends. The filtered text is returned as this handler's result.
        text = FilterTextSymbols(text);

        // Characters are counted after filtering, so "a b" becomes "ab" and OK stays disabled.
        if (text.Length >= 3)
        {
            _loginInputForm.GoToEnabledOkButtonState();
        }
        else
        {
            _loginInputForm.GoToDisabledOkButtonState();
        }

        Dictionary<string, object> res = new Dictionary<string, object>();
        res.Add("description", _loginValue);

        if (usedOnlyEnglish)
        {
            res.Add("under_input_box_message", GlobalConstants.FormLoginInputConstants.TypeInEnglish);
        }
        else
        {
            res.Add("under_input_box_message", string.Empty);
        }

        _loginInputForm.ApplyParams(res);
        _loginInputForm.Cursor.ControlCursorPosition(true);

        return text;
    }

    private void OnInputCompleted(string result)
    {
        // The first completion after a pause or resume is swallowed so that it cannot start a
        // check.
        if (_justAfterPause)
        {
            _justAfterPause = false;
            return;
        }
        // Completions only take effect after OK or Enter has set check_login; otherwise the typed
        // text just stays in _loginValue.
        if (_inputState != InputState.check_login)
        {
            return;
        }
        // The completed text becomes the name to check. The manager is then stopped, so typing
        // cannot change the name while the wait message and request run.
        _loginValue = result;

        _input.manager.Stop();
        _loginInputForm.Cursor.StopCursor(false);
        _loginInputForm.GoToDisabledOkButtonState();

        CreateShowWaitMessageJob();

        _loginInputForm.Selected = false;
        _loginInputForm.Cursor.StopCursor(true);
    }

    /// <summary>
    /// Keeps only ASCII letters, digits and the symbols listed below, then cuts the result to 15
    /// characters. For example, "John Smith!" becomes "JohnSmith", and a 20-character result keeps
    /// its first 15. The result is both stored in _loginValue and returned.
    /// </summary>
    private string FilterTextSymbols(string text)
    {
        _loginValue = text;

        // this symbolps allowed: '&','<','>','=','^','*','-','+','_','@','$' and symbols: 0..9,A..Z,a..z and '.'
        _loginValue = Regex.Replace(_loginValue, @"[^A-Za-z\d\.&\@\$\<\>\=\^\*\-\+_]", string.Empty);

        if (_loginValue.Length > 15)
        {
            _loginValue = _loginValue.Substring(0, 15);
        }
        return _loginValue;
    }

    private bool CheckLoginOnMinSymbolsCount()
    {
        if (_loginValue.Length < 3)
        {
            return false;
        }

        return true;
    }

    private void CreateShowWaitMessageJob()
    {
        // The wait state makes pause-resume and input-box presses refuse to restart input until a
        // result arrives.
        _checkLoginResponseState = ResponseState.wait;
        _showWaitMessageJob = new Job(ShowWaitMessage(), true);
        _showWaitMessageJob.jobComplete += ShowWaitMessageJobComplete;
    }

    /// <summary>
    /// Waits one frame, replaces the description with the wait text and clears the info line, then
    /// waits one more frame before the job completes.
    /// </summary>
    private IEnumerator ShowWaitMessage()
    {
        yield return null;

        Dictionary<string, object> res = new Dictionary<string, object>();
        res.Add("description", GlobalConstants.FormLoginInputConstants.WaitMessage);
        res.Add("info_message", string.Empty);
        _loginInputForm.ApplyParams(res);

        yield return null;
    }

    /// <summary>
    /// The check request only starts once the wait text has been applied, so the text stays visible
    /// while the request runs.
    /// </summary>
    private void ShowWaitMessageJobComplete(bool complete)
    {
        ReleaseShowWaitMessageJob();
        CreateCheckLoginJob(_loginValue);
    }

    private void ReleaseShowWaitMessageJob()
    {
        _showWaitMessageJob.jobComplete -= ShowWaitMessageJobComplete;
        _showWaitMessageJob = null;
    }

    private void CreateCheckLoginJob(string login)
    {
        // GetRequestJSON runs while the job is being built and resets the state to none. If the
        // callback never assigns a state, CheckLoginJobComplete treats none as an unknown error.
        _checkLoginJob = new Job(
            MonoSingleton<SyncQueue>.get.requestRoute(
                "/choose_name",
                GetRequestJSON(login), (response_error, response_text) =>
                {
                    if (string.IsNullOrEmpty(response_error))
                    {
                        ContainsNameRequest response =
                            JsonReader.Deserialize<ContainsNameRequest>(response_text);

                        // The comparison ignores case, so "True" counts as free; any other value,
                        // such as "maybe", becomes an error.
                        if (response.result.ToLower() == "true")
                        {
                            _checkLoginResponseState = ResponseState.success;
                        }
                        else if (response.result.ToLower() == "false")
                        {
                            _checkLoginResponseState = ResponseState.login_exists;
                        }
                        else
                        {
                            _checkLoginResponseState = ResponseState.error;
                        }
                    }
                    else
                    {
                        // A request error is logged with both the error and the response text, and
                        // is shown to the player as a lost connection.
                        fxLog.Error(this, "Error checking Login: " + response_error + ";" + response_text);
                        _checkLoginResponseState = ResponseState.error;
                    }
                }, false), true);

        _checkLoginJob.jobComplete += CheckLoginJobComplete;
    }

    private void ReleaseCheckLoginJob()
    {
        _checkLoginJob.jobComplete -= CheckLoginJobComplete;
        _checkLoginJob = null;
    }

    private void CheckLoginJobComplete(bool complete)
    {
        // The job is released first. Each named case switches the form to a message view and sets
        // view_message, so the next OK either finishes or returns to input.
        ReleaseCheckLoginJob();

        Dictionary<string, object> res = null;

        switch (_checkLoginResponseState)
        {
            // none means the callback did not assign a state; it is shown as an unknown error and
            // stored as error.
            case ResponseState.none:
                _loginInputForm.ViewMode = FormLoginInput.Mode.MessageBoxError;
                _checkLoginResponseState = ResponseState.error;
                _inputState = InputState.view_message;

                res = new Dictionary<string, object>();
                res.Add("title", GlobalConstants.FormLoginInputConstants.ErrorTitle);
                res.Add("description", string.Empty);
                res.Add("info_message", GlobalConstants.FormLoginInputConstants.ErrorUnknownError);

                _loginInputForm.ApplyParams(res);
                break;

            case ResponseState.success:
                _loginInputForm.ViewMode = FormLoginInput.Mode.MessageBox;
                _checkLoginResponseState = ResponseState.success;
                _inputState = InputState.view_message;

                res = new Dictionary<string, object>();
                res.Add("title", GlobalConstants.FormLoginInputConstants.SuccessTitle);
                res.Add("description", string.Empty);
                res.Add("info_message", string.Format(GlobalConstants.FormLoginInputConstants.LoginWasSuccessfulyAccepted, _loginValue));

                _loginInputForm.ApplyParams(res);
                break;

            // A taken name is stored as error, so OK on this message returns to input with the
            // name kept for editing.
            case ResponseState.login_exists:
                _loginInputForm.ViewMode = FormLoginInput.Mode.MessageBoxError;
                _checkLoginResponseState = ResponseState.error;
                _inputState = InputState.view_message;

                res = new Dictionary<string, object>();
                res.Add("title", GlobalConstants.FormLoginInputConstants.ChooseAnotherLoginTitle);
                res.Add("description", string.Empty);
                res.Add("info_message", string.Format(GlobalConstants.FormLoginInputConstants.ErrorLoginAlreadyExists, _loginValue));

                _loginInputForm.ApplyParams(res);
                break;

            case ResponseState.error:
                _loginInputForm.ViewMode = FormLoginInput.Mode.MessageBoxError;
                _checkLoginResponseState = ResponseState.error;
                _inputState = InputState.view_message;

                res = new Dictionary<string, object>();
                res.Add("title", GlobalConstants.FormLoginInputConstants.ErrorTitle);
                res.Add("description", string.Empty);
                res.Add("info_message", GlobalConstants.FormLoginInputConstants.ConnectionLostError);

                _loginInputForm.ApplyParams(res);
                break;

            default: break;
        }
    }

    private string GetRequestJSON(string name)
    {
        _checkLoginResponseState = ResponseState.none;

        // uid comes from UserInfo, and result is left unset in the request.
        return JsonWriter.Serialize(new ContainsNameRequest { uid = MonoSingleton<UserInfo>.get.uniqueIdentifier, name = name });
    }

    private string SplitErrorResponse(string response_error)
    {
        string result = string.Empty;
        int maxLine = 70;

        MatchCollection lines = Regex.Matches(response_error, "(.{0," + maxLine.ToString() + "})");

        for (int i = 0; i < lines.Count; i++)
        {
            result += lines[i].Value;

            if (i + 1 == 1)
            {
                if (lines.Count > 1)
                {
                    result += " ...";
                }
                break;
            }

            result += "\n";
        }
        return result;
    }

    /// <summary>
    /// Turns spaces into underscores and accepts the name only if it has at least three ASCII
    /// letters, digits, underscores or hyphens; otherwise it returns empty. For example, "John Doe"
    /// gives "John_Doe" and "Jo" gives empty.
    /// </summary>
    private string CheckAllowableName(string name)
    {
        name = name.Replace(" ", "_");
        fxLog.Debug(this, "Name: " + name);
        if (Regex.IsMatch(name, @"^[\dA-Za-z_\-]{3,}$"))
        {
            return name;
        }
        return string.Empty;
    }

    private void CheckSocialName()
    {
        _prompt = GlobalConstants.FormLoginInputConstants.PromptText;

        // A social name is only offered when the social user has one and nothing has been typed
        // yet.
        if (MonoSingleton<SocialAPI>.get.SocialUser.has_gc() &&
           string.IsNullOrEmpty(_loginValue))
        {
            _hasSocialName = true;
            _loginValue = CheckAllowableName(MonoSingleton<SocialAPI>.get.SocialUser.gc_name);

            // Running the change handler passes the name through FilterTextSymbols and updates the
            // OK button and the description. It also counts as input started for the statistic.
            this.OnInputStringChanged(_loginValue);

            // A name that passed the check also becomes the prompt, which marks it as an untouched
            // prefill.
            if (!string.IsNullOrEmpty(_loginValue))
            {
                _prompt = _loginValue;
            }
        }

        _loginInputForm.SetPrompt(_prompt);
    }

    private void InitializeInputLogicParamsSubscribeToManagerEventsAndStartInput()
    {
        _input = MonoSingleton<InputString>.get;
        SubscribeToInputManagerEvents();

        Dictionary<string, object> res = new Dictionary<string, object>();
        res.Add("title", GlobalConstants.FormLoginInputConstants.Title);
        res.Add("description", _loginValue);
        res.Add("info_message", string.Empty);
        res.Add("under_input_box_message", string.Empty);

        _loginInputForm.ApplyParams(res);

        // The initial visual states depend on the manager's input type, so _input has to be
        // assigned before this call.
        _loginInputForm.ControlInitialVisualElementsStates(_input.manager.GetInputType());

        CheckSocialName();

        // An untouched social prefill is left on screen without starting input; pressing the input
        // box clears it and starts typing.
        if (_hasSocialName && _prompt == _loginValue)
        {
            return;
        }
        _input.manager.InputRestart(_loginValue, 0.2f);
    }

    private void SubscribeToInputManagerEvents()
    {
        _input.manager.InputStarted += this.OnInputStarted;
        _input.manager.CheckStopInput += OnCheckStopInput;
        _input.manager.InputStringChanged += this.OnInputStringChanged;
        _input.manager.InputCompleted += this.OnInputCompleted;
        _input.manager.InputCompletedByEnterKey += OnEnterPressedInInputProcess;
        _input.manager.InputCompletedByBreakOrWasCanceled += this.OnInputCompletedByBreakOrWasCanceled;
        _input.manager.EnterKeyPressed += this.OnEnterKeyPressed;
    }

    private void UnsubscribeFromInputManagerEvents()
    {
        _input.manager.InputStarted -= this.OnInputStarted;
        _input.manager.CheckStopInput -= OnCheckStopInput;
        _input.manager.InputStringChanged -= this.OnInputStringChanged;
        _input.manager.InputCompleted -= this.OnInputCompleted;
        _input.manager.InputCompletedByEnterKey -= OnEnterPressedInInputProcess;
        _input.manager.InputCompletedByBreakOrWasCanceled -= this.OnInputCompletedByBreakOrWasCanceled;
        _input.manager.EnterKeyPressed -= this.OnEnterKeyPressed;
    }

    /// <summary>
    /// Breaking or cancelling input only deselects the box and stops the cursor; the input and
    /// response states are left unchanged.
    /// </summary>
    private void OnInputCompletedByBreakOrWasCanceled(string inputResult)
    {
        _loginInputForm.Selected = false;
        _loginInputForm.Cursor.StopCursor(true);
    }

    /// <summary>
    /// While a check is pending, the text passes through untouched. Otherwise the box is
    /// deselected, and in the none state with at least three characters, Enter requests a check
    /// just as OK does.
    /// </summary>
    private string OnEnterPressedInInputProcess(string text, bool enterKeyPressedEmulation)
    {
        if (_inputState == InputState.check_login)
        {
            return text;
        }
        _justAfterPause = false;
        _loginInputForm.Selected = false;
        _loginInputForm.Cursor.StopCursor(true);

        if (_inputState == InputState.none)
        {
            if (!string.IsNullOrEmpty(_loginValue) &&
                _loginValue.Length >= 3)
            {
                _inputState = InputState.check_login;
            }
        }

        return text;
    }

    /// <summary>
    /// Enter acts as OK only to dismiss a result message, and only for the StandaloneOrEditorOrWeb
    /// input type.
    /// </summary>
    private void OnEnterKeyPressed()
    {
        if (_inputState != InputState.view_message)
        {
            return;
        }
        if (_input.manager.GetInputType() !=
            InputString.InputType.StandaloneOrEditorOrWeb)
        {
            return;
        }
        // No class name or parameters are needed, because OnOkPressed reads only the tool's state.
        OnOkPressed(null, null);
    }

    /// <summary>
    /// OK behaves by state: it is ignored during a check, requests a check in none, and in
    /// view_message either finishes after a success or returns to input.
    /// </summary>
    private void OnOkPressed(string className, Dictionary<string, object> params_)
    {
        if (_inputState == InputState.check_login)
        {
            return;
        }

        if (_inputState == InputState.none)
        {
            _justAfterPause = false;
            _inputState = InputState.check_login;

            // When the manager reports dontwork, the wait job and check start directly from here;
            // otherwise they start in OnInputCompleted once the manager completes input.
            if (_input.manager.GetState() == FormLoginInputCursor.State.dontwork)
            {

                _loginInputForm.GoToDisabledOkButtonState();
                CreateShowWaitMessageJob();
            }
            return;
        }
        if (_inputState == InputState.view_message)
        {
            if (_checkLoginResponseState == ResponseState.success)
            {
                _inputState = InputState.success;
                // Destroy relies on the response state still being success, which is how it knows
                // to save _loginValue as the user name.
                Destroy();
            }
            else
            {
                // After any failure, the form goes back to input mode and input restarts with the
                // rejected name as the starting text.
                _inputState = InputState.none;
                _loginInputForm.ViewMode = FormLoginInput.Mode.LoginInput;

                Dictionary<string, object> res = new Dictionary<string, object>();
                res.Add("title", GlobalConstants.FormLoginInputConstants.Title);
                res.Add("description", _loginValue);
                res.Add("info_message", string.Empty);
                res.Add("under_input_box_message", string.Empty);
                _loginInputForm.ApplyParams(res);

                _input.manager.InputRestart(_loginValue, 0.2f);
            }
        }
    }

    /// <summary>
    /// Resets the input and response states and clears the name. The manager is only stopped when
    /// stopManager is true and _input has been assigned.
    /// </summary>
    private void ClearLoginInputFormParams(bool stopManager = true)
    {
        _justAfterPause = false;
        _loginValue = string.Empty;
        _inputState = InputState.none;
        _checkLoginResponseState = ResponseState.none;
        if (stopManager && _input != null)
        {
            _input.manager.Stop();
        }
    }

    private void OnLaterPressed(string className, Dictionary<string, object> params_)
    {
        Destroy();
    }

    /// <summary>
    /// Pausing selects the box only in input mode with nothing typed. Resuming restarts input with
    /// the current value, except in the cases listed below.
    /// </summary>
    private void OnLoginInputFormPaused(bool pause)
    {
        _justAfterPause = true;
        if (pause)
        {
            _loginInputForm.Selected = _loginInputForm.ViewMode ==
                                        FormLoginInput.Mode.LoginInput &&
                                       string.IsNullOrEmpty(_loginValue);
            return;
        }

        // если успешный ввод, неуспешный ввод или проверка логина и продолжение ввода недопустимо
        if (_checkLoginResponseState == ResponseState.success ||
            _checkLoginResponseState == ResponseState.wait ||
            _inputState == InputState.check_login ||
            _inputState == InputState.view_message)
        {
            return;
        }

        _input.manager.InputRestart(_loginValue, 0.2f);
    }

    private void OnLoginInputFormInputBoxPressed()
    {
        MapView.PlaySound2D(
            string.Format(
                "{0}.{1}",
                "gui",
                "text_output"));

        // если успешный ввод, неуспешный ввод или проверка логина и продолжение ввода недопустимо
        if (_checkLoginResponseState == ResponseState.success ||
            _checkLoginResponseState == ResponseState.wait ||
            _inputState == InputState.check_login ||
            _inputState == InputState.view_message)
        {
            return;
        }

        // A still untouched social prefill is cleared on the first press: the change handler
        // disables OK for the empty text, and the standard prompt returns.
        if (_hasSocialName && _loginValue == _prompt)
        {
            _loginValue = string.Empty;
            this.OnInputStringChanged(_loginValue);

            _prompt = GlobalConstants.FormLoginInputConstants.PromptText;
            _loginInputForm.SetPrompt(_prompt);
        }
        _loginInputForm.Selected = true;
        _loginInputForm.Cursor.StartCursor(true);
        _input.manager.InputRestart(_loginValue, 0.2f);
    }

    public override void Destroy(bool stopAllJobs = false)
    {
        // Returns at once when the tool is already being destroyed, so the name update and
        // statistics cannot run twice.
        if (_isDestroying)
        {
            return;
        }
        BuilderMapView bmv = View as BuilderMapView;
        // When the builder view itself is being torn down, the tool is destroyed without saving a
        // name or sending statistics.
        if (bmv != null &&
            bmv.Destroying)
        {
            base.Destroy(stopAllJobs);
            return;
        }

        // Only a success result with a non-empty name updates UserInfo, refreshes FormPlayer's
        // name and the builder view's name check, and sends the completed statistic. Every other
        // exit, such as Later, sends the not-input statistic.
        if (_checkLoginResponseState == ResponseState.success &&
            !string.IsNullOrEmpty(_loginValue))
        {
            MonoSingleton<UserInfo>.get.userName = _loginValue;

            FormPlayer fpl = MonoSingleton<GUIBehaviour>.get.FindForm<FormPlayer>();
            if (fpl != null)
            {
                fpl.UpdatePlayerName();
            }

            BuilderMapView builderMapView = View as BuilderMapView;
            if (builderMapView != null)
            {
                builderMapView.CheckHasName();
            }

            MonoSingleton<StatUtils>.get.sendLoginInputCompletedSuccessfuly();
        }
        else
        {
            MonoSingleton<StatUtils>.get.sendLoginInputHasNotBeenInputed();
        }
        base.Destroy(stopAllJobs);
    }

    private void SendMobileInputStartedStatistic()
    {
        if (!_inputStarted)
        {
            MonoSingleton<StatUtils>.get.sendLoginInputStarted();
            _inputStarted = true;
        }
    }
}
