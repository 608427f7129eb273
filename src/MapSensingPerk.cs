/// <summary>
/// Runs a sensing pulse when the perk attacks. It spawns the activation effect, builds a circular
/// area of cells around the perk, and then checks each building target whose Position lies exactly
/// on one of those cells. A sentry cannon that is neither triggered nor still under construction is
/// switched to TriggeredState at the attack time. A bomb in SearchingForTargetState gets a damage
/// effect at its fixed position, is revealed and is deactivated. The local list stops a bomb that
/// sits under more than one key from being handled twice.
/// </summary>
public class MapSensingPerk : Perk
{
	protected override void PerformAttack(long time)
	{
		InstantiateAttackEffectPerk();
		if (this.BuildingsTargets != null && this.BuildingsTargets.Count > 0)
		{
			this.FillAffectedPositions(false);
			int revealedBombCount = 0;
			System.Collections.Generic.List<MapObject> list = new System.Collections.Generic.List<MapObject>();
			foreach (System.Collections.Generic.KeyValuePair<int, MapObject> keyValuePair in this.BuildingsTargets)
			{
				if (this._affectedPositions.Contains(keyValuePair.Value.Position))
				{
					if (keyValuePair.Value is SentryCannon)
					{
						if ((keyValuePair.Value as SentryCannon).Triggered)
						{
							continue;
						}
						if (keyValuePair.Value.GetObjStateBasedOnState(true) is BuildingProcessState)
						{
							continue;
						}
						keyValuePair.Value.LastActionAt = time;
						keyValuePair.Value.SetState(new TriggeredState(keyValuePair.Value), false);
					}
					else if (keyValuePair.Value.GetObjectType() == MapObjectType.Bomb && keyValuePair.Value.ObjState is SearchingForTargetState)
					{
						if (list.Contains(keyValuePair.Value))
						{
							continue;
						}
						keyValuePair.Value.LastActionAt = time;
						this.InstantiateDamageEffect(MapObject.GetFixedPosition(keyValuePair.Value.Position, keyValuePair.Value.Width, keyValuePair.Value.Height), keyValuePair.Value.Width, keyValuePair.Value.ObjectId, null, ConfigConstants.battle_time * 10f / 1000f);
						keyValuePair.Value.Reveal();
						keyValuePair.Value.SetState(new DeactivatedState(keyValuePair.Value, long.MinValue, long.MinValue), false);
						list.Add(keyValuePair.Value);
						revealedBombCount++;
					}
				}
			}
		}
	}
}
