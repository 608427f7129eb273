/*
 * Acts as a passive view of the battle's loot state. The public fields hold the numbers, and
 * nothing changes on screen until UpdateWidgets copies them into the counters, labels and groups.
 * Groups are shown or hidden from the data on each update: gold ore by a feature check, fame by
 * PVP, and the crystal block by whether a crystal is set. SetEnableSmoothForCounters sets one
 * smoothing flag on all seven counters. The stars are not counted here but passed to
 * StarsAnimator.
 */
using PureGUI;
using UnityEngine;

/// <summary>
/// The battle's loot panel: the resources still on the base and those taken, the damage done and
/// the stars, the fame at stake in PvP, and the crystal that may be won with its chance. DeployTool
/// fills the fields and calls UpdateWidgets.
/// </summary>
public class FormResourcesInBattle : PureForm
{
    /// <summary>
    /// Resources still on the base; the Earned fields below hold what has been taken.
    /// </summary>
    [HideInInspector]
    public int MineralsLeft;
    [HideInInspector]
    public int UraniumLeft;
    [HideInInspector]
    public int GoldOreLeft;
    [HideInInspector]
    public int MineralsEarned;
    [HideInInspector]
    public int UraniumEarned;
    [HideInInspector]
    public int GoldOreEarned;

    [HideInInspector]
    public int DamageDone;
    [HideInInspector]
    public int Stars;
    [HideInInspector]
    public bool PVP;
    /// <summary>Fame won by a victory.</summary>
    [HideInInspector]
    public int Fame;
    /// <summary>Fame lost by a defeat, as a positive number.</summary>
    [HideInInspector]
    public int FameLoss;

    /// <summary>
    /// CrystalType.none hides the whole crystal block.
    /// </summary>
    [HideInInspector]
    public CrystalType Crystal = CrystalType.none;
    [HideInInspector]
    public bool HasCrystalBuff;
    /// <summary>Chance in percent to win the crystal.</summary>
    [HideInInspector]
    public int CrystalChance;
    [HideInInspector]
    public bool HasLootBuff;

    public PureWidget DamageAndLootGroup;
    public StarsAnimator StarsAnimator;

    public SmoothTextCounter MineralsLeftCounter;
    public SmoothTextCounter UraniumLeftCounter;
    public SmoothTextCounter GoldOreLeftCounter;
    public SmoothTextCounter MineralsEarnedCounter;
    public SmoothTextCounter UraniumEarnedCounter;
    public SmoothTextCounter GoldOreEarnedCounter;
    public SmoothTextCounter DamageCounter;

    public PureWidget GoldOreLeftGroup;
    public PureWidget GoldOreEarnedGroup;

    public PureFXFLabelWidget AvailableLootLabel;
    public PureFXFLabelWidget DamageLabel;

    public PureWidget FameGroup;
    public PureFXFLabelWidget FameText;
    public PureFXFLabelWidget FameLossText;

    public PureWidget CrystalGroup;
    public PureFXFLabelWidget CrystalChanceLabel;
    public IconValueCostCounter CrystalCounter;
    public PureWidget CrystalBuffIcon;
    public PureWidget LootBuffIcon;

    protected override void OnEnable()
    {
        base.OnEnable();
        AvailableLootLabel.Text = GlobalConstants.FormResourcesInBattleConstants.AvailableLootText;
        DamageLabel.Text = GlobalConstants.FormResourcesInBattleConstants.DamageText;
        CrystalChanceLabel.Text = GlobalConstants.FormResourcesInBattleConstants.ChanceToGetText;
    }

    public void SetEnableSmoothForCounters(bool value)
    {
        // The same value goes to every counter; what smoothing does is up to SmoothTextCounter.
        MineralsLeftCounter.EnableSmooth = value;
        UraniumLeftCounter.EnableSmooth = value;
        GoldOreLeftCounter.EnableSmooth = value;
        MineralsEarnedCounter.EnableSmooth = value;
        UraniumEarnedCounter.EnableSmooth = value;
        GoldOreEarnedCounter.EnableSmooth = value;
        DamageCounter.EnableSmooth = value;
    }

    public override void UpdateWidgets()
    {
        // Both gold ore groups follow the same feature check, which is made again on every update.
        GoldOreLeftGroup.Active = Feature.GoldOreGUI();
        GoldOreEarnedGroup.Active = Feature.GoldOreGUI();

        MineralsLeftCounter.CounterValue = MineralsLeft;
        UraniumLeftCounter.CounterValue = UraniumLeft;
        GoldOreLeftCounter.CounterValue = GoldOreLeft;
        MineralsEarnedCounter.CounterValue = MineralsEarned;
        UraniumEarnedCounter.CounterValue = UraniumEarned;
        GoldOreEarnedCounter.CounterValue = GoldOreEarned;
        DamageCounter.CounterValue = DamageDone;

        StarsAnimator.UpdateStars(Stars);

        // Fame is at stake only in PvP.
        FameGroup.Active = PVP;
        // Example: Fame 30 and FameLoss 12 give "+30" and "-12". Both texts are written even
        // outside PvP, while their group is hidden.
        FameText.Text = string.Format("+{0}", Fame);
        FameLossText.Text = string.Format("-{0}", FameLoss);

        bool hasCrystal = Crystal != CrystalType.none;
        CrystalGroup.Active = hasCrystal;
        if (hasCrystal)
        {
            // Example: CrystalChance 25 shows "25%". The counter is set up only when a crystal is
            // present, so it may keep stale content while hidden.
            CrystalCounter.Setup(string.Format("{0}%", CrystalChance), Crystal);
        }
        // The crystal buff icon needs a crystal as well as the buff; the loot buff icon depends on
        // its flag alone.
        CrystalBuffIcon.Active = hasCrystal && HasCrystalBuff;
        LootBuffIcon.Active = HasLootBuff;
    }
}
