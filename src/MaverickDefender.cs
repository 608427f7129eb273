/// <summary>
/// Defending counterpart of the wall-walking unit with walls not walkable. It applies the
/// dead-state animation choice, turns any idle animation into idle_1 in battle or replay, and uses
/// the dead-state playing check.
/// </summary>
public class MaverickDefender : UnitTargeted
{
	public override bool WallsAreWalkable
	{
		get
		{
			return false;
		}
	}

	public override string GetAnimationForCurrentState()
	{
		string text = base.GetAnimationForCurrentState();
		text = base.GetMaverickAnimationDeadState(text);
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
