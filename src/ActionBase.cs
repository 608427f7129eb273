/*
 * Builds a game command as an action name plus a parameter dictionary, and runs it either as a dry
 * simulation against the shared LibModel or by queuing it on LibProcessor. The constructor fills
 * object_id, cmd_version and an at timestamp that is clamped so it is never earlier than the
 * user's stored last_at. Execute switches LibModel.DryMode for the run and puts back the previous
 * value afterwards. In dry mode it calls ExecuteImmediate, turns the returned error map into the
 * text Result, commits the dry world into DryChanges and copies the logged unique gets. The error
 * helpers read the errors map kept from the last dry run.
 */
using System;
using System.Collections.Generic;

public abstract class ActionBase
{
    public readonly int Code;
    public readonly int State;
    public readonly int At;
    /// <summary>
    /// Filled only by a dry Execute, from LibModel.Commit. ExecuteImmediatelyIfChanges reads it to
    /// decide whether to run the action for real.
    /// </summary>
    public Changes DryChanges;
    /// <summary>
    /// Error map from the last dry run, whose values are read as dictionaries. It stays null until
    /// a dry Execute has run, and a real run does not update it.
    /// </summary>
    public Dictionary<string, object> errors;
    public string Result;
    public string[] UniqueGets;
    /// <summary>
    /// Invoked, if set, after the dry result is formatted and before the dry world is committed, so
    /// anything it changes still ends up in DryChanges.
    /// </summary>
    protected Callback ActionBeforeDryCommit;

    public Dictionary<string, object> Parameters = new Dictionary<string, object>();
    public bool SendAndCommit = true;

    public ActionBase(int code, int state, int objectId, int at = 0)
    {
        Code = code;
        State = state;
        AddParameter("object_id", objectId);
        AddParameter("cmd_version", CommandVersion());
        // An at of 0 means no timestamp was given. Server time is used, except during a Replay
        // with the tutorial done, where the last response's download_time is converted from
        // milliseconds to seconds, e.g. 5000500 gives 5000.
        if (at == 0)
        {
            int tempAt = MonoSingleton<SyncQueue>.get.serverTimeSec;
            if (MonoSingleton<App>.get.AppState == AppState.Replay &&
                ClassSingleton<LibModel>.get.TutorialCompleted() &&
                MonoSingleton<App>.get.LastResponse != null &&
                MonoSingleton<App>.get.LastResponse.system != null)
            {
                tempAt = (int)(MonoSingleton<App>.get.LastResponse.system.download_time / 1000);
            }
            // The clamp keeps the action from predating the user's last_at, e.g. server time 100
            // with last_at 120 sends 120.
            at = Math.Max(tempAt, ClassSingleton<LibModel>.get.Get("user", "other", "last_at"));
            AddParameter("at", at);
        }
        else
        {
            AddParameter("at", Math.Max(at, ClassSingleton<LibModel>.get.Get("user", "other", "last_at")));
        }
        // Read back from Parameters so that At matches exactly what is sent, including the clamp.
        At = (int) Parameters["at"];
    }

    /// <summary>
    /// For commands on no map object; they use the same code, state and id as the other such commands.
    /// </summary>
    public ActionBase() : this(40101, -1, 1)
    {
    }

    /// <summary>
    /// Derives an id from the hash of a fresh GUID, with Math.Abs applied to the hash.
    /// </summary>
    public static int GetActionId()
    {
        return Math.Abs(System.Guid.NewGuid().GetHashCode());
    }

    internal void SetIgnoreImmediateSend()
    {
        AddParameter("ignore_immediate_send", true);
    }

    protected virtual int CommandVersion()
    {
        return 1;
    }

    public abstract string ActionName { get; }

    /// <summary>
    /// Overwrites any existing value for the key, so later calls, such as a subclass's extra
    /// parameters, can replace object_id, cmd_version or at.
    /// </summary>
    public void AddParameter(string key, object value)
    {
        Parameters[key] = value;
    }

    public virtual string Execute(bool dry = true, bool sendAndCommit = true, bool doNotLogGets = true, bool clearDryWorld = true)
    {
        // A breadcrumb is left only for real sends of actions listed in
        // Breadcrumb.BreadcrumbActions.
        if (!dry && sendAndCommit && Breadcrumb.BreadcrumbActions.Contains(ActionName))
        {
            Bugsnag.leaveBreadcrumb("action_" +ActionName+"_"+Parameters["object_id"]);
        }
        // Save the caller's DryMode so the model is left in the mode it was in before this run.
        bool old = ClassSingleton<LibModel>.get.DryMode;
        ClassSingleton<LibModel>.get.DryMode = dry;
        SendAndCommit = sendAndCommit;

        Result = string.Empty;
        if (dry == false)
        {
            // A real run only queues the action. Result stays empty, and errors and DryChanges are
            // not updated here.
            ClassSingleton<LibProcessor>.get.EnqueueAction(this);
        }
        else
        {
            if (!doNotLogGets)
            {
                ClassSingleton<LibModel>.get.LogGets = true;
            }
            errors = ExecuteImmediate();
            Result = FormatResult(errors);
            if (ActionBeforeDryCommit != null)
            {
                ActionBeforeDryCommit();
            }
            // clearDryWorld is passed on to Commit. DryChanges then holds what the simulated
            // action changed.
            DryChanges = ClassSingleton<LibModel>.get.Commit(clearDryWorld);
            // Copy the model's UniqueGets into an array owned by this action.
            UniqueGets = new string[ClassSingleton<LibModel>.get.UniqueGets.Count];
            ClassSingleton<LibModel>.get.UniqueGets.CopyTo(UniqueGets);
            if (!doNotLogGets)
            {
                ClassSingleton<LibModel>.get.LogGets = false;
            }
        }

        ClassSingleton<LibModel>.get.DryMode = old;

        return Result;
    }

    private SyncData.SystemRequest _request;
    public SyncData.SystemRequest RequestAfterProcessing { get { return _request; } }

    public virtual Dictionary<string, object> ExecuteImmediate()
    {
        // A new request object is made only for real runs. Dry runs pass the existing _request to
        // Exec, which is null if no real run has happened.
        if (!ClassSingleton<LibModel>.get.DryMode)
        {
            _request = new SyncData.SystemRequest();
        }
        return ClassSingleton<LibProcessor>.get.Exec(Code, ActionName, State, Parameters, SendAndCommit, RequestAfterProcessing);
    }

    public string FormatResult(Dictionary<string, object> result)
    {
        if (result == null || result.Count == 0)
        {
            return string.Empty;
        }

        string formattedActionErrorMessage = null;
        bool hasActionErrorMessage = false;
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        // Only the first localized error message is appended. Errors without localized text add
        // each key: value pair followed by a space, e.g. {code: x} gives "code: x".
        foreach (string key in result.Keys)
        {
            formattedActionErrorMessage = L10N.FormatActionErrorMessage(result[key] as Dictionary<string, object>);
            if (!string.IsNullOrEmpty(formattedActionErrorMessage))
            {
                if (!hasActionErrorMessage)
                {
                    sb.Append(formattedActionErrorMessage + " ");
                }
                hasActionErrorMessage = true;
                continue;
            }

            foreach (KeyValuePair<string, object> v in result[key] as Dictionary<string, object>)
            {
                sb.Append(v.Key + ": ");
                sb.Append(v.Value.ToString() + " ");
            }
        }
        if (sb.Length > 1) sb.Remove(sb.Length - 1, 1);   // remove last space
        return sb.ToString();
    }

    /// <summary>
    /// Returns the value of the first entry in errors, as a dictionary. It returns null when errors
    /// is null or empty.
    /// </summary>
    public Dictionary<string, object> GetFirstError()
    {
        if (errors != null)
        {
            using (Dictionary<string, object>.Enumerator iter = errors.GetEnumerator())
            {
                if (iter.MoveNext())
                {
                    return iter.Current.Value as Dictionary<string, object>;
                }
            }
        }
        return null;
    }

    public string ErrorCode(Dictionary<string, object> error)
    {
        if (error == null)
        {
            return string.Empty;
        }

        // A missing code yields an empty string, the same result as a null error.
        return error.GetValueOrDefault("code", string.Empty).ToString();
    }

    /// <summary>
    /// Returns the shortfall of a named resource: required minus have, floored at 0, e.g. required
    /// 50 and have 30 give 20. A missing required or have counts as 0, and a name that is not a
    /// ResourceType yields null.
    /// </summary>
    public CostValueType GetInsufficientResource(Dictionary<string, object> error)
    {
        if (error.ContainsKey("name") &&
            Enum.IsDefined(typeof(ResourceType), error["name"].ToString()))
        {
            ResourceType name = (ResourceType) Enum.Parse(typeof(ResourceType),error["name"].ToString());
            int required = error.ContainsKey("required") ? (int)error["required"] : 0;
            int have = error.ContainsKey("have") ? (int)error["have"] : 0;
            int diff = required - have;
            if (diff < 0) diff = 0;
            return new CostValueType(diff, name);
        }
        return null;
    }

    /// <summary>
    /// set at parameterss to current server time
    /// </summary>
    public void UpdateAtParameter()
    {
        if (!Parameters.ContainsKey("at"))
        {
            AddParameter("at", MonoSingleton<SyncQueue>.get.serverTimeSec);
        }
        else
        {
            Parameters["at"] = MonoSingleton<SyncQueue>.get.serverTimeSec;
        }
    }


    /// <summary>
    /// dry mode run.
    /// execute for real if there are changes, else do nothing.
    /// </summary>
    public void ExecuteImmediatelyIfChanges()
    {
        // Runs inside our_world. A dry pass comes first. Only when it has no errors and a
        // non-empty DryChanges does a real queued run follow, after which the queued requests are
        // processed straight away.
        ClassSingleton<LibModel>.get.ExecuteOnWorld(ClassSingleton<LibModel>.get.our_world, () =>
        {
            string errors = Execute(true);
            if (!string.IsNullOrEmpty(errors))
            {
                fxLog.Error(this,errors);
            }
            else if (DryChanges != null && DryChanges.Count != 0)
            {
                Execute(false);
                ClassSingleton<LibProcessor>.get.ProcessRequests(true);
            }
        });
    }

    /// <summary>
    /// Prefers the first error whose code is not insufficient_resource. If every error has that
    /// code, it falls back to the first error.
    /// </summary>
    public Dictionary<string, object> GetFirstNonInsufficientResourceErrorOrFirst()
    {
        if (errors != null)
        {
            foreach (var error in errors)
            {
                if (ErrorCode(error.Value as Dictionary<string, object>) != "insufficient_resource")
                {
                    return error.Value as Dictionary<string, object>;
                }
            }
            return GetFirstError();
        }
        return null;
    }
}
