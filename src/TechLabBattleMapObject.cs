/// <summary>
/// Runs the base enable or disable handling, then resets the child TechLabViewController to
/// StatueType.None, so a battle tech lab never shows a statue color or working state. If there is
/// no GameObject or no such controller in its children, the reset is skipped without error.
/// </summary>
public class TechLabBattleMapObject : BattleMapObject
{
	public override void EnableCurrentStateEffects()
	{
		base.EnableCurrentStateEffects();
		this.SetTechLabControllerState(StatueType.None);
	}

	public override void DisableCurrentStateEffects()
	{
		base.DisableCurrentStateEffects();
		this.SetTechLabControllerState(StatueType.None);
	}

	private void SetTechLabControllerState(StatueType type)
	{
		if (this.GameObject != null)
		{
			TechLabViewController componentInChildren = this.GameObject.GetComponentInChildren<TechLabViewController>();
			if (componentInChildren != null)
			{
				componentInChildren.SetColorAndWorkingByCrystalType(type);
			}
		}
	}
}
