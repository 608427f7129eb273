/*
 * Controls the screen sleep timeout: DisableScreenTimeout keeps the screen on, and
 * RevertToSystemTimeout restores the system setting, on Android and iPhone only after a delay run
 * as a Job. The shared revertSleepTimeoutJob links the two, so disabling cancels a pending revert.
 */
using UnityEngine;
using System.Collections;

public static class WakeLogUtils {
    private static Job revertSleepTimeoutJob;
    /// <summary>
    /// Seconds to wait on mobile before the system timeout is restored.
    /// </summary>
    public static readonly int revertSleepTime = 60; // s

    public static void DisableScreenTimeout()
    {
        fxLog.Debug ("WakeLogUtils -> DisableScreenTimeout", "Disabling screen timeout");

        if(revertSleepTimeoutJob != null)
        {
            fxLog.Debug ("WakeLogUtils -> DisableScreenTimeout", "Job for reverting screen timeout is running. Killing it");
            // Without the kill, a revert started earlier would re-enable sleep while the screen is
            // meant to stay on.
            revertSleepTimeoutJob.kill ();
        }

        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    public static void RevertToSystemTimeout()
    {
        fxLog.Debug ("WakeLogUtils -> RevertToSystemTimeout", "Reverting to system timeout");

        if (PlatformHelper.currentPlatform() == Platforms.android || PlatformHelper.currentPlatform () == Platforms.iphone)
        { 
            // A running countdown is not restarted: calls at 10 s and 30 s both lead to a revert
            // near 70 s.
            if(revertSleepTimeoutJob == null || !revertSleepTimeoutJob.running)
            {
                fxLog.Debug ("WakeLogUtils -> RevertToSystemTimeout", "Starting sleep timeout revert job");
                revertSleepTimeoutJob = Job.make(RevertSleepTimeoutToSystemSetting(),true);
            }
            else
            {
                fxLog.Debug ("WakeLogUtils -> RevertToSystemTimeout", "Not starting sleep timeout revert job because it already running");
            }
        } 
        else 
        { // See http://docs.unity3d.com/ScriptReference/Screen-sleepTimeout.html
			Screen.sleepTimeout = SleepTimeout.SystemSetting;
        }
    }

    private static IEnumerator RevertSleepTimeoutToSystemSetting()
    {
		// realtimeSinceStartup ignores Time.timeScale, so the delay holds even when game time is
		// paused.
		float waitUntil = Time.realtimeSinceStartup + revertSleepTime;
		while (Time.realtimeSinceStartup < waitUntil)
			yield return null;

        Screen.sleepTimeout = SleepTimeout.SystemSetting;
    }

    //Helper function
    public static bool IsRevertJobRunning()
    {
        return revertSleepTimeoutJob != null && revertSleepTimeoutJob.running;
    }
}
