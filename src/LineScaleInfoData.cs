/*
 * Describes one bar row of an info panel: label kind, icon, width, maximum, current and next
 * values, colors, a special-handling kind and text format patterns. GetName maps NameType to a
 * text constant from GlobalConstants. Clone builds a new row that keeps only the display setup of
 * a given row, leaving every value field at its declared default. Info keeps a list of these rows
 * in LineScaleInfoDataList.
 */
using UnityEngine;

public class LineScaleInfoData
{
    /// <summary>
    /// Members take consecutive values from 0, so SeeresSpheres is 23; inserting or reordering
    /// changes the number of every later member.
    /// </summary>
    public enum IconType
    {
        DamagePerShotOrSeconds = 0, 
        Damage, 
        DamageIncrease, 
        DamageRadius, 
        Hitpoints, 
        Uranium, 
        Minerals, 
        GoldOre, 
        OnlineUnitsLimit,
        ProductionRateUranium,
        ProductionRateMinerals,
        ProductionRateGoldOre,
        Rearm,
        Energy,
        Units,
        Statue,
        Duration,
        HeroRegenTime,
        HeroPerkMoveSpeedIncrease,
        HeroPerkDeployedUnits,
        HeroPerkDeployedUnitsKratos,
        DeathDamage,
        HeroControlUseCount,
        SeeresSpheres
    }

    /// <summary>
    /// None is 0, so NameType is None until assigned and GetName returns an empty string.
    /// </summary>
    public enum LabelType
    {
        None = 0,
        DamagePerShot,
        DamagePerSeconds,
        RepairsPerSecond,
        Damage, 
        DamageRadius, 
        Hitpoints, 
        Capacity,
        OnlineUnitsLimit,
        ProductionRate,
        Rearm,
        EnergyCapacity,
        UnitsReady,
        UnitsCapacity,
        UnitsInside,
        MaxStatues,
        LoadingCost,
        Cost,
        TotalDamageAirStrike,
        TotalRepairs,
        Duration,
        PerkRadius,
        HeroRegenTime,
        HeroPerkDPSIncrease,
        HeroPerkHeal,
        HeroPerkMoveSpeedIncrease,
        HeroPerkDeployedUnits,
        DefencePerkDuration,
        DamageAfterDeath,
        MaxSpheres,
        HeroControlUseCount
    }

    /// <summary>
    /// Long is 0, so Width defaults to Long.
    /// </summary>
    public enum WidthType
    {
        Long,
        Short
    }

    /// <summary>
    /// None is 0, so UniqType defaults to None.
    /// </summary>
    public enum LineScaleUniq
    {
        None = 0,
        SquadUnitsCapacity,
        SquadUnitsInside, 
        EnergyCapacityInfo, 
        UnitsReady,
        LoadingCost, 
        DividedByCellSize,
        TotalPerkDamage,
        PerkDuration,
        PrismaticDamage,
        HeroRegenTime,
        HeroPerkDPSIncrease,
        HeroPerkMoveSpeedIncrease,
        DefencePerkDuration,
        FieldValueInPercents
    }

    public LabelType    NameType;
    public string       ConfigPropertyName;
    public IconType     Icon;
    public WidthType    Width;

    /// <summary>
    /// Defaults to 0 when never assigned.
    /// </summary>
    public float        MaxCounterValue;

    public float        CounterValue;
    public float        CounterNextValue;

    public LineScaleUniq   UniqType;

    /// <summary>
    /// Starts empty rather than null; SetCounterTextValueByScaleValues starts true, and Clone
    /// carries that flag over.
    /// </summary>
    public string       CounterTextValue = string.Empty;
    public bool         SetCounterTextValueByScaleValues = true;

    public bool         DamagePerShot;
    public Color        CounterValueColor;
    public Color        CounterIncreaseValueColor;
    public bool         SavingSpace;

    /// <summary>
    /// Composite format patterns for string.Format; the "#G+" and "##" parts are literal text.
    /// Example: "{0} ({1})#G+{2}##" with 10, 20 and 5 gives "10 (20)#G+5##".
    /// </summary>
    public string infoUpgradeTwoParametersWithBracketForSecondTextFormat = "{0} ({1})";
    public string infoUpgradeTextFormat = "{0}";
    /// <summary>
    /// Example: with 100 and 25 this gives "100#G+25##".
    /// </summary>
    public string infoUpgradeOneBuffTextFormat = "{0}#G+{1}##";
    public string infoUpgradeTwoParametersWithBracketForSecondAndBuffTextFormat = "{0} ({1})#G+{2}##";
    /// <summary>
    /// The second plus is literal text, not a sum: 100, 25 and 10 give "100#G+25+10##".
    /// </summary>
    public string infoUpgradeTwoBuffTextFormat = "{0}#G+{1}+{2}##";
    public string infoUpgradeTwoParametersWithBracketForSecondAndTwoBuffTextFormat = "{0} ({1})#G+{2}+{3}##";

    /// <summary>
    /// Switches on NameType and returns the matching text constant; DamagePerShot and Damage return
    /// the same constant, so the returned text cannot tell them apart.
    /// </summary>
    public string GetName()
    {
        switch (NameType)
        {
            // None breaks out of the switch and reaches the final empty-string return, as does any
            // integer that names no member.
            case LabelType.None:
                break;
            case LabelType.DamagePerShot:
                return GlobalConstants.FormBuildingUpgradeConstants.DamageText;
            case LabelType.DamagePerSeconds:
                return GlobalConstants.FormBuildingUpgradeConstants.DamagePerSecondsLabelText;
            case LabelType.RepairsPerSecond:
                return GlobalConstants.FormBuildingUpgradeConstants.RepairsPerSecondLabelText;
            case LabelType.Damage:
                return GlobalConstants.FormBuildingUpgradeConstants.DamageText;
            case LabelType.DamageRadius:
                return GlobalConstants.FormBuildingUpgradeConstants.DamageRadiusWithoutDoublePointsText;
            case LabelType.Hitpoints:
                return GlobalConstants.FormBuildingUpgradeConstants.HitpointsLabelText;
            case LabelType.Capacity:
                return GlobalConstants.FormBuildingUpgradeConstants.CapacityLabelText;
            case LabelType.OnlineUnitsLimit:
                return GlobalConstants.FormBuildingUpgradeConstants.OnlineUnitsLimitLabelText;
            case LabelType.ProductionRate:
                return GlobalConstants.FormBuildingUpgradeConstants.ProductionRateLabelText;           
            case LabelType.Rearm:
                return GlobalConstants.FormBuildingUpgradeConstants.ReArmCostText;            
            case LabelType.EnergyCapacity:  
                return GlobalConstants.FormBuildingUpgradeConstants.EnergyCapacityLabelText;    
            case LabelType.UnitsReady:       
                return GlobalConstants.FormBuildingUpgradeConstants.UnitsReadyLabelText;
            case LabelType.UnitsCapacity:   
                return GlobalConstants.FormBuildingUpgradeConstants.UnitsCapacityLabelText;          
            case LabelType.UnitsInside:
                return GlobalConstants.FormBuildingUpgradeConstants.UnitsInsideLabelText;
            case LabelType.MaxStatues:
                return GlobalConstants.FormBuildingUpgradeConstants.MaxStatuesLabelText;      
            case LabelType.LoadingCost:
                return GlobalConstants.FormBuildingUpgradeConstants.LoadingCostLabelText;
            case LabelType.Cost:
                return GlobalConstants.FormBuildingUpgradeConstants.CostText;
            case LabelType.TotalDamageAirStrike:
                return GlobalConstants.FormBuildingUpgradeConstants.TotalDamageLabelText;
            case LabelType.TotalRepairs:
                return GlobalConstants.FormBuildingUpgradeConstants.TotalRepairsLabelText;            
            case LabelType.Duration:  
                return GlobalConstants.FormBuildingUpgradeConstants.PerkDurationText;  
            case LabelType.PerkRadius:
                return GlobalConstants.FormBuildingUpgradeConstants.PerkRadiusText;
            case LabelType.HeroRegenTime:
                return GlobalConstants.FormBuildingUpgradeConstants.HeroRegenTimeText;
            case LabelType.HeroPerkDPSIncrease:
                return GlobalConstants.FormBuildingUpgradeConstants.HeroPerkDPSIncreaseText;
            case LabelType.HeroPerkHeal:
                return GlobalConstants.FormBuildingUpgradeConstants.HeroPerkHealText;
            case LabelType.HeroPerkMoveSpeedIncrease:
                return GlobalConstants.FormBuildingUpgradeConstants.HeroPerkMoveSpeedIncreaseText;
            case LabelType.HeroPerkDeployedUnits:
                return GlobalConstants.FormBuildingUpgradeConstants.HeroPerkDeployedUnitsText;
            case LabelType.DefencePerkDuration:
                return GlobalConstants.FormBuildingUpgradeConstants.DefencePerkDurationText;
            case LabelType.DamageAfterDeath:
                return GlobalConstants.FormBuildingUpgradeConstants.DamageAfterDeathText;
            case LabelType.MaxSpheres:
                return GlobalConstants.FormBuildingUpgradeConstants.MaxSpheres;
            case LabelType.HeroControlUseCount:
                return GlobalConstants.FormBuildingUpgradeConstants.HeroControlUseCount;
        }

        return string.Empty;
    }

    /// <summary>
    /// Copies seven setup fields: Icon, Width, NameType, ConfigPropertyName, both colors and
    /// SetCounterTextValueByScaleValues. CounterValue, CounterNextValue and MaxCounterValue are 0,
    /// UniqType is None, CounterTextValue is empty, DamagePerShot and SavingSpace are false, and
    /// the format patterns hold their initializer strings even when the source's patterns were
    /// changed. A null item throws a NullReferenceException.
    /// </summary>
    public static LineScaleInfoData Clone(LineScaleInfoData item)
    {
        return new LineScaleInfoData
        {
            Icon = item.Icon,
            Width = item.Width,
            NameType = item.NameType,
            ConfigPropertyName = item.ConfigPropertyName,
            CounterValueColor = item.CounterValueColor,
            CounterIncreaseValueColor = item.CounterIncreaseValueColor,
            SetCounterTextValueByScaleValues = item.SetCounterTextValueByScaleValues
        };
    }
}
