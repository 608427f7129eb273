/*
 * Describes one labelled text row of an info panel: which label and icon to show, the value text
 * and a value type. GetName maps the Label choice to a display string from GlobalConstants, and
 * Info keeps a list of these rows in FieldInfoDataList.
 */
using System;

public class FieldInfoData
{
    /// <summary>
    /// Members take consecutive values from 0 (Target is 1, Unit is 8), so inserting or reordering
    /// members changes the number of every later member.
    /// </summary>
    public enum IconType
    {
        FavoriteTarget = 0,
        Target, 
        DamageArea, 
        DamageType, 
        Energy,
        HousingSpace,
        MovementSpeed,
        TrainingTime,
        Unit
    }

    /// <summary>
    /// None is 0, so a new instance's Label is None until assigned, and GetName then returns an
    /// empty string.
    /// </summary>
    public enum LabelType
    {
        None = 0,
        FavoriteTarget,
        EffectType,
        AffectTargets,
        Range,
        Targets,
        TriggerRadius,
        DamageType,
        EnergyCost,
        HousingSpace,
        MovementSpeed,
        TrainingTime,
        IncreaseHP,
        DamageRadius,
        HeroPerkUnitType,
        HeroPerkDuration,
        TotalAttacksTimePerks
    }

    /// <summary>
    /// Switches on Label and returns the matching text constant; only the named cases return text,
    /// everything else falls through to the final empty-string return.
    /// </summary>
    public string GetName()
    {
        switch (Label)
        {
            // None breaks out of the switch instead of returning, so it reaches the same empty
            // result as an unnamed value.
            case LabelType.None:
                break;
            case LabelType.Range:
                return GlobalConstants.FormBuildingUpgradeConstants.RangeLabelText;
            case LabelType.FavoriteTarget:
                return GlobalConstants.FormBuildingUpgradeConstants.FavouriteTargetText;
            case LabelType.EffectType:
                return GlobalConstants.FormBuildingUpgradeConstants.EffectTypeLabelText;
            case LabelType.AffectTargets:
                return GlobalConstants.FormBuildingUpgradeConstants.AffectsTargetsLabelText;
            case LabelType.Targets:
                return GlobalConstants.FormBuildingUpgradeConstants.TargetsText;
            case LabelType.TriggerRadius:
                return GlobalConstants.FormBuildingUpgradeConstants.TriggerRadiusText;
            case LabelType.DamageType:
                return GlobalConstants.FormBuildingUpgradeConstants.DamageTypeText;
            case LabelType.EnergyCost:
                return GlobalConstants.FormBuildingUpgradeConstants.PerkEnergyCostText;
            case LabelType.HousingSpace:
                return GlobalConstants.FormBuildingUpgradeConstants.HousingSpaceText;
            case LabelType.MovementSpeed:
                return GlobalConstants.FormBuildingUpgradeConstants.MovementSpeedText;
            case LabelType.TrainingTime:
                return GlobalConstants.FormBuildingUpgradeConstants.TraningTimeText;
            case LabelType.IncreaseHP:
                return GlobalConstants.FormBuildingUpgradeConstants.BuffLabelText;
            case LabelType.DamageRadius:
                return GlobalConstants.FormBuildingUpgradeConstants.DamageRadiusText;
            case LabelType.HeroPerkUnitType:
                return GlobalConstants.FormBuildingUpgradeConstants.HeroPerkUnitTypeText;
            case LabelType.HeroPerkDuration:
                return GlobalConstants.FormBuildingUpgradeConstants.HeroPerkDurationText;
            case LabelType.TotalAttacksTimePerks:
                return GlobalConstants.FormBuildingUpgradeConstants.HeroPerkDurationText;
        }

        // Reached for None and for any integer cast to LabelType that names no member.
        return string.Empty;
    }

    /// <summary>
    /// Starts as an empty string rather than null, so a row whose value is never set can still be
    /// read as text.
    /// </summary>
    public string CounterValue = string.Empty;
    public InfoUpgradeSetup.FieldsInfoValueType type;
    public LabelType Label;
    /// <summary>
    /// FavoriteTarget is 0, so a row whose Icon is never assigned reports FavoriteTarget as its
    /// icon kind.
    /// </summary>
    public IconType Icon;
}
