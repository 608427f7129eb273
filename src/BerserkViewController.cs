/*
 * Drives a character's two blade effects and its attack trace objects from animation changes.
 * Base-class callbacks (attack start and stop, animation change, GUI setup) set blade scale
 * targets in one of three ways: directly, through a delayed coroutine job, or through a looping
 * idle job. Each frame, Update moves both BladeAnimationHelper instances toward their targets, and
 * LateUpdate syncs the active trace object to the playing attack state. TryInit lazily builds the
 * helpers and name lookups and must run before anything uses them, which is why ResetToDefaults,
 * WaitScaleBlade and OnAnimationChangeImpl call it first. Enabling, disabling or any unrecognised
 * animation calls ResetToDefaults, which kills both jobs and hides the blades and the last trace.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BerserkViewController : EffectsControllerBase
{
	/// <summary>
	/// Animates one blade's X scale between 0 (off) and 1 (on) over a set time, and hides the blade
	/// GameObject whenever the scale is 0. It is a plain class, so it only advances when the owning
	/// controller calls UpdateScale.
	/// </summary>
	private class BladeAnimationHelper
	{
		private GameObject m_bladeObj;

		private Transform m_bladeTransform;

		private float m_currentBladeScale;

		private bool m_targetStateIsTurnOn;

		private bool m_forGUIMode;

		private float m_startBladeScale;

		private float m_scaleTimeLeft;

		private float m_bladeScaleTimeLenght;

		private bool m_scaleDone = true;

		public BladeAnimationHelper(GameObject in_bladeObj)
		{
			m_bladeObj = in_bladeObj;
			m_bladeTransform = in_bladeObj.transform;
			m_currentBladeScale = 0f;
			m_targetStateIsTurnOn = false;
			if (!(m_bladeTransform == null))
			{
				// Blades start at scale 0, so they stay inactive until turned on.
				SetScale(0f);
			}
		}

		public void ResetToDefaults()
		{
			m_targetStateIsTurnOn = false;
			if (!(m_bladeTransform == null))
			{
				SetScale(0f);
			}
			m_scaleDone = true;
			m_forGUIMode = false;
			m_startBladeScale = 0f;
			m_scaleTimeLeft = 0f;
			m_bladeScaleTimeLenght = 0f;
		}

		public void UpdateScale()
		{
			if (m_scaleDone)
			{
				return;
			}
			// The scale moves from m_startBladeScale toward the target as time runs out. With
			// start 0, target 1 and length 0.5, after 0.2 s the time left is 0.3 and the ratio
			// 0.6, giving Lerp(1, 0, 0.6) = 0.4. Lerp clamps the ratio, so a time left that drops
			// below zero lands exactly on the target.
			float targetScale = (!m_targetStateIsTurnOn) ? 0f : 1f;
			if (m_scaleTimeLeft > 0f)
			{
				float dt = ((!m_forGUIMode) ? Time.deltaTime : Time.unscaledDeltaTime);
				m_scaleTimeLeft -= dt;
				SetScale(Mathf.Lerp(targetScale, m_startBladeScale, m_scaleTimeLeft / m_bladeScaleTimeLenght));
			}
			else
			{
				// A length of zero reaches this branch at once and snaps to the target without
				// dividing by the length.
				m_scaleDone = true;
				SetScale(targetScale);
			}
		}

		public void StartMove(bool in_isTurnOn, float in_bladeScaleTimeLenght, bool in_forGUIMode)
		{
			// A repeated request for the same target is ignored. A reversed request restarts from
			// the current scale, so turning off midway shrinks from wherever the blade is.
			if (m_targetStateIsTurnOn != in_isTurnOn)
			{
				m_targetStateIsTurnOn = in_isTurnOn;
				m_scaleDone = false;
				m_forGUIMode = in_forGUIMode;
				m_startBladeScale = m_currentBladeScale;
				m_scaleTimeLeft = in_bladeScaleTimeLenght;
				m_bladeScaleTimeLenght = in_bladeScaleTimeLenght;
			}
		}

		public void SetScale(float in_scale)
		{
			m_currentBladeScale = in_scale;
			m_bladeTransform.localScale = new Vector3(in_scale, 1f, 1f);
			// Any scale above zero keeps the blade active; exactly zero deactivates it.
			m_bladeObj.SetActive(m_currentBladeScale > 0f);
		}

		public void CommitScale()
		{
			m_bladeTransform.localScale = new Vector3(m_currentBladeScale, 1f, 1f);
			m_bladeObj.SetActive(m_currentBladeScale > 0f);
		}
	}

	public BerserkViewControllerPropHolder PropHolder;

	public GameObject BladeObjL;

	public GameObject BladeObjR;

	public GameObject[] TraceAttackObj;

	public Animation RootAnimation;

	private bool m_isInited;

	private BladeAnimationHelper m_bladeL;

	private BladeAnimationHelper m_bladeR;

	/// <summary>
	/// Maps each attack animation name to its sound name; TryInit fills it from the parallel
	/// PropHolder arrays.
	/// </summary>
	private Dictionary<string, string> m_attackAnimationNameSoundNamePair = new Dictionary<string, string>(2);

	private bool m_targetStateIsTurnOn;

	private Job m_bladesAttackWaitScaleJob;

	private Job m_bladesIdleScaleJob;

	/// <summary>
	/// Index of the playing attack in the PropHolder arrays, TraceAttackObj and m_attackStateList,
	/// or -1 when no attack plays.
	/// </summary>
	private int m_attackAnimationIndex = -1;

	private List<AnimationState> m_attackStateList = new List<AnimationState>();

	private bool m_forGUIMode;

	private GameObject m_lastTraceObj;

	private void OnEnable()
	{
		ResetToDefaults();
	}

	private void OnDisable()
	{
		ResetToDefaults();
	}

	private void Update()
	{
		if (m_bladeL != null && m_bladeR != null)
		{
			m_bladeL.UpdateScale();
			m_bladeR.UpdateScale();
		}
	}

	private void LateUpdate()
	{
		if (m_attackAnimationIndex >= 0)
		{
			float stateTime = m_attackStateList[m_attackAnimationIndex].time;
			// Runs after the animation update, so the trace object is posed at the same time as
			// the root's attack state. This only lines up if all these arrays share the attack
			// ordering.
			TraceAttackObj[m_attackAnimationIndex].SampleAnimation(PropHolder.TraceAttackClip[m_attackAnimationIndex], stateTime);
		}
	}

	public void ResetToDefaults()
	{
		TryInit();
		JobHelper.kill_job(m_bladesAttackWaitScaleJob);
		m_bladesAttackWaitScaleJob = null;
		JobHelper.kill_job(m_bladesIdleScaleJob);
		m_bladesIdleScaleJob = null;
		m_targetStateIsTurnOn = false;
		m_bladeL.ResetToDefaults();
		m_bladeR.ResetToDefaults();
		if (m_lastTraceObj != null)
		{
			m_lastTraceObj.SetActive(false);
		}
	}

	public override void OnGUISetupImpl(MapObject in_mapObject)
	{
		base.OnGUISetupImpl(in_mapObject);
		ResetToDefaults();
		// The flag is set after the reset and before the idle loop starts, so that loop uses
		// unscaled time and plays 2D sounds.
		m_forGUIMode = true;
		StartSpecialIdleAnimation();
	}

	public override void StartAttackContinuousffectsImpl()
	{
		WaitScaleBlade(true);
	}

	public override void StopAttackContinuousffectsImpl()
	{
		WaitScaleBlade(false);
	}

	public override void OnAnimationChangeImpl(MapObject in_target, string animationName)
	{
		if (!MonoSingleton<App>.isInstantinated)
		{
			return;
		}
		TryInit();
		if (m_lastTraceObj != null)
		{
			m_lastTraceObj.SetActive(false);
		}
		m_attackAnimationIndex = -1;
		if (m_attackAnimationNameSoundNamePair.ContainsKey(animationName))
		{
			PlaySound(m_attackAnimationNameSoundNamePair[animationName], false);
			m_attackAnimationIndex = Array.IndexOf(PropHolder.AttackAnimationName, animationName);
			m_lastTraceObj = TraceAttackObj[m_attackAnimationIndex];
			m_lastTraceObj.SetActive(true);
		}
		else if (animationName == PropHolder.BladeIbleAnimationName)
		{
			StartSpecialIdleAnimation();
		}
		else
		{
			ResetToDefaults();
		}
	}

	private void TryInit()
	{
		if (!m_isInited)
		{
			m_isInited = true;
			m_bladeL = new BladeAnimationHelper(BladeObjL);
			m_bladeR = new BladeAnimationHelper(BladeObjR);
			for (int i = 0; i < PropHolder.AttackAnimationName.Length; i++)
			{
				// Attack names must be unique, since Dictionary.Add throws on a duplicate key.
				m_attackAnimationNameSoundNamePair.Add(PropHolder.AttackAnimationName[i], PropHolder.AttackAnimationSoundName[i]);
			}
			for (int j = 0; j < PropHolder.AttackAnimationName.Length; j++)
			{
				m_attackStateList.Add(RootAnimation[PropHolder.AttackAnimationName[j]]);
			}
		}
	}

	private void WaitScaleBlade(bool in_isTurnOn)
	{
		TryInit();
		// Only a change of requested state restarts the job. Turning on again within
		// BladeTurnOffScaleDelay after a stop therefore kills the pending turn-off before it
		// shrinks the blades.
		if (m_targetStateIsTurnOn != in_isTurnOn)
		{
			m_targetStateIsTurnOn = in_isTurnOn;
			JobHelper.kill_job(m_bladesAttackWaitScaleJob);
			m_bladesAttackWaitScaleJob = Job.make(WaitScaleBladeJob(in_isTurnOn));
		}
	}

	private IEnumerator WaitScaleBladeJob(bool in_isTurnOn)
	{
		if (!in_isTurnOn)
		{
			// Only turning off waits; turning on starts scaling at once.
			yield return new WaitForSeconds(PropHolder.BladeTurnOffScaleDelay);
		}
		PlaySound((!in_isTurnOn) ? PropHolder.BladeTurnOffSoundName : PropHolder.BladeTurnOnSoundName, false);
		m_bladeL.StartMove(in_isTurnOn, PropHolder.BladeScaleTimeLenght, m_forGUIMode);
		m_bladeR.StartMove(in_isTurnOn, PropHolder.BladeScaleTimeLenght, m_forGUIMode);
		JobHelper.kill_job(m_bladesAttackWaitScaleJob);
		m_bladesAttackWaitScaleJob = null;
	}

	public void StartSpecialIdleAnimation()
	{
		if (m_bladesIdleScaleJob != null)
		{
			JobHelper.kill_job(m_bladesIdleScaleJob);
		}
		m_bladesIdleScaleJob = Job.make(StartSpecialIdleAnimationJob());
	}

	private IEnumerator StartSpecialIdleAnimationJob()
	{
		m_bladeL.ResetToDefaults();
		m_bladeR.ResetToDefaults();
		float currentTime = 0f;
		bool bladeOnL = false;
		bool bladeOnR = false;
		bool bladeOffL = false;
		bool bladeOffR = false;
		float animationTimeLenght = RootAnimation[RootAnimation.clip.name].length;
		// Each blade turns on once time passes its IdleBladeOn value and off once time passes its
		// IdleBladeOff value. The off check sits in the else branch, so a blade never turns on and
		// off in the same frame.
		while (currentTime < animationTimeLenght)
		{
			float dt = ((!m_forGUIMode) ? Time.deltaTime : Time.unscaledDeltaTime);
			currentTime += dt;
			if (!bladeOnL)
			{
				if (currentTime > PropHolder.IdleBladeOnL)
				{
					bladeOnL = true;
					m_bladeL.StartMove(true, PropHolder.BladeScaleTimeLenght, m_forGUIMode);
					if (m_forGUIMode)
					{
						PlaySound(PropHolder.BladeTurnOnSoundName, m_forGUIMode);
					}
				}
			}
			else if (!bladeOffL && currentTime > PropHolder.IdleBladeOffL)
			{
				bladeOffL = true;
				m_bladeL.StartMove(false, PropHolder.BladeScaleTimeLenght, m_forGUIMode);
				if (m_forGUIMode)
				{
					PlaySound(PropHolder.BladeTurnOffSoundName, m_forGUIMode);
				}
			}
			if (!bladeOnR)
			{
				if (currentTime > PropHolder.IdleBladeOnR)
				{
					bladeOnR = true;
					m_bladeR.StartMove(true, PropHolder.BladeScaleTimeLenght, m_forGUIMode);
					if (m_forGUIMode)
					{
						PlaySound(PropHolder.BladeTurnOnSoundName, m_forGUIMode);
					}
				}
			}
			else if (!bladeOffR && currentTime > PropHolder.IdleBladeOffR)
			{
				bladeOffR = true;
				m_bladeR.StartMove(false, PropHolder.BladeScaleTimeLenght, m_forGUIMode);
				if (m_forGUIMode)
				{
					PlaySound(PropHolder.BladeTurnOffSoundName, m_forGUIMode);
				}
			}
			// In GUI mode, time wraps before the loop condition is checked, so the cycle repeats
			// indefinitely: with length 2, a time of 2.05 restarts at 0.05. Outside GUI mode, the
			// loop ends after one pass.
			if (m_forGUIMode && currentTime > animationTimeLenght)
			{
				currentTime -= animationTimeLenght;
				bladeOnL = false;
				bladeOnR = false;
				bladeOffL = false;
				bladeOffR = false;
			}
			yield return null;
		}
	}

	private void PlaySound(string in_soundName, bool in_is2Dsound)
	{
		if (in_is2Dsound)
		{
			MasterAudioHelper.Play2DSound(in_soundName);
		}
		else
		{
			MasterAudioHelper.Play3DSound(in_soundName, base.transform);
		}
	}
}
