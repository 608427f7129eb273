/*
 * Applies the splash amount to friendly units through ReceiveDamage, with a splash coefficient of
 * 1. Undeployed units, perks and units already at full HP are excluded as targets.
 */
using System;

public class AreaHealingPerk : FriendlySplashPerk
{
	private const int HEALING_COEFF = 1;

	public AreaHealingPerk()
	{
	}

	protected override int GetSplashCoeff()
	{
		return 1;
	}

	protected override bool UnitCanNOTBeTarget(Unit unit)
	{
		return !unit.IsDeployed || unit is Perk || unit.HP == unit.HPMax;
	}

	protected override void DealSplashDamage(long time, MapObjectType favouriteTarget)
	{
		// Only coordinates present in both _targetsCoords and _splashCoords are processed.
		foreach (Int2 coord in this._targetsCoords.Keys)
		{
			if (this._splashCoords.ContainsKey(coord))
			{
				// Sorting processes the objects on one coordinate in deploy-time order.
				this._targetsCoords[coord].Sort(new Comparison<MapObject>(MapObject.CompareUnitsByDeployTime));
				for (int i = 0; i < this._targetsCoords[coord].Count; i++)
				{
					MapObject mapObject = this._targetsCoords[coord][i];
					int amount = this._splashCoords[coord];
					if (favouriteTarget == mapObject.GetObjectType())
					{
						// With a splash amount of 30 and PreferedTargetDamageMod 2, an object of
						// the favourite type gets 60.
						amount *= this.PreferedTargetDamageMod;
					}
					if (mapObject.DamagePoint != null)
					{
						// For the effect, units are identified by UnitIndex and other objects by
						// ObjectId.
						int unitIndex = (mapObject.GetObjectType() != MapObjectType.Unit) ? mapObject.ObjectId : (mapObject as Unit).UnitIndex;
						base.Target = mapObject;
						base.InstantiateDamageEffect(mapObject.DamagePoint.position, mapObject.Width, unitIndex, mapObject.DamagePoint, 0f);
					}
					(mapObject as BattleMapObject).ReceiveDamage(amount, time, true, this.Code, this.IsItAttacker());
				}
			}
		}
	}
}
