//+++++++++++++++++++++++++++++++++++
//данные которые передаются от выз. метода
//тогда, когда вызывающий метод уже находится  в функции-обработчике: DebugPanelInst.MakeVirtual
public class DebugPanelElement : PureGUI.IScrollItemData
{
    //=========================
    //Vars
    //=========================
    public bool          IsCheckBox;
    public string        Title = string.Empty;
    public bool          CurrentCheckState; //при добавлении делаем проверку и если есть просто ставим CurrentCheckState
    public object        Argument;
    /// <summary>
    /// Both fields hold string hash codes once a constructor runs; the -1 initializers are always
    /// overwritten.
    /// </summary>
    public int           MenuLevel = -1;
    public int           Id = -1;         //необходимо чтобы определить set or unset

    public Callback      Subscription;    //If call without argument
    public CallbackObject  SubscriptionWithArgument;

    //=========================
    //Functions
    //=========================
    public DebugPanelElement(string name, string menuLevel, Callback subscription, bool isCheckBox = false)
    {
        // Entry without an argument: SubscriptionWithArgument and Argument stay null, and that
        // null Argument is what makes DebugPanelElementItem.Call run the plain callback.
        IsCheckBox       = isCheckBox;
        Title            = name;
        Subscription     = subscription;
        // The menu level is stored as the hash of its name, so equal names give equal levels. A
        // null menuLevel throws here.
        MenuLevel        = menuLevel.GetHashCode();
        // Id depends on the title alone, so entries with the same title in different menus share
        // an Id.
        Id               = Title.GetHashCode();
    }

    public DebugPanelElement(string name, string menuLevel, CallbackObject subscriptionWithArgument, object argument, bool isCheckBox = false)
    {
        IsCheckBox               = isCheckBox;
        Title                    = name;
        SubscriptionWithArgument = subscriptionWithArgument;
        MenuLevel                = menuLevel.GetHashCode();
        // Argument needs to be non-null for this entry: DebugPanelElementItem copies
        // SubscriptionWithArgument only when Argument is set, and Call uses the argument callback
        // only then.
        Argument                 = argument;
        Id                       = Title.GetHashCode();
    }

    //=========================
    //Functions  (debugProposits)
    //=========================
    public void DebugString()
    {
        // Writes every field to the Unity console as one log entry. The callbacks print through
        // the delegates' ToString.
        UnityEngine.Debug.Log(".............................. DebugPanelElement::ToString()" +
                              "\nIsCheckBox: " + IsCheckBox +
                              "\nCurrentCheckState: " + CurrentCheckState +
                              "\nArgument: " + Argument +
                              "\nTitle: " + Title +
                              "\nCallback: [ " + Subscription + " ]" +
                              "\nCallbackObject: [ " + SubscriptionWithArgument + " ]" +
                              "\nMenuLevel: " + MenuLevel +
                              "\nId: " + Id + "\n");
    }

}
