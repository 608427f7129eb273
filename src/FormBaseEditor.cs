/*
 * A panel form that turns the editor's state into button looks and forwards clicks to the tool
 * through its callbacks. The enable-state properties only push their value into the buttons and
 * keep no copy of it. The erase-mode flag is the one piece of state kept here, and its label is
 * redrawn from it each time the form is enabled. RefreshScroll feeds the EditObjectData list to
 * the scroll as its row data. A clicked row hands that same object back through ItemClicked. Each
 * click handler does nothing while its callback is unset.
 */
using System.Collections.Generic;
using System.Linq;
using PureGUI;

/// <summary>
/// The base editor's panel: the scroll of pieces taken off the map (one row per kind and level),
/// the save, return, remove-all and erase-mode buttons, and the hints that point at the scroll.
/// </summary>
public class FormBaseEditor : PureForm
{
    public Callback SaveAndReturnCallback;
    public Callback ReturnWithoutSavingCallback;
    public Callback RemoveAllObjectsCallback;
    public Callback EnterEraseModeCallback;
    public CallbackEditObjectData ItemClicked;

    public PureScrollList Scroll;

    public PureButton SaveButton;
    public PureButton ReturnButton;
    public PureButton RemoveAllButton;
    public PureButton EraseModeButton;

    public PureFXFLabelWidget EditorModeText;
    public PureFXFLabelWidget SaveButtonText;
    public PureFXFLabelWidget ReturnButtonText;
    public PureFXFLabelWidget RemoveAllButtonText;
    public PureFXFLabelWidget EraseModeButtonText;

    public PureWidget TapHereGroup;
    public PureFXFLabelWidget TapHereText;
    public PureWidget SelectObjectHintGroup;
    public PureFXFLabelWidget SelectObjectHintText;
    /// <summary>The place the tutorial arrow points at.</summary>
    public PureWidget ArrowPointer;

    /// <summary>
    /// Backing field for the property below; it keeps its value while the form is disabled, so
    /// OnEnable can rebuild the label from it.
    /// </summary>
    private bool _eraseModeButtonSwitchedOn;

    public bool EraseModeButtonSwitchedOn
    {
        get { return _eraseModeButtonSwitchedOn; }
        set
        {
            _eraseModeButtonSwitchedOn = value;
            EraseModeButtonText.Text = value
                ? GlobalConstants.FormBaseEditorConstants.EraseModeButtonSwitchedOnText
                : GlobalConstants.FormBaseEditorConstants.EraseModeButtonSwitchedOffText;
        }
    }

    /// <summary>
    /// These three properties only have setters: the form keeps no copy of the enable state, so the
    /// buttons' own Enabled values are the only record of it.
    /// </summary>
    public bool RemoveAllButtonEnableState
    {
        set { SetButtonEnableState(RemoveAllButton, value); }
    }

    public bool SaveButtonEnableState
    {
        set { SetButtonEnableState(SaveButton, value); }
    }

    public bool EraseModeButtonEnableState
    {
        set { SetButtonEnableState(EraseModeButton, value); }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        EditorModeText.Text = GlobalConstants.FormBaseEditorConstants.EditorModeText;
        SaveButtonText.Text = GlobalConstants.FormBaseEditorConstants.SaveButtonTextText;
        ReturnButtonText.Text = GlobalConstants.FormBaseEditorConstants.ReturnLaterButtonText;
        RemoveAllButtonText.Text = GlobalConstants.FormBaseEditorConstants.RemoveAllButtonTextText;
        TapHereText.Text = GlobalConstants.FormBaseEditorConstants.TapHereText;
        SelectObjectHintText.Text = GlobalConstants.FormBaseEditorConstants.SelectObjectText;
        // The erase button's label gets no fixed text above; assigning the stored flag back
        // through the property picks the on or off text, so the label matches the flag after every
        // enable.
        EraseModeButtonSwitchedOn = _eraseModeButtonSwitchedOn;
    }

    /// <summary>
    /// A disabled button is also drawn in grayscale, and an enabled one in colour, so the look
    /// always follows Enabled.
    /// </summary>
    private static void SetButtonEnableState(PureButton button, bool enable)
    {
        button.Enabled = enable;
        button.SetGrayscalesValueForStates(!enable);
    }

    /// <summary>
    /// Shows the pieces; unless told otherwise the scroll moves to the selected row.
    /// </summary>
    public void RefreshScroll(List<EditObjectData> objects, bool ignoreScrollMoveToSelected)
    {
        // The rows are the same EditObjectData objects in the same order, so index i in objects is
        // row i in the scroll, and a clicked row can be cast back to EditObjectData.
        Scroll.Refresh(objects.Cast<IScrollItemData>().ToList());

        if (!ignoreScrollMoveToSelected)
        {
            // FindIndex gives the first Selected row or -1; for states [other, Selected, Selected]
            // the scroll moves to row 1, and with no Selected row it stays where it is.
            int selected = objects.FindIndex(o => o.State == EditWidgetState.Selected);
            if (selected >= 0)
            {
                Scroll.ScrollTo(selected, true);
            }
        }
    }

    public void SetTapHereActive(bool value)
    {
        TapHereGroup.Active = value;
    }

    public void SetSelectObjectHint(bool value)
    {
        SelectObjectHintGroup.Active = value;
    }

    private void EditItemClicked_PureMessage(object sender)
    {
        // Walks up from the clicked widget to its row; clicks that come from outside a row, or
        // rows whose data is not EditObjectData, are ignored.
        var item = FormUtility.FindParentWidgetItem<EditBaseItemWidget>(sender as PureWidget);
        if (item == null)
        {
            return;
        }
        var data = item.ScrollItemData as EditObjectData;
        if (data != null && ItemClicked != null)
        {
            ItemClicked(data);
        }
    }

    /// <summary>
    /// Like the other button handlers, a click does nothing while the matching callback is unset.
    /// </summary>
    private void SaveAndReturn_PureMessage(object sender)
    {
        if (SaveAndReturnCallback != null)
        {
            SaveAndReturnCallback();
        }
    }

    private void ReturnWithoutSaving_PureMessage(object sender)
    {
        if (ReturnWithoutSavingCallback != null)
        {
            ReturnWithoutSavingCallback();
        }
    }

    private void RemoveAll_PureMessage(object sender)
    {
        if (RemoveAllObjectsCallback != null)
        {
            RemoveAllObjectsCallback();
        }
    }

    private void EraseMode_PureMessage(object sender)
    {
        if (EnterEraseModeCallback != null)
        {
            EnterEraseModeCallback();
        }
    }
}
