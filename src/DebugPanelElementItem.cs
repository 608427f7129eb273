/*
 * Scroll row for one DebugPanelElement. Refresh shows either a button or a checkbox with the
 * element's title, records its ids and copies its callback and argument. Call later runs that
 * callback.
 */
using UnityEngine;

public class DebugPanelElementItem : PureGUI.PureScrollItem
{
    //=========================
    //Variable
    //=========================
    public PureGUI.PureButton   ElemButton;                 //созд.
    public PureGUI.PureCheckBox ElemCheckBox;               //созд.
    public PureGUI.PureFXFLabelWidget ButtonText;           //созд.
    public PureGUI.PureFXFLabelWidget CheckBoxText;         //созд.

    private bool _isToggleEnabled;                          //определ. при Refresh
    public Callback Subscription;
    public CallbackObject SubscriptionWithArgument;

    public object CallbackArgument;
    public int ElementId = -1;

    public int ElementMenuLevel;

    public DebugPanelElement CurrentElementScrollData;      //для пост-отладки


    protected override void OnEnable()
    {
        base.OnEnable();

    }

    protected override void OnDisable()
    {
        base.OnDisable();

    }


    //=========================
    //Методы
    //=========================
    public override void Refresh(PureGUI.IScrollItemData data)
    {
        // data must be a DebugPanelElement; any other type leaves info null, and the next read
        // throws.
        DebugPanelElement info = data as DebugPanelElement;
        CurrentElementScrollData = info;

        _isToggleEnabled = info.IsCheckBox;

        ElemButton.Active = !_isToggleEnabled;
        ElemCheckBox.Active = _isToggleEnabled;

        ElemCheckBox.IsChecked = info.CurrentCheckState;

        ButtonText.TextWithColor = info.Title;
        CheckBoxText.TextWithColor = info.Title;

        ElementMenuLevel = info.MenuLevel;

        // Hashes the level number joined to the title. Example: level 12 and title "Log" hash
        // "12Log". The result therefore differs from the element's own Id, which hashes the title
        // alone.
        ElementId = (info.MenuLevel + info.Title).GetHashCode();

        // Each callback field is overwritten only when the incoming element supplies it, so on a
        // reused row the other field keeps its earlier value. Call chooses between the two by
        // CallbackArgument.
        if (info.Subscription != null)
        {
            Subscription = info.Subscription;
        }
        else if (info.Argument != null)
        {
            SubscriptionWithArgument = info.SubscriptionWithArgument;
        }

        CallbackArgument = info.Argument;
    }



    public void Call()
    {
        // A null argument selects the plain callback and a non-null one selects the argument
        // callback. A missing delegate makes the call do nothing.
        if (CallbackArgument == null)
        {
            if (Subscription != null) Subscription();
        }
        else
        {
            if (SubscriptionWithArgument != null) SubscriptionWithArgument(CallbackArgument);
        }
    }

}
