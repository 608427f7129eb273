/// <summary>
/// Battle-time drone bay that adds nothing to the base battle object.
/// </summary>
public class DronBayBattleMapObject : BattleMapObject {
}
