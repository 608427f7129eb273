/// <summary>
/// Each attack picks the first building in BuildingsTargets whose footprint holds Position,
/// skipping untriggered SentryCannons, bombs, decor, obstacles and statues, and attacks it.
/// Defenders at Position are then hit by splash when splash_air_spot is 1 and SplashRadius is
/// positive, otherwise directly.
/// </summary>
public class AirSpotPerk : Perk
{
	public AirSpotPerk()
	{
	}

	protected override void PerformAttack(long time)
	{
		foreach (MapObject obj in this.BuildingsTargets.Values)
		{
			if (obj is SentryCannon && !(obj as SentryCannon).Triggered)
			{
				continue;
			}
			MapObjectType objectType = obj.GetObjectType();
			if (objectType == MapObjectType.Bomb || objectType == MapObjectType.Decor || objectType == MapObjectType.Obstacle || objectType == MapObjectType.Statue)
			{
				continue;
			}
			if (obj.CoordIsInsideObject(this.Position, true))
			{
				this.Target = obj;
				break;
			}
		}
		base.AttackCurrentTarget(time, this.UnitIndex, this.Position);
		this.Target = null;
		if (ConfigConstants.splash_air_spot == 1 && this.SplashRadius > 0)
		{
			base.DealSplashDamageForDefenders(time, this.Position);
		}
		else
		{
			base.AttackDefendersAtPosition(time, this.Position);
		}
		this.Target = null;
	}
}
