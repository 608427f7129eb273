/*
 * Fills one scroll-list row for a deployed unit from a DeployedUnits record: its icon, star level,
 * hero level label and a unit counter that can also show losses. Refresh first copies the record's
 * flags into fields. It then assigns UnitCount and UnitsLost, whose setters rebuild the counter
 * text from those flags, and finally sets the stars and the icon, whose size depends on the hero
 * flag. A perk is recognised by finding its class id in a global list; perks hide the skull icon
 * and drop the total from the loss text.
 */
using System;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using PureGUI;

[Serializable]
[AddComponentMenu("PureGUI/Widgets/LostUnitWidget")]
public class LostUnitWidget : PureScrollItem
{
    public PureFXFLabelWidget CountTextLostUnitsGroup;
    public PureFXFLabelWidget CountText;
    public PureSprite Icon;
    public PureSprite SkullIcon;
    public PureFXFLabelWidget LevelText;
    public int DefaultCountTextFontSizeLostUnitsGroup;
    public int DefaultCountTextFontSize;
    public PureWidget StarsGroup;
    public PureWidget LostUnitsInfoGroup;

    /// <summary>
    /// Captured from the icon's size on the first ControlIconSize call and kept from then on, so a
    /// non-hero row can restore it after a hero row has resized the icon.
    /// </summary>
    private Vector2? _iconDefaultSize;
    public Vector2 HeroIconSize;
    public bool ShowLostUnits;
    public float LostUnitCounterXWithSkullIcon;
    public float LostUnitCounterXWithoutSkullIcon;

    public static string WidgetName = string.Empty;
    public string LayerName = "PureGUI";

    public int UnitClass;
    [SerializeField]
    private int unitCount;
    private int unitsLost;

    private bool _starsArrayInited = false;
    public PureSprite[] Stars;

    private void SetupIcon(int unitClass)
    {
        FormUtility.SetIcon(ref Icon, unitClass, LayerName, true);
        ControlIconSize();
    }
    
    private void ControlIconSize()
    {
        if (_iconDefaultSize == null)
            _iconDefaultSize = new Vector2(Icon.Transform.Width, Icon.Transform.Height);

        if (_isHero)
        {
            Icon.Transform.Width = HeroIconSize.x;
            Icon.Transform.Height = HeroIconSize.y;
        }
        else
        {
            Icon.Transform.Width = _iconDefaultSize.Value.x;
            Icon.Transform.Height = _iconDefaultSize.Value.y;
        }
        Icon.Transform.UpdateTransform();
    }

    public int UnitCount
    {
        set
        {
            unitCount = value;
            RefreshUnitsText();
        }
        get { return unitCount; }
    }
    public int UnitsLost
    {
        set
        {
            unitsLost = value;
            RefreshUnitsText();
        }
        get { return unitsLost; }
    }

    private void RefreshUnitsText()
    {
        // Nothing is written unless CountTextLostUnitsGroup is assigned, even in the branch that
        // only writes CountText.
        if (CountTextLostUnitsGroup != null)
        {
            if (ShowLostUnits)
            {
                // A loss count of -1 is shown as a question mark. For example, 3 lost of 10 gives
                // "#O3##/10", a perk with 3 lost gives "#O3##", and -1 lost of 10 gives
                // "#O?##/10".
                string losses = (unitsLost == -1) ? "?" : unitsLost.ToString();
                if (!_isPerk)
                {
                    CountTextLostUnitsGroup.TextWithColor = string.Format("#O{0}##/{1}", losses, unitCount);
                    PureTextHelper.DecreaseFontSizeValueToFillOneLineTextInFxfWidgetWidth(CountTextLostUnitsGroup, DefaultCountTextFontSizeLostUnitsGroup);
                }
                else
                {
                    CountTextLostUnitsGroup.TextWithColor = string.Format("#O{0}##", losses);
                }
            }
            else
            {
                CountText.Text = unitCount.ToString();
                if (!_isPerk) PureTextHelper.DecreaseFontSizeValueToFillOneLineTextInFxfWidgetWidth(CountText, DefaultCountTextFontSize);
            }
        }
    }

    private void SetStars(DeployedUnits unit)
    {
        for (int i = 0; i < Stars.Length; i++)
        {
            Stars[i].Active = false;
        }

        // Heroes show no stars. Other units light the first min(Stars.Length, UnitLevel) sprites,
        // so with five sprites level 7 lights all five and level 0 lights none.
        if (!unit.IsHero)
        {
            int starsToShow = System.Math.Min(Stars.Length, unit.UnitLevel);
            for (int i = 0; i < starsToShow; i++)
                Stars[i].Active = true;
        }
    }

    private bool _isPerk;
    private bool _isHero;
    /// <summary>
    /// Expects a DeployedUnits; other data casts to null and the first member read throws. _isHero
    /// and _isPerk must be set before the count setters and SetupIcon, because those read them.
    /// </summary>
    public override void Refresh(IScrollItemData data)
    {
        DeployedUnits deployedUnit = data as DeployedUnits;

        _isHero = deployedUnit.IsHero;
        _isPerk = GlobalConstants.PerksClassIds.IdsList.Contains(deployedUnit.UnitClass);
        SkullIcon.Active = !_isPerk;
        ShowLostUnits = deployedUnit.ShowLostUnits;
        LostUnitsInfoGroup.Active = ShowLostUnits;
        LayerName = deployedUnit.LayerName;
        UnitClass = deployedUnit.UnitClass;
        UnitCount = deployedUnit.UnitsCount;
        UnitsLost = deployedUnit.UnitsLost;
        SetStars(deployedUnit);
        SetupIcon(UnitClass);
        
        // The level label is shown only for heroes, and the lost-units group set above is
        // overridden here so that heroes never show it.
        LevelText.Active = deployedUnit.IsHero;
        LevelText.Text = deployedUnit.UnitLevel.ToString();
        LostUnitsInfoGroup.Active = ShowLostUnits && !deployedUnit.IsHero;

        // A perk has no skull icon, so its counter moves to the no-skull X position.
        CountTextLostUnitsGroup.Transform.X = _isPerk ? LostUnitCounterXWithoutSkullIcon : LostUnitCounterXWithSkullIcon;
        CountTextLostUnitsGroup.Transform.UpdateTransform();
    }
}
