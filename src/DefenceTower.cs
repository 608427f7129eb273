/// <summary>
/// A defensive tower on the battle map. Units that look for a block to stand next to skip towers
/// (Unit.cs), so only non-tower objects are used as anchors.
/// </summary>
public class DefenceTower : BattleMapObject
{
}
