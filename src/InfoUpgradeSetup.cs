/*
 * Builds a catalogue of Info records that set out how each game class is presented: which scale
 * lines and field lines appear, in what order, and with which layout and button flags. Two private
 * dictionaries hold shared LineScaleInfoData and FieldInfoData objects, and the two Get overloads
 * pick entries out of them by enum key. InitializeClassesInfo runs every setup method in a fixed
 * order. Most setups append a pair of records to ClassesInfo: first one whose ClassName ends in
 * "info", then one with the bare class id. Some setups call a generic builder such as SetupTower,
 * SetupBomb or SetupUnit and then find the new records by name to edit their lists. Delegates
 * stored on the records do work that needs the selected map object or the 3D renderer later.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using PureGUI;

/// <summary>
/// Заполненные классы с информацией
/// </summary>
public class InfoUpgradeSetup : MonoBehaviour
{
    /// <summary>
    /// Only SetHerculesCustomInfo and SetSeeresCustomInfo read this and the two constants below,
    /// always all three together. Changing one value shifts the under-fields button layout for both
    /// of those unit classes at once.
    /// </summary>
    private const int Under6FieldsInfoButtonYOffset = 11;
    /// <summary>
    /// SetHerculesCustomInfo and SetSeeresCustomInfo copy this into OffsetBetweenFieldInfoWidgets.
    /// </summary>
    private const int OffsetBetween6FieldsInfoWidgetsWithButton = 11;
    /// <summary>
    /// SetHerculesCustomInfo and SetSeeresCustomInfo copy this into FieldsInfoGroupFromTopOffset.
    /// </summary>
    private const int InfoGroup6FieldsFromTopOffset = 4;

    /// <summary>
    /// Типы настроек шкал
    /// </summary>
    public enum ScalesSettingType
    {
        /// <summary>
        /// This key's entry is the only scale entry that sets DamagePerShot. It reads the same
        /// "Damage" property as DamagePerSeconds, RepairsPerSecond and others, so the flag and its
        /// label are what set it apart. The bomb scale lists put it first.
        /// </summary>
        DamagePerShort,
        DamagePerSeconds,
        RepairsPerSecond,
        /// <summary>
        /// Damage, Uranium, Minerals and GoldOre have no entry in the scale dictionary, so Get
        /// returns null for them. Any value added to this enum without a dictionary entry behaves
        /// the same way.
        /// </summary>
        Damage,
        /// <summary>
        /// The entry uses UniqType DividedByCellSize over the "SplashRadius" property, the same
        /// pairing as MapSensingRadius. SetupBombshell inserts it as the second scale of both 13100
        /// records.
        /// </summary>
        DamageRadius,
        /// <summary>
        /// This is the only scale entry that fills the three text formats. The first is "{0}" for
        /// the plain value, and the others add one or two more format placeholders. Building setups
        /// use this red variant; towers, units and heroes use HitpointsBlue.
        /// </summary>
        HitpointsRed,
        /// <summary>
        /// Same "Hitpoints" property, icon and label as HitpointsRed. It differs only in its blue
        /// colours and in setting no text formats.
        /// </summary>
        HitpointsBlue,
        /// <summary>
        /// Storage capacities (uranium, minerals, gold ore) read "MaxStored", while the
        /// Reactor/Extractor variants read "ResourceMax". Both families show the Capacity label, so
        /// choose the key by building kind, not by label.
        /// </summary>
        CapacityUranium,
        CapacityMinerals,
        CapacityGoldOre,
        /// <summary>
        /// Reactor capacity reads "ResourceMax"; UraniumReactorInit puts it after hitpoints and
        /// before the production rate.
        /// </summary>
        CapacityUraniumReactor,
        CapacityMineralsExtractor,
        CapacityGoldOreExtractor,
        Uranium,
        Minerals,
        GoldOre,
        /// <summary>
        /// Reads "online_units_limit"; both records of 40100 show it as their second scale.
        /// </summary>
        OnlineUnitsLimit,
        /// <summary>
        /// The three production entries all read "ResourcePerHour" and differ only in icon and
        /// colour. Only the reactor and the two extractors use them, as their third scale.
        /// </summary>
        ProductionRateUranium,
        ProductionRateMinerals,
        ProductionRateGoldOre,
        /// <summary>
        /// Reads "RearmCost". It is the second scale of the default bomb list and of the
        /// trap-with-units list.
        /// </summary>
        Rearm,
        /// <summary>
        /// Has no ConfigPropertyName, only UniqType EnergyCapacityInfo. It goes on the 90100info
        /// record, while EnergyCapacity, reading "energy_limit", goes on the bare 90100 record.
        /// </summary>
        EnergyCapacityInfo,
        EnergyCapacity,
        /// <summary>
        /// Reads "MaxLimit" and is the only scale of the bare 60100 record. UnitsCapacitySquad and
        /// UnitsInsideSquad have no property name and rely on UniqType alone.
        /// </summary>
        UnitsCapacity,
        UnitsCapacitySquad,
        UnitsInsideSquad,
        /// <summary>
        /// UniqType-only entry with no property name; the 60100info record shows it as its single
        /// scale.
        /// </summary>
        UnitsReady,
        MaxStatues,
        /// <summary>
        /// Both loading-cost entries read "attack_cost" with UniqType LoadingCost. This uranium one
        /// is the third scale of 10800, and SetupPrismatic uses the gold-ore one in its place for
        /// 10700.
        /// </summary>
        LoadingCost,
        LoadingCostGoldOre,
        /// <summary>
        /// Shares UniqType TotalPerkDamage and the "Damage" property with TotalHealing; icon, label
        /// and colour keep the two apart. It is the only scale of the 2000 and 2200 perks.
        /// </summary>
        AirStrikeAndSpotDamage,
        /// <summary>
        /// DamageIncreaseInPercents and MoveIncreaseInPercents use UniqType FieldValueInPercents
        /// over "DamageIncrease" and "MoveSpeedIncrease". They are the two scales of
        /// SetupSteamPerk.
        /// </summary>
        DamageIncreaseInPercents,
        MoveIncreaseInPercents,
        TotalHealing,
        /// <summary>
        /// UniqType PerkDuration over "FreezeTime"; the single scale of both 2400 records.
        /// </summary>
        Duration,
        /// <summary>
        /// Shares UniqType DividedByCellSize, "SplashRadius" and the radius icon with DamageRadius,
        /// but has the PerkRadius label and green colours.
        /// </summary>
        MapSensingRadius,
        /// <summary>
        /// Cost and CostGoldOre both read "Cost". Only the icon and colour decide which resource
        /// the line shows.
        /// </summary>
        Cost,
        CostGoldOre,
        /// <summary>
        /// Reuses the DamagePerSeconds label on "Damage" but adds UniqType PrismaticDamage and the
        /// damage icon. Only SetupPrismatic uses it.
        /// </summary>
        PrismaticDamage,
        DamageAfterDeath,
        /// <summary>
        /// UniqType HeroRegenTime over "FullRegenTime"; third scale of each SetupHero record.
        /// </summary>
        HeroRegenTime,
        /// <summary>
        /// UniqType HeroPerkDPSIncrease over "damage_increase". It is the first scale of both hero
        /// perk pairs, 7000 and 7100.
        /// </summary>
        HeroPerkDPSIncrease,
        HeroPerkHeal,
        /// <summary>
        /// UniqType HeroPerkMoveSpeedIncrease over "new_speed". The 7000 records have it; the 7100
        /// records show DefencePerkDuration in its place.
        /// </summary>
        HeroPerkMoveSpeedIncrease,
        HeroPerkDeployedUnits,
        /// <summary>
        /// Reads "AttacksBeforeDie" but borrows the UnitsCapacity label and the Units icon. It is
        /// the first scale of both 18100 records.
        /// </summary>
        TrapUnitsCount,
        /// <summary>
        /// Same "summoned_units_count" property and label as HeroPerkDeployedUnits; only the icon
        /// differs. It is the last scale of the 7100 records.
        /// </summary>
        HeroPerkDeployedUnitsKratos,
        /// <summary>
        /// UniqType DefencePerkDuration applied to the "AttackSpeed" property; the third scale of
        /// both 7100 records.
        /// </summary>
        DefencePerkDuration,
        /// <summary>
        /// Reads "units_count_max" and is the only entry with purple colours. It is the third scale
        /// of the 1400 records.
        /// </summary>
        SeeresSpheres,
        /// <summary>
        /// Reads "user_controls"; it is the last of the four scales in every SetupHero record.
        /// </summary>
        HeroControlUseCount,
    }

    /// <summary>
    /// Типы полей для отображения
    /// </summary>
    public enum FieldsInfoValueType
    {
        None,
        /// <summary>
        /// The FavoriteTarget and FavoriteTargetTriggerRadius field setups both show this value
        /// type, and neither assigns an Icon.
        /// </summary>
        FavoriteTarget,
        EffectTypeSingle,
        EffectTypeSplash,
        AffectTargetsGround,
        AffectTargetsExplosives,
        AffectTargetsAll,
        /// <summary>
        /// The Range and TriggerRadius field setups share this value type; only their labels
        /// differ.
        /// </summary>
        Range,
        IonCannonRange,
        /// <summary>
        /// Shown by the Targets setup and also by AffectTarget, which pairs it with the
        /// AffectTargets label.
        /// </summary>
        Targets,
        TriggerRadius,
        /// <summary>
        /// The EffectType setup also uses this value type, under the EffectType label.
        /// </summary>
        DamageType,
        /// <summary>
        /// SetupBallisticMissile and SetupBombshell search field lists for this value type, not for
        /// a specific instance, when they remove the bomb damage-radius line.
        /// </summary>
        DamageRadiusBombs,
        EnergyCost,
        HousingSpace,
        MovementSpeed,
        /// <summary>
        /// DroneBayRange and IncreaseHP are shown only by the two field lines of 80100info.
        /// </summary>
        DroneBayRange,
        TrainingTime,
        IncreaseHP,
        HeroPerkUnitType,
        RagePerkDuration,
        TargetsIonCannon,
        TargetsTrapWithUnits,
        DamageTypePrismatic,
        TotalAttacksTimePerks
    }

    /// <summary>
    /// Сеттинги полей для отображения
    /// </summary>
    public enum FieldsSetups
    {
        /// <summary>
        /// Has no entry in the field dictionary, so Get returns null for it.
        /// </summary>
        None,
        /// <summary>
        /// Pairs the FavoriteTarget value type with the TriggerRadius label and sets no icon.
        /// </summary>
        FavoriteTargetTriggerRadius,
        RangeDroneBay,
        /// <summary>
        /// Uses the Range value type and label. The TriggerRadius setup shows the same value under
        /// its own label.
        /// </summary>
        Range,
        IonCannonRange,
        TriggerRadius,
        IncreaseHPDroneBay,
        /// <summary>
        /// SetupPrismatic looks up this setup and swaps it in place for DamageTypePrismatic, which
        /// keeps the same label and icon.
        /// </summary>
        DamageType,
        Targets,
        FavoriteTarget,
        DamageRadiusBombs,
        MovementSpeed,
        HousingSpace,
        TrainingTime,
        /// <summary>
        /// Shows the DamageType value under the EffectType label. EffectTypeSingle and
        /// EffectTypeSplash have value types of their own.
        /// </summary>
        EffectType,
        EffectTypeSingle,
        EffectTypeSplash,
        EnergyCost,
        /// <summary>
        /// AffectTarget and its three variants below share the AffectTargets label and the Target
        /// icon. They differ only in the value type: Targets, AffectTargetsGround, AffectTargetsAll
        /// or AffectTargetsExplosives.
        /// </summary>
        AffectTarget,
        AffectTargetGround,
        AffectTargetGroundAndAir,
        AffectTargetPerkAffectsExplosives,
        HeroPerkUnitType,
        RagePerkDuration,
        TargetsIonCannon,
        TargetsTrapWithUnits,
        DamageTypePrismatic,
        /// <summary>
        /// Fourth field of the 2100 and 2500 perk records.
        /// </summary>
        TotalAttacksTimePerks
    }

    /// <summary>
    /// Сеттинги шкал
    /// </summary>
    private Dictionary<ScalesSettingType, LineScaleInfoData> LineScalesSettingsDic = new Dictionary<ScalesSettingType, LineScaleInfoData>() {
        {
            ScalesSettingType.HitpointsRed,
            new LineScaleInfoData() { ConfigPropertyName = "Hitpoints", Icon = LineScaleInfoData.IconType.Hitpoints, NameType = LineScaleInfoData.LabelType.Hitpoints, CounterValueColor = GlobalConstants.RedScaleColor, CounterIncreaseValueColor = GlobalConstants.RedScaleIncreaseColor, infoUpgradeTextFormat = "{0}", infoUpgradeOneBuffTextFormat = "{0}#G+{1}##", infoUpgradeTwoBuffTextFormat = "{0}#G+{1}+{2}##" }
        },
        {
            ScalesSettingType.HitpointsBlue,
            new LineScaleInfoData() { ConfigPropertyName = "Hitpoints", Icon = LineScaleInfoData.IconType.Hitpoints, NameType = LineScaleInfoData.LabelType.Hitpoints, CounterValueColor = GlobalConstants.BlueScaleColor, CounterIncreaseValueColor = GlobalConstants.BlueScaleIncreaseColor }
        },
        {
            ScalesSettingType.CapacityUraniumReactor,
            new LineScaleInfoData() { ConfigPropertyName = "ResourceMax", Icon = LineScaleInfoData.IconType.Uranium, NameType = LineScaleInfoData.LabelType.Capacity, CounterValueColor = GlobalConstants.GreenScaleColor, CounterIncreaseValueColor = GlobalConstants.GreenScaleIncreaseColor }
        },
        {
            ScalesSettingType.CapacityUranium,
            new LineScaleInfoData() { ConfigPropertyName = "MaxStored", Icon = LineScaleInfoData.IconType.Uranium, NameType = LineScaleInfoData.LabelType.Capacity, CounterValueColor = GlobalConstants.GreenScaleColor, CounterIncreaseValueColor = GlobalConstants.GreenScaleIncreaseColor }
        },
        {
            ScalesSettingType.CapacityMineralsExtractor,
            new LineScaleInfoData() { ConfigPropertyName = "ResourceMax", Icon = LineScaleInfoData.IconType.Minerals, NameType = LineScaleInfoData.LabelType.Capacity, CounterValueColor = GlobalConstants.MineralsScaleColor, CounterIncreaseValueColor = GlobalConstants.MineralsScaleIncreaseColor }
        },
        {
            ScalesSettingType.CapacityMinerals,
            new LineScaleInfoData() { ConfigPropertyName = "MaxStored", Icon = LineScaleInfoData.IconType.Minerals, NameType = LineScaleInfoData.LabelType.Capacity, CounterValueColor = GlobalConstants.MineralsScaleColor, CounterIncreaseValueColor = GlobalConstants.MineralsScaleIncreaseColor }
        },
        {
            ScalesSettingType.CapacityGoldOreExtractor,
            new LineScaleInfoData() { ConfigPropertyName = "ResourceMax", Icon = LineScaleInfoData.IconType.GoldOre, NameType = LineScaleInfoData.LabelType.Capacity, CounterValueColor = GlobalConstants.YellowScaleColor, CounterIncreaseValueColor = GlobalConstants.YellowScaleIncreaseColor }
        },
        {
            ScalesSettingType.CapacityGoldOre,
            new LineScaleInfoData() { ConfigPropertyName = "MaxStored", Icon = LineScaleInfoData.IconType.GoldOre, NameType = LineScaleInfoData.LabelType.Capacity, CounterValueColor = GlobalConstants.YellowScaleColor, CounterIncreaseValueColor = GlobalConstants.YellowScaleIncreaseColor }
        },
        {
            ScalesSettingType.ProductionRateUranium,
            new LineScaleInfoData() { ConfigPropertyName = "ResourcePerHour", Icon = LineScaleInfoData.IconType.ProductionRateUranium, NameType = LineScaleInfoData.LabelType.ProductionRate, CounterValueColor = GlobalConstants.GreenScaleColor, CounterIncreaseValueColor = GlobalConstants.GreenScaleIncreaseColor }
        },
        {
            ScalesSettingType.ProductionRateMinerals,
            new LineScaleInfoData() { ConfigPropertyName = "ResourcePerHour", Icon = LineScaleInfoData.IconType.ProductionRateMinerals, NameType = LineScaleInfoData.LabelType.ProductionRate, CounterValueColor = GlobalConstants.MineralsScaleColor, CounterIncreaseValueColor = GlobalConstants.MineralsScaleIncreaseColor }
        },
        {
            ScalesSettingType.ProductionRateGoldOre,
            new LineScaleInfoData() { ConfigPropertyName = "ResourcePerHour", Icon = LineScaleInfoData.IconType.ProductionRateGoldOre, NameType = LineScaleInfoData.LabelType.ProductionRate, CounterValueColor = GlobalConstants.YellowScaleColor, CounterIncreaseValueColor = GlobalConstants.YellowScaleIncreaseColor }
        },
        {
            ScalesSettingType.UnitsCapacitySquad,
            new LineScaleInfoData() { UniqType = LineScaleInfoData.LineScaleUniq.SquadUnitsCapacity, Icon = LineScaleInfoData.IconType.Units, NameType = LineScaleInfoData.LabelType.UnitsCapacity, CounterValueColor = GlobalConstants.BlueScaleColor, CounterIncreaseValueColor = GlobalConstants.BlueScaleIncreaseColor }
        },
        {
            ScalesSettingType.UnitsInsideSquad,
            new LineScaleInfoData() { UniqType = LineScaleInfoData.LineScaleUniq.SquadUnitsInside, Icon = LineScaleInfoData.IconType.Units, NameType = LineScaleInfoData.LabelType.UnitsInside, CounterValueColor = GlobalConstants.BlueScaleColor, CounterIncreaseValueColor = GlobalConstants.BlueScaleIncreaseColor }
        },
        {
            ScalesSettingType.MaxStatues,
            new LineScaleInfoData() { ConfigPropertyName = "MaxStatues", Icon = LineScaleInfoData.IconType.Statue, NameType = LineScaleInfoData.LabelType.MaxStatues, CounterValueColor = GlobalConstants.GreenScaleColor, CounterIncreaseValueColor = GlobalConstants.GreenScaleIncreaseColor }
        },
        {
            ScalesSettingType.EnergyCapacityInfo,
            new LineScaleInfoData() { UniqType = LineScaleInfoData.LineScaleUniq.EnergyCapacityInfo, Icon = LineScaleInfoData.IconType.Energy, NameType = LineScaleInfoData.LabelType.EnergyCapacity, CounterValueColor = GlobalConstants.GreenScaleColor, CounterIncreaseValueColor = GlobalConstants.GreenScaleIncreaseColor }
        },
        {
            ScalesSettingType.EnergyCapacity,
            new LineScaleInfoData() { ConfigPropertyName = "energy_limit", Icon = LineScaleInfoData.IconType.Energy, NameType = LineScaleInfoData.LabelType.EnergyCapacity, CounterValueColor = GlobalConstants.GreenScaleColor, CounterIncreaseValueColor = GlobalConstants.GreenScaleIncreaseColor }
        },
        {
            ScalesSettingType.UnitsReady,
            new LineScaleInfoData() { UniqType = LineScaleInfoData.LineScaleUniq.UnitsReady, Icon = LineScaleInfoData.IconType.Units, NameType = LineScaleInfoData.LabelType.UnitsReady, CounterValueColor = GlobalConstants.BlueScaleColor, CounterIncreaseValueColor = GlobalConstants.BlueScaleIncreaseColor }
        },
        {
            ScalesSettingType.UnitsCapacity,
            new LineScaleInfoData() { ConfigPropertyName = "MaxLimit", Icon = LineScaleInfoData.IconType.Units, NameType = LineScaleInfoData.LabelType.UnitsCapacity, CounterValueColor = GlobalConstants.BlueScaleColor, CounterIncreaseValueColor = GlobalConstants.BlueScaleIncreaseColor }
        },
        {
            ScalesSettingType.OnlineUnitsLimit,
            new LineScaleInfoData() { ConfigPropertyName = "online_units_limit", Icon = LineScaleInfoData.IconType.OnlineUnitsLimit, NameType = LineScaleInfoData.LabelType.OnlineUnitsLimit, CounterValueColor = GlobalConstants.BlueScaleColor, CounterIncreaseValueColor = GlobalConstants.BlueScaleIncreaseColor }
        },
        {
            ScalesSettingType.DamagePerSeconds,
            new LineScaleInfoData() { ConfigPropertyName = "Damage", NameType = LineScaleInfoData.LabelType.DamagePerSeconds, CounterValueColor = GlobalConstants.RedScaleColor, CounterIncreaseValueColor = GlobalConstants.RedScaleIncreaseColor }
        },
        {
            ScalesSettingType.LoadingCost,
            new LineScaleInfoData() { ConfigPropertyName = "attack_cost", UniqType = LineScaleInfoData.LineScaleUniq.LoadingCost, Icon = LineScaleInfoData.IconType.Uranium, NameType = LineScaleInfoData.LabelType.LoadingCost, CounterValueColor = GlobalConstants.GreenScaleColor, CounterIncreaseValueColor = GlobalConstants.GreenScaleIncreaseColor }
        },
        {
            ScalesSettingType.LoadingCostGoldOre,
            new LineScaleInfoData() { ConfigPropertyName = "attack_cost", UniqType = LineScaleInfoData.LineScaleUniq.LoadingCost, Icon = LineScaleInfoData.IconType.GoldOre, NameType = LineScaleInfoData.LabelType.LoadingCost, CounterValueColor = GlobalConstants.YellowScaleColor, CounterIncreaseValueColor = GlobalConstants.YellowScaleIncreaseColor }
        },
        {
            ScalesSettingType.DamagePerShort,
            new LineScaleInfoData() { ConfigPropertyName = "Damage", DamagePerShot = true, NameType = LineScaleInfoData.LabelType.DamagePerShot, CounterValueColor = GlobalConstants.RedScaleColor, CounterIncreaseValueColor = GlobalConstants.RedScaleIncreaseColor }
        },
        {
            ScalesSettingType.Rearm,
            new LineScaleInfoData() { ConfigPropertyName = "RearmCost", Icon = LineScaleInfoData.IconType.Rearm, NameType = LineScaleInfoData.LabelType.Rearm, CounterValueColor = GlobalConstants.GreenScaleColor, CounterIncreaseValueColor = GlobalConstants.GreenScaleIncreaseColor }
        },
        {
            ScalesSettingType.DamageRadius,
            new LineScaleInfoData() { UniqType = LineScaleInfoData.LineScaleUniq.DividedByCellSize, ConfigPropertyName = "SplashRadius", Icon = LineScaleInfoData.IconType.DamageRadius, NameType = LineScaleInfoData.LabelType.DamageRadius, CounterValueColor = GlobalConstants.BlueScaleColor, CounterIncreaseValueColor = GlobalConstants.BlueScaleIncreaseColor }
        },
        {
            ScalesSettingType.Cost,
            new LineScaleInfoData() { ConfigPropertyName = "Cost", Icon = LineScaleInfoData.IconType.Uranium, NameType = LineScaleInfoData.LabelType.Cost, CounterValueColor = GlobalConstants.GreenScaleColor, CounterIncreaseValueColor = GlobalConstants.GreenScaleIncreaseColor }
        },
        {
            ScalesSettingType.CostGoldOre,
            new LineScaleInfoData() { ConfigPropertyName = "Cost", Icon = LineScaleInfoData.IconType.GoldOre, NameType = LineScaleInfoData.LabelType.Cost, CounterValueColor = GlobalConstants.YellowScaleColor, CounterIncreaseValueColor = GlobalConstants.YellowScaleIncreaseColor }
        },
        {
            ScalesSettingType.RepairsPerSecond,
            new LineScaleInfoData() { ConfigPropertyName = "Damage", NameType = LineScaleInfoData.LabelType.RepairsPerSecond, CounterValueColor = GlobalConstants.RedScaleColor, CounterIncreaseValueColor = GlobalConstants.RedScaleIncreaseColor }
        },
        {
            ScalesSettingType.AirStrikeAndSpotDamage,
            new LineScaleInfoData() { UniqType = LineScaleInfoData.LineScaleUniq.TotalPerkDamage, ConfigPropertyName = "Damage", Icon = LineScaleInfoData.IconType.Damage, NameType = LineScaleInfoData.LabelType.TotalDamageAirStrike, CounterValueColor = GlobalConstants.RedScaleColor, CounterIncreaseValueColor = GlobalConstants.RedScaleIncreaseColor }
        },
        {
            ScalesSettingType.TotalHealing,
            new LineScaleInfoData() { UniqType = LineScaleInfoData.LineScaleUniq.TotalPerkDamage, ConfigPropertyName = "Damage", Icon = LineScaleInfoData.IconType.Hitpoints, NameType = LineScaleInfoData.LabelType.TotalRepairs, CounterValueColor = GlobalConstants.BlueScaleColor, CounterIncreaseValueColor = GlobalConstants.BlueScaleIncreaseColor }
        },
        {
            ScalesSettingType.Duration,
            new LineScaleInfoData() { UniqType = LineScaleInfoData.LineScaleUniq.PerkDuration, ConfigPropertyName = "FreezeTime", Icon = LineScaleInfoData.IconType.Duration, NameType = LineScaleInfoData.LabelType.Duration, CounterValueColor = GlobalConstants.BlueScaleColor, CounterIncreaseValueColor = GlobalConstants.BlueScaleIncreaseColor }
        },
        {
            ScalesSettingType.MapSensingRadius,
            new LineScaleInfoData() { UniqType = LineScaleInfoData.LineScaleUniq.DividedByCellSize, ConfigPropertyName = "SplashRadius", Icon = LineScaleInfoData.IconType.DamageRadius, NameType = LineScaleInfoData.LabelType.PerkRadius, CounterValueColor = GlobalConstants.GreenScaleColor, CounterIncreaseValueColor = GlobalConstants.GreenScaleIncreaseColor }
        },
        {
            ScalesSettingType.PrismaticDamage,
            new LineScaleInfoData() { UniqType = LineScaleInfoData.LineScaleUniq.PrismaticDamage, ConfigPropertyName = "Damage", Icon = LineScaleInfoData.IconType.Damage, NameType = LineScaleInfoData.LabelType.DamagePerSeconds, CounterValueColor = GlobalConstants.RedScaleColor, CounterIncreaseValueColor = GlobalConstants.RedScaleIncreaseColor }
        },
        {
            ScalesSettingType.HeroRegenTime,
            new LineScaleInfoData() { UniqType = LineScaleInfoData.LineScaleUniq.HeroRegenTime, ConfigPropertyName = "FullRegenTime", Icon = LineScaleInfoData.IconType.HeroRegenTime, NameType = LineScaleInfoData.LabelType.HeroRegenTime, CounterValueColor = GlobalConstants.GreenScaleColor, CounterIncreaseValueColor = GlobalConstants.GreenScaleIncreaseColor }
        },
        {
            ScalesSettingType.HeroPerkDPSIncrease,
            new LineScaleInfoData() { UniqType = LineScaleInfoData.LineScaleUniq.HeroPerkDPSIncrease, ConfigPropertyName = "damage_increase", Icon = LineScaleInfoData.IconType.Damage, NameType = LineScaleInfoData.LabelType.HeroPerkDPSIncrease, CounterValueColor = GlobalConstants.RedScaleColor, CounterIncreaseValueColor = GlobalConstants.RedScaleIncreaseColor }
        },
        {
            ScalesSettingType.HeroPerkHeal,
            new LineScaleInfoData() { ConfigPropertyName = "hp_restore", Icon = LineScaleInfoData.IconType.Hitpoints, NameType = LineScaleInfoData.LabelType.HeroPerkHeal, CounterValueColor = GlobalConstants.GreenScaleColor, CounterIncreaseValueColor = GlobalConstants.GreenScaleIncreaseColor }
        },
        {
            ScalesSettingType.HeroPerkMoveSpeedIncrease,
            new LineScaleInfoData() { UniqType = LineScaleInfoData.LineScaleUniq.HeroPerkMoveSpeedIncrease, ConfigPropertyName = "new_speed", Icon = LineScaleInfoData.IconType.HeroPerkMoveSpeedIncrease, NameType = LineScaleInfoData.LabelType.HeroPerkMoveSpeedIncrease, CounterValueColor = GlobalConstants.BlueScaleColor, CounterIncreaseValueColor = GlobalConstants.BlueScaleIncreaseColor }
        },
        {
            ScalesSettingType.TrapUnitsCount,
            new LineScaleInfoData()
            {
                ConfigPropertyName = "AttacksBeforeDie",
                Icon = LineScaleInfoData.IconType.Units,
                NameType = LineScaleInfoData.LabelType.UnitsCapacity,
                CounterValueColor = GlobalConstants.BlueScaleColor,
                CounterIncreaseValueColor = GlobalConstants.BlueScaleIncreaseColor
            }
        },
        {
            ScalesSettingType.HeroPerkDeployedUnits,
            new LineScaleInfoData() { ConfigPropertyName = "summoned_units_count", Icon = LineScaleInfoData.IconType.HeroPerkDeployedUnits, NameType = LineScaleInfoData.LabelType.HeroPerkDeployedUnits, CounterValueColor = GlobalConstants.YellowScaleColor, CounterIncreaseValueColor = GlobalConstants.YellowScaleIncreaseColor }
        },
        {
            ScalesSettingType.HeroPerkDeployedUnitsKratos,
            new LineScaleInfoData() { ConfigPropertyName = "summoned_units_count", Icon = LineScaleInfoData.IconType.HeroPerkDeployedUnitsKratos, NameType = LineScaleInfoData.LabelType.HeroPerkDeployedUnits, CounterValueColor = GlobalConstants.YellowScaleColor, CounterIncreaseValueColor = GlobalConstants.YellowScaleIncreaseColor }
        },
        {
            ScalesSettingType.DefencePerkDuration,
            new LineScaleInfoData() { UniqType = LineScaleInfoData.LineScaleUniq.DefencePerkDuration, ConfigPropertyName = "AttackSpeed", Icon = LineScaleInfoData.IconType.Duration, NameType = LineScaleInfoData.LabelType.DefencePerkDuration, CounterValueColor = GlobalConstants.BlueScaleColor, CounterIncreaseValueColor = GlobalConstants.BlueScaleIncreaseColor }
        },
        {
            ScalesSettingType.DamageIncreaseInPercents,
            new LineScaleInfoData() { UniqType = LineScaleInfoData.LineScaleUniq.FieldValueInPercents, ConfigPropertyName = "DamageIncrease", Icon = LineScaleInfoData.IconType.DamageIncrease, NameType = LineScaleInfoData.LabelType.HeroPerkDPSIncrease, CounterValueColor = GlobalConstants.RedScaleColor, CounterIncreaseValueColor = GlobalConstants.RedScaleIncreaseColor }
        },
        {
            ScalesSettingType.MoveIncreaseInPercents,
            new LineScaleInfoData() { UniqType = LineScaleInfoData.LineScaleUniq.FieldValueInPercents, ConfigPropertyName = "MoveSpeedIncrease", Icon = LineScaleInfoData.IconType.HeroPerkMoveSpeedIncrease, NameType = LineScaleInfoData.LabelType.HeroPerkMoveSpeedIncrease, CounterValueColor = GlobalConstants.BlueScaleColor, CounterIncreaseValueColor = GlobalConstants.BlueScaleIncreaseColor }
        },
        {
            ScalesSettingType.DamageAfterDeath,
            new LineScaleInfoData() { ConfigPropertyName = "DmgOnDeath", Icon = LineScaleInfoData.IconType.DeathDamage, NameType = LineScaleInfoData.LabelType.DamageAfterDeath, CounterValueColor = GlobalConstants.RedScaleColor, CounterIncreaseValueColor = GlobalConstants.RedScaleIncreaseColor }
        },
        {
            ScalesSettingType.SeeresSpheres,
            new LineScaleInfoData() { ConfigPropertyName = "units_count_max", Icon = LineScaleInfoData.IconType.SeeresSpheres, NameType = LineScaleInfoData.LabelType.MaxSpheres, CounterValueColor = GlobalConstants.PurpleScaleColor, CounterIncreaseValueColor = GlobalConstants.PurpleScaleIncreaseColor }
        },
        {
            ScalesSettingType.HeroControlUseCount,
            new LineScaleInfoData() { ConfigPropertyName = "user_controls", Icon = LineScaleInfoData.IconType.HeroControlUseCount, NameType = LineScaleInfoData.LabelType.HeroControlUseCount, CounterValueColor = GlobalConstants.YellowScaleColor, CounterIncreaseValueColor = GlobalConstants.YellowScaleIncreaseColor }
        }
    };

    /// <summary>
    /// Сеттинги полей для отображения
    /// </summary>
    Dictionary<FieldsSetups, FieldInfoData> FieldsInfoSettingsDic = new Dictionary<FieldsSetups, FieldInfoData>() {
        {
            FieldsSetups.RangeDroneBay,
            new FieldInfoData() { type = FieldsInfoValueType.DroneBayRange, Label = FieldInfoData.LabelType.Range, Icon = FieldInfoData.IconType.MovementSpeed }
        },
        {
            FieldsSetups.IncreaseHPDroneBay,
            new FieldInfoData() { type = FieldsInfoValueType.IncreaseHP, Label = FieldInfoData.LabelType.IncreaseHP, Icon = FieldInfoData.IconType.DamageArea }
        },
        {
            FieldsSetups.TriggerRadius,
            new FieldInfoData() { type = FieldsInfoValueType.Range, Label = FieldInfoData.LabelType.TriggerRadius, Icon = FieldInfoData.IconType.MovementSpeed }
        },
       {
            FieldsSetups.FavoriteTargetTriggerRadius,
            new FieldInfoData() { type = FieldsInfoValueType.FavoriteTarget, Label = FieldInfoData.LabelType.TriggerRadius }
        },
        {
            FieldsSetups.Range,
            new FieldInfoData() { type = FieldsInfoValueType.Range, Label = FieldInfoData.LabelType.Range, Icon = FieldInfoData.IconType.MovementSpeed }
        },
        {
            FieldsSetups.IonCannonRange,
            new FieldInfoData() { type = FieldsInfoValueType.IonCannonRange, Label = FieldInfoData.LabelType.Range, Icon = FieldInfoData.IconType.MovementSpeed}
        },
        {
            FieldsSetups.DamageType,
            new FieldInfoData() { type = FieldsInfoValueType.DamageType, Label = FieldInfoData.LabelType.DamageType, Icon = FieldInfoData.IconType.DamageType }
        },
        {
            FieldsSetups.DamageTypePrismatic,
            new FieldInfoData() { type = FieldsInfoValueType.DamageTypePrismatic, Label = FieldInfoData.LabelType.DamageType, Icon = FieldInfoData.IconType.DamageType }
        },
        {
            FieldsSetups.Targets,
            new FieldInfoData() { type = FieldsInfoValueType.Targets, Label = FieldInfoData.LabelType.Targets, Icon = FieldInfoData.IconType.Target }
        },
        {
            FieldsSetups.TargetsIonCannon,
            new FieldInfoData() { type = FieldsInfoValueType.TargetsIonCannon, Label = FieldInfoData.LabelType.Targets, Icon = FieldInfoData.IconType.Target }
        },
        {
            FieldsSetups.TargetsTrapWithUnits,
            new FieldInfoData() { type = FieldsInfoValueType.TargetsTrapWithUnits, Label = FieldInfoData.LabelType.Targets, Icon = FieldInfoData.IconType.Target }
        },
        {
            FieldsSetups.FavoriteTarget,
            new FieldInfoData() { type = FieldsInfoValueType.FavoriteTarget, Label = FieldInfoData.LabelType.FavoriteTarget }
        },
        {
            FieldsSetups.DamageRadiusBombs,
            new FieldInfoData() { type = FieldsInfoValueType.DamageRadiusBombs, Label = FieldInfoData.LabelType.DamageRadius, Icon = FieldInfoData.IconType.DamageArea}
        },
        {
            FieldsSetups.MovementSpeed,
            new FieldInfoData() { type = FieldsInfoValueType.MovementSpeed, Label = FieldInfoData.LabelType.MovementSpeed, Icon = FieldInfoData.IconType.MovementSpeed }
        },
        {
            FieldsSetups.HousingSpace,
            new FieldInfoData() { type = FieldsInfoValueType.HousingSpace, Label = FieldInfoData.LabelType.HousingSpace, Icon = FieldInfoData.IconType.HousingSpace }
        },
        {
            FieldsSetups.TrainingTime,
            new FieldInfoData() { type = FieldsInfoValueType.TrainingTime, Label = FieldInfoData.LabelType.TrainingTime, Icon = FieldInfoData.IconType.TrainingTime }
        },
        {
            FieldsSetups.EffectType,
            new FieldInfoData() { type = FieldsInfoValueType.DamageType, Label = FieldInfoData.LabelType.EffectType, Icon = FieldInfoData.IconType.DamageType }
        },
        {
            FieldsSetups.EffectTypeSplash,
            new FieldInfoData() { type = FieldsInfoValueType.EffectTypeSplash, Label = FieldInfoData.LabelType.EffectType, Icon = FieldInfoData.IconType.DamageType }
        },
        {
            FieldsSetups.EffectTypeSingle,
            new FieldInfoData() { type = FieldsInfoValueType.EffectTypeSingle, Label = FieldInfoData.LabelType.EffectType, Icon = FieldInfoData.IconType.DamageType }
        },
        {
            FieldsSetups.EnergyCost,
            new FieldInfoData() { type = FieldsInfoValueType.EnergyCost, Label = FieldInfoData.LabelType.EnergyCost, Icon = FieldInfoData.IconType.Energy }
        },
        {
            FieldsSetups.AffectTarget,
            new FieldInfoData() { type = FieldsInfoValueType.Targets, Label = FieldInfoData.LabelType.AffectTargets, Icon = FieldInfoData.IconType.Target }
        },
        {
            FieldsSetups.AffectTargetGround,
            new FieldInfoData() { type = FieldsInfoValueType.AffectTargetsGround, Label = FieldInfoData.LabelType.AffectTargets, Icon = FieldInfoData.IconType.Target }
        },
        {
            FieldsSetups.AffectTargetGroundAndAir,
            new FieldInfoData() { type = FieldsInfoValueType.AffectTargetsAll, Label = FieldInfoData.LabelType.AffectTargets, Icon = FieldInfoData.IconType.Target }
        },
        {
            FieldsSetups.AffectTargetPerkAffectsExplosives,
            new FieldInfoData() { type = FieldsInfoValueType.AffectTargetsExplosives, Label = FieldInfoData.LabelType.AffectTargets, Icon = FieldInfoData.IconType.Target }
        },
        {
            FieldsSetups.HeroPerkUnitType,
            new FieldInfoData() { type = FieldsInfoValueType.HeroPerkUnitType, Label = FieldInfoData.LabelType.HeroPerkUnitType, Icon = FieldInfoData.IconType.Unit }
        },
        {
            FieldsSetups.RagePerkDuration,
            new FieldInfoData() { type = FieldsInfoValueType.RagePerkDuration, Label = FieldInfoData.LabelType.HeroPerkDuration, Icon = FieldInfoData.IconType.TrainingTime }
        },
        {
            FieldsSetups.TotalAttacksTimePerks,
            new FieldInfoData() { type = FieldsInfoValueType.TotalAttacksTimePerks, Label = FieldInfoData.LabelType.TotalAttacksTimePerks, Icon = FieldInfoData.IconType.TrainingTime }
        },
    };

    /// <summary>
    /// Получает линию с информацией о шкале
    /// </summary>
    private LineScaleInfoData Get(ScalesSettingType sst)
    {
        // Returns the dictionary's own object, so every list that asks for the same key holds the
        // same LineScaleInfoData. Setting a property on it through one Info changes it for every
        // record that uses that key.
        if (!LineScalesSettingsDic.ContainsKey(sst))
        {
            // Null for a missing key, where the indexer would throw KeyNotFoundException. The
            // setup methods put the result into their lists without checking, so such a list would
            // hold a null entry.
            return null;
        }
        return LineScalesSettingsDic[sst];
    }

    /// <summary>
    /// Получает линию с информацией об объекте
    /// </summary>
    private FieldInfoData Get(FieldsSetups fid)
    {
        // Same contract as the scale overload: the shared FieldInfoData instance, or null when the
        // key has no entry.
        if (!FieldsInfoSettingsDic.ContainsKey(fid))
        {
            return null;
        }
        return FieldsInfoSettingsDic[fid];
    }       

    /// <summary>
    /// Заменяет одну из линий с информацией об объекте
    /// </summary>
    private void ReplaceFieldInfoOrAdd(List<FieldInfoData> fieldsInfo, FieldsSetups target, FieldsSetups replacement)
    {
        // If the replacement key has no entry, the method returns at once. This method therefore
        // never inserts a null into the list.
        FieldInfoData rField = Get(replacement);
        if (rField == null)
        {
            return;
        }
        // IndexOf compares the list entries with Equals against the instance Get returns for
        // target. For the default tower list [Range, DamageType, Targets, FavoriteTarget] and
        // target DamageType, the index found is 1.
        int foundIndex = fieldsInfo.IndexOf(Get(target));
        if (foundIndex == -1)
        {
            // If the target line is absent, the replacement is added at the end, so the list still
            // gains the new line.
            fieldsInfo.Add(rField);
        }
        else
        {
            // Removing and then inserting at the same index keeps every other line where it was.
            // In the example the list becomes [Range, DamageTypePrismatic, Targets,
            // FavoriteTarget].
            fieldsInfo.RemoveAt(foundIndex);
            fieldsInfo.Insert(foundIndex, rField);
        }
    }

    /// <summary>
    /// InitializeClassesInfo fills this list in the order the setups are called. Lookups such as
    /// List.Find in SetupPrismatic return the first record with a matching ClassName, so two setups
    /// using the same id would shadow each other.
    /// </summary>
    public List<Info> ClassesInfo = new List<Info>();

    /// <summary>
    /// Set only at the end of InitializeClassesInfo, so a later call does nothing once a full run
    /// has finished. If a run throws partway, the flag stays false, and the next call appends the
    /// records of every setup again.
    /// </summary>
    bool _initialized = false;
    /// <summary>
    /// Создание всех классов с информацией
    /// </summary>
    public void InitializeClassesInfo()
    {
        if (_initialized)
        {
            return;
        }
        /// < привилегированные постройки

        UraniumReactorInit(); // - урановый реактор
        MineralExtractorInit(); // - добытчик минералов
        GoldOreExtractorInit(); // - добытчик оружейного сплава
        UraniumCollectorInit(); // - накопитель ресурса урана
        MineralStorageInit(); // - накопитель ресурса минералов
        GoldOreStorageInit(); // - накопитель ресурса оружейного сплава

        DroneBayInit(); // - ангар для дронов

        SquadInit(); // - эскадрилья юнитов
        LaboratoryInit(); // - научный центр
        TechLabInit(); // - лаборатория новых технологий
        FactoryInit(); // - завод боевых юнитов
        UnitsLabInit(); // - лаборатория боевых юнитов
        WallInit(); // - стена
        ShipInit(); // - космическая станция
        MilitaryBaseInit(); // - военная база
        CommandCenterInit(); // - центр управления

        /// привилегированные постройки />
        /// < вышки атаки

        SetupTower("10100"); // - ракетная установка
        SetupTower("10200"); // - ионная пушка
        SetupTower("10400"); // - генератор поля, теперь призматическая пушка
        SetupTower("10300"); // - лазерная пушка
        SetupTower("10500"); // - системная пушка
        SetupTower("10600"); // - зенитка, теперь GaussGun
        // 10800 passes its own getters: the ion-cannon field setups, plus a third scale line for
        // uranium loading cost.
        SetupTower("10800", GetIonCannonFieldList, GetIonCannonScaleList); // - ион-пушка
        // 10700 goes through SetupPrismatic, which runs SetupTower and then rewrites the resulting
        // records.
        SetupPrismatic(); // - призматическая пушка
        // Bombs called with an id alone get the DamagePerShort and Rearm scales and the five
        // default bomb fields.
        SetupBomb("12100"); // - осадная бомба
        SetupBomb("16100"); // - бомба лучевая
        SetupBomb("14100"); // - бомба ядерная
        SetupBallisticMissile(); // - баллистическая ракета
        SetupBombshell(); // - снаряд кассетный
        // Passing null for the field getter keeps the default bomb fields; only the scales are
        // replaced, by the list with DamagePerShort alone.
        SetupBomb("17100", null, GetHalloweenBombScaleList); // - бомба хэллоуинская
        SetupTrapWithUnits(); // ловушка с юнитами
        /// вышки атаки />
        /// < статуи

        SetupStatue("5000"); // - прометей
        SetupStatue("5100"); // - лазер
        SetupStatue("5200"); // - силовое поле
        SetupStatue("5300"); // - реанимация

        /// статуи />
        /// < обычные юниты

        SetupUnit("100"); // - гидра
        SetupUnit("200"); // - валькирия
        SetupUnit("300"); // - паук
        SetupUnit("400"); // - коготь
        SetupUnit("500"); // - голиаф
        SetupUnit("600"); // - термит
        SetupUnit("700"); // - грифон
        // 800 takes the list that starts with RepairsPerSecond. Passing null for the fields keeps
        // the default six.
        SetupUnit("800", null, GetUnitHealerScaleList); // - след
        SetupUnit("900"); // - сапер
        SetupUnit("1000"); // - бомбардировщик
        // 1100, 1200 and 1150 keep the default fields, but their last scale is the gold-ore cost
        // in place of Cost.
        SetupUnit("1100", null, GetUnitGoldOreCostScaleList); // - жнец
        SetupUnit("1200", null, GetUnitGoldOreCostScaleList); // - щит
        SetupUnit("1150", null, GetUnitGoldOreCostScaleList); // - мамонт
        SetupHercules(); // - Hercules
        // 18200 and 18300 drop TrainingTime from the fields and the cost line from the scales.
        // TrapUnitsCustomInfo hides the upgrade button and time on both records of each pair.
        SetupUnit("18200", GetTrapUnitsFieldList, GetTrapUnitsScaleList, TrapUnitsCustomInfo); // - нити
        SetupUnit("18300", GetTrapUnitsFieldList, GetTrapUnitsScaleList, TrapUnitsCustomInfo); // - невод
        SetupSeeres(); // сферы
        /// обычные юниты />
        /// < перки              

        SetupAirStrikeAndSpotPerk("2000"); // - авиаудар
        SetupAirStrikeAndSpotPerk("2200"); // - снайпер
        SetupHealingPerk(); // - ремонт
        SetupFreezeBombPerk(); // - заморозка
        SetupMapSensingPerk(); // - обзор
        SetupSteamPerk("2500"); // - пар

        /// перки />
        /// < герой

        SetupHero("6000"); // - Prometheus
        SetupRagePerk(); // - Ярость Титана
        SetupHero("6100"); // - Kratos
        SetupDefencePerk(); // - Санитарная обработка

        /// герой />
        _initialized = true;
    }

    /// <summary>
    /// Both records get identical settings; only the "info" suffix of ClassName tells them apart.
    /// The scales are hitpoints, reactor capacity and hourly production, in that order.
    /// </summary>
    void UraniumReactorInit()
    {
        var info = new Info();
        // The "info" suffix is how the two records of a pair are told apart by name.
        // HerculesSpecialInfoSetter checks for the same substring.
        info.ClassName = "30100" + "info";
        info.DescriptionType = Info.Description.UnderBorders;
        info.ShowModel = true;
        info.LineScaleInfoDataList = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.HitpointsRed),
            Get(ScalesSettingType.CapacityUraniumReactor),
            Get(ScalesSettingType.ProductionRateUranium)
        };

        ClassesInfo.Add(info);

        info = new Info();
        info.ClassName = "30100";
        info.DescriptionType = Info.Description.UnderBorders;
        info.ShowModel = true;

        info.DescriptionType = Info.Description.UnderBorders;
        info.LineScaleInfoDataList = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.HitpointsRed),
            Get(ScalesSettingType.CapacityUraniumReactor),
            Get(ScalesSettingType.ProductionRateUranium)
        };

        ClassesInfo.Add(info);
    }

    /// <summary>
    /// Same shape as the reactor pair, with the mineral extractor capacity and production entries.
    /// </summary>
    void MineralExtractorInit()
    {
        var info = new Info();
        info.ClassName = "30300" + "info";
        info.DescriptionType = Info.Description.UnderBorders;
        info.ShowModel = true;
        info.LineScaleInfoDataList = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.HitpointsRed),
            Get(ScalesSettingType.CapacityMineralsExtractor),
            Get(ScalesSettingType.ProductionRateMinerals)
        };

        ClassesInfo.Add(info);

        info = new Info();
        info.ClassName = "30300";
        info.DescriptionType = Info.Description.UnderBorders;
        info.ShowModel = true;

        info.DescriptionType = Info.Description.UnderBorders;
        info.LineScaleInfoDataList = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.HitpointsRed),
            Get(ScalesSettingType.CapacityMineralsExtractor),
            Get(ScalesSettingType.ProductionRateMinerals)
        };

        ClassesInfo.Add(info);
    }

    /// <summary>
    /// Same shape again, with the gold-ore extractor capacity and production entries.
    /// </summary>
    void GoldOreExtractorInit()
    {
        var info = new Info();
        info.ClassName = "30500" + "info";
        info.DescriptionType = Info.Description.UnderBorders;
        info.ShowModel = true;
        info.LineScaleInfoDataList = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.HitpointsRed),
            Get(ScalesSettingType.CapacityGoldOreExtractor),
            Get(ScalesSettingType.ProductionRateGoldOre)
        };

        ClassesInfo.Add(info);

        info = new Info();
        info.ClassName = "30500";
        info.DescriptionType = Info.Description.UnderBorders;
        info.ShowModel = true;

        info.DescriptionType = Info.Description.UnderBorders;
        info.LineScaleInfoDataList = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.HitpointsRed),
            Get(ScalesSettingType.CapacityGoldOreExtractor),
            Get(ScalesSettingType.ProductionRateGoldOre)
        };

        ClassesInfo.Add(info);
    }

    /// <summary>
    /// Storage pair: hitpoints plus MaxStored-based capacity, and no production scale.
    /// </summary>
    void UraniumCollectorInit()
    {
        var info = new Info();
        info.ClassName = "30200" + "info";
        info.DescriptionType = Info.Description.UnderBorders;
        info.ShowModel = true;
        info.LineScaleInfoDataList = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.HitpointsRed),
            Get(ScalesSettingType.CapacityUranium)
        };

        ClassesInfo.Add(info);

        info = new Info();
        info.ClassName = "30200";
        info.DescriptionType = Info.Description.UnderBorders;
        info.ShowModel = true;

        info.DescriptionType = Info.Description.UnderBorders;
        info.LineScaleInfoDataList = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.HitpointsRed),
            Get(ScalesSettingType.CapacityUranium)
        };

        ClassesInfo.Add(info);
    }

    /// <summary>
    /// Mineral storage pair, same shape as the uranium collector.
    /// </summary>
    void MineralStorageInit()
    {
        var info = new Info();
        info.ClassName = "30400" + "info";
        info.DescriptionType = Info.Description.UnderBorders;
        info.ShowModel = true;
        info.LineScaleInfoDataList = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.HitpointsRed),
            Get(ScalesSettingType.CapacityMinerals)
        };

        ClassesInfo.Add(info);

        info = new Info();
        info.ClassName = "30400";
        info.DescriptionType = Info.Description.UnderBorders;
        info.ShowModel = true;

        info.DescriptionType = Info.Description.UnderBorders;
        info.LineScaleInfoDataList = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.HitpointsRed),
            Get(ScalesSettingType.CapacityMinerals)
        };

        ClassesInfo.Add(info);
    }

    /// <summary>
    /// Gold-ore storage pair, same shape as the uranium collector.
    /// </summary>
    void GoldOreStorageInit()
    {
        var info = new Info();
        info.ClassName = "30600" + "info";
        info.DescriptionType = Info.Description.UnderBorders;
        info.ShowModel = true;
        info.LineScaleInfoDataList = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.HitpointsRed),
            Get(ScalesSettingType.CapacityGoldOre)
        };

        ClassesInfo.Add(info);

        info = new Info();
        info.ClassName = "30600";
        info.DescriptionType = Info.Description.UnderBorders;
        info.ShowModel = true;

        info.DescriptionType = Info.Description.UnderBorders;
        info.LineScaleInfoDataList = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.HitpointsRed),
            Get(ScalesSettingType.CapacityGoldOre)
        };

        ClassesInfo.Add(info);
    }

    /// <summary>
    /// Builds a single, info-suffixed record. Like every setup that assigns a field list, it also
    /// sets LineScalesIsShort; the resource buildings above assign no fields and leave that flag
    /// unset.
    /// </summary>
    void DroneBayInit()
    {
        var info = new Info();
        info.ClassName = "80100" + "info";
        info.DescriptionType = Info.Description.UnderBorders;
        info.ShowModel = true;
        info.LineScalesIsShort = true;
        info.LineScaleInfoDataList = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.HitpointsRed)
        };
        // These two setups carry their own value types, DroneBayRange and IncreaseHP, so they stay
        // distinct from the tower Range line even though RangeDroneBay shares its label and icon.
        info.FieldInfoDataList = new List<FieldInfoData>()
        {
            Get(FieldsSetups.RangeDroneBay),
            Get(FieldsSetups.IncreaseHPDroneBay)
        };

        ClassesInfo.Add(info);
    }

    /// <summary>
    /// The 45200info record has no description and opens a units-and-technologies scroll labelled
    /// "units inside", in removal mode with Cancel and Remove buttons. Its first scale is the units
    /// inside the squad. The bare 45200 record shows squad capacity instead. Both put the unit
    /// scale ahead of hitpoints.
    /// </summary>
    void SquadInit()
    {
        var info = new Info();
        info.ClassName = "45200" + "info";
        info.DescriptionType = Info.Description.None;
        info.ShowModel = true;
        info.LineScalesIsShort = true;
        info.ScrollType = Info.InfoScroll.UnitsAndTechnologies;
        info.ScrollLabel = Info.ScrollLabelType.UnitsInside;
        info.RemoveAvailableTechnologyItemsMode = true;
        info.CancelButtonText = Info.CustomLabelType.Cancel;
        info.YesButtonText = Info.CustomLabelType.Remove;
        info.LineScaleInfoDataList = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.UnitsInsideSquad),
            Get(ScalesSettingType.HitpointsRed)
        };
        info.FieldInfoDataList = new List<FieldInfoData>()
        {
            Get(FieldsSetups.TriggerRadius)
        };
        
        ClassesInfo.Add(info);

        info = new Info();
        info.ClassName = "45200";
        info.DescriptionType = Info.Description.UnderBorders;
        info.ShowModel = true;
        info.LineScalesIsShort = true;
        info.LineScaleInfoDataList = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.UnitsCapacitySquad),
            Get(ScalesSettingType.HitpointsRed)
        };
        info.FieldInfoDataList = new List<FieldInfoData>()
        {
            Get(FieldsSetups.TriggerRadius)
        };
        ClassesInfo.Add(info);
    }

    /// <summary>
    /// Pair with hitpoints as the only scale on each record.
    /// </summary>
    void LaboratoryInit()
    {
        var info = new Info();
        info.ClassName = "70100" + "info";
        info.DescriptionType = Info.Description.UnderBorders;
        info.ShowModel = true;
        info.LineScaleInfoDataList = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.HitpointsRed)
        };
        ClassesInfo.Add(info);

        info = new Info();
        info.ClassName = "70100";
        info.DescriptionType = Info.Description.UnderBorders;
        info.ShowModel = true;
        info.LineScaleInfoDataList = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.HitpointsRed)
        };
        ClassesInfo.Add(info);
    }

    /// <summary>
    /// Only the info record sets ShowCrystalsInfoPanel. Both records show MaxStatues after
    /// hitpoints.
    /// </summary>
    void TechLabInit()
    {
        var info = new Info();
        info.ClassName = "75100" + "info";
        info.DescriptionType = Info.Description.UnderBorders;
        info.ShowModel = true;
        info.ShowCrystalsInfoPanel = true;
        info.LineScaleInfoDataList = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.HitpointsRed),
            Get(ScalesSettingType.MaxStatues)
        };
        ClassesInfo.Add(info);

        info = new Info();
        info.ClassName = "75100";
        info.DescriptionType = Info.Description.UnderBorders;
        info.ShowModel = true;
        info.LineScaleInfoDataList = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.HitpointsRed),
            Get(ScalesSettingType.MaxStatues)
        };
        ClassesInfo.Add(info);
    }

    /// <summary>
    /// A single bare-id record with a units-and-technologies scroll and no scale list; 50100 has no
    /// info-suffixed record.
    /// </summary>
    void FactoryInit()
    {
        var info = new Info();
        info.ClassName = "50100";
        info.DescriptionType = Info.Description.InsideBorderCenter;
        info.ShowModel = true;
        info.ScrollType = Info.InfoScroll.UnitsAndTechnologies;
        info.ScrollLabel = Info.ScrollLabelType.AvailableTechnology;
        ClassesInfo.Add(info);
    }

    /// <summary>
    /// Only the info record sets GetCodeForRendererFromObject. The two records label the LabUnits
    /// scroll differently: available technology on the info record, new technology on the bare one.
    /// </summary>
    void UnitsLabInit()
    {
        var info = new Info();
        info.ClassName = "50200" + "info";
        info.DescriptionType = Info.Description.InsideBorderCenter;
        info.ShowModel = true;
        info.GetCodeForRendererFromObject = true;
        info.ScrollType = Info.InfoScroll.LabUnits;
        info.ScrollLabel = Info.ScrollLabelType.AvailableTechnology;
        ClassesInfo.Add(info);

        info = new Info();
        info.ClassName = "50200";
        info.DescriptionType = Info.Description.InsideBorderCenter;
        info.ShowModel = true;
        info.ScrollType = Info.InfoScroll.LabUnits;
        info.ScrollLabel = Info.ScrollLabelType.NewTechnology;
        ClassesInfo.Add(info);
    }

    /// <summary>
    /// Pair with red hitpoints as the only scale.
    /// </summary>
    void WallInit()
    {
        var info = new Info();
        info.ClassName = "20100" + "info";
        info.DescriptionType = Info.Description.UnderBorders;
        info.ShowModel = true;
        info.LineScaleInfoDataList = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.HitpointsRed),
        };
        ClassesInfo.Add(info);

        info = new Info();
        info.ClassName = "20100";
        info.DescriptionType = Info.Description.UnderBorders;
        info.ShowModel = true;
        info.LineScaleInfoDataList = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.HitpointsRed),
        };
        ClassesInfo.Add(info);
    }

    /// <summary>
    /// Both records scroll through perks. The info record shows the UniqType-only
    /// EnergyCapacityInfo line; the bare record reads energy_limit through EnergyCapacity. Their
    /// scroll labels differ in the same way as 50200.
    /// </summary>
    void ShipInit()
    {
        var info = new Info();
        info.ClassName = "90100" + "info";
        info.DescriptionType = Info.Description.InsideBorderBottom;
        info.ShowModel = true;
        info.ScrollType = Info.InfoScroll.Perks;
        info.ScrollLabel = Info.ScrollLabelType.AvailableTechnology;
        info.LineScaleInfoDataList = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.EnergyCapacityInfo)
        };
        ClassesInfo.Add(info);

        info = new Info();
        info.ClassName = "90100";
        info.DescriptionType = Info.Description.InsideBorderBottom;
        info.ShowModel = true;
        info.ScrollType = Info.InfoScroll.Perks;
        info.ScrollLabel = Info.ScrollLabelType.NewTechnology;
        info.LineScaleInfoDataList = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.EnergyCapacity)
        };
        ClassesInfo.Add(info);
    }

    /// <summary>
    /// The info record copies the squad's removal mode, but with the units-built scroll label and
    /// the UnitsReady scale. The bare record shows only the MaxLimit capacity.
    /// </summary>
    void MilitaryBaseInit()
    {
        var info = new Info();
        info.ClassName = "60100" + "info";
        info.ShowModel = true;
        info.ScrollType = Info.InfoScroll.UnitsAndTechnologies;
        info.ScrollLabel = Info.ScrollLabelType.UnitsBuilt;
        info.RemoveAvailableTechnologyItemsMode = true;
        info.CancelButtonText = Info.CustomLabelType.Cancel;
        info.YesButtonText = Info.CustomLabelType.Remove;
        info.LineScaleInfoDataList = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.UnitsReady)
        };
        ClassesInfo.Add(info);

        info = new Info();
        info.ClassName = "60100";
        info.DescriptionType = Info.Description.UnderBorders;
        info.ShowModel = true;
        info.LineScaleInfoDataList = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.UnitsCapacity)
        };
        ClassesInfo.Add(info);
    }

    /// <summary>
    /// Both records show hitpoints and the online unit limit. Only the bare record has a scroll,
    /// and it is the one that does not assign DescriptionType.
    /// </summary>
    void CommandCenterInit()
    {
        var info = new Info();
        info.ClassName = "40100" + "info";
        info.DescriptionType = Info.Description.UnderBorders;
        info.ShowModel = true;
        info.LineScaleInfoDataList = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.HitpointsRed),
            Get(ScalesSettingType.OnlineUnitsLimit)
        };
        ClassesInfo.Add(info);

        info = new Info();
        info.ClassName = "40100";
        info.ShowModel = true;
        info.ScrollType = Info.InfoScroll.UnitsAndTechnologies;
        info.ScrollLabel = Info.ScrollLabelType.NewTechnology;
        info.LineScaleInfoDataList = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.HitpointsRed),
            Get(ScalesSettingType.OnlineUnitsLimit)
        };
        ClassesInfo.Add(info);
    }

    /// <summary>
    /// Differs from GetTowerFieldList only in the range and targets setups, IonCannonRange and
    /// TargetsIonCannon. DamageType and FavoriteTarget stay the same.
    /// </summary>
    List<FieldInfoData> GetIonCannonFieldList()
    {
        var retVal = new List<FieldInfoData>()
        {
            Get(FieldsSetups.IonCannonRange),
            Get(FieldsSetups.DamageType),
            Get(FieldsSetups.TargetsIonCannon),
            Get(FieldsSetups.FavoriteTarget)
        };

        return retVal;
    }
    /// <summary>
    /// Default tower scales with a third line for uranium loading cost.
    /// </summary>
    List<LineScaleInfoData> GetIonCannonScaleList()
    {
        var retVal = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.DamagePerSeconds),
            Get(ScalesSettingType.HitpointsBlue),
            Get(ScalesSettingType.LoadingCost)
        };

        return retVal;
    }

    /// <summary>
    /// Default tower fields. SetupPrismatic relies on DamageType being in this list when it swaps
    /// that line for the prismatic one.
    /// </summary>
    List<FieldInfoData> GetTowerFieldList()
    {
        var retVal = new List<FieldInfoData>()
        {
            Get(FieldsSetups.Range),
            Get(FieldsSetups.DamageType),
            Get(FieldsSetups.Targets),
            Get(FieldsSetups.FavoriteTarget)
        };

        return retVal;
    }
    /// <summary>
    /// Default tower scales: DPS then blue hitpoints.
    /// </summary>
    List<LineScaleInfoData> GetTowerScaleList()
    {
        var retVal = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.DamagePerSeconds),
            Get(ScalesSettingType.HitpointsBlue)
        };

        return retVal;
    }
    /// <summary>
    /// Calls each getter once per record, so the two records get separate lists that hold the same
    /// shared entries. A later in-place edit to one list, as in SetupPrismatic, leaves the other
    /// record's list unchanged. A null getter falls back to the tower defaults.
    /// </summary>
    void SetupTower(string classId, FieldListGetter fieldListGetter = null, ScaleListGetter scaleListGetter = null)
    {
        var info = new Info();
        info.ClassName = classId + "info";
        info.DescriptionType = Info.Description.UnderBorders;
        info.ShowModel = true;
        info.LineScalesIsShort = true;

        if (scaleListGetter == null)
        {
            scaleListGetter = GetTowerScaleList;
        }

        // The scale list is assigned before the field list, but neither getter depends on the
        // other, so swapping the two steps would not change the result.
        info.LineScaleInfoDataList = scaleListGetter();
        
        if (fieldListGetter == null)
        {
            fieldListGetter = GetTowerFieldList;
        }
        info.FieldInfoDataList = fieldListGetter();

        ClassesInfo.Add(info);

        info = new Info();
        info.ClassName = classId;
        info.DescriptionType = Info.Description.UnderBorders;
        info.ShowModel = true;
        info.LineScalesIsShort = true;

        if (scaleListGetter == null)
        {
            scaleListGetter = GetTowerScaleList;
        }
        
        info.LineScaleInfoDataList = scaleListGetter();

        if (fieldListGetter == null)
        {
            fieldListGetter = GetTowerFieldList;
        }
        info.FieldInfoDataList = fieldListGetter();

        ClassesInfo.Add(info);
    }

    /// <summary>
    /// Builds 10700 as a default tower, then finds each of its two records by name and edits both
    /// the same way. Each gets prismatic damage, blue hitpoints and gold-ore loading cost as
    /// scales, and the prismatic damage-type field in place of the plain one.
    /// </summary>
    void SetupPrismatic()
    {
        Info modifyInfo;

        // The id is held as an int and converted with ToString, which gives the names "10700" and
        // "10700info" used by the Find calls below.
        var keyValue = 10700;
        string key = keyValue.ToString();
        string keyInfo = key + "info";
        SetupTower(key);

        // The Find runs right after SetupTower, and no other setup uses this name, so it returns
        // the record just added.
        modifyInfo = ClassesInfo.Find((el) => el.ClassName == keyInfo);
        if (modifyInfo != null)
        {
            if (modifyInfo.LineScaleInfoDataList != null)
            {
                modifyInfo.LineScaleInfoDataList.Clear();
            }
            // A new list replaces the tower scales outright; the scales SetupTower assigned are
            // not kept.
            modifyInfo.LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.PrismaticDamage),
                Get(ScalesSettingType.HitpointsBlue),
                Get(ScalesSettingType.LoadingCostGoldOre)
            };
            if (modifyInfo.FieldInfoDataList != null)
            {
                // The field list from GetTowerFieldList becomes [Range, DamageTypePrismatic,
                // Targets, FavoriteTarget].
                ReplaceFieldInfoOrAdd(modifyInfo.FieldInfoDataList, FieldsSetups.DamageType, FieldsSetups.DamageTypePrismatic);
            }
        }
        modifyInfo = ClassesInfo.Find((el) => el.ClassName == key);
        if (modifyInfo != null)
        {
            if (modifyInfo.LineScaleInfoDataList != null)
            {
                modifyInfo.LineScaleInfoDataList.Clear();
            }
            modifyInfo.LineScaleInfoDataList = new List<LineScaleInfoData>()
            {
                Get(ScalesSettingType.PrismaticDamage),
                Get(ScalesSettingType.HitpointsBlue),
                Get(ScalesSettingType.LoadingCostGoldOre)
            };
            if (modifyInfo.FieldInfoDataList != null)
            {
                ReplaceFieldInfoOrAdd(modifyInfo.FieldInfoDataList, FieldsSetups.DamageType, FieldsSetups.DamageTypePrismatic);
            }
        }
    }

    /// <summary>
    /// Five default bomb fields. DamageRadiusBombs is the second, and it is the line
    /// SetupBallisticMissile and SetupBombshell remove.
    /// </summary>
    List<FieldInfoData> GetBombFieldList()
    {
        var retVal = new List<FieldInfoData>()
        {
            Get(FieldsSetups.TriggerRadius),
            Get(FieldsSetups.DamageRadiusBombs),
            Get(FieldsSetups.DamageType),
            Get(FieldsSetups.Targets),
            Get(FieldsSetups.FavoriteTarget)
        };

        return retVal;
    }
    /// <summary>
    /// Default bomb scales: DamagePerShort then Rearm. SetupBombshell inserts DamageRadius between
    /// the two.
    /// </summary>
    List<LineScaleInfoData> GetBombScaleList()
    {
        var retVal = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.DamagePerShort),
            Get(ScalesSettingType.Rearm)
        };

        return retVal;
    }
    /// <summary>
    /// Only the damage-per-shot scale, with no Rearm line.
    /// </summary>
    List<LineScaleInfoData> GetHalloweenBombScaleList()
    {
        var retVal = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.DamagePerShort)
        };

        return retVal;
    }
    /// <summary>
    /// SetupUnit passes this setter for 18200 and 18300 and calls it on both records of each, so
    /// neither record shows the upgrade button or upgrade time.
    /// </summary>
    void TrapUnitsCustomInfo(Info setup)
    {
        setup.DontShowUpgradeButton = true;
        setup.DontShowUpgradeTime = true;
    }
    /// <summary>
    /// Adds the under-fields button labelled TrapUnits. Unlike the Hercules and Seeres setters, it
    /// leaves the layout offsets unset.
    /// </summary>
    void SetTrapWithUnitsCustomInfo(Info setup)
    {
        setup.ShowUnderFieldsInfoButton = true;
        setup.UnderFieldsInfoButtonText = Info.CustomLabelType.TrapUnits;
    }
    /// <summary>
    /// Three fields: trigger radius, the trap-specific targets line, and favourite target.
    /// </summary>
    List<FieldInfoData> GetTrapWithUnitsFieldList()
    {
        var retVal = new List<FieldInfoData>()
        {
            Get(FieldsSetups.TriggerRadius),
            Get(FieldsSetups.TargetsTrapWithUnits),
            Get(FieldsSetups.FavoriteTarget)
        };

        return retVal;
    }
    /// <summary>
    /// Trap unit count first, then Rearm.
    /// </summary>
    List<LineScaleInfoData> GetTrapWithUnitsScaleList()
    {
        var retVal = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.TrapUnitsCount),
            Get(ScalesSettingType.Rearm)
        };

        return retVal;
    }
    /// <summary>
    /// Built by hand rather than through SetupBomb, so that both records also get
    /// FillPathForModelDelegate. The custom setter runs before ClassName is assigned, which does
    /// not matter because it does not read ClassName.
    /// </summary>
    void SetupTrapWithUnits()
    {
        var info = new Info();
        SetTrapWithUnitsCustomInfo(info);
        info.ClassName = "18100" + "info";
        info.DescriptionType = Info.Description.UnderBorders;
        info.ShowModel = true;
        info.LineScalesIsShort = true;
        info.LineScaleInfoDataList = GetTrapWithUnitsScaleList();
        info.FieldInfoDataList = GetTrapWithUnitsFieldList();
        // The model path is not fixed here. The delegate chooses it later from the selected
        // object, because it depends on whether that trap can attack air.
        info.FillPathForModelDelegate = FillPathForModelTrapWithUnits;

        ClassesInfo.Add(info);

        info = new Info();
        SetTrapWithUnitsCustomInfo(info);
        info.ClassName = "18100";
        info.DescriptionType = Info.Description.UnderBorders;
        info.ShowModel = true;
        info.LineScalesIsShort = true;
        info.LineScaleInfoDataList = GetTrapWithUnitsScaleList();
        info.FieldInfoDataList = GetTrapWithUnitsFieldList();
        info.FillPathForModelDelegate = FillPathForModelTrapWithUnits;

        ClassesInfo.Add(info);
    }

    /// <summary>
    /// Writes into the Info it is given, so the path chosen for one object stays on that record
    /// until the delegate runs again. For an object whose ClassId is 18100 and whose CanAttackAir
    /// returns true, the path becomes "Cutscenes/18100.Air"; otherwise it ends in ".Ground".
    /// </summary>
    void FillPathForModelTrapWithUnits(MapObject obj, Info setup)
    {
        var traps = obj as TrapWithUnitsBattleMapObject;
        // An object that is not a TrapWithUnitsBattleMapObject leaves PathForModel unchanged from
        // its previous value.
        if (traps == null)
        {
            return;
        }

        if (traps.CanAttackAir())
        {
            setup.PathForModel = "Cutscenes/" + obj.ClassId + ".Air";
        }
        else
        {
            setup.PathForModel = "Cutscenes/" + obj.ClassId + ".Ground";
        }
    }

    /// <summary>
    /// Same two-record pattern as SetupTower, with bomb defaults. Each record gets its own list
    /// instances, which SetupBallisticMissile and SetupBombshell then edit in place.
    /// </summary>
    void SetupBomb(string classId, FieldListGetter fieldListGetter = null, ScaleListGetter scaleListGetter = null)
    {
        var info = new Info();
        info.ClassName = classId + "info";
        info.DescriptionType = Info.Description.UnderBorders;
        info.ShowModel = true;
        info.LineScalesIsShort = true;
        if (scaleListGetter == null)
        {
            scaleListGetter = GetBombScaleList;
        }
        info.LineScaleInfoDataList = scaleListGetter();
        if (fieldListGetter == null)
        {
            fieldListGetter = GetBombFieldList;
        }
        info.FieldInfoDataList = fieldListGetter();

        ClassesInfo.Add(info);

        info = new Info();
        info.ClassName = classId;
        info.DescriptionType = Info.Description.UnderBorders;
        info.ShowModel = true;
        info.LineScalesIsShort = true;
        if (scaleListGetter == null)
        {
            scaleListGetter = GetBombScaleList;
        }
        info.LineScaleInfoDataList = scaleListGetter();
        if (fieldListGetter == null)
        {
            fieldListGetter = GetBombFieldList;
        }
        info.FieldInfoDataList = fieldListGetter();

        ClassesInfo.Add(info);
    }

    /// <summary>
    /// Removes the DamageRadiusBombs field from both 15100 records, leaving [TriggerRadius,
    /// DamageType, Targets, FavoriteTarget]. The scales stay DamagePerShort and Rearm.
    /// </summary>
    void SetupBallisticMissile()
    {
        string key = "15100";
        string keyInfo = key + "info";

        SetupBomb(key);
        Info modifyInfo;

        modifyInfo = ClassesInfo.Find((el) => el.ClassName == keyInfo);
        if (modifyInfo != null)
        {
            // The match is by value type, so it also finds the line if the entry was built
            // elsewhere. FieldInfoDataList is not checked for null, because SetupBomb always
            // assigns one from a getter.
            FieldInfoData damageRadius = modifyInfo.FieldInfoDataList.Find((el) => el.type == FieldsInfoValueType.DamageRadiusBombs);
            if (damageRadius != null)
            {
                modifyInfo.FieldInfoDataList.Remove(damageRadius);
            }
        }

        modifyInfo = ClassesInfo.Find((el) => el.ClassName == key);
        if (modifyInfo != null)
        {
            FieldInfoData damageRadius = modifyInfo.FieldInfoDataList.Find((el) => el.type == FieldsInfoValueType.DamageRadiusBombs);
            if (damageRadius != null)
            {
                modifyInfo.FieldInfoDataList.Remove(damageRadius);
            }
        }
    }

    /// <summary>
    /// Moves the radius from the fields to the scales on both 13100 records: the DamageRadiusBombs
    /// field is removed and the DamageRadius scale goes in at index 1.
    /// </summary>
    void SetupBombshell()
    {
        string key = "13100";
        string keyInfo = key + "info";

        SetupBomb(key);
        Info modifyInfo;

        modifyInfo = ClassesInfo.Find((el) => el.ClassName == keyInfo);
        if (modifyInfo != null)
        {
            FieldInfoData damageRadius = modifyInfo.FieldInfoDataList.Find((el) => el.type == FieldsInfoValueType.DamageRadiusBombs);
            if (damageRadius != null)
            {
                modifyInfo.FieldInfoDataList.Remove(damageRadius);
            }
            // The default bomb scales [DamagePerShort, Rearm] become [DamagePerShort,
            // DamageRadius, Rearm]. Index 1 needs at least one scale already in the list; on an
            // empty list, Insert would throw ArgumentOutOfRangeException.
            modifyInfo.LineScaleInfoDataList.Insert(1, Get(ScalesSettingType.DamageRadius));
        }

        modifyInfo = ClassesInfo.Find((el) => el.ClassName == key);
        if (modifyInfo != null)
        {
            FieldInfoData damageRadius = modifyInfo.FieldInfoDataList.Find((el) => el.type == FieldsInfoValueType.DamageRadiusBombs);
            if (damageRadius != null)
            {
                modifyInfo.FieldInfoDataList.Remove(damageRadius);
            }
            modifyInfo.LineScaleInfoDataList.Insert(1, Get(ScalesSettingType.DamageRadius));
        }
    }

    /// <summary>
    /// A single info-suffixed record with the statue buff description and the model, and no lists
    /// assigned.
    /// </summary>
    void SetupStatue(string classId)
    {
        var info = new Info();
        info.ClassName = classId + "info";
        info.DescriptionType = Info.Description.StatueBuffWithUnderBorders;
        info.ShowModel = true;

        ClassesInfo.Add(info);
    }

    /// <summary>
    /// Список с линиями для шкал юнитов
    /// </summary>
    List<LineScaleInfoData> GetUnitScaleList()
    {
        // DPS, blue hitpoints and the uranium-icon cost, in that order.
        var retVal = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.DamagePerSeconds),
            Get(ScalesSettingType.HitpointsBlue),
            Get(ScalesSettingType.Cost)
        };

        return retVal;
    }
    List<LineScaleInfoData> GetTrapUnitsScaleList()
    {
        // Unit scales with no cost line, used by the 18200 and 18300 units.
        var retVal = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.DamagePerSeconds),
            Get(ScalesSettingType.HitpointsBlue)
        };

        return retVal;
    }
    /// <summary>
    /// Список с линиями для шкал целителя
    /// </summary>
    List<LineScaleInfoData> GetUnitHealerScaleList()
    {
        // RepairsPerSecond reads the same "Damage" property as DamagePerSeconds, so its label is
        // what marks the line as repairs.
        var retVal = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.RepairsPerSecond),
            Get(ScalesSettingType.HitpointsBlue),
            Get(ScalesSettingType.Cost)
        };

        return retVal;
    }
    List<LineScaleInfoData> GetUnitGoldOreCostScaleList()
    {
        // Same as the default unit list, except the last line is the gold-ore cost.
        var retVal = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.DamagePerSeconds),
            Get(ScalesSettingType.HitpointsBlue),
            Get(ScalesSettingType.CostGoldOre)
        };

        return retVal;
    }
    List<LineScaleInfoData> GetHerculesScaleList()
    {
        // Adds DamageAfterDeath before the gold-ore cost, so the 1300 records show four scales.
        var retVal = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.DamagePerSeconds),
            Get(ScalesSettingType.HitpointsBlue),
            Get(ScalesSettingType.DamageAfterDeath),
            Get(ScalesSettingType.CostGoldOre)
        };

        return retVal;
    }
    List<LineScaleInfoData> GetHerculesSpecialScaleList()
    {
        // The 1300 list without the cost line; used for 1350.
        var retVal = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.DamagePerSeconds),
            Get(ScalesSettingType.HitpointsBlue),
            Get(ScalesSettingType.DamageAfterDeath)
        };

        return retVal;
    }

    /// <summary>
    /// Adds the under-fields button labelled WithoutShield and applies the three layout constants.
    /// SetupHercules passes no field getter for 1300, so this button sits under the six-field
    /// GetUnitFieldList.
    /// </summary>
    void SetHerculesCustomInfo(Info setup)
    {
        setup.ShowUnderFieldsInfoButton = true;
        setup.UnderFieldsInfoButtonText = Info.CustomLabelType.WithoutShield;
        setup.UnderFieldsInfoButtonYOffset = Under6FieldsInfoButtonYOffset;
        setup.FieldsInfoGroupFromTopOffset = InfoGroup6FieldsFromTopOffset;
        setup.OffsetBetweenFieldInfoWidgets = OffsetBetween6FieldsInfoWidgetsWithButton;
    }

    /// <summary>
    /// Список полей юнитов
    /// </summary>
    List<FieldInfoData> GetUnitFieldList()
    {
        // Six fields. The layout constants are applied only to records built with this list or
        // with GetSeeresFieldList, which has the same six entries.
        var retVal = new List<FieldInfoData>()
        {
            Get(FieldsSetups.MovementSpeed),
            Get(FieldsSetups.DamageType),
            Get(FieldsSetups.HousingSpace),
            Get(FieldsSetups.Targets),
            Get(FieldsSetups.FavoriteTarget),
            Get(FieldsSetups.TrainingTime)
        };

        return retVal;
    }
    List<FieldInfoData> GetTrapUnitsFieldList()
    {
        // The unit fields without TrainingTime.
        var retVal = new List<FieldInfoData>()
        {
            Get(FieldsSetups.MovementSpeed),
            Get(FieldsSetups.DamageType),
            Get(FieldsSetups.HousingSpace),
            Get(FieldsSetups.Targets),
            Get(FieldsSetups.FavoriteTarget)
        };

        return retVal;
    }

    /// <summary>
    /// Depends on SetupUnit assigning ClassName before it calls the setter. For 1350, the
    /// "1350info" record is skipped and only the bare "1350" record hides its upgrade button.
    /// </summary>
    void HerculesSpecialInfoSetter(Info info)
    {
        // Contains matches "info" anywhere in the name, not only as a suffix.
        if (!info.ClassName.Contains("info"))
        {
            info.DontShowUpgradeButton = true;
        }
    }

    /// <summary>
    /// Builds the info record, then the upgrade record, and returns both so that callers can attach
    /// delegates or a ClassForModel afterwards. A null getter falls back to the unit defaults.
    /// </summary>
    InfoUpgradeDeskPair SetupUnit(string classId, FieldListGetter fieldListGetter = null, ScaleListGetter scaleListGetter = null, InfoCustomGetter infoCustomSetter = null)
    {
        var retVal = new InfoUpgradeDeskPair();
        var info = new Info();
        info.ClassName = classId + "info";
        info.DescriptionType = Info.Description.UnderBorders;
        info.ShowModel = true;
        info.LineScalesIsShort = true;

        if (infoCustomSetter != null)
        {
            // The setter runs after the name and base flags are set, but before the lists are
            // assigned. Any list it assigned here would be overwritten by the getters below.
            infoCustomSetter(info);
        }
        if (scaleListGetter == null)
        {
            scaleListGetter = GetUnitScaleList;
        }
        info.LineScaleInfoDataList = scaleListGetter();
        if (fieldListGetter == null)
        {
            fieldListGetter = GetUnitFieldList;
        }
        info.FieldInfoDataList = fieldListGetter();

        ClassesInfo.Add(info);
        // Info is a reference type, so changes made later through the returned pair reach the same
        // object ClassesInfo already holds.
        retVal.infoPart = info;

        info = new Info();
        info.ClassName = classId;
        info.DescriptionType = Info.Description.UnderBorders;
        info.ShowModel = true;
        info.LineScalesIsShort = true;

        if (infoCustomSetter != null)
        {
            infoCustomSetter(info);
        }
        if (scaleListGetter == null)
        {
            scaleListGetter = GetUnitScaleList;
        }
        info.LineScaleInfoDataList = scaleListGetter();
        if (fieldListGetter == null)
        {
            fieldListGetter = GetUnitFieldList;
        }
        info.FieldInfoDataList = fieldListGetter();

        ClassesInfo.Add(info);
        retVal.upgradePart = info;

        return retVal;
    }

    /// <summary>
    /// Shared by 2000 and 2200. Both records get the total-damage scale and three fields: splash
    /// effect, energy cost, and AffectTarget, which shows the plain Targets value.
    /// </summary>
    void SetupAirStrikeAndSpotPerk(string classId)
    {
        var info = new Info();
        info.ClassName = classId + "info";
        info.DescriptionType = Info.Description.UnderBorders;
        info.ShowModel = true;
        // A fixed cutscene path per class id, unlike the trap-with-units records, whose path is
        // chosen per object.
        info.PathForModel = "Cutscenes/" + classId;
        info.LineScalesIsShort = true;

        info.LineScaleInfoDataList = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.AirStrikeAndSpotDamage)
        };
        info.FieldInfoDataList = new List<FieldInfoData>()
        {
            Get(FieldsSetups.EffectTypeSplash),
            Get(FieldsSetups.EnergyCost),
            Get(FieldsSetups.AffectTarget)
        };

        ClassesInfo.Add(info);

        info = new Info();
        info.ClassName = classId;
        info.DescriptionType = Info.Description.UnderBorders;
        info.ShowModel = true;
        info.PathForModel = "Cutscenes/" + classId;
        info.LineScalesIsShort = true;

        info.LineScaleInfoDataList = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.AirStrikeAndSpotDamage)
        };
        info.FieldInfoDataList = new List<FieldInfoData>()
        {
            Get(FieldsSetups.EffectTypeSplash),
            Get(FieldsSetups.EnergyCost),
            Get(FieldsSetups.AffectTarget)
        };

        ClassesInfo.Add(info);
    }

    /// <summary>
    /// Uses EffectType, the damage-type value under the effect label, instead of the splash effect,
    /// and adds TotalAttacksTimePerks as a fourth field. The single scale is TotalHealing.
    /// </summary>
    void SetupHealingPerk()
    {
        var classId = "2100";
        var info = new Info();
        info.ClassName = classId + "info";
        info.DescriptionType = Info.Description.UnderBorders;
        info.ShowModel = true;
        info.PathForModel = "Cutscenes/" + classId;
        info.LineScalesIsShort = true;

        info.LineScaleInfoDataList = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.TotalHealing)
        };
        info.FieldInfoDataList = new List<FieldInfoData>()
        {
            Get(FieldsSetups.EffectType),
            Get(FieldsSetups.EnergyCost),
            Get(FieldsSetups.AffectTarget),
            Get(FieldsSetups.TotalAttacksTimePerks)
        };

        ClassesInfo.Add(info);

        info = new Info();
        info.ClassName = classId;
        info.DescriptionType = Info.Description.UnderBorders;
        info.ShowModel = true;
        info.PathForModel = "Cutscenes/" + classId;
        info.LineScalesIsShort = true;

        info.LineScaleInfoDataList = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.TotalHealing)
        };
        info.FieldInfoDataList = new List<FieldInfoData>()
        {
            Get(FieldsSetups.EffectType),
            Get(FieldsSetups.EnergyCost),
            Get(FieldsSetups.AffectTarget),
            Get(FieldsSetups.TotalAttacksTimePerks)
        };

        ClassesInfo.Add(info);
    }

    /// <summary>
    /// Freeze duration is the only scale. The fields end with the ground-only affect-targets line.
    /// </summary>
    void SetupFreezeBombPerk()
    {
        var classId = "2400";
        var info = new Info();
        info.ClassName = classId + "info";
        info.DescriptionType = Info.Description.UnderBorders;
        info.ShowModel = true;
        info.PathForModel = "Cutscenes/" + classId;
        info.LineScalesIsShort = true;

        info.LineScaleInfoDataList = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.Duration)
        };
        info.FieldInfoDataList = new List<FieldInfoData>()
        {
            Get(FieldsSetups.EffectTypeSplash),
            Get(FieldsSetups.EnergyCost),
            Get(FieldsSetups.AffectTargetGround)
        };

        ClassesInfo.Add(info);

        info = new Info();
        info.ClassName = classId;
        info.DescriptionType = Info.Description.UnderBorders;
        info.ShowModel = true;
        info.PathForModel = "Cutscenes/" + classId;
        info.LineScalesIsShort = true;

        info.LineScaleInfoDataList = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.Duration)
        };
        info.FieldInfoDataList = new List<FieldInfoData>()
        {
            Get(FieldsSetups.EffectTypeSplash),
            Get(FieldsSetups.EnergyCost),
            Get(FieldsSetups.AffectTargetGround)
        };

        ClassesInfo.Add(info);
    }

    /// <summary>
    /// The radius scale is shown through UniqType DividedByCellSize. The fields end with the
    /// explosives affect-targets line.
    /// </summary>
    void SetupMapSensingPerk()
    {
        var classId = "2300";
        var info = new Info();
        info.ClassName = classId + "info";
        info.DescriptionType = Info.Description.UnderBorders;
        info.ShowModel = true;
        info.PathForModel = "Cutscenes/" + classId;
        info.LineScalesIsShort = true;

        info.LineScaleInfoDataList = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.MapSensingRadius)
        };
        info.FieldInfoDataList = new List<FieldInfoData>()
        {
            Get(FieldsSetups.EffectTypeSplash),
            Get(FieldsSetups.EnergyCost),
            Get(FieldsSetups.AffectTargetPerkAffectsExplosives)
        };

        ClassesInfo.Add(info);

        info = new Info();
        info.ClassName = classId;
        info.DescriptionType = Info.Description.UnderBorders;
        info.ShowModel = true;
        info.PathForModel = "Cutscenes/" + classId;
        info.LineScalesIsShort = true;

        info.LineScaleInfoDataList = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.MapSensingRadius)
        };
        info.FieldInfoDataList = new List<FieldInfoData>()
        {
            Get(FieldsSetups.EffectTypeSplash),
            Get(FieldsSetups.EnergyCost),
            Get(FieldsSetups.AffectTargetPerkAffectsExplosives)
        };

        ClassesInfo.Add(info);
    }

    /// <summary>
    /// The id is used for the two class names, but the cutscene path is always built from "2500",
    /// so another id would still get the 2500 path.
    /// </summary>
    void SetupSteamPerk(string classId)
    {
        var info = new Info();
        info.ClassName = classId + "info";
        info.DescriptionType = Info.Description.UnderBorders;
        info.ShowModel = true;
        info.PathForModel = "Cutscenes/" + "2500";
        info.LineScalesIsShort = true;

        // Two percent scales, with the same four fields as the healing perk except that the effect
        // line is the splash one.
        info.LineScaleInfoDataList = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.DamageIncreaseInPercents),
            Get(ScalesSettingType.MoveIncreaseInPercents)
        };
        info.FieldInfoDataList = new List<FieldInfoData>()
        {
            Get(FieldsSetups.EffectTypeSplash),
            Get(FieldsSetups.EnergyCost),
            Get(FieldsSetups.AffectTarget),
            Get(FieldsSetups.TotalAttacksTimePerks)
        };

        ClassesInfo.Add(info);

        info = new Info();
        info.ClassName = classId;
        info.DescriptionType = Info.Description.UnderBorders;
        info.ShowModel = true;
        info.PathForModel = "Cutscenes/" + "2500";
        info.LineScalesIsShort = true;

        info.LineScaleInfoDataList = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.DamageIncreaseInPercents),
            Get(ScalesSettingType.MoveIncreaseInPercents)
        };
        info.FieldInfoDataList = new List<FieldInfoData>()
        {
            Get(FieldsSetups.EffectTypeSplash),
            Get(FieldsSetups.EnergyCost),
            Get(FieldsSetups.AffectTarget),
            Get(FieldsSetups.TotalAttacksTimePerks)
        };

        ClassesInfo.Add(info);
    }

    /// <summary>
    /// Both records show the under-fields button labelled Ability. The four scales end with regen
    /// time and control-use count, and the four fields leave out housing space and training time.
    /// </summary>
    void SetupHero(string classId)
    {
        var info = new Info();
        info.ClassName = classId + "info";
        info.DescriptionType = Info.Description.UnderBorders;
        info.ShowModel = true;
        info.LineScalesIsShort = true;

        info.ShowUnderFieldsInfoButton = true;
        info.UnderFieldsInfoButtonText = Info.CustomLabelType.Ability;

        info.LineScaleInfoDataList = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.DamagePerSeconds),
            Get(ScalesSettingType.HitpointsBlue),
            Get(ScalesSettingType.HeroRegenTime),
            Get(ScalesSettingType.HeroControlUseCount)
        };
        info.FieldInfoDataList = new List<FieldInfoData>()
        {
            Get(FieldsSetups.MovementSpeed),
            Get(FieldsSetups.DamageType),
            Get(FieldsSetups.Targets),
            Get(FieldsSetups.FavoriteTarget)
        };

        ClassesInfo.Add(info);

        info = new Info();
        info.ClassName = classId;
        info.DescriptionType = Info.Description.UnderBorders;
        info.ShowModel = true;
        info.LineScalesIsShort = true;

        info.ShowUnderFieldsInfoButton = true;
        info.UnderFieldsInfoButtonText = Info.CustomLabelType.Ability;

        info.LineScaleInfoDataList = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.DamagePerSeconds),
            Get(ScalesSettingType.HitpointsBlue),
            Get(ScalesSettingType.HeroRegenTime),
            Get(ScalesSettingType.HeroControlUseCount)
        };
        info.FieldInfoDataList = new List<FieldInfoData>()
        {
            Get(FieldsSetups.MovementSpeed),
            Get(FieldsSetups.DamageType),
            Get(FieldsSetups.Targets),
            Get(FieldsSetups.FavoriteTarget)
        };

        ClassesInfo.Add(info);
    }

    /// <summary>
    /// Model delegate for 7000: if the renderer has an object and that object has an
    /// AtlasHeroViewController, it switches the hero into its wrath state for the render. Otherwise
    /// it does nothing.
    /// </summary>
    void SetupRagePerkHeroModel(PureRenderer3DSetup renderer, MapObject selectedObj)
    {
        if (renderer.ObjectToRender != null)
        {
            var viewController = renderer.ObjectToRender.GetComponent<AtlasHeroViewController>();
            if (viewController != null)
            {
                viewController.SetWrathStateForePureRender(true);
            }
        }
    }

    /// <summary>
    /// The same for 7100, using KratosHeroViewController.
    /// </summary>
    void SetupDefencePerkHeroModel(PureRenderer3DSetup renderer, MapObject selectedObj)
    {
        if (renderer.ObjectToRender != null)
        {
            var viewController = renderer.ObjectToRender.GetComponent<KratosHeroViewController>();
            if (viewController != null)
            {
                viewController.SetWrathStateForPureRender(true);
            }
        }
    }


    /// <summary>
    /// Both records render the class 6000 model, and SetupRagePerkHeroModel then adjusts it. Only
    /// the bare 7000 record hides the upgrade time and button; the info record keeps them.
    /// </summary>
    void SetupRagePerk()
    {
        var info = new Info();
        info.ClassName = "7000" + "info";
        info.DescriptionType = Info.Description.UnderBorders;
        info.ShowModel = true;
        info.ClassForModel = 6000;
        info.SetupModelDelegate = SetupRagePerkHeroModel;
        info.LineScalesIsShort = true;

        // DPS increase, heal, move speed increase and deployed units; the 7100 records swap the
        // third line for the defence duration.
        info.LineScaleInfoDataList = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.HeroPerkDPSIncrease),
            Get(ScalesSettingType.HeroPerkHeal),
            Get(ScalesSettingType.HeroPerkMoveSpeedIncrease),
            Get(ScalesSettingType.HeroPerkDeployedUnits)
        };

        info.FieldInfoDataList = new List<FieldInfoData>()
        {
            Get(FieldsSetups.HeroPerkUnitType),
            Get(FieldsSetups.RagePerkDuration)
        };

        ClassesInfo.Add(info);

        info = new Info();
        info.ClassName = "7000";
        info.DescriptionType = Info.Description.UnderBorders;
        info.ShowModel = true;
        info.ClassForModel = 6000;
        info.SetupModelDelegate = SetupRagePerkHeroModel;
        info.DontShowUpgradeTime = true;
        info.DontShowUpgradeButton = true;
        info.LineScalesIsShort = true;

        info.LineScaleInfoDataList = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.HeroPerkDPSIncrease),
            Get(ScalesSettingType.HeroPerkHeal),
            Get(ScalesSettingType.HeroPerkMoveSpeedIncrease),
            Get(ScalesSettingType.HeroPerkDeployedUnits)
        };

        info.FieldInfoDataList = new List<FieldInfoData>()
        {
            Get(FieldsSetups.HeroPerkUnitType),
            Get(FieldsSetups.RagePerkDuration)
        };

        ClassesInfo.Add(info);
    }

    /// <summary>
    /// Unlike 7000, both records hide the upgrade time and button. The third scale is
    /// DefencePerkDuration, and the only field is the unit type.
    /// </summary>
    void SetupDefencePerk()
    {
        var info = new Info();
        info.ClassName = "7100" + "info";
        info.DescriptionType = Info.Description.UnderBorders;
        info.ShowModel = true;
        info.ClassForModel = 6100;
        info.SetupModelDelegate = SetupDefencePerkHeroModel;
        info.DontShowUpgradeTime = true;
        info.DontShowUpgradeButton = true;
        info.LineScalesIsShort = true;

        info.LineScaleInfoDataList = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.HeroPerkDPSIncrease),
            Get(ScalesSettingType.HeroPerkHeal),
            Get(ScalesSettingType.DefencePerkDuration),
            Get(ScalesSettingType.HeroPerkDeployedUnitsKratos)
        };

        info.FieldInfoDataList = new List<FieldInfoData>()
        {
            Get(FieldsSetups.HeroPerkUnitType)
        };

        ClassesInfo.Add(info);

        info = new Info();
        info.ClassName = "7100";
        info.DescriptionType = Info.Description.UnderBorders;
        info.ShowModel = true;
        info.ClassForModel = 6100;
        info.SetupModelDelegate = SetupDefencePerkHeroModel;
        info.DontShowUpgradeTime = true;
        info.DontShowUpgradeButton = true;
        info.LineScalesIsShort = true;

        info.LineScaleInfoDataList = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.HeroPerkDPSIncrease),
            Get(ScalesSettingType.HeroPerkHeal),
            Get(ScalesSettingType.DefencePerkDuration),
            Get(ScalesSettingType.HeroPerkDeployedUnitsKratos)
        };

        info.FieldInfoDataList = new List<FieldInfoData>()
        {
            Get(FieldsSetups.HeroPerkUnitType)
        };

        ClassesInfo.Add(info);
    }

    /// <summary>
    /// Every getter in this class builds a new list on each call. The two-record builders call a
    /// getter once per record, and later code edits those lists in place, so a getter that returned
    /// a shared list would let one record's edits show on the other.
    /// </summary>
    delegate List<FieldInfoData> FieldListGetter();
    delegate List<LineScaleInfoData> ScaleListGetter();
    /// <summary>
    /// SetupUnit is the only place these are invoked. Each one changes the Info it is given and
    /// returns nothing.
    /// </summary>
    delegate void InfoCustomGetter(Info info);

    /// <summary>
    /// Returned by SetupUnit. Being a struct, it is copied on return, but its fields still refer to
    /// the same Info objects that ClassesInfo holds.
    /// </summary>
    public struct InfoUpgradeDeskPair
    {
        public Info infoPart;
        public Info upgradePart;
    }

    List<FieldInfoData> GetSeeresFieldList()
    {
        // The same six entries as GetUnitFieldList, so the six-field layout constants fit this
        // list too.
        var retVal = new List<FieldInfoData>()
        {
            Get(FieldsSetups.MovementSpeed),
            Get(FieldsSetups.DamageType),
            Get(FieldsSetups.HousingSpace),
            Get(FieldsSetups.Targets),
            Get(FieldsSetups.FavoriteTarget),
            Get(FieldsSetups.TrainingTime)
        };

        return retVal;
    }

    List<LineScaleInfoData> GetSeeresScaleList()
    {
        // Adds the purple spheres scale before the gold-ore cost.
        var retVal = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.DamagePerSeconds),
            Get(ScalesSettingType.HitpointsBlue),
            Get(ScalesSettingType.SeeresSpheres),
            Get(ScalesSettingType.CostGoldOre)
        };

        return retVal;
    }

    /// <summary>
    /// Same layout as the Hercules setter, with the button labelled Spheres.
    /// </summary>
    void SetSeeresCustomInfo(Info setup)
    {
        setup.ShowUnderFieldsInfoButton = true;
        setup.UnderFieldsInfoButtonText = Info.CustomLabelType.Spheres;
        setup.UnderFieldsInfoButtonYOffset = Under6FieldsInfoButtonYOffset;
        setup.FieldsInfoGroupFromTopOffset = InfoGroup6FieldsFromTopOffset;
        setup.OffsetBetweenFieldInfoWidgets = OffsetBetween6FieldsInfoWidgetsWithButton;
    }

    /// <summary>
    /// Adds the 1400 pair and then the 1450 pair, four records in all.
    /// </summary>
    void SetupSeeres()
    {
        SetupUnit("1400", GetSeeresFieldList, GetSeeresScaleList, SetSeeresCustomInfo);
        SetupSeeresSpecial();
    }

    List<LineScaleInfoData> GetSeeresSpecialScaleList()
    {
        // The 1400 scales without spheres and without cost.
        var retVal = new List<LineScaleInfoData>()
        {
            Get(ScalesSettingType.DamagePerSeconds),
            Get(ScalesSettingType.HitpointsBlue)
        };

        return retVal;
    }

    List<FieldInfoData> GetSeeresSpecialFieldList()
    {
        // Four fields, leaving out housing space and training time.
        var retVal = new List<FieldInfoData>()
        {
            Get(FieldsSetups.MovementSpeed),
            Get(FieldsSetups.DamageType),
            Get(FieldsSetups.Targets),
            Get(FieldsSetups.FavoriteTarget)
        };

        return retVal;
    }

    /// <summary>
    /// Applied to both 1450 records, hiding the upgrade time and the upgrade button.
    /// </summary>
    void SetSeeresSpecialCustomInfo(Info setup)
    {
        setup.DontShowUpgradeTime = true;
        setup.DontShowUpgradeButton = true;
    }

    void SetupSeeresSpecial()
    {
        SetupUnit("1450", GetSeeresSpecialFieldList, GetSeeresSpecialScaleList, SetSeeresSpecialCustomInfo);
    }

    /// <summary>
    /// 1300 is the shielded form. Its pair takes the Hercules scales and button, and both records
    /// get the with-shield model delegate.
    /// </summary>
    void SetupHercules()
    {
        var setups = SetupUnit("1300", null, GetHerculesScaleList, SetHerculesCustomInfo);
        setups.infoPart.SetupModelDelegate = SetupHerculesWithShieldModel;
        setups.upgradePart.SetupModelDelegate = SetupHerculesWithShieldModel;

        // The 1350 pair gets no field getter and no button, so it keeps the six default unit
        // fields. Its model delegate hides the shield.
        setups = SetupUnit("1350", null, GetHerculesSpecialScaleList, HerculesSpecialInfoSetter);
        setups.infoPart.SetupModelDelegate = SetupHerculesWithoutShieldModel;
        setups.upgradePart.SetupModelDelegate = SetupHerculesWithoutShieldModel;

        // Points both 1350 records at the 1300 model, which SetupHerculesWithoutShieldModel then
        // shows without its shield.
        setups.infoPart.ClassForModel = 1300;
        setups.upgradePart.ClassForModel = 1300;
    }

    /// <summary>
    /// Calls SetupShieldForPureRender when the rendered object has a HerculesViewController.
    /// Nothing happens when ObjectToRender is null or has no such controller.
    /// </summary>
    void SetupHerculesWithShieldModel(PureRenderer3DSetup renderer, MapObject selectedObj)
    {
        if (renderer.ObjectToRender != null)
        {
            var viewController = renderer.ObjectToRender.GetComponent<HerculesViewController>();
            if (viewController != null)
            {
                viewController.SetupShieldForPureRender();
            }
        }
    }

    /// <summary>
    /// Counterpart for 1350: calls HideShield on the 1300 model under the same null checks.
    /// </summary>
    void SetupHerculesWithoutShieldModel(PureRenderer3DSetup renderer, MapObject selectedObj)
    {
        if (renderer.ObjectToRender != null)
        {
            var viewController = renderer.ObjectToRender.GetComponent<HerculesViewController>();
            if (viewController != null)
            {
                viewController.HideShield();
            }
        }
    }
}
