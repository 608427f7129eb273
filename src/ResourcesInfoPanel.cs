/*
 * Shows the player's minerals, uranium, gold ore and gems in four widget groups. On enable, Setup
 * first places the groups, using four x slots when Feature.GoldOreGUI() is on and three slots with
 * gold ore hidden otherwise. It then calls Refresh, which reads the amounts from the UserInfo
 * singleton and pushes each into its smooth counter or, lacking one, into its label. Refresh does
 * nothing until the singleton exists.
 */
using UnityEngine;
using PureGUI;

public class ResourcesInfoPanel : MonoBehaviour
{
    public PureWidget MineralsGroup;
    public PureWidget UraniumGroup;
    public PureWidget GoldOreGroup;
    public PureWidget GemsGroup;

    public PureFXFLabelWidget MineralsCounter;
    public PureFXFLabelWidget UraniumCounter;
    public PureFXFLabelWidget GoldOreCounter;
    public PureFXFLabelWidget GemsCounter;

    public SmoothTextCounter SmoothMineralsCounter;
    public SmoothTextCounter SmoothUraniumCounter;
    public SmoothTextCounter SmoothGoldOreCounter;
    public SmoothTextCounter SmoothGemsCounter;

    public Vector3 ThreeResourcesGroupsX;
    public Vector4 FourResourcesGroupsX;

    /// <summary>
    /// Filled on first read of Widget; Unity's overloaded null comparison also makes a destroyed
    /// component count as null, which triggers a fresh GetComponent lookup.
    /// </summary>
    private PureWidget _widget;
    public PureWidget Widget
    {
        get
        {
            if(_widget == null)
            {
                _widget = gameObject.GetComponent<PureWidget>();
            }
            return _widget;
        }
    }

    /// <summary>
    /// Reads as false and ignores assignments when no PureWidget is on the same GameObject.
    /// </summary>
    public bool Active
    {
        get
        {
            return Widget == null ? false : Widget.Active;
        }
        set
        {
            if(Widget == null)
            {
                return;
            }
            Widget.Active = value;
        }
    }

    private void OnEnable()
    {
        Setup();
    }

    public void Setup()
    {
        ControlResourcesGroupsXByGoldOreVisibility();
        Refresh();
    }

    /// <summary>
    /// Each X comes from a vector component by index, and UpdateTransform follows each assignment.
    /// With gold ore shown, gems uses FourResourcesGroupsX index 3; with it hidden, gems uses
    /// ThreeResourcesGroupsX index 2, and the hidden gold ore group keeps its previous X.
    /// </summary>
    private void ControlResourcesGroupsXByGoldOreVisibility()
    {
        bool showGoldOreGroup = Feature.GoldOreGUI();
        GoldOreGroup.Active = showGoldOreGroup;
        if(showGoldOreGroup)
        {
            MineralsGroup.Transform.X = FourResourcesGroupsX[0];
            MineralsGroup.Transform.UpdateTransform();
            UraniumGroup.Transform.X = FourResourcesGroupsX[1];
            UraniumGroup.Transform.UpdateTransform();
            GoldOreGroup.Transform.X = FourResourcesGroupsX[2];
            GoldOreGroup.Transform.UpdateTransform();
            GemsGroup.Transform.X = FourResourcesGroupsX[3];
            GemsGroup.Transform.UpdateTransform();
        }
        else
        {
            MineralsGroup.Transform.X = ThreeResourcesGroupsX[0];
            MineralsGroup.Transform.UpdateTransform();
            UraniumGroup.Transform.X = ThreeResourcesGroupsX[1];
            UraniumGroup.Transform.UpdateTransform();
            GemsGroup.Transform.X = ThreeResourcesGroupsX[2];
            GemsGroup.Transform.UpdateTransform();
        }
    }

    public void Refresh()
    {
        // Until UserInfo is instantiated nothing is written, so the counters keep their previous
        // values until a later Refresh.
        if(!MonoSingleton<UserInfo>.isInstantinated)
        {
            return;
        }
        RefreshValue(SmoothMineralsCounter, MineralsCounter, MonoSingleton<UserInfo>.get.minerals);
        RefreshValue(SmoothUraniumCounter, UraniumCounter, MonoSingleton<UserInfo>.get.uranium);
        RefreshValue(SmoothGoldOreCounter, GoldOreCounter, MonoSingleton<UserInfo>.get.gold_ore);
        // The gems counter is fed from the spice field.
        RefreshValue(SmoothGemsCounter, GemsCounter, MonoSingleton<UserInfo>.get.spice);
    }

    /// <summary>
    /// The smooth counter takes precedence: the label is formatted only when smCounter is null, and
    /// when both are null the value is dropped.
    /// </summary>
    private void RefreshValue(SmoothTextCounter smCounter, PureFXFLabelWidget fxfCounter, int value)
    {
        if(smCounter != null)
        {
            smCounter.CounterValue = value;
        }
        else
        if(fxfCounter != null)
        {
            FormUtility.ControlFormatedDigitsText(fxfCounter, value.ToString(), true);
        }
        
    }
}
