/*
 * Cutscene actor event that turns on tutor mode on the actor's GameCamera. Actors without a
 * GameCamera are ignored.
 */
using UnityEngine;

using CinemaDirector;

[CutsceneItem("Tutor events", "EnableTutorMode", CutsceneItemGenre.ActorItem)]
public class EnableTutorModeEvent : CinemaActorEvent
{
    public override void Trigger(GameObject Actor)
    {
        if (Actor != null)
        {
            var gameCamera = Actor.GetComponent<GameCamera>();

            if (!gameCamera)
                return;

            gameCamera.EnableTutorMode();
        }
    }
}
