/*
 * Resource panel that shows the player's minerals, uranium, gold ore and gems as smooth counters,
 * and the first three also as scales against their limits, all read from the UserInfo singleton in
 * UpdateWidgets. Start fills the widgets once with smoothing turned off so the initial values
 * appear at once, then turns smoothing back on for later updates. Clicking a resource icon builds
 * a popup parameter dictionary and passes it to the matching OnClickedForPopup delegate, which is
 * invoked only when assigned. The gems icon can pulse during a sale until the gem count first
 * changes.
 */
using System.Collections.Generic;

using UnityEngine;
using PureGUI;

public class FormResources : PureGUI.PureForm
{
    public Callback OnBuySpiceCallback;
    //-- Tribute --------------------------------------------
    public PureFXFLabelWidget MineralsLabelMax;
    public PureFXFLabelWidget UraniumLabelMax;
    public PureFXFLabelWidget GoldOreLabelMax;
    //-- Scales ---------------------------------------------
    public SmoothTextCounter MineralsCounter;
    public SmoothTextCounter UraniumCounter;
    public SmoothTextCounter GoldOreCounter;
    public SmoothTextCounter GemsCounter;
    public PureFXFLabelWidget CounterMineralsMax;
    public PureFXFLabelWidget CounterUraniumMax;
    public PureFXFLabelWidget CounterGoldOreMax;
    public SmoothScale MineralsScale;
    public SmoothScale UraniumScale;
    public SmoothScale GoldOreScale;
    public PureWidget SpicePanel;
    //-- Buttons Info ---------
    public PureSprite IconMineralsSprite    = null;
    public PureSprite IconUraniumSprite     = null;
    public PureSprite IconGoldOreSprite     = null;
    public PureSprite IconGemsSprite        = null;
    public PureSprite RedminsSaleSprite     = null;
    public PureSprite RedminsSaleHalloweenSprite    = null;
    public PureWidget GoldOreGroup;

    public OnClickedForPopup OnIconMineralsClicked;
    public OnClickedForPopup OnIconUraniumClicked;
    public OnClickedForPopup OnIconGoldOreClicked;
    public OnClickedForPopup OnIconGemsClicked;

    public PureWidget UnderGoldOreElementsGroup;
    /// <summary>
    /// Null until ControlElementsYUnderGoldOre first runs, which stores the group's starting Y
    /// here.
    /// </summary>
    private float? _initialUnderGoldOreElementsGroupY;
    public float UnderGoldOreElementsGroupYWithoutGoldOre;

    public SpritePulse GemsPulse;
    /// <summary>
    /// Gem count at the moment the pulse started; once set it is never cleared, so the pulse starts
    /// at most once per instance.
    /// </summary>
    private int? _firstGemsCountValue;

    private void Awake()
    {
        // All four counters format their values as digit numbers.
        MineralsCounter.ToDigitNumber = UraniumCounter.ToDigitNumber = GoldOreCounter.ToDigitNumber = GemsCounter.ToDigitNumber = true;

        IconMineralsSprite.Clicked += OnIconMineralsSpriteClicked;
        IconUraniumSprite.Clicked += OnIconUraniumSpriteClicked;
        IconGoldOreSprite.Clicked += IconGoldOreClicked;
        IconGemsSprite.Clicked += OnIconGemsSpriteClicked;
    }

    private void Start()
    {
        // The chained assignment sets the listed counters' and MineralsScale's smoothing and the
        // UraniumScale component's enabled flag to false, so UpdateWidgets below shows values
        // without animation.
        MineralsCounter.EnableSmooth = UraniumCounter.EnableSmooth = GoldOreCounter.EnableSmooth = GemsCounter.EnableSmooth = MineralsScale.EnableSmooth =
        UraniumScale.enabled = false;

        UpdateWidgets();

        MineralsCounter.EnableSmooth = UraniumCounter.EnableSmooth = GoldOreCounter.EnableSmooth = GemsCounter.EnableSmooth = MineralsScale.EnableSmooth =
        UraniumScale.enabled = true;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        //-- tribute --
        MineralsLabelMax.Text = UraniumLabelMax.Text = GoldOreLabelMax.Text = GlobalConstants.GuiButtons.MaxText;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // A running pulse is stopped on disable and not restarted later, because
        // _firstGemsCountValue stays set.
        StopGemsIconPulse();
    }

    void ControlElementsYUnderGoldOre(bool goldOreAvailable)
    {
        // The first call records the group's initial Y; later calls reuse it, so the group can
        // return there when gold ore becomes available again.
        _initialUnderGoldOreElementsGroupY = _initialUnderGoldOreElementsGroupY ?? UnderGoldOreElementsGroup.Transform.Y;

        var newYvalue = goldOreAvailable ? (float)_initialUnderGoldOreElementsGroupY : UnderGoldOreElementsGroupYWithoutGoldOre;
        // Only touches the transform when the target Y differs from the current one.
        if (newYvalue != UnderGoldOreElementsGroup.Transform.Y)
        {
            UnderGoldOreElementsGroup.Transform.Y = newYvalue;
            UnderGoldOreElementsGroup.Transform.UpdateTransform();
        }
    }

    /// <summary>
    /// Reads App state, Feature, DeviceFeatures and UserInfo each time it runs and pushes the
    /// values into every widget; it is public, so it can be called again to redraw.
    /// </summary>
    public override void UpdateWidgets()
    {
        //-- Control spice panel active --
        SpicePanel.Active = MonoSingleton<App>.@get.AppState == AppState.Builder;

        //-- gold ore active
        var goldOreAvailable = Feature.GoldOreGUI();
        GoldOreGroup.Active = goldOreAvailable;

        //-- Resources icons active --
        RedminsSaleSprite.Active = DeviceFeatures.SaleType == "fb";
        // At most one sale sprite shows, since SaleType cannot equal both strings; any other value
        // hides both.
        RedminsSaleHalloweenSprite.Active = DeviceFeatures.SaleType == "halloween";

        //-- Control position of gui elements under goldore --
        ControlElementsYUnderGoldOre(goldOreAvailable);

        // Counters are clamped to 0..limit, so 1200 minerals with a limit of 1000 shows 1000; the
        // scales below receive the raw value with the same range.
        MineralsCounter.CounterValue = Mathf.Clamp(MonoSingleton<UserInfo>.@get.minerals, 0, MonoSingleton<UserInfo>.@get.mineralsLimit);
        UraniumCounter.CounterValue = Mathf.Clamp(MonoSingleton<UserInfo>.@get.uranium, 0, MonoSingleton<UserInfo>.@get.uraniumLimit);
        GoldOreCounter.CounterValue = Mathf.Clamp(MonoSingleton<UserInfo>.@get.gold_ore, 0, MonoSingleton<UserInfo>.@get.goldOreLimit);
        ControlGemsIconSalePulseAndCounterValue();
        CounterMineralsMax.Text = MonoSingleton<UserInfo>.@get.mineralsLimit.ToDigitNumber();
        CounterUraniumMax.Text = MonoSingleton<UserInfo>.@get.uraniumLimit.ToDigitNumber();
        CounterGoldOreMax.Text = MonoSingleton<UserInfo>.@get.goldOreLimit.ToDigitNumber();

        MineralsScale.SetValue(MonoSingleton<UserInfo>.@get.minerals, 0, MonoSingleton<UserInfo>.@get.mineralsLimit);
        UraniumScale.SetValue(MonoSingleton<UserInfo>.@get.uranium, 0, MonoSingleton<UserInfo>.@get.uraniumLimit);
        GoldOreScale.SetValue(MonoSingleton<UserInfo>.@get.gold_ore, 0, MonoSingleton<UserInfo>.@get.goldOreLimit);
    }

    public void ControlGemsIconSalePulseAndCounterValue()
    {
        GemsCounter.CounterValue = MonoSingleton<UserInfo>.@get.spice;
        
        // Pulse handling is skipped before the tutorial is completed or when there is no sale
        // type, though the counter above is still updated.
        if (! ClassSingleton<LibModel>.@get.TutorialCompleted() || string.IsNullOrEmpty(DeviceFeatures.SaleType)) return;

        // The first qualifying call starts the pulse and records the gem count; later calls stop
        // it once the count differs, e.g. recorded 50 and now 60.
        if (_firstGemsCountValue == null)
        {
            GemsPulse.StartPulse();
            _firstGemsCountValue = MonoSingleton<UserInfo>.@get.spice;
        }
        else
        {
            if (GemsPulse.Pulsing && (int)_firstGemsCountValue != MonoSingleton<UserInfo>.@get.spice)
            {
                StopGemsIconPulse();
            }
        }
    }

    public void StopGemsIconPulse()
    {
        GemsPulse.StopPulse();
    }
    
    /// <summary>
    /// Invokes OnBuySpiceCallback when assigned; with none assigned the message does nothing.
    /// </summary>
    void BuySpice_PureMessage(object sender)
    {
        if (OnBuySpiceCallback != null)
        {
            OnBuySpiceCallback();
        }
    }

    /// <summary>
    /// Returns dictionary with parameters which are needed for Minerals info button popup
    /// </summary>
    /// <returns>The mineral info popup param.</returns>
    public static Dictionary<string, object> GetMineralsInfoPopupParams()
    {
        // The keys title, message_code and buttonText are shared by every resource popup built in
        // this class.
        var popupParams = new Dictionary<string, object> ();
        popupParams.Add ("title", GlobalConstants.GuiButtons.MineralsText);
        popupParams.Add ("message_code", GlobalConstants.GuiHintsButtons.HintMinerals); // to detect message for popup
        popupParams.Add ("buttonText", GlobalConstants.DialogStrings.Ok);

        return popupParams;
    }

    /// <summary>
    /// Returns dictionary with parameters which are needed for Uranium info button popup
    /// </summary>
    /// <returns>The uranium info popup param.</returns>
    public static Dictionary<string, object> GetUraniumInfoPopupParams()
    {
        var popupParams = new Dictionary<string, object> ();
        popupParams.Add ("title", GlobalConstants.GuiButtons.UraniumText);
        popupParams.Add ("message_code", GlobalConstants.GuiHintsButtons.HintUranium); // to detect message for popup
        popupParams.Add ("buttonText", GlobalConstants.DialogStrings.Ok);

        return popupParams;
    }

    /// <summary>
    /// Each icon handler builds popup parameters only when a listener is attached.
    /// </summary>
    void OnIconMineralsSpriteClicked(object obj)
    {
        if (OnIconMineralsClicked != null)
        {            
            OnIconMineralsClicked(GetMineralsInfoPopupParams());
        }
    }

    void OnIconUraniumSpriteClicked(object obj)
    {
        if (OnIconUraniumClicked != null)
        {            
            OnIconUraniumClicked(GetUraniumInfoPopupParams());
        }
    }
    
    void OnIconGemsSpriteClicked(object obj)
    {
        if (OnIconGemsClicked != null)
        {            
            // The gems and gold ore popups are built inline with the same three keys as the static
            // helpers.
            var popupParams = new Dictionary<string, object> ();
            popupParams.Add ("title", GlobalConstants.GuiButtons.RedminsText);
            popupParams.Add ("message_code", GlobalConstants.GuiHintsButtons.HintRedmin); // to detect message for popup
            popupParams.Add ("buttonText", GlobalConstants.DialogStrings.Ok);

            OnIconGemsClicked(popupParams);
        }
    }

    void IconGoldOreClicked(object obj)
    {
        if (OnIconGoldOreClicked != null)
        {
            var popupParams = new Dictionary<string, object> ();
            popupParams.Add ("title", GlobalConstants.GuiButtons.GoldOreText);
            popupParams.Add ("message_code", GlobalConstants.GuiHintsButtons.HintGoldOre); // to detect message for popup
            popupParams.Add ("buttonText", GlobalConstants.DialogStrings.Ok);

            OnIconGoldOreClicked(popupParams);
        }
    }
}
