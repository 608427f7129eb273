/*
 * Holds the data for one entry of the deploy bar: unit class, count, level, optional energy cost
 * and widget state, plus the control and perk fields used for heroes. The three hero query methods
 * read only the hero fields, and each returns false when Hero is false.
 */
using PureGUI;

public class DeployUnitsInfo : IScrollItemData
{
	public enum HeroState
	{
	    None,
        HeroDeployed,
        PerkDeployed,
        Died
	}

	///<summary>
	///CLASS id, -1 for empty unit
	///</summary>
	public int ClassId = -1;
	public int Level = 1;
	public int HeroPerkClassId = 0;
	public int Count;

	/// <summary>
	/// Both counters must be above zero for HeroHasAbilityToControlTarget to return true;
	/// FormDeployUnits copies them from RequestHeroActualData.
	/// </summary>
	public int UseControlCount = 0;
	public int UseLeftCount = 0;

	public bool IsDeployed = false;
	public bool HeroPerkUsed = false;

	public int? Energy;
	public bool Disabled;
	public DeployWidgetState State;
	public bool Hero = false;
	public HeroState HeroCurrentState = HeroState.None;
	/// <summary>
	/// Fraction of hero health left, with 1 meaning full; FormDeployUnits sets it from
	/// Hero.GetLeftHpPart when the hero takes damage.
	/// </summary>
	public float HeroLeftHpPart = 1f;
	public int? FactoryPos = null;

	public DeployUnitsInfo()
	{
	}

	public DeployUnitsInfo(int classId, int count, int level, DeployWidgetState state, int? energy = null,
		bool cooldownIsActive = false, bool hero = false, HeroState heroDeployed = HeroState.None, int? factoryPos = null)
	{
		ClassId = classId;
		Count = count;
		Level = level;
		State = state;
		Energy = energy;
		Disabled = cooldownIsActive;
		Hero = hero;
		HeroCurrentState = heroDeployed;
		FactoryPos = factoryPos;
	}

	public bool HeroIsAtActiveState()
	{
	    return HeroCurrentState == HeroState.HeroDeployed || HeroCurrentState == HeroState.PerkDeployed;
	}

    public bool HeroHasAbilityToControlTarget()
    {
        if (Hero == false) return false;
        return UseControlCount > 0 && UseLeftCount > 0;
    }

    public bool HeroCanControlTargetOrHasPerkToDeploy()
    {
        return HeroHasAbilityToControlTarget() || HeroHasAndCanPerkToDeploy();
    }

    public bool HeroHasAndCanPerkToDeploy()
    {
        if (Hero == false) return false;
        return HeroPerkClassId > 0 && HeroPerkUsed == false;
    }
}
