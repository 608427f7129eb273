/*
 * Holds the display settings for one info dialog: whether and how to show a model, layout flags
 * and nullable offsets, button captions, which scroll to show and its label, plus the lists of
 * text rows and line scale rows. Two switch methods turn enum choices into text constants, the
 * static GetCustomLabelText for button caption kinds and GetScrollLabelText for this instance's
 * ScrollLabel. The class has no other logic; whatever code fills an Info decides the dialog's
 * layout.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Info
{
    public const string InfoPostFix = "info";

    /// <summary>
    /// No explicit values, so Ability is 0 and any CustomLabelType field left unassigned equals
    /// Ability.
    /// </summary>
    public enum CustomLabelType
    {
        Ability,
        WithoutShield,
        Spheres,
        TrapUnits,
        Cancel,
        Remove,
        Yes
    };

    /// <summary>
    /// Every member has a case, so the empty string comes back only for an integer cast to
    /// CustomLabelType that names no member.
    /// </summary>
    public static string GetCustomLabelText(CustomLabelType value)
    {
        switch(value)
        {
            case CustomLabelType.Ability:
                return GlobalConstants.DialogStrings.Ability;
            case CustomLabelType.TrapUnits:
                return GlobalConstants.DialogStrings.TrapUnits;
            case CustomLabelType.Spheres:
                return GlobalConstants.DialogStrings.Spheres;
            case CustomLabelType.WithoutShield:
                return GlobalConstants.DialogStrings.WithoutShield;
            case CustomLabelType.Cancel:
                return GlobalConstants.DialogStrings.Cancel;
            case CustomLabelType.Remove:
                return GlobalConstants.DialogStrings.Remove;
            case CustomLabelType.Yes:
                return GlobalConstants.DialogStrings.Yes;
        }

        return string.Empty;
    }

    /// <summary>
    /// ClassName has no initializer and stays null until set, unlike PathForModel which starts as
    /// an empty string.
    /// </summary>
    public string ClassName;
    public string PathForModel = string.Empty;

    public Description DescriptionType;
    public bool ShowModel;
    public bool GetCodeForRendererFromObject;
    /// <summary>
    /// Null until assigned; invoking it unassigned throws a NullReferenceException.
    /// </summary>
    public Action<PureGUI.PureRenderer3DSetup, MapObject> SetupModelDelegate;
    public int ClassForModel;
    public bool ShowTechnologyScroll;
    public bool ShowPerksScroll;
    public bool ShowDescriptionUnderIcon;
    public bool LineScalesIsShort;
    public bool ShowUnderFieldsInfoButton;
    /// <summary>
    /// Nullable offsets: null means no value was supplied, which is distinct from an explicit
    /// offset of 0.
    /// </summary>
    public int? UnderFieldsInfoButtonYOffset;
    public CustomLabelType UnderFieldsInfoButtonText = CustomLabelType.Ability;
    /// <summary>
    /// Without these initializers both captions would default to Ability, the 0 member.
    /// </summary>
    public CustomLabelType CancelButtonText = CustomLabelType.Cancel;
    public CustomLabelType YesButtonText = CustomLabelType.Yes;
    public bool DontShowUpgradeTime;
    public bool DontShowUpgradeButton;
    public bool ShowCrystalsInfoPanel;
    public int? FieldsInfoGroupFromTopOffset;
    public int? OffsetBetweenFieldInfoWidgets;
    public bool RemoveAvailableTechnologyItemsMode;
    public ScrollLabelType ScrollLabel;
    public InfoScroll ScrollType;

    /// <summary>
    /// Both lists are created with the object, so rows can be added without a null check.
    /// </summary>
    public List<FieldInfoData> FieldInfoDataList = new List<FieldInfoData>();
    public List<LineScaleInfoData> LineScaleInfoDataList = new List<LineScaleInfoData>();

    public CallbackMapObjectSetup FillPathForModelDelegate;

    /// <summary>
    /// None is 0, so ScrollType defaults to None.
    /// </summary>
    public enum InfoScroll
    {
        None,
        Perks,
        LabUnits,
        UnitsAndTechnologies
    }

    public enum Description
    {
        None,
        InsideBorderBottom,
        InsideBorderCenter,
        UnderBorders,
        StatueBuffWithUnderBorders
    }

    public enum ScrollLabelType
    {
        None,
        AvailableTechnology,
        NewTechnology,
        UnitsInside,
        UnitsBuilt
    }

    /// <summary>
    /// Every member except None has a case; None, or an unnamed integer value, yields an empty
    /// string.
    /// </summary>
    public string GetScrollLabelText()
    {
        switch(ScrollLabel)
        {
            case ScrollLabelType.AvailableTechnology:
                return GlobalConstants.FormBuildingUpgradeConstants.AvailableTechnologyLabelText;
            case ScrollLabelType.NewTechnology:
                return GlobalConstants.FormBuildingUpgradeConstants.NewTechnologyLabelText;
            case ScrollLabelType.UnitsBuilt:
                return GlobalConstants.FormBuildingUpgradeConstants.UnitsBuiltLabelText;
            case ScrollLabelType.UnitsInside:
                return GlobalConstants.FormBuildingUpgradeConstants.UnitsInsideLabelText;
        }

        return string.Empty;
    }
}
