/*
 * Picks one of three detail models for an object from a status number published by the
 * PerformanceMonitor singleton, and controls their shadow casting. Awake deactivates every level,
 * records the current status and subscribes to StatusChanged. Each change starts a coroutine Job
 * that waits a random delay, re-reads the status and switches. A switch updates the active and
 * previous pair, then either toggles the models itself (when ChangeModelForTests is set) or only
 * raises LODChanged for a listener to act on.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System;

public class LODScript : MonoBehaviour 
{
    public GameObject LOD0;
    public GameObject LOD1;
    public GameObject LOD2;
    public GameObject CustomShadowCasterObject;

	public bool ChangeModelForTests;

	/// <summary>
	/// Current and prior level; SwitchLOD keeps these as a pair.
	/// </summary>
	private GameObject _active;
	private GameObject _previous;
    /// <summary>
    /// Status that the current _active was chosen for; UpdateLOD compares against it to skip
    /// repeated statuses.
    /// </summary>
    private int _lastStatus;
	private Job _updateLODJob;

	public GameObject ActiveLOD { get { return _active; } }
	public GameObject PreviousLOD { get { return _previous; } }

	public Callback LODChanged;

    void Awake() 
    {
        ResetAllLods();
        // Awake only records which level should be shown; every level is left inactive here.
        _lastStatus = MonoSingleton<PerformanceMonitor>.get.CurrentStatus;

		_active = GetActiveLOD(_lastStatus);
		_previous = _active;

        MonoSingleton<PerformanceMonitor>.get.StatusChanged += StatusChangedHandler;
    }

    private void ResetAllLods() 
    {
        DisableLOD(LOD0);
        DisableLOD(LOD1);
        DisableLOD(LOD2);
    }

    private void DisableLOD(GameObject lod)
    {
        if (lod != null)
        {
            lod.SetActive(false);
        }
    }

    void OnDestroy()
    {
        // The guard keeps teardown from touching the singleton when no instance exists.
        if (MonoSingleton<PerformanceMonitor>.isInstantinated)
        {
            MonoSingleton<PerformanceMonitor>.get.StatusChanged -= StatusChangedHandler;
        }
    }

    private void StatusChangedHandler() 
    {
		// Restarting rather than queueing means only the latest status change gets a delayed
		// switch.
		if(_updateLODJob != null && _updateLODJob.running)
            _updateLODJob.kill();
		
		_updateLODJob = new Job(UpdateLOD());
    }

    private IEnumerator UpdateLOD() 
    {
        // A random wait of 0 to 999 ms. Measured in real time, it staggers switches across
        // instances.
        int randomInterval = UnityEngine.Random.Range(0, 1000);
        long startedAt = (long)(Time.realtimeSinceStartup * 1000);

        while ((long)(Time.realtimeSinceStartup * 1000) - startedAt < randomInterval) 
        {
            yield return null;
        }

        // The status is read again after the wait, so a change that reverts within the delay
        // causes no switch.
        var newStatus = MonoSingleton<PerformanceMonitor>.get.CurrentStatus;

        if (_lastStatus != newStatus) 
        {
			SwitchLOD(GetActiveLOD(newStatus));
            // This is updated even when SwitchLOD ignores a null target.
            _lastStatus = newStatus;
        }
    }

	/// <summary>
	/// Status 1 picks LOD1 and status 2 picks LOD2, but only if assigned. Any other case, including
	/// a missing level, falls back to LOD0.
	/// </summary>
	private GameObject GetActiveLOD(int status)
	{
		if (status == 1 && LOD1 != null)
			return LOD1;

		if (status == 2 && LOD2 != null)
			return LOD2;

		return LOD0;
	}

	public void SwitchToBestLookLOD()
	{
        // SwitchLOD alone activates LOD0 only in test mode, so LOD0 is then activated here as
        // well.
        SwitchLOD(LOD0);
        
        if (LOD0 != null)
            LOD0.SetActive(true);
    }

	private void SwitchLOD(GameObject enabled)
	{
        // A switch to the same or an unassigned level does nothing, so no event is raised.
        if (enabled == _active || enabled == null)
		    return;

		_previous = _active;
		_active = enabled;

        if (ChangeModelForTests)
         {
            _active.SetActive(true);
            // This runs after the new model is active and before the old one is turned off, so
            // both clips are available to sync.
            SyncAnimation();
            _previous.SetActive(false);
        }
        else
        {
            OnLODChanged();
        }
	}

    private void SyncAnimation()
    {
        float current_time = 0;
        float speed = 0;

        UnityEngine.Animation previous_animation = _previous.GetComponent<UnityEngine.Animation>();
        UnityEngine.Animation active_animation = _active.GetComponent<UnityEngine.Animation>();

        Transform model = transform.FindChild("_ObjectPrefab");
        UnityEngine.Animation shadow_animation = null;

        if (model != null)
        {
            Transform child = model.FindChild("basic");
            if (child != null)
            {
                shadow_animation = child.GetComponent<UnityEngine.Animation>();
            }
        }

        if (previous_animation != null && active_animation != null)
        {
            // Playback position and speed are copied from the previous model's default clip, so
            // the new model continues mid-motion.
            current_time = previous_animation[previous_animation.clip.name].normalizedTime;
            speed = previous_animation[previous_animation.clip.name].normalizedSpeed;

            active_animation[active_animation.clip.name].normalizedTime = current_time;
            active_animation[active_animation.clip.name].normalizedSpeed = speed;
            active_animation.Play(active_animation.clip.name);

            // The shadow copy under "_ObjectPrefab/basic" is given the same time and speed to stay
            // aligned.
            if (shadow_animation != null)
            {
                shadow_animation[shadow_animation.clip.name].normalizedTime = current_time;
                shadow_animation[shadow_animation.clip.name].normalizedSpeed = speed;
                shadow_animation.Play(shadow_animation.clip.name);
            }

            previous_animation.Stop();
        }
    }

    private void OnLODChanged()
    {
        if (LODChanged != null)
        {
            LODChanged();
        }
    }

    // ------------------------------------------------------------------
    // Shadows
    // ------------------------------------------------------------------

    bool m_isCastShadows;

    public void SetCastShadowsForAllLods(bool in_isCastShadows)
    {
        // m_isCastShadows starts false, so an initial call with false changes nothing.
        if (m_isCastShadows != in_isCastShadows)
        {
            m_isCastShadows = in_isCastShadows;
            if (CustomShadowCasterObject == null)
            {
                SetCastShadowsToGameObject(LOD0, in_isCastShadows);
                // Levels sharing one object are skipped. Only neighbouring levels are compared.
                if (LOD0 != LOD1)
                {
                    SetCastShadowsToGameObject(LOD1, in_isCastShadows);
                }

                if (LOD1 != LOD2)
                {
                    SetCastShadowsToGameObject(LOD2, in_isCastShadows);
                }
            }
            else
            {
                // With a custom caster, only it casts shadows, and every level's renderer has
                // casting turned off.
                CustomShadowCasterObject.SetActive(in_isCastShadows);
                SetCastShadowsToGameObject(CustomShadowCasterObject, in_isCastShadows);
                SetCastShadowsToGameObject(LOD0, false);
                if (LOD0 != LOD1)
                {
                    SetCastShadowsToGameObject(LOD1, false);
                }

                if (LOD1 != LOD2)
                {
                    SetCastShadowsToGameObject(LOD2, false);
                }
            }
        }
    }

    private void SetCastShadowsToGameObject(GameObject in_object, bool in_isCastShadows)
    {
        if (in_object != null)
        {
            Renderer render = in_object.renderer;
            if (render != null)
            {
                render.castShadows = in_isCastShadows;
            }
        }
    }

    /// <summary>
    /// The HashSet collapses a renderer shared by several levels into one entry; unassigned levels
    /// are skipped.
    /// </summary>
    public HashSet<Renderer> GetRenderObjectsFromAllLods()
    {
        HashSet<Renderer> hashset = new HashSet<Renderer>();
        
        if (LOD0 != null && LOD0.renderer != null)
        {
            hashset.Add(LOD0.renderer);
        }

        if (LOD1 != null && LOD1.renderer != null)
        {
            hashset.Add(LOD1.renderer);
        }

        if (LOD2 != null && LOD2.renderer != null)
        {
            hashset.Add(LOD2.renderer);
        }

        return hashset;
    }
}
