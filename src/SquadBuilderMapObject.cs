/*
 * Shows squad donation state on a builder-base object. Static helpers read squad values from the
 * user data, and the hint bubble, request progress and expiry callback are derived from those
 * values and the server time. GetLastRequestTime, the seconds until the stored request time, feeds
 * HasActiveRequestAndNormalState, RequestTimePercent and RaiseRequestExpired.
 */
using UnityEngine;

/// <summary>
/// Squad MapObject on builder base.
/// </summary>
public class SquadBuilderMapObject : BuilderMapObject
{
    /// <summary>
    /// The request time for which RequestExpiredCallback last fired, or -1 before the first firing.
    /// </summary>
    int _requestExpiredCalled = -1;
    public Callback RequestExpiredCallback;

    public static bool AtLeastSquadLevelOneBuilt()
    {
        return ClassSingleton<LibModel>.get.Get("user", "squad", "built") > 0;
    }

    public static int SquadDonateLimit()
    {
        return ClassSingleton<LibModel>.get.Get("user", "squad", "donate_limit");
    }

    public static int SquadCurrentArmyHousingSpace()
    {
        return ClassSingleton<LibModel>.get.Get("user", "squad", "cur_army");
    }

    public static int LastDonateRequest()
    {
        return ClassSingleton<LibModel>.get.Get("user", "squad", "request_at");
    }

    /// <summary>
    /// Updates the hint bubble only if it very necessary.
    /// </summary>
    public override void UpdateHintBubble()
    {
        if(ClassSingleton<LibModel>.get.TutorialCompleted())
        {
            if(ClassSingleton<LibModel>.get.squadId != 0)
            {
                // Hint for ready to donate or full house space.

				if (!HasActiveRequestAndNormalState() || Full())
				{
					// The bubble appears when no request is pending or when the squad army space
					// is full. Full takes precedence and shows the Full text; otherwise the bubble
					// shows Request.
					if (!Selected && !(ObjState is BuildingProcessState) && App.get.AppState == AppState.Builder && ObjectTransform != null)
					{
						if(_hintBubble == null) _hintBubble = ObjectsPool.instance.request_obj_instance("800002", "1", GameObject.transform.position, Quaternion.identity, ObjectPrefabType.Bubble);

						if (_hintBubble == null)
						{
							return;
						}
						SetBubbleRotationScript(_hintBubble, BubbleOffset);
						HintBubble hintBubbleScript = _hintBubble.GetComponent<HintBubble>();

						if (Full())
						{
							hintBubbleScript.UpdateHint(GlobalConstants.BubblesStrings.Full, string.Empty);
						}
						else
						{
							hintBubbleScript.UpdateHint(GlobalConstants.BubblesStrings.Request, string.Empty);
						}

						return;
					}
				}
            }
        }

        if (_hintBubble != null)
        {
            ReturnHintBubbleToPool();
        }
    }

    protected override void SetupIconForProgress()
    {
        // The component is looked up on every call, with no caching.
        ObjectPropertiesCommon op = _progressBubble.GetComponent<ObjectPropertiesCommon>();
        if(op == null)
        {
            return;
        }

        //Check if we are waiting for squad to load.
        //And show icon.
        if (ClassSingleton<LibModel>.get.OurSquadBasicInfo != null 
            && ClassSingleton<LibModel>.get.OurSquadBasicInfo.badge != null)
        {
            // When squad basic info and a badge are loaded, the normal and waiting states show the
            // icon group with the icon itself inactive. All other cases hide the group.
            if(ObjState is NormalState || ObjState is WaitForNormalState)
            {
                op.BubbleIconGroupTransform.gameObject.SetActive(true);
                op.BubbleIcon.Active = false;

                return;
            }
        }
        
        if(op.BubbleIconGroupTransform.gameObject.activeSelf)
        {
            op.BubbleIconGroupTransform.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Haves the active request and normal state.
    /// </summary>
    /// <returns><c>true</c>, if active request and normal state was haved, <c>false</c> otherwise.</returns>
    public bool HasActiveRequestAndNormalState()
    {
        int time = GetLastRequestTime();
        // A request counts as active only while its stored time is still in the future, the object
        // is in a normal or waiting state, and the user is in a squad.
        return (ObjState is NormalState || ObjState is WaitForNormalState) && time > 0 && ClassSingleton<LibModel>.get.IsInSquad;
    }

	public bool Full()
	{
		int donateLimit = SquadDonateLimit();
		int squadHousingSpace = SquadCurrentArmyHousingSpace();
		// Full when the current army housing space reaches the donate limit, for example 20 of 20.
		return squadHousingSpace >= donateLimit;
	}

    /// <summary>
    /// Sends the squad donation request.
    /// </summary>
    /// <returns>Request result</returns>
    public string SendDonateRequest(string message)
    {
        // Execute runs first with its first argument true, and only its error is checked. On
        // success a second run with false follows and the sent message string is returned;
        // otherwise the error is returned.
        SendRequestAction action = new SendRequestAction(Code, this.State, ObjectId, message, (int)Properties["donate_req_time"]);
        string err = action.Execute(true, true, true, true);
        if (string.IsNullOrEmpty(err))
        {
            action.Execute(false, true, true, true);
			return GlobalConstants.FormSelectedObjectConstants.DonateRequestSent;
        }
        return err;
    }

    /// <summary>
    /// Gets the request time in percents.
    /// </summary>
    /// <value>The request time percent.</value>
    public float RequestTimePercent
    {
        get
        {            
            // Seconds left over donate_req_time, clamped to 0..1. Example: 300 s left of 600 gives
            // 0.5, and an expired request gives 0.
            return Mathf.Clamp01(GetLastRequestTime() / float.Parse(Properties["donate_req_time"].ToString()));
        }
    }

    public void RaiseRequestExpired()
    {
        // The callback fires once per stored request time, after that time has passed. Example:
        // request_at 1000 and server time 1005 give -5, so it fires and stores 1000; later calls
        // skip until request_at changes. With exactly 0 seconds left, it does not fire yet.
        int expTime = LastDonateRequest();

        if (_requestExpiredCalled == -1 || _requestExpiredCalled != expTime)
        {
            if (GetLastRequestTime() < 0)
            {
                _requestExpiredCalled = expTime;
                if (RequestExpiredCallback != null)
                {
                    RequestExpiredCallback();
                }
            }
        }
    }

    public int GetLastRequestTime()
    {
        return LastDonateRequest() - MonoSingleton<SyncQueue>.get.serverTimeSec;
    }
}
