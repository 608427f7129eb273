/// <summary>
/// After each attack or path step, it summons units by calling SeeresSummonUnits with false.
/// </summary>
public class Seeres : Unit
{
	public override void Attack(long time)
	{
		base.Attack(time);
		this.SeeresSummonUnits(time, false);
	}

	public override void MoveToNextPoint(long time)
	{
		base.MoveToNextPoint(time);
		this.SeeresSummonUnits(time, false);
	}
}
