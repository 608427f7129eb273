/*
 * Shows a formatted total-time label and hides it when seconds are zero or negative.
 */
using UnityEngine;
using PureGUI;

public class TimerScript : MonoBehaviour
{
    public PureFXFLabelWidget TimerSprite;
    public void UpdateTimer(int seconds)
    {
        TimerSprite.Active = (seconds > 0);
        TimerSprite.Text = string.Format(GlobalConstants.BubblesStrings.TotalTimeFormat, FormUtility.FormatSeconds(seconds, false, true));
    }
}
