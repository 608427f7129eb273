/*
 * Sets up a cutscene prefab at runtime and can play it. On Start a Job runs InitRoutine, which
 * parses the serialized links JSON into store and swaps Placeholder objects for scene roots or
 * Resources prefabs, one placeholder per frame. It then binds Cinema Director track groups to the
 * actors named in store, switches child effects and animations to unscaled time, and disables some
 * components before it caches groups and plays. Frames are yielded between the steps, and the
 * order matters because track binding fills the cutscene field that the time-scale pass and
 * playback read. Poses of reused scene roots are saved during actor setup and written back in
 * OnDestroy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Pathfinding.Serialization.JsonFx;

using UnityEngine;

using CinemaDirector;

public class CutsceneController : MonoBehaviour
{
    /// <summary>
    /// Set from this object's name in InitRoutine. FindActor uses it as the first segment of its
    /// lookup path.
    /// </summary>
    private string sceneName;
    /// <summary>
    /// When true, DisableRedundantScripts turns off every TrailRenderer under this object,
    /// including inactive ones.
    /// </summary>
    public bool disableTrailRenderers = false;

    /// <summary>
    /// Found by DeserializeTrackLinks. When it is null, playback is skipped and so is the
    /// cutscene-dependent part of the time-scale pass.
    /// </summary>
    private Cutscene cutscene;

    /// <summary>
    /// JSON object filled through SetLinks. Keys are track group names. Values are a link string
    /// for an actor group, a string array for a multi-actor group, or an object that maps shot
    /// track names to camera link arrays for a director group.
    /// </summary>
    [HideInInspector]
    [SerializeField]
    private string links = string.Empty;
    /// <summary>
    /// Parsed form of links. If parsing throws, the error is logged and the empty dictionary stays,
    /// so no track group gets rebound.
    /// </summary>
    private Dictionary<string, object> store = new Dictionary<string, object>();

    public bool playOnStart = true;

    /// <summary>
    /// Scene root transforms whose position, rotation and localScale were saved before a
    /// placeholder overwrote them. Each value is keyed by those three string names and is restored
    /// in OnDestroy.
    /// </summary>
    Dictionary<UnityEngine.Transform, Dictionary<string, object>> transformCache = new Dictionary<UnityEngine.Transform, Dictionary<string, object>>();
    
    /// <summary>
    /// Kept so that OnDisable can stop initialization.
    /// </summary>
    private Job _initJob;

    /// <summary>
    /// Becomes true only when InitRoutine reaches its end, whether or not a cutscene was found and
    /// played.
    /// </summary>
    public bool initialized = false;

    private void Start()
    {
        // Job needs the JobManager, so the manager is created on demand before the first Job.
        if (!JobManager.isInstantinated)
            JobManager.Create();

        _initJob = new Job(InitRoutine());
    }

    private IEnumerator InitRoutine()
    {
        sceneName = name;

        // An empty string keeps store empty, so DeserializeTrackLinks binds nothing.
        if (!string.IsNullOrEmpty(links))
        {
            try
            {
                store = JsonReader.Deserialize<Dictionary<string, object>>(links);
				fxLog.Debug (this, store.ToFxJson());
            }
            catch (Exception e)
            {
				fxLog.Error(this,e.ToString());
            }
        }

        yield return null;

        // Runs to completion before binding, because FindActor looks actors up by the names that
        // instantiated prefabs take from their placeholders.
        yield return StartCoroutine(DeserializeActors());

        DeserializeTrackLinks();

        yield return null;
        SetParticlesToUnscaledDeltaTime();

        yield return null;
        DisableRedundantScripts();

        yield return null;

        // When the cutscene allows optimization, playback waits for CacheGroups to finish and then
        // waits one more frame.
        if (playOnStart && cutscene != null)
        {
            if (cutscene.CanOptimize)
                yield return StartCoroutine(cutscene.CacheGroups());

            yield return null;
            cutscene.Play();
        }

        initialized = true;
    }

    /// <summary>
    /// Covers components under this object, including inactive ones. BasicEffectSetter flags and
    /// the added UnscaledTimeParticleController and AnimationEx apply in every case. The listed
    /// view scripts and Animators switch to unscaled time only when the cutscene asks for unscaled
    /// delta time.
    /// </summary>
    private void SetParticlesToUnscaledDeltaTime()
    {
        BasicEffectSetter[] setter = gameObject.GetComponentsInChildren<BasicEffectSetter>(true);

        foreach (BasicEffectSetter script in setter)
        {
            script.UnscaledDeltaTime = true;
            script.ParentLayer = true;
        }

        ParticleSystem[] particlies = gameObject.GetComponentsInChildren<ParticleSystem>(true);

        foreach (ParticleSystem particle in particlies)
        {
            GameObject go = particle.gameObject;

            // The existence check stops a second controller from being added when the pass meets a
            // GameObject that already has one.
            if (go.GetComponent<UnscaledTimeParticleController>() == null)
                go.AddComponent<UnscaledTimeParticleController>();
        }

        if (cutscene != null && cutscene.unscaledDeltaTime)
        {
            PerkTapUsageAnimation[] perkTapScripts = gameObject.GetComponentsInChildren<PerkTapUsageAnimation>(true);

            foreach (PerkTapUsageAnimation script in perkTapScripts)
                script.UnscaledDeltaTime = true;

            DestroyAnimationScript[] destroyScripts = gameObject.GetComponentsInChildren<DestroyAnimationScript>(true);

            foreach (DestroyAnimationScript script in destroyScripts)
                script.UnscaledDeltaTime = true;

            PerkStimpackViewController[] perkStimpakScripts = gameObject.GetComponentsInChildren<PerkStimpackViewController>(true);

            foreach (PerkStimpackViewController script in perkStimpakScripts)
                script.UnscaledDeltaTime = true;

            Animator[] animators = gameObject.GetComponentsInChildren<Animator>(true);

            // AnimatorUpdateMode.UnscaledTime makes the Animator ignore Time.timeScale.
            foreach (Animator script in animators)
                script.updateMode = AnimatorUpdateMode.UnscaledTime;

            PerkIconBlinkAndLookAt[] perkEffectScripts = gameObject.GetComponentsInChildren<PerkIconBlinkAndLookAt>(true);

            foreach (PerkIconBlinkAndLookAt script in perkEffectScripts)
                script.UnscaledDeltaTime = true;

            CannonViewController[] cannonScripts = gameObject.GetComponentsInChildren<CannonViewController>(true);

            foreach (CannonViewController script in cannonScripts)
                script.UnscaledDeltaTime = true;

            TrapWithUnitsViewController[] trapScripts = gameObject.GetComponentsInChildren<TrapWithUnitsViewController>(true);

            foreach (TrapWithUnitsViewController script in trapScripts)
                script.UnscaledDeltaTime = true;

            DragonflyViewController[] dragonflyScripts = gameObject.GetComponentsInChildren<DragonflyViewController>(true);

            foreach (DragonflyViewController script in dragonflyScripts)
                script.UnscaledDeltaTime = true;
        }

        Animation[] animations = gameObject.GetComponentsInChildren<Animation>(true);

        foreach (Animation animation in animations)
        {
            if (animation.gameObject.GetComponent<AnimationEx>() == null)
                animation.gameObject.AddComponent<AnimationEx>();
        }
    }

    /// <summary>
    /// JoltObjectProperties components are disabled in every case, but trail renderers only when
    /// the flag is set.
    /// </summary>
    private void DisableRedundantScripts()
    {
        if (disableTrailRenderers)
        {
            TrailRenderer[] trailRenderers = gameObject.GetComponentsInChildren<TrailRenderer>(true);

            foreach (TrailRenderer r in trailRenderers)
                r.enabled = false;
        }

        JoltObjectProperties[] joltProperties = gameObject.GetComponentsInChildren<JoltObjectProperties>(true);

        foreach (JoltObjectProperties p in joltProperties)
            p.enabled = false;
    }

    /// <summary>
    /// Returns root itself when its name matches. Otherwise it returns the first object in root's
    /// hierarchy (inactive ones included) that holds a Camera and has exactly that name, or null if
    /// there is none.
    /// </summary>
    private GameObject FindCamera(GameObject root, string cameraName)
    {
        if (root.name == cameraName)
            return root;

        Camera[] children = root.GetComponentsInChildren<Camera>(true);

        foreach (Camera child in children)
        {
            if (child.gameObject.name == cameraName)
                return child.gameObject;
        }

        return null;
    }

    /// <summary>
    /// Active scene objects tagged "Root", gathered once per DeserializeActors run.
    /// GameObject.FindGameObjectsWithTag does not return inactive objects.
    /// </summary>
    private GameObject[] roots;

    /// <summary>
    /// Handles one Placeholder per frame and yields after each one.
    /// </summary>
    private IEnumerator DeserializeActors()
    {
        cache = new Dictionary<string, GameObject>();

        Placeholder[] placeholders = gameObject.GetComponentsInChildren<Placeholder>(true);

        roots = GameObject.FindGameObjectsWithTag("Root");

        foreach (Placeholder placeholder in placeholders)
        {
            GameObject prefab = null;
            GameObject actor = null;

            // A findOnScene placeholder reuses a scene root with the same name. Without
            // serializedTransform the root is left untouched, and no prefab is loaded even when no
            // root was found.
            if (placeholder.findOnScene)
            {
                for (int i = 0; i < roots.Length; i++)
                {
                    if (roots[i].name == placeholder.name)
                    {
                        actor = roots[i];

                        // The root's own pose is stored only when the placeholder both carries a
                        // pose and asks for restoring, because that pose is overwritten below.
                        if (placeholder.serializedTransform && placeholder.restoreTransform)
                        {
                            transformCache[actor.transform] = new Dictionary<string, object>();

                            transformCache[actor.transform]["position"] = actor.transform.position;
                            transformCache[actor.transform]["rotation"] = actor.transform.rotation;
                            transformCache[actor.transform]["localScale"] = actor.transform.localScale;
                        }
                        break;
                    }
                }

                if (!placeholder.serializedTransform)
                    continue;
            }

            if (actor == null)
            {
                // Each link is loaded from Resources once. A failed load is not cached, so it is
                // tried again for every placeholder with that link.
                if (cache.ContainsKey(placeholder.link))
                    prefab = cache[placeholder.link];
                else
                {
                    prefab = Resources.Load<GameObject>(placeholder.link);

                    if (prefab != null)
                        cache[placeholder.link] = prefab;
                }

                if (prefab != null)
                {
                    actor = Instantiate(prefab) as GameObject;
                    actor.name = placeholder.gameObject.name;
                    actor.SetActive(placeholder.gameObject.activeSelf);

                    // Passing true keeps the prefab's world pose while reparenting. The actor then
                    // takes the parent's layer, and so do the transforms returned by Childrens().
                    actor.transform.SetParent(placeholder.transform.parent, true);
                    actor.gameObject.layer = actor.transform.parent.gameObject.layer;

                    var lod = actor.GetComponent<LODScript>();
                    if (lod != null)
                    {
                        lod.SwitchToBestLookLOD();
                    }

                    foreach (Transform child in actor.transform.Childrens())
                        child.gameObject.layer = actor.transform.parent.gameObject.layer;

                    // Destroy takes effect only at the end of the frame. The rename stops name
                    // lookups from returning the placeholder in the meantime, and its transform
                    // can still be read for the pose copy below.
                    placeholder.gameObject.name = "to delete";
                    Destroy(placeholder.gameObject);
                }
            }

            // Applies both to new instances and to scene roots found for placeholders with
            // serializedTransform.
            if (actor != null)
            {
                actor.transform.position = placeholder.transform.position;
                actor.transform.rotation = placeholder.transform.rotation;
                actor.transform.localScale = placeholder.transform.localScale;
            }

            yield return null;
        }

        yield break;
    }

    /// <summary>
    /// Prefabs loaded by Resources.Load, keyed by placeholder link. The dictionary is rebuilt at
    /// each DeserializeActors run.
    /// </summary>
    private Dictionary<string, GameObject> cache;

    /// <summary>
    /// Resolves a link to a transform. It first tries the path "{sceneName}/{link}" from this
    /// object, for example "Intro/Hero" when this object is named "Intro", and then a global
    /// GameObject.Find(link). If the result is a Placeholder, it searches for the real object with
    /// the placeholder's name and destroys the placeholder. Returns null when nothing matches.
    /// </summary>
    private Transform FindActor(string link)
    {
        string actorPath = string.Format("{0}/{1}", sceneName, link);
        var transform = gameObject.transform.GetTransformByPath(actorPath);

        if (transform == null)
        {
            var actor = GameObject.Find(link);

            if (actor != null)
                transform = actor.transform;
        }

        if (transform != null)
        {
            var placeholder = transform.GetComponent<Placeholder>();

            if (placeholder == null)
                return transform;

            var newActorName = placeholder.name;

            // Renamed before the search so that GameObject.Find below cannot return the
            // placeholder itself.
            placeholder.gameObject.name = "to delete";

            var newActor = GameObject.Find(newActorName);

            if (newActor == null)
            {
                // The name GameCamera falls back to its singleton. Other names are matched against
                // every Root component that Resources.FindObjectsOfTypeAll returns, and that
                // includes inactive objects.
                if (newActorName == "GameCamera")
                    newActor = GameCamera.get.gameObject;
                else
                {
                    var roots = Resources.FindObjectsOfTypeAll<Root>();

                    foreach (var root in roots)
                    {
                        if (root.name == newActorName)
                        {
                            newActor = root.gameObject;
                            break;
                        }
                    }
                }
            }

            Destroy(placeholder.gameObject);

            if (newActor != null)
            {
                return newActor.transform;
            }
        }
        else
        {
            fxLog.Error("Wrong link", link);
        }

        return null;
    }

    /// <summary>
    /// Walks the store entries and matches each key to the first track group with that name.
    /// Unknown names are skipped.
    /// </summary>
    private void DeserializeTrackLinks()
    {
        cutscene = GetComponentInChildren<Cutscene>();

        if (cutscene != null)
        {
            foreach (var item in store)
            {
                var trackGroup = cutscene.TrackGroups.Where(t => t.name == item.Key).FirstOrDefault();

                if (trackGroup == null)
                    continue;

                var actorTrackGroup = trackGroup as ActorTrackGroup;

                if (actorTrackGroup != null)
                {
                    // A link that cannot be resolved leaves the group's existing actor in place.
                    Transform actor = FindActor(item.Value.ToString());

                    if (actor != null)
                        actorTrackGroup.Actor = actor;

                    continue;
                }

                var multiActorTrackGroup = trackGroup as MultiActorTrackGroup;

                if (multiActorTrackGroup != null)
                {
                    // The list is cleared before the value is checked, so a value that is not a
                    // string array leaves the group with no actors.
                    multiActorTrackGroup.Actors.Clear();

                    string[] actorLinks = item.Value as string[];

                    if (actorLinks != null)
                    {
                        foreach (string link in actorLinks)
                        {
                            Transform actor = FindActor(link);

                            if (actor != null)
                                multiActorTrackGroup.Actors.Add(actor);
                        }
                    }

                    continue;
                }

                var directorGroup = trackGroup as DirectorGroup;

                if (directorGroup != null)
                {
                    var timelineTracks = item.Value as Dictionary<string, object>;

                    if (timelineTracks != null)
                    {
                        foreach (KeyValuePair<string, object> track in timelineTracks)
                        {
                            TimelineTrack currentTrack = directorGroup.GetTracks().Where(n => n.name == track.Key).FirstOrDefault();

                            if (currentTrack == null)
                                continue;

                            if (currentTrack is ShotTrack)
                            {
                                TimelineItem[] items = currentTrack.GetTimelineItems();

                                string[] cameraLinks = track.Value as string[];

                                // Links map to items by index, so a count mismatch skips the whole
                                // track. For example, with three shots and links ["A","B","C"],
                                // shot 0 gets the Camera on A and shot 1 gets the one on B. An
                                // item that is not a CinemaShot still uses up its index.
                                if (cameraLinks == null || cameraLinks.Length != items.Length)
                                    continue;

                                for (var i = 0; i < items.Length; i++)
                                {
                                    var shot = items[i] as CinemaShot;

                                    if (shot != null)
                                    {
                                        var actor = FindActor(cameraLinks[i]);

                                        if (actor != null)
                                            shot.shotCamera = actor.GetComponent<Camera>();
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Start does not run again for this component. An initialization stopped here is never
    /// resumed, and initialized stays false.
    /// </summary>
    private void OnDisable()
    {
        JobHelper.kill_job(_initJob);

        StopAllCoroutines();
    }

    /// <summary>
    /// Puts saved scene roots back to their recorded pose. An exception stops the remaining entries
    /// and is logged as a warning.
    /// </summary>
    private void OnDestroy()
    {
        try
        {
            foreach (KeyValuePair<Transform, Dictionary<string, object>> entry in transformCache)
            {
                entry.Key.position = (Vector3)entry.Value["position"];
                entry.Key.rotation = (Quaternion)entry.Value["rotation"];
                entry.Key.localScale = (Vector3)entry.Value["localScale"];
            }
        }
        catch (Exception)
        {
            fxLog.Warn(this, "Exception during camera params restoring");
        }
    }

    /// <summary>
    /// Takes effect only when called before InitRoutine reads links on its first step.
    /// </summary>
    public void SetLinks(string links)
    {
        this.links = links;
    }
}
