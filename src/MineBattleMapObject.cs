/// <summary>
/// Plays the "&lt;ClassId&gt;.steal" 2D sound on every hit, then passes the damage unchanged to the
/// base.
/// </summary>
public class MineBattleMapObject : ResourceBattleMapObject
{
	public override void ReceiveDamage(int damage, long time, bool splash, int attackerCode, bool attacker)
	{
		MapView.PlaySound2D(string.Format("{0}.{1}", this.ClassId.ToString(), "steal"));
		base.ReceiveDamage(damage, time, splash, attackerCode, attacker);
	}
}
