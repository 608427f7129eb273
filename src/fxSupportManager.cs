using UnityEngine;

/// <summary>
/// fxSupport Manager. Shows the native review dialog and relays its answers.
/// </summary>
public class fxSupportManager : MonoSingleton<fxSupportManager>
{
	public static event System.Action askForReviewWillOpenMarketEvent;
	public static event System.Action askForReviewRemindMeLaterEvent;
	public static event System.Action askForReviewDontAskAgainEvent;

	public void askForReviewWillOpenMarket(string message)
	{
		if (askForReviewWillOpenMarketEvent != null)
			askForReviewWillOpenMarketEvent();
	}

	public void askForReviewRemindMeLater(string message)
	{
		if (askForReviewRemindMeLaterEvent != null)
			askForReviewRemindMeLaterEvent();
	}

	/// <summary>
	/// Take a screenshot and save it to file.
	/// </summary>
	/// <param name="path">File path</param>
	public void TakeScreenshot(string path)
	{
		Application.CaptureScreenshot(path);
	}

	public void askForReviewDontAskAgain(string message)
	{
		if (askForReviewDontAskAgainEvent != null)
			askForReviewDontAskAgainEvent();
	}

	public bool askForReview(string title, string message, string button_market, string button_later, string button_never, out string error)
	{
		error = string.Empty;
		try
		{
			#if UNITY_ANDROID
			if (Application.platform == RuntimePlatform.Android)
			{
				using (var klass = new AndroidJavaClass("gl.fx.galaxycontrol.fxSupport"))
				{
					if (klass != null)
					{
						using (var instance = klass.CallStatic<AndroidJavaObject>("instance"))
						{
							if (instance != null)
							{
								instance.Call("askForReviewNow", title, message, button_market, button_later, button_never);
								return true;
							}
							else
							{
								error = "instance is null!";
								fxLog.Error(new System.Exception(error));
							}
						}
					}
					else
					{
						error = "klass is null!";
						fxLog.Error(new System.Exception(error));
					}
				}
			}
			else
			#endif  // #if UNITY_ANDROID

			{
				error = "Target platform does not support 'Rate Me' dialog";
			}
			return false;
		}
		catch (System.Exception e)
		{
			error = e.ToString();
			return false;
		}
	}
}
