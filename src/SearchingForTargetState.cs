/// <summary>
/// Passive state that plans nothing itself; the base Update keeps running path checks while no
/// action is set.
/// </summary>
public class SearchingForTargetState : GameObjectState
{
    public SearchingForTargetState(MapObject obj) : base(obj) {}

    public override void UpdateAction() {return;}
}
