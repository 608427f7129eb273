/*
 * Binds a Cutscene's actor track groups to scene objects listed in a Resources JSON file, then can
 * play the cutscene. The binding happens in Awake, so it is complete before Start calls Play.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using CinemaDirector;

using Pathfinding.Serialization.JsonFx;

// On target load-in, binds tracks to their listed actors in the cutscene
[RequireComponent(typeof(Cutscene))]
public class DirectorBinder : MonoBehaviour
{
    public bool playOnStart;

    private Cutscene _cutscene;

    private void Awake()
    {
        _cutscene = GetComponent<Cutscene>();
        // The "(Clone)" suffix of instantiated prefabs is stripped, so "Intro(Clone)" reads
        // "Cutscenes/Intro_binding".
        string jsonConfigPath = string.Format("Cutscenes/{0}_binding", gameObject.name.Replace("(Clone)", string.Empty));

        var textAsset = Resources.Load(jsonConfigPath) as TextAsset;

        if (textAsset != null)
        {
            // Maps track group names to GameObject names. A missing asset leaves every group as
            // authored.
            var data = JsonReader.Deserialize<Dictionary<string, string>>(textAsset.text);

            foreach (var actor in data)
            {
                fxLog.Debug(this, string.Format("Group: {0}, Actor: {1}", actor.Key, actor.Value));
                var actorObject = GameObject.Find(actor.Value);
                
                if (actorObject == null && actor.Value == "GameCamera")
                    actorObject = GameCamera.get.gameObject;
                
                if (actorObject != null)
                {
                    var trackGroup = _cutscene.TrackGroups.Where(t => t.name == actor.Key).FirstOrDefault();

                    if (trackGroup == null)
                        continue;

                    // Only ActorTrackGroup groups are bound. Other group types and unresolved
                    // names are skipped.
                    var actorTrackGroup = trackGroup as ActorTrackGroup;

                    if (actorTrackGroup != null)
                    {
                        actorTrackGroup.Actor = actorObject.transform;

                        continue;
                    }
                }
            }
        }
    }

    private void Start()
    {
        if (playOnStart)
            _cutscene.Play();
    }
}
