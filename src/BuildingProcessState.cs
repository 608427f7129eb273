/*
 * Inert construction state that plans nothing and plays fixed building start and complete sounds
 * on enter and leave.
 */
using UnityEngine;

public class BuildingProcessState : GameObjectState
{
    public BuildingProcessState(MapObject obj) : base(obj) {}

    public override void Update() {return;}
    public override void UpdateAction() {return;}

    /// <summary>
    /// The full name is fixed here; the postfix below only needs to be non-empty for the sound to
    /// play.
    /// </summary>
    protected override string GetSoundNameOnEnter()
    {
        return "buildings.building_start";
    }

    protected override string GetSoundNameOnLeave()
    {
        return "buildings.building_complete";
    }

    public override string SoundPostfixOnEnter
    {
        get
        {
            return "building_start";
        }
    }

    public override string SoundPostfixOnLeave
    {
        get
        {
            return "building_complete";
        }
    }
}
