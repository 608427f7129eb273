using PureGUI;
using UnityEngine;

/// <summary>
/// Battle countdown: the time until the battle begins, then the time until it ends (or until the
/// retreat ends). The copy inside the replay form says "replay" instead of "battle".
/// </summary>
public class FormAttackTimer : PureForm
{
    public PureFXFLabelWidget TitleText;
    public PureFXFLabelWidget TimeText;

    /// <summary>Set on the timer used by the replay form.</summary>
    public bool IsReplayTimer;

    /// <summary>
    /// timeLeft is in whole seconds; a negative value shows as zero.
    /// </summary>
    public void ShowTime(float timeLeft, bool battleStarted, bool retreat)
    {
        string title;
        if (retreat)
        {
            title = GlobalConstants.FormAttackTimerConstants.RetreatEndInText;
        }
        else if (battleStarted)
        {
            title = IsReplayTimer ? GlobalConstants.FormAttackTimerConstants.ReplayEndInText : GlobalConstants.FormAttackTimerConstants.BattleEndInText;
        }
        else
        {
            title = IsReplayTimer ? GlobalConstants.FormAttackTimerConstants.ReplayStartInText : GlobalConstants.FormAttackTimerConstants.BattleStartInText;
        }

        TitleText.Text = title;
        TimeText.Text = FormUtility.FormatSeconds(Mathf.Max(0, (int)timeLeft), false, true);
    }
}
