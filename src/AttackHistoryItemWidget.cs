/*
 * Shows one entry of the attack history list: the opponent's name and squad badge, resources lost,
 * fame won or lost, stars, time since the battle, replay and revenge buttons, and a paged strip of
 * the units that were deployed. Refresh builds a fixed pool of LostUnitWidget slots on its first
 * call. It turns the attack's unit dictionary into DeployedUnits entries, caches them on the
 * attack object and computes the page count. RefreshLostItems then fills the slots for the current
 * page. ScrollLeft and ScrollRight move between pages and redraw, and the page returns to 1
 * whenever a different attack id arrives.
 */
using UnityEngine;
using System.Collections.Generic;
using PureGUI;

[System.Serializable, AddComponentMenu("PureGUI/Widgets/AttackHistoryItemWidget")]
public class AttackHistoryItemWidget : PureScrollItem
{
    /// <summary>
    /// Whether the local player was the attacker or the defender; Refresh derives it from
    /// attacks_by_us.
    /// </summary>
    public enum Type
    {
        ATTACK,
        DEFEND
    }

    #region Inspector

    public static string WidgetName = string.Empty;

    /// <summary>
    /// Name label position used when squad_id is 0; the Squad pair below replaces it when squad_id
    /// is non-zero.
    /// </summary>
    public int PlayerNameNoSquadX;
    public int PlayerNameNoSquadY;
    public int PlayerNameSquadX;
    public int PlayerNameSquadY;

    public BadgeWidget Badge;
    public PureFXFLabelWidget SquadNameSprite;
    public IconValueCostCounter CrystalCounter;
    public PureWidget GoldOreGroup;
    public PureWidget MineralsGroup;
    public PureWidget UraniumGroup;
    public PureWidget CrystalGroup;
    public PureFXFLabelWidget AttackerNameSprite;
    public SmoothTextCounter LostMineralsSprite;
    public SmoothTextCounter LostUraniumSprite;
    public SmoothTextCounter LostGoldOreSprite;
    public PureFXFLabelWidget WinFameSprite;
    public PureFXFLabelWidget LossFameSprite;
    public PureFXFLabelWidget AttackerFameSprite;
    public bool
        AttackerFameToDigitNumber = true;

    public PureButton ReplayButton;
    public PureFXFLabelWidget ReplayButtonText;
    public PureButton RevengeButton;
    public PureFXFLabelWidget RevengeButtonText;
    public PureFXFLabelWidget TimeSprite;
    public PureSprite MenuSprite;
    public PureButton ScrollRightButton;
    public PureButton ScrollLeftButton;

    public PureSprite Star1;
    public PureSprite Star2;
    public PureSprite Star3;
    public PureSprite Star4;
    public PureSprite Star5;
    List<PureSprite> _stars;

    /// <summary>
    /// X positions of the resource groups. With three columns, index 0 is minerals, 1 is uranium
    /// and 2 is crystal; with four, gold ore takes index 2 and crystal moves to index 3.
    /// </summary>
    public Vector3 ThreeResourcesGroupsX;
    public Vector4 FourResourcesGroupsX;

    public LostUnitWidget LostUnitItemPrefab;

    public PureWidget LostUnitsPanel;

    /// <summary>
    /// Fixed pool of slots built once in InitDelpoyedUnits; its Count is the page size of the
    /// deployed units strip.
    /// </summary>
    private List<LostUnitWidget> _deployedUnitsList = new List<LostUnitWidget>();

    private int _totalPages;
    private int _id;
    /// <summary>
    /// Pages are 1-based; Refresh resets this to 1 only when the attack id changes.
    /// </summary>
    private int _currentPage = 1;
    /// <summary>
    /// -1 marks the start X of the panel and of the right scroll button as not yet captured; each
    /// is read once, so page shifts are always measured from the layout position.
    /// </summary>
    private float _initialLostUnitsXCoord = -1.0f;
    private float _initialRightScrollXCoord = -1.0f;
    /// <summary>
    /// Added to both captured X values on every page after the first.
    /// </summary>
    private int _lostUnitsScrollOffset = 19;

    private bool _inited = false;

    #endregion
    #region FormInitialize

    /// <summary>
    /// Runs its body only once per widget: it captures the start positions, fills the panel with as
    /// many slots as fit side by side and builds the star list.
    /// </summary>
    private void InitDelpoyedUnits()
    {
        if (!_inited)
        {
            if (_initialLostUnitsXCoord == -1.0f)
            {
                _initialLostUnitsXCoord = LostUnitsPanel.Transform.X;
            }
            if (_initialRightScrollXCoord == -1.0f)
            {
                _initialRightScrollXCoord = ScrollRightButton.Transform.X;
            }

            // Slot count is the number of whole prefab widths that fit: a 300-wide panel with
            // 60-wide items gives 300 / 60 = 5 slots.
            int amount = (int)LostUnitsPanel.Transform.Width / (int)LostUnitItemPrefab.Transform.Width;
            // The first slot's centre sits half a panel left of centre plus half an item, so the
            // slots span the panel edge to edge: with the numbers above, -(150 - 30) = -120,
            // giving X values of -120, -60, 0, 60 and 120.
            int initX = (int)(-(LostUnitsPanel.Transform.Width / 2.0f - LostUnitItemPrefab.Transform.Width / 2.0f));
            for (int i = 0; i < amount; i++)
            {
                var item = (LostUnitWidget)Instantiate(LostUnitItemPrefab);
                item.Transform.X = initX + i * item.Transform.Width;
                ObjectLayer.SetLayerMask(item.gameObject, LayerMask.NameToLayer("PureGUI_Clipping"), true);
				
				item.Transform.Parent = LostUnitsPanel.Transform;
                _deployedUnitsList.Add(item);
            }

            // _stars is created here, so it stays null until the first Refresh; Refresh checks for
            // that before touching the stars.
            _stars = new List<PureSprite>() {Star1, Star2, Star3, Star4, Star5};
            _inited = true;
        }
    }

    /// <summary>
    /// Button captions are set on each enable rather than in Refresh.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();

        ReplayButtonText.Text = GlobalConstants.FormScanAndHistoryConstants.ReplayButtonText;
        RevengeButtonText.Text = GlobalConstants.FormScanAndHistoryConstants.RevengeButtonText;
    }

    #endregion

    /// <summary>
    /// Chooses the three or four column layout from the gold ore feature flag. A position is
    /// written, and UpdateTransform called, only for a group whose X differs, so repeated refreshes
    /// with the same layout leave the transforms alone.
    /// </summary>
    private void ControlResourcesGroupsXByGoldOreVisibility()
    {
        bool goldOreGUIEnabled = Feature.GoldOreGUI();
        GoldOreGroup.Active = goldOreGUIEnabled;
        if (goldOreGUIEnabled)
        {
            if (MineralsGroup.Transform.X != FourResourcesGroupsX [0])
            {
                MineralsGroup.Transform.X = FourResourcesGroupsX [0];
                MineralsGroup.Transform.UpdateTransform();
            }

            if (UraniumGroup.Transform.X != FourResourcesGroupsX [1])
            {
                UraniumGroup.Transform.X = FourResourcesGroupsX [1];
                UraniumGroup.Transform.UpdateTransform();
            }

            if (GoldOreGroup.Transform.X != FourResourcesGroupsX [2])
            {
                GoldOreGroup.Transform.X = FourResourcesGroupsX [2];
                GoldOreGroup.Transform.UpdateTransform();
            }

            if (CrystalGroup.Transform.X != FourResourcesGroupsX [3])
            {
                CrystalGroup.Transform.X = FourResourcesGroupsX [3];
                CrystalGroup.Transform.UpdateTransform();
            }
        }
        else
        {
            if (MineralsGroup.Transform.X != ThreeResourcesGroupsX [0])
            {
                MineralsGroup.Transform.X = ThreeResourcesGroupsX [0];
                MineralsGroup.Transform.UpdateTransform();
            }

            if (UraniumGroup.Transform.X != ThreeResourcesGroupsX [1])
            {
                UraniumGroup.Transform.X = ThreeResourcesGroupsX [1];
                UraniumGroup.Transform.UpdateTransform();
            }

            if (CrystalGroup.Transform.X != ThreeResourcesGroupsX [2])
            {
                CrystalGroup.Transform.X = ThreeResourcesGroupsX [2];
                CrystalGroup.Transform.UpdateTransform();
            }
        }
    }

    /// <summary>
    /// Page bounds: right stops at _totalPages and left at 1; at either end the call returns
    /// without redrawing the strip.
    /// </summary>
    public void ScrollRight()
    {
        if (_currentPage >= _totalPages)
        {
            return;
        }
        _currentPage++;
        RefreshLostItems();
    }

    public void ScrollLeft()
    {
        if (_currentPage <= 1)
        {
            return;
        }
        _currentPage--;
        RefreshLostItems();
    }

    public override void Refresh(PureGUI.IScrollItemData data)
    {
        // The slot pool must exist before _totalPages is computed, since the page size is its
        // Count.
        InitDelpoyedUnits();
        var info = data as SyncData.Attack;

        // The same attack keeps its current page across refreshes; a different attack starts again
        // from page 1.
        if (_id != info.id)
        {
            _id = info.id;
            _currentPage = 1;
        }
        Type type = info.attacks_by_us ? Type.ATTACK : Type.DEFEND;

        Vector2 coord = new Vector2(PlayerNameNoSquadX, PlayerNameNoSquadY);
        if (info.squad_id != 0)
        {
            coord.x = PlayerNameSquadX;
            coord.y = PlayerNameSquadY;
        }
        AttackerNameSprite.Transform.PositionXY = coord;
        AttackerNameSprite.Transform.UpdateTransform();
        
        // Badge and squad name are hidden when squad_id is 0, but InitWithBadge still runs, so the
        // badge data and sprites are replaced even while hidden.
        Badge.Active = !(info.squad_id == 0);
        Badge.InitWithBadge(info.squad_badge);
        Badge.SetScale(ConfigConstants.badge_scroll_scale);
        SquadNameSprite.Active = !(info.squad_id == 0);
        SquadNameSprite.Text = info.squad_name;

        ControlResourcesGroupsXByGoldOreVisibility();

        // Every value below is taken from the opponent's side or our own by attacks_by_us: the
        // name shown is the defender's when we attacked and the attacker's otherwise, and lost
        // resources come from the attacker_ fields when we attacked.
        AttackerNameSprite.Text = info.attacks_by_us ? info.defender_name : info.attacker_name;

        LostMineralsSprite.CounterValue = info.attacks_by_us ? info.attacker_minerals : info.minerals;
        LostUraniumSprite.CounterValue = info.attacks_by_us ? info.attacker_uranium : info.uranium;
        LostGoldOreSprite.CounterValue = info.attacks_by_us ? info.attacker_gold_ore : info.gold_ore;


        SetupCrystalsCounter(info);
        // True means the local player lost: as defender when the opponent earned any star, or as
        // attacker with zero stars. Example: we defend and the opponent gets 2 stars, so the loss
        // label is shown.
        bool defended = type == Type.DEFEND ? (info.stars > 0) : (info.stars == 0);

        // The amount is shown through Mathf.Abs, so its sign comes only from the prefix, and a
        // cost of 0 gets no sign. For a failed attack with fame_for_attacker 12, the loss text
        // receives "-" and 12.
        int fameCost = info.attacks_by_us ? info.fame_for_attacker : info.fame;
        if (defended)
        {
            LossFameSprite.Active = true;
            WinFameSprite.Active = false;
            LossFameSprite.Text = string.Format(GlobalConstants.FormScanAndHistoryConstants.YouLostText, 
                                                fameCost == 0 ? string.Empty : "-", Mathf.Abs(fameCost));
        }
        else
        {
            WinFameSprite.Active = true;
            LossFameSprite.Active = false;
            WinFameSprite.Text = string.Format(GlobalConstants.FormScanAndHistoryConstants.YouWonText, 
                                               fameCost == 0 ? string.Empty : "+", Mathf.Abs(fameCost));
        }
		
		FormUtility.ControlFormatedDigitsText (AttackerFameSprite, info.attacks_by_us ? info.defender_fame.ToString () : info.attacker_fame.ToString (), AttackerFameToDigitNumber);

        ReplayButton.Active = info.replay_available;
        ReplayButtonText.Active = info.replay_available;
        // Revenge is offered only when we were the defender and the attack allows it.
        RevengeButton.Active = info.attacks_by_us ? false : info.can_revenge;
        RevengeButtonText.Active = RevengeButton.Active;

        // Age of the battle in seconds, taken from the synced server time rather than the local
        // clock, then formatted for display.
        int time = MonoSingleton<SyncQueue>.get.serverTimeSec - info.battle_started_at;
        TimeSprite.Text = FormUtility.FormatSeconds(time, true, true);

        // All stars are turned off first, then the first info.stars of them are turned on,
        // counting from Star1.
        if (_stars != null)
        {
            foreach (var star in _stars)
            {
                star.Active = false;
            }
            for (var i = 0; i < info.stars; i++)
            {
                _stars[i].Active = true;
            }
        }

        // Unit entries are built only when the attack has none yet and are stored on the attack
        // object, so later refreshes of the same attack reuse them.
        if (info.deployed_units == null)
        {
            info.deployed_units = new List<IScrollItemData>();
            if (info.attack_info != null)
            {
                if (info.attack_info.Count > 0)
                {
                    // Heroes are inserted one after another at the front of the list in the order
                    // they are met, and all other units are appended after them.
                    int heroCounter = 0;
                    foreach (var pair in info.attack_info)
                    {
                        // Keys are unit codes stored as strings; a code with no config, or one
                        // that is a hero perk, is skipped.
                        int unitCode = int.Parse(pair.Key);
                        Dictionary<string, object> config = LibProcessor.GetConfigAllUnitsByCode(unitCode);
                        if (config == null)
                        {
                            continue;
                        }

                        if(LibProcessor.IsHeroPerkByCode(unitCode.ToString()))
                        {
                            continue;
                        }

                        int unitLevel = (int)config.GetValueOrDefault("level", 0);
                        int unitClass = (int)config.GetValueOrDefault("class_id", 0);

                        // The lost count is -1 when the attack has no destroyed map; a code
                        // missing from that map counts as 0.
                        int unitsLost = info.attack_info_destroyed != null ? 
                                                   info.attack_info_destroyed.GetValueOrDefault(pair.Key, 0) : 
                                                   -1;

                        bool isHero = LibProcessor.IsHeroByCode(pair.Key);

                        if(!isHero)
                        {
                            info.deployed_units.Add(new DeployedUnits(unitClass, info.attack_info[pair.Key], unitsLost, unitLevel, "PureGUI_Clipping"
                                                                        ,energy:false, isHero:false));
                        }
                        else
                        {
                            info.deployed_units.Insert(heroCounter, new DeployedUnits(unitClass, info.attack_info[pair.Key], unitsLost, unitLevel, "PureGUI_Clipping"
                                                                                                            ,energy:false, isHero:isHero));
                            heroCounter++;
                        }
                    }
                }
            }
        }

        // Page count is rounded up: 12 units over 5 slots gives ceil(2.4) = 3 pages, and no units
        // gives 0 pages.
        _totalPages = info.deployed_units.Count > 0 ? Mathf.CeilToInt((float)info.deployed_units.Count / _deployedUnitsList.Count) : 0;

        RefreshLostItems();
    }

    /// <summary>
    /// The counter stays hidden unless the attack names a crystal. An empty string means none; any
    /// other text must be a CrystalType member name, since Enum.Parse throws for anything else. A
    /// named crystal shows as a single crystal of that type.
    /// </summary>
    private void SetupCrystalsCounter(SyncData.Attack attack)
    {
        CrystalCounter.Active = false;
        CrystalType crystal = (CrystalType)(string.IsNullOrEmpty(attack.crystal) ? ((int)CrystalType.none) : (int)System.Enum.Parse(typeof (CrystalType), attack.crystal));
        if (crystal != CrystalType.none)
        {
            var cost = new CrystalCost(1, crystal);
            CrystalCounter.Setup(TextAnchor.MiddleLeft, cost, 1.0f);
            CrystalCounter.Active = true;
        }
    }

    /// <summary>
    /// Puts the panel and the right button back at their captured start X, as used on the first
    /// page.
    /// </summary>
    private void ResetLostUnitsPanelX()
    {
        LostUnitsPanel.Transform.X = _initialLostUnitsXCoord;
        LostUnitsPanel.Transform.UpdateTransform();

        ScrollRightButton.Transform.X = _initialRightScrollXCoord;
        ScrollRightButton.Transform.UpdateTransform();
    }

    /// <summary>
    /// Shifts the panel and the right button together by the scroll offset from their captured
    /// start X, as used on pages after the first.
    /// </summary>
    private void AddLostUnitsPanelScrollOffset()
    {
        LostUnitsPanel.Transform.X = _initialLostUnitsXCoord + _lostUnitsScrollOffset;
        LostUnitsPanel.Transform.UpdateTransform();
        
        ScrollRightButton.Transform.X = _initialRightScrollXCoord + _lostUnitsScrollOffset;
        ScrollRightButton.Transform.UpdateTransform();
    }

    /// <summary>
    /// Sets the scroll buttons for the current page, then hides every slot and fills only those
    /// that belong to that page.
    /// </summary>
    private void RefreshLostItems()
    {

        if (!Feature.LostUnitsScroll())
        {
            ScrollRightButton.Active = false;
            ScrollLeftButton.Active = false;
        }
        else
        {
            ScrollRightButton.Active = true;
            ScrollLeftButton.Active = true;
            
            // The right button shows only while a later page exists.
            if (_totalPages > 1 && _currentPage < _totalPages)
            {
                ScrollRightButton.Active = true;
            }
            else
            {
                ScrollRightButton.Active = false;
            }
            
            // Pages after the first show the left button and shift the panel; page 1 hides the
            // button and restores the start position.
            if (_currentPage > 1)
            {
                ScrollLeftButton.Active = true;
                AddLostUnitsPanelScrollOffset();
            }
            else
            {   
                ScrollLeftButton.Active = false;
                ResetLostUnitsPanelX();
            }
        }
        // Every slot is hidden first, so slots left over on a short last page stay empty.
        foreach (LostUnitWidget item in _deployedUnitsList)
        {
            item.Active = false;
        }
        // Unit data is read from ScrollItemData, not from the argument Refresh received, so this
        // relies on that property holding the same attack.
        var rawData = ScrollItemData as SyncData.Attack;
        if (rawData != null)
        {
            if(rawData.deployed_units != null)
            {
                // Sorted ascending by each entry's SortId through DeployedUnits.CompareTo.
                rawData.deployed_units.Sort();
                for (int i = 0; i < rawData.deployed_units.Count; i++)
                {
                    IScrollItemData data = rawData.deployed_units[i];
                    // First list index of the current page: on page 2 with 5 slots, delta is 5, so
                    // items 5 to 9 fill slots 0 to 4 and every other index is skipped.
                    int delta = (_currentPage - 1) * _deployedUnitsList.Count;
                    
                    if (i < delta || i > (delta + _deployedUnitsList.Count - 1))
                    {
                        continue;
                    }
                    _deployedUnitsList[i - delta].Refresh(data);
                    _deployedUnitsList[i - delta].Active = true;
                }
            }
        }
    }
}

/// <summary>
/// One unit type in a deployed-units strip: the class, its counts and level, display flags, and a
/// sort key taken from the unit's configured factory position.
/// </summary>
public class DeployedUnits : IScrollItemData, System.IComparable
{
    public int UnitClass;
    public int UnitsCount;
    public int UnitLevel;
    public int UnitsLost;
    public bool ShowLostUnits;
    public bool Energy;
    public bool IsHero;
    
    public int SortId;
    
    /// <summary>
    /// The constructor always overwrites this initializer, and its own default for the layer is
    /// PureGUI_Clipping.
    /// </summary>
    public string LayerName = "PureGUI";
    
    public DeployedUnits(int unitClass, int unitsCount, int unitsLost, int unitLevel, string layerName = "PureGUI_Clipping", bool showLostUnits = true,
                            bool energy = false, bool isHero = false)
    {
        UnitClass = unitClass;
        UnitsCount = unitsCount;
        UnitsLost = unitsLost;
        UnitLevel = unitLevel;
        LayerName = layerName;
        ShowLostUnits = showLostUnits;
        Energy = energy;
        IsHero = isHero;

        // SortId comes from the user's upgrades entry for this class, looked up as a unit code;
        // that config's factory_pos is used, and unitClass is the fallback when the config or the
        // key is missing.
        int upgradesLevel = ClassSingleton<LibModel>.get.Get("user", "upgrades", unitClass.ToString());
        var config = LibProcessor.GetConfigUnitByCode(upgradesLevel);
        if(config == null)
        {
            SortId = unitClass;
            return;
        }
        SortId = (int)config.GetValueOrDefault("factory_pos", unitClass);
    }

    /// <summary>
    /// Orders by SortId ascending; null or a non-DeployedUnits object compares as smaller, so it
    /// sorts first.
    /// </summary>
    public int CompareTo(object obj)
    {
        if(obj == null)
        {
            return 1;
        }
        DeployedUnits temp = obj as DeployedUnits;
        if(temp == null)
        {
            return 1;
        }
        return SortId.CompareTo(temp.SortId);
    }
}
