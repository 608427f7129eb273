/*
 * Watches for a four-finger touch. If it is held for WaitingTime seconds, the listener takes a
 * screenshot, scales it down to at most 800 pixels wide, encodes it as JPEG and hands it to
 * EmailManager to compose a support email. Only one such job runs at a time, because _job is set
 * when Compose starts it and cleared by the completion handler. On stage builds with the debug
 * panel option on, four fingers instead toggle the pure-camera GUI once per touch, and the
 * screenshot path is skipped.
 */
using System.Collections;
using UnityEngine;

public class SupportEventListener : MonoSingleton<SupportEventListener>
{
    public float WaitingTime = 2.0f;
    const int SupportTouchCount = 4;
    const int newWidth = 800;

    private Job _job;
    private Texture2D _tex;
    private byte[] _jpg;
    private bool _pureCameraActivityUpdated;

    private static bool IsFourTouches()
    {
        return Input.touchCount == SupportTouchCount;
    }

    private void Update()
    {
        if (CheckShowHideGuiMode())
        {
            return;
        }

        if (_job == null && IsFourTouches())
        {
            Compose();
        }
    }

    public void Compose()
    {
        if (_job != null)
        {
            return;
        }

        _job = new Job(WaitForComposeSupport());
        _job.jobComplete += JobCompleteHandler;
        _job.start();
    }

    private void DestroyJob()
    {
        _job.jobComplete -= JobCompleteHandler;
        _job = null;
    }

    private void JobCompleteHandler(bool killed)
    {
        DestroyJob();
    }

    IEnumerator WaitForComposeSupport()
    {
        var waitUntil = Time.realtimeSinceStartup + WaitingTime;
        // Any frame without exactly four touches ends the coroutine early, so a brief touch does
        // not take a screenshot.
        while(Time.realtimeSinceStartup < waitUntil)
        {
            if (IsFourTouches())
            {
                yield return null;
            }
            else
            {
                yield break;
            }
        }

        // Waiting for the end of the frame lets ReadPixels capture the fully rendered frame.
        yield return new WaitForEndOfFrame();

	    var width = Screen.width;
        var height = Screen.height;
        _tex = new Texture2D(width, height, TextureFormat.RGB24, false);
        _tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
        _tex.Apply();

        yield return new WaitForEndOfFrame();

        if (width > newWidth)
        {
            // Keeps the aspect ratio, e.g. 1600x1200 scales by 0.5 to 800x600.
            float scale = (float)newWidth / width;
            var newHeight = (int)(height * scale);
            yield return StartCoroutine(TextureScaler.Scale(_tex, newWidth, newHeight));
        }

        // encode to jpg
        var encoder = new JPGEncoder(_tex);
        while (!encoder.isDone)
        {
            yield return null;
        }
        _jpg = encoder.GetBytes();


        bool emailComposed = false;

        // The flag is set by EmailManager's callback. The loop below waits for that signal.
        MonoSingleton<EmailManager>.get.composeZenDeskSupportEmail(_jpg, () =>
        {
            emailComposed = true;
        } );

        while (!emailComposed)
        {
            yield return null;
        }

        // wait 
        var time = Time.realtimeSinceStartup;
        // Keeps the job alive, and so keeps _job set, for another WaitingTime seconds. This stops
        // Update from starting a new capture while fingers are still down.
        while (Time.realtimeSinceStartup - time < WaitingTime)
        {
            yield return null;
        }
    }

    private bool CheckShowHideGuiMode()
    {
        bool res = ShowHideGUIMode();
        if (res)
        {
            if (IsFourTouches())
            {
                ActivateDiactivatePureCamera();
            }
            else
            {
                // Reset whenever there are not exactly four touches, so the next four-finger touch
                // toggles the GUI again.
                _pureCameraActivityUpdated = false;
            }
        }
        return res;
    }

    private bool ShowHideGUIMode()
    {
        if (!Feature.IsItStage())
        {
            return false;
        }

        return FormDebugPanel.ShowHideGUIBy4Fingers;
    }

    private void ActivateDiactivatePureCamera()
    {
        if (_pureCameraActivityUpdated)
        {
            return;
        }

        PureGUI.PureCamera.ShowHideGUI();
        _pureCameraActivityUpdated = true;
    }
}
