/*
 * Fills one unit-order list row from a UnitDetails item: the icon, level stars, new-unit label,
 * info button, and the locked state with its requirement text. Refresh does the main work;
 * EnableStars and ControlInfoButtonActivity can also be called on their own.
 */
using PureGUI;
using UnityEngine;

[AddComponentMenu("PureGUI/Widgets/UnitOrderItemWidget_Normal")]
public class UnitOrderItemWidget_Normal : PureScrollItem
{
    [SerializeField]
    private PureSprite[] stars;
    public PureSprite Icon;
    public IconValueCostCounter Cost;
    public PureWidget LockedGroup;
    public PureWidget ActiveGroup;
    public PureWidget UnitsCountGroup;
    public PureWidget LockedLimitGroup;
    public PureFXFLabelWidget LockedText;
    public PureFXFLabelWidget LockedLimitGroupText;
    public PureFXFLabelWidget NewItemText;
    public PureFXFLabelWidget UnitsInQueue;
    public PureAutoButton OrderButton;
    public PureButton InfoButton;
    public PureWidget Background;
    private bool _initialized;

    public static string WidgetName = string.Empty;

    /// <summary>
    /// Creates a six-slot array only when no array was serialized.
    /// </summary>
    public PureSprite[] Stars
    {
        get
        {
            if (stars == null)
            {
                stars = new PureSprite[6];
            }
            return stars;
        }
    }

    public void ControlInfoButtonActivity()
    {
        // The info button is shown only after the tutorial is completed, as in Refresh.
        InfoButton.Active = ClassSingleton<LibModel>.@get.TutorialCompleted();
    }

    /// <summary>
    /// Hides every star, then shows the first starsToEnable, capped at the array length; for
    /// example, 8 with six stars shows all six.
    /// </summary>
    public void EnableStars(int starsToEnable)
    {
        for (int i = 0; i < Stars.Length; i++)
        {
            Stars[i].Active = false;
        }
        starsToEnable = Mathf.Min(starsToEnable, Stars.Length);
        for (int i = 0; i < starsToEnable; i++)
        {
            Stars[i].Active = true;
        }
    }

    public override void Refresh(IScrollItemData isData)
    {
        // The PureGUI_Clipping layer is applied once, on the first Refresh.
        if (!_initialized)
        {
            FormUtility.SetLayer(LayerMask.NameToLayer("PureGUI_Clipping"), gameObject);
            _initialized = true;
        }
        UnitDetails unit = isData as UnitDetails;
        NewItemText.Text = GlobalConstants.DialogStrings.NewUnit;
        NewItemText.Active = unit.IsNew;
        InfoButton.Active = ClassSingleton<LibModel>.@get.TutorialCompleted();
        // New units show no lock and no stars. Other units show their level as stars only when
        // available, and the lock otherwise.
        if (unit.IsNew)
        {
            LockedGroup.Active = false;
            Background.Active = true;
            LockedText.Active = false;
            EnableStars(0);
        }
        else
        {
            EnableStars(unit.Available ? unit.Level : 0);
            LockedGroup.Active = !unit.Available;
            LockedText.Active = !unit.Available;
            Background.Active = unit.Available;
        }
        FormUtility.SetIcon(ref Icon, unit.ClassId, "PureGUI_Clipping", true);
        bool isPerk = false;
        if (unit.Classes != null)
        {
            // A unit counts as a perk when its Classes contain "perks"; a null Classes means it is
            // not a perk.
            isPerk = System.Array.IndexOf(unit.Classes, "perks") != -1;
        }
        // The locked text for perks names the required factory level through the perk text; lab
        // units name the required lab level, and all other units the required factory level.
        if (!unit.Available)
        {
            if (isPerk)
            {
                LockedText.Text = string.Format(GlobalConstants.FormBuildingUpgradeConstants.PerkUpgradeToTitleText, unit.RequiredFactoryLevel);
            }
            else
            {
                LockedText.Text = unit.LabUnit
                    ? string.Format(GlobalConstants.FactoryStrings.UnitsLaboratoryRequired, unit.RequiredUnitLabLevel)
                    : string.Format(GlobalConstants.FactoryStrings.FactoryRequired, unit.RequiredFactoryLevel);
            }
        }
    }
}
