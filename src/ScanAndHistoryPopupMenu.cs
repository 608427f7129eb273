/*
 * Holds a popup's visit and replay widgets; ReplayVisible shows or hides the replay one.
 */
using PureGUI;
using UnityEngine;

public class ScanAndHistoryPopupMenu : MonoBehaviour
{
    public PureWidget visitButton;
    public PureWidget replayButton;

    public bool ReplayVisible
    {
        get { return replayButton.Active; }
        set { replayButton.Active = value; }
    }
}
