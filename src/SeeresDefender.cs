/// <summary>
/// After each attack or path step, it summons units by calling SeeresSummonUnits with true.
/// </summary>
public class SeeresDefender : UnitTargeted
{
	public override void Attack(long time)
	{
		base.Attack(time);
		this.SeeresSummonUnits(time, true);
	}

	public override void MoveToNextPoint(long time)
	{
		base.MoveToNextPoint(time);
		this.SeeresSummonUnits(time, true);
	}
}
