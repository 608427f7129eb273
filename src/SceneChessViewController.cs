/*
 * Switches the "_ChessSampleBright" float on this object's material between the value it had at
 * startup and zero. The switch is either instant or a fade that a Job coroutine drives along one
 * of two curves. A four-state machine guards the switch: ShowChess acts only from DISABLE and
 * HideChess only from ENABLE, and each call first kills any running fade and snaps it to its end
 * state. The first Show or Hide call sets things up lazily, and if either curve or the material is
 * missing, both calls do nothing.
 */
using UnityEngine;
using System.Collections;

public class SceneChessViewController : MonoBehaviour 
{
	/// <summary>
	/// FADE_IN and FADE_OUT are transient: the end of AnimationRoutine, or StopJobIfExistAndRun,
	/// always turns them into ENABLE or DISABLE.
	/// </summary>
	private enum ChessViewState_ENUM
	{
		DISABLE,
		FADE_IN,
		ENABLE,
		FADE_OUT
	}

	/// <summary>
	/// The last key's time of each curve sets the fade length, and the curve's value scales the
	/// start brightness. Both curves must be assigned, or InitStartValues marks the resources as
	/// missing.
	/// </summary>
	public AnimationCurve 		ChessSampleBrightFadeInCurve;
	public AnimationCurve 		ChessSampleBrightFadeOutCurve;

	private Job 				m_animationJob;
	private Material 			m_chessMat;
	/// <summary>
	/// Brightness read from the material at setup. It is the ENABLE value and the factor that
	/// multiplies the curve output.
	/// </summary>
	private float 				m_startBrightValue;
	private int 				m_brightShaderPropID;
	private bool 				m_allResExist;
	private bool 				m_isInited;
	private bool 				m_featureAvalible;
	
	/// <summary>
	/// Starts as ENABLE to match the material's own brightness before any call, so the first
	/// HideChess has an effect.
	/// </summary>
	private ChessViewState_ENUM m_currentState = ChessViewState_ENUM.ENABLE;
	
	public bool FeatureAvalible
	{
		get{return m_featureAvalible;}
		// The setter always switches instantly: true hides the chess and false shows it.
		set{
				m_featureAvalible = value;
				if(m_featureAvalible)
				{
					HideChess(false);
				}
				else
				{
					ShowChess(false);
				}
		}
	}
	
	public void ShowChess(bool in_smooth = true)
	{
		if(m_isInited == false)
		{
			InitStartValues();
		}
		if(m_allResExist == false)
		{
			return;
		}
		
		// Any fade must finish before the state test, so the test only sees ENABLE or DISABLE.
		// Example: ShowChess during FADE_OUT kills the fade, sets brightness to 0 and state to
		// DISABLE, then starts a fade-in.
		StopJobIfExistAndRun();
		if(m_currentState == ChessViewState_ENUM.DISABLE)
		{
			if(in_smooth)
			{
				m_currentState = ChessViewState_ENUM.FADE_IN;
				// The state is set before the Job is created because AnimationRoutine picks its
				// curve from m_currentState.
				m_animationJob = new Job(AnimationRoutine());
			}
			else
			{
				m_currentState = ChessViewState_ENUM.ENABLE;
				SetBrightValue(m_startBrightValue);
			}
		}
	}
	
	public void HideChess(bool in_smooth = true)
	{
		if(m_isInited == false)
		{
			InitStartValues();
		}
		if(m_allResExist == false)
		{
			return;
		}
		
		StopJobIfExistAndRun();
		if(m_currentState == ChessViewState_ENUM.ENABLE)
		{
			if(in_smooth)
			{
				m_currentState = ChessViewState_ENUM.FADE_OUT;
				m_animationJob = new Job(AnimationRoutine());
			}
			else
			{
				m_currentState = ChessViewState_ENUM.DISABLE;
				SetBrightValue(0);
			}
		}
	}
	
	/// <summary>
	/// Relies on m_chessMat, which InitStartValues sets.
	/// </summary>
	public void SetBrightValue(float in_value)
	{
		m_chessMat.SetFloat(m_brightShaderPropID, in_value);
	}
	
	private void InitStartValues()
	{
		// The flag is set first, so a failed setup is never retried. m_allResExist then stays
		// false and blocks ShowChess and HideChess.
		m_isInited = true;
		m_allResExist = true;
		if(ChessSampleBrightFadeInCurve != null && ChessSampleBrightFadeOutCurve != null)
		{
			m_brightShaderPropID = Shader.PropertyToID("_ChessSampleBright");
			
			// Renderer.material gives this renderer its own material instance, so the brightness
			// changes don't touch the shared asset.
			m_chessMat = GetComponent<MeshRenderer>().material;
			if(m_chessMat != null)
			{
				m_startBrightValue = m_chessMat.GetFloat(m_brightShaderPropID);
			}
			else
			{
				fxLog.Error(this, "!!! Material for scene chess object not exist");
				m_allResExist = false;
			}
		}
		else
		{
			m_allResExist = false;
		}
	}
	
	private void OnEnable()
	{
		// Each enable starts the chess hidden at brightness 0, provided the resources exist.
		HideChess(false);
	}
	
	private void OnDisable()
	{
		// Snaps a fade that is still running to its end value, because the coroutine will not
		// continue.
		StopJobIfExistAndRun();
	}
	
	private void StopJobIfExistAndRun()
	{
		if(m_animationJob != null && m_animationJob.running)
		{
			m_animationJob.kill();
		}
		switch (m_currentState)
		{
		case ChessViewState_ENUM.FADE_IN:
			m_currentState = ChessViewState_ENUM.ENABLE;
			SetBrightValue(m_startBrightValue);
			break;
		case ChessViewState_ENUM.FADE_OUT:
			m_currentState = ChessViewState_ENUM.DISABLE;
			SetBrightValue(0);
			break;
		}
	}
	
	/// <summary>
	/// Runs for the last key's time of the chosen curve, stepping by Time.smoothDeltaTime each
	/// frame. Brightness is start × curve(t): with a start of 2 and a curve value of 0.5 it sets 1.
	/// At the end it snaps to the exact end state.
	/// </summary>
	private IEnumerator AnimationRoutine()
	{
		AnimationCurve actualCurve = null;
		
		switch (m_currentState)
		{
		case ChessViewState_ENUM.FADE_IN:
			actualCurve = ChessSampleBrightFadeInCurve;
			break;
		case ChessViewState_ENUM.FADE_OUT:
			actualCurve = ChessSampleBrightFadeOutCurve;
			break;
		}
		
		float jobTime = 0;
		// Example: if the last key sits at 0.6, the loop runs for about 0.6 seconds of smoothed
		// frame time.
		float jobTimeLeft = actualCurve[actualCurve.length - 1].time;
		
		while (jobTimeLeft > 0)
		{
			jobTimeLeft -= Time.smoothDeltaTime;
			jobTime += Time.smoothDeltaTime;
			
			float brightValue = m_startBrightValue * actualCurve.Evaluate(jobTime);
			SetBrightValue(brightValue);
			yield return null;
		}
		
		switch (m_currentState)
		{
		case ChessViewState_ENUM.FADE_IN:
			m_currentState = ChessViewState_ENUM.ENABLE;
			SetBrightValue(m_startBrightValue);
			break;
		case ChessViewState_ENUM.FADE_OUT:
			m_currentState = ChessViewState_ENUM.DISABLE;
			SetBrightValue(0);
			break;
		}
		
		yield return null;
	}
}
