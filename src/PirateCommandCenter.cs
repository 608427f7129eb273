/// <summary>
/// Battle command center whose troop deploy point sits below its centre by half the height, rounded
/// up, minus one; a height of 5 gives 2.
/// </summary>
public class PirateCommandCenter : SquadBattleMapObject
{
	public override MapObjectType GetObjectType()
	{
		return MapObjectType.CommandCenter;
	}

	protected override void UpdateDeployPosition()
	{
		this._deployPosition = new Int2(this.Position);
		this._deployPosition.y = this._deployPosition.y - (this.Height / 2 + this.Height % 2 - 1);
	}
}
