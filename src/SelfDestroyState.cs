/// <summary>
/// Terminal state that ignores updates, action planning and state messages, so messages cannot
/// switch it away. It plays the self-destroy sound on entry.
/// </summary>
public class SelfDestroyState : GameObjectState
{
    public SelfDestroyState(MapObject obj) : base(obj) { }

    public override void Update() { return; }
    public override void UpdateAction() { return; }

    public override void Message(Msg msg) { return; }

    public override string SoundPostfixOnEnter
    {
        get
        {
            return "self_destroy";
        }
    }
}
