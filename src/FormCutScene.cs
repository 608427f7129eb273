using System.Collections;
using PureGUI;
using UnityEngine;

/// <summary>
/// Letterbox bars shown while the camera flies over the base at the start. CutScene is the length
/// of the cut scene in seconds, as the server sends it in user.show_cut_scene.value; setting it
/// again restarts the count. When the time is up the bars are hidden and AnimationCompleted is
/// raised, also for a length of zero and also while the form itself is hidden.
/// </summary>
public class FormCutScene : PureForm
{
    public PureWidget TopBar;
    public PureWidget BottomBar;

    public Callback AnimationCompleted;

    private int _cutScene;
    private Job _cutSceneJob;

    public int CutScene
    {
        get { return _cutScene; }
        set
        {
            _cutScene = value;
            JobHelper.kill_job(_cutSceneJob);
            _cutSceneJob = new Job(CutSceneRoutine(value));
        }
    }

    private IEnumerator CutSceneRoutine(int seconds)
    {
        SetBarsActive(seconds > 0);

        // One frame first, so a handler added right after the assignment is in place.
        yield return null;

        float endTime = Time.realtimeSinceStartup + seconds;
        while (Time.realtimeSinceStartup < endTime)
        {
            yield return null;
        }

        SetBarsActive(false);
        if (AnimationCompleted != null)
        {
            AnimationCompleted();
        }
    }

    private void SetBarsActive(bool value)
    {
        TopBar.Active = value;
        BottomBar.Active = value;
    }

    protected override void OnDestroy()
    {
        JobHelper.kill_job(_cutSceneJob);
        base.OnDestroy();
    }
}
