/// <summary>
/// Holds one hero control slot: a target control with a use count, or a perk deploy. The two checks
/// separate having the ability at all from still having uses or an unused perk left.
/// </summary>
public class HeroControlData
{
    public ItemType WidgetType;

    public int      HeroClassId;
    public int      HeroPerkClassId;
    public int      UseControlCount;

    public int      UseLeftCount;

    public bool     IsDeployed;
    public bool     HeroPerkUsed;

    public DeployWidgetState State;

    public bool HeroHasAbilityToControlTargetOrPerk()
    {
        return UseControlCount > 0 || HeroPerkClassId > 0;
    }

    public bool HeroCanControlTargetOrHasPerkToDeploy()
    {
        return (UseControlCount > 0 && UseLeftCount > 0) || (HeroPerkClassId > 0 && !HeroPerkUsed);
    }


    public enum ItemType
    {
        TargetControl,
        PerkDeployControl
    }
}
