/*
 * Inert state that runs no updates or actions. It plays shared building start and complete sounds
 * on enter and leave unless the object opts out.
 */
using UnityEngine;

public class BrokenState : GameObjectState
{
    public BrokenState(MapObject obj) : base(obj) {}

    public override void Update() {return;}
    public override void UpdateAction() {return;}

    /// <summary>
    /// Uses the shared buildings sound group instead of the object's class id.
    /// </summary>
    protected override string GetSoundNameOnEnter()
    {
        return string.Format("{0}.{1}", "buildings", SoundPostfixOnEnter);
    }

    protected override string GetSoundNameOnLeave()
    {
        return string.Format("{0}.{1}", "buildings", SoundPostfixOnLeave);
    }

    public override string SoundPostfixOnEnter
    {
        get
        {
            // An empty postfix makes the base PlaySoundOnEnter skip the sound entirely.
            if (_obj.IgnoreBrokenStateSoundOnEnter()) return string.Empty;
            return "building_start";
        }
    }

    public override string SoundPostfixOnLeave
    {
        get
        {
            if (_obj.IgnoreBrokenStateSoundOnLeave()) return string.Empty;
            return "building_complete";
        }
    }
}
