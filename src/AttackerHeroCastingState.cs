/// <summary>
/// Keeps a hero casting by rescheduling SetStateAfterCasting one period after its last action,
/// reusing the period of the last dequeued action. Non-heroes get no next action.
/// </summary>
public class AttackerHeroCastingState : GameObjectState
{
    public AttackerHeroCastingState(MapObject obj) : base(obj) {}

    public override void UpdateAction()
    {
        var hero = _obj as Hero;

        if (hero != null)
        {
            var castingPeriod = _obj.LastDequeuedAction.Period;

            _obj.NextAction = new AIAction(hero.LastActionAt + castingPeriod, hero.GetPositionWithOffset(), hero.SetStateAfterCasting, castingPeriod);
            return;
        }

        _obj.NextAction = null;
    }
}
