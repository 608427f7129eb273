/// <summary>
/// Attacking unit that can walk over walls, using the flag _aboveWall to track whether it stands on
/// a wall cell. When it moves onto a wall while WallsAreWalkable is set, the first such step plays
/// the jump sound and starts the special-move effect. The flag is then set and the animation is
/// restarted. MoveToNextPoint checks the path map for a wall at the position before and after the
/// base move; leaving a wall clears the flag and restarts the animation. While the unit is on a
/// wall, attacking uses the working animations, moving uses the self-destroy animations, and dying
/// plays die_fly_from_air and requests an air explosion. In battle or replay, any idle animation is
/// replaced by idle_1.
/// </summary>
public class Maverick : Unit
{
	public const string FORCED_IDLE_ANIMATION_NAME_IN_BATTLE = "idle_1";

	private bool _aboveWall;

	protected override void ApplyMovingToTypeEffect(MapObjectType originalType)
	{
		if (!this.WallsAreWalkable || !base.IsGeneralMovingState())
		{
			return;
		}
		if (originalType == MapObjectType.Wall)
		{
			if (!this._aboveWall)
			{
				this.MapObjPlay3DSound(string.Format("{0}.{1}", this.ClassId, "jump"));
				EffectsControllerBaseHelper.OnStartSpecialMoveEffect(this.EffectsController, this);
			}
			this._aboveWall = true;
			this.RestartAnimation();
		}
		else
		{
			EffectsControllerBaseHelper.OnStopSpecialMoveEffect(this.EffectsController, this);
		}
	}

	public override void MoveToNextPoint(long time)
	{
		bool wasOnWall = false;
		UnitPath pathMap = UnitPath.GetPathMap(this.Code);
		if (pathMap != null)
		{
			wasOnWall = pathMap.IsPositionOfType(this.Position, MapObjectType.Wall);
		}
		base.MoveToNextPoint(time);
		if (pathMap != null && !pathMap.IsPositionOfType(this.Position, MapObjectType.Wall))
		{
			this._aboveWall = false;
			if (wasOnWall)
			{
				this.RestartAnimation();
			}
		}
	}

	private void RestartAnimation()
	{
		base.StopAnimation();
		this.PlayAnimationForCurrentState();
	}

	public override string GetAnimationForCurrentState()
	{
		string text = base.GetAnimationForCurrentState();
		if (this._aboveWall)
		{
			if (base.IsGeneralAttackState())
			{
				text = base.SelectRandomAnimation(this.WorkingAnimationsList);
			}
			else if (base.IsGeneralMovingState())
			{
				text = base.SelectRandomAnimation(this.SelfDestroyAnimationsList);
			}
			else if (this.ObjState is DeadState)
			{
				text = "die_fly_from_air";
				base.SetMaverickNeedAirExplosion(true);
			}
		}
		else
		{
			text = base.GetMaverickAnimationDeadState(text);
		}
		if (this.IdleAnimationsList != null && MonoSingleton<App>.isInstantinated && MonoSingleton<App>.get.BattleOrReplay() && System.Array.IndexOf<string>(this.IdleAnimationsList, text) != -1)
		{
			text = "idle_1";
		}
		return text;
	}

	public override bool IsAnimationPlaying()
	{
		if (this.ObjState is DeadState && this.BasicAnimationItem != null)
		{
			return base.MaverickDeadIsAnimationPlaying();
		}
		return base.IsAnimationPlaying();
	}
}
