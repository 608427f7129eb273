using UnityEngine;

/// <summary>
/// Resource MapObject on battle field.
/// </summary>
public class StorageBattleMapObject : ResourceBattleMapObject
{
    /// <summary>
    /// See <see cref="BattleMapObject.ReceiveDamage"/>.
    /// </summary>
    /// <param name="damage">Damage.</param>
    /// <param name="time">Time.</param>
    /// <param name="splash">If set to <c>true</c> splash.</param>
    /// <param name="attackerCode">Attacker code.</param>
    /// <param name="attacker">If set to <c>true</c>  attacker.</param>
    public override void ReceiveDamage(int damage, long time, bool splash, int attackerCode, bool attacker)
    {
        // The steal sound is keyed by class id and plays before the damage is applied, on every
        // hit.
        MapView.PlaySound2D(string.Format ("{0}.{1}", ClassId.ToString(), "steal"));
        
        base.ReceiveDamage(damage, time, splash, attackerCode, attacker);
    }
}
