/*
 * Holds the data for one shop entry shown in a scroll list: code and class, localized name and
 * info text, cost, building counts and limits, timings, level requirements and display state. The
 * constructor copies its arguments and looks up two localized strings, and most properties become
 * read-only from outside afterwards. Cost, text cost, callbacks, lock reasons and display flags
 * stay settable. ToString formats the main values into one line.
 */
using System;

using UnityEngine;

using PureGUI;


[Serializable]
public class ShopItemDetails : IScrollItemData 
{                       
    /// <summary>
    /// Many adjacent int parameters have defaults, so a positional call with arguments in the wrong
    /// order still compiles and silently fills the wrong fields; named arguments avoid that.
    /// </summary>
    public ShopItemDetails(int code, 
                           int class_, 
                           string name, 
                           int cost, 
                           ResourceType resourceType,
                           ShopCategory shopCategory, 
                           int resourceAmount  = 0,
                           int buildingsCount  = 0,
                           int maxBuildings = 1,
                           int maxBuildingsMaxLevel = 1,
                           int buildTime  = 0,
                           int requiredLevel = 1,
                           int commandCenterLevel = 1,
                           int commandCenterToIncreaseLimit = 1,
                           string description = "",
                           string infoText = "",
                           int cooldown = 0,
                           int requiredUserLevel= 1,
                           int experience = 0,
                           int sortId = 0,
                           int resourceAmountOld = 0) 
    {
        ItemCode                     = code;
        ItemClass                    = class_;
        // The key uses the class, or the code when the class is -1: class 5 gives "shop_item_5",
        // while class -1 with code 42 gives "shop_item_42".
        ItemName                     = L10N.GetLocalizedL10NInfo("shop_item_" + (class_ != -1 ? class_.ToString() : code.ToString()), false);
        ItemCost                     = new CostValueType(cost, resourceType);
        ResourceAmount               = resourceAmount;
        OpenedShopCategory           = shopCategory;
        BuildingsCount               = buildingsCount;
        MaxBuildingsCurrentLevel     = maxBuildings;
        MaxBuildingsMaxLevel         = maxBuildingsMaxLevel;
        BuildTime                    = buildTime;
        Description                  = description;
        RequiredLevel                = requiredLevel;
        RequiredUserLevel            = requiredUserLevel;

        // Only class 80100 with the DroneBayBuff feature on uses the key "80100r8". Every other
        // item uses its class number as the key, so class -1 looks up "-1", with no fallback to
        // the code as ItemName has.
        if (class_ == 80100 && Feature.DroneBayBuff())
        {
            InfoText                     = L10N.GetLocalizedL10NInfo(string.Format("{0}r8",class_), false);
        }
        else
        {
            InfoText                     = L10N.GetLocalizedL10NInfo(class_.ToString(), false);
        }

        CurrentCommandCenterLevel    = commandCenterLevel;
        CommandCenterToIncreaseLimit = commandCenterToIncreaseLimit;
        Cooldown                     = cooldown;

        // These explicit starting values mean nothing has been assigned yet; they are changed
        // later through their public setters.
        TextCost                     = null;
        HasLocalizedCost             = false;
        DisableAction                = null;
        ResourceAmountOld            = resourceAmountOld;

        Experience                   = experience;
        SortId                       = sortId;
    }

    public int                ItemCode                         { get; private set; }
    public int                ItemClass                        { get; private set; }
    public string             ItemName                         { get; private set; }
    public CostValueType      ItemCost                         { get; set;}
    public int                ResourceAmount                   { get; set;}
    public int                ResourceAmountOld                { get; set;}
    public int                BuildingsCount                   { get; private set; }
    /// <summary>
    /// The constructor never sets this, so it starts at 0; ItemObject, CostUpdate and both lock
    /// reasons likewise start null.
    /// </summary>
    public int                LastSeenMaxBuildings             { get; set;}
    public int                MaxBuildingsCurrentLevel         { get; private set; }
    public int                MaxBuildingsMaxLevel             { get; private set; }
    public int                BuildTime                        { get; private set; }
    public string             Description                      { get; private set; }
    public int                RequiredLevel                    { get; private set; }
    public int                RequiredUserLevel                { get; private set; }
    public int                Cooldown                         { get; private set; }
    public int                CurrentCommandCenterLevel        { get; private set; }
    public int                CommandCenterToIncreaseLimit     { get; private set; }
    public string             InfoText                         { get; private set; }
    public int                Experience                       { get; private set; }
    public string             TextCost                         { get; set; }
    public bool               HasLocalizedCost                 { get; set; }
    public GameObject         ItemObject                       { get; set; }
    public int                SortId                           { get; private set; }
    public BoolCallbackShop   DisableAction                    { get; set; }
    public CostUpdateDelegate CostUpdate                       { get; set; }
    public string             LockedReason1                    { get; set; }
    public string             LockedReason2                    { get; set; }

    /// <summary>
    /// Fourteen arguments fill placeholders 0 to 13; ItemClass, ResourceAmount, Cooldown,
    /// Experience and SortId are left out. A null ItemName or TextCost prints as empty text.
    /// </summary>
    public override string ToString()
    {
        return string.Format(@"[ShopItemDetails: ItemCode={0}, ItemName={1}, ItemCost={2}, BuildingsCount={3}, MaxBuildingsCurrentLevel={4}, MaxBuildingsMaxLevel={5}, BuildTime={6}, Description={7}, RequiredLevel={8}, CurrentCommandCenterLevel={9}, InfoText={10}, TextCost={11}, HasLocalizedCost={12}, RequiredUserLevel={13}]", 
                             ItemCode, ItemName, ItemCost, BuildingsCount, MaxBuildingsCurrentLevel, MaxBuildingsMaxLevel, BuildTime, Description, RequiredLevel, CurrentCommandCenterLevel, InfoText, TextCost, HasLocalizedCost, RequiredUserLevel);
    }

    /// <summary>
    /// Highlight, Flipped, Disabled and InfoTextFormatted are not set by the constructor and start
    /// as false or null.
    /// </summary>
    public bool Highlight { get;set; }
    public bool Flipped;

    /// <summary>
    /// Filled from shopCategory by the constructor, but as a public field it can be reassigned
    /// afterwards.
    /// </summary>
    public ShopCategory OpenedShopCategory;

    public bool Disabled;

    /// <summary>
    /// Separate from InfoText and null until something assigns it.
    /// </summary>
    public string InfoTextFormatted;
}
