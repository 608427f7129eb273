/*
 * Holds shared settings for the destruction animation: three curves, the animation length, the
 * shadow turn-off time and the shader property IDs. TryInit runs once, replaces any null curve
 * with a constant-1 curve and resolves the IDs, which read -1 until then.
 */
using UnityEngine;

public class DestroyAnimationScriptPropHolder : MonoBehaviour
{
	public AnimationCurve m_grangeValueCurve;
	public AnimationCurve m_ashValueCurve;
	public AnimationCurve m_opacityValueCurve;
	public float m_animationTimeLenght = 6.0f;
	public float ShadowTurnOffTime = 5.0f;
	private bool m_isInited;
	
	private int m_opacityID = -1;
	private int m_grangeID = -1;
	private int m_ashID = -1;
	
	public void TryInit()
	{
		if(m_isInited)
		{
			return;
		}
		m_isInited = true;
		
		if(m_grangeValueCurve == null)
		{
			m_grangeValueCurve = new AnimationCurve();
			m_grangeValueCurve.AddKey(0.0f, 1.0f);
		}
		if(m_ashValueCurve == null)
		{
			m_ashValueCurve = new AnimationCurve();
			m_ashValueCurve.AddKey(0.0f, 1.0f);
		}
		if(m_opacityValueCurve == null)
		{
			m_opacityValueCurve = new AnimationCurve();
			m_opacityValueCurve.AddKey(0.0f, 1.0f);
		}
		
		// DestroyAnimationScript calls TryInit before reading these IDs, so they are resolved
		// before its first Update.
		m_grangeID = Shader.PropertyToID("_GrangeLevel");
		m_ashID = Shader.PropertyToID ("_AshLevel");
		m_opacityID = Shader.PropertyToID ("_TintColor");
	}
	
	public int GrangeShaderPropID
	{
		get {return m_grangeID;}
	}
	public int AshShaderPropID
	{
		get {return m_ashID;}
	}
	public int OpacityShaderPropID
	{
		get {return m_opacityID;}
	}
}
