/*
 * Spins either the idle or the work cap light around its local up axis. SetWorkState chooses which
 * light is shown, which transform turns, and the speed (50 or 1200 degrees per second). Update
 * does nothing until the first SetWorkState call.
 */
using UnityEngine;

public class UnitsLabViewController : MonoBehaviour 
{ 
	const float IDLE_ROTATION_SPEED = 50.0f;	
	const float WORK_ROTATION_SPEED = 1200.0f;	
	
	public GameObject IdleCapLightObj = null;
	public GameObject WorkCapLightObj = null;

	Transform m_currentRotationTransform = null;
	float	  m_correntRotationSpeed	 = 0.0f;
	/// <summary>
	/// The angle carries over between states, so the newly shown light starts at the angle the
	/// previous one had reached.
	/// </summary>
	float	  m_correntRotationValue	 = 0.0f;
	
	bool	  m_transformInit			 = false;

	void Update()
	{
		if( m_transformInit == false )
			return;

		float deltaTime = Time.deltaTime;
		m_correntRotationValue += m_correntRotationSpeed * deltaTime;
		
		// Wraps the angle. For example, 355 + 12 = 367 becomes 7.
		if( m_correntRotationValue > 360.0f ) 
			m_correntRotationValue %= 360.0f;
		
		m_currentRotationTransform.localRotation = Quaternion.AngleAxis( m_correntRotationValue, Vector3.up );
	}

	public void SetWorkState( bool in_isWork )
	{
		// If either light is missing, nothing changes and Update keeps waiting for initialization.
		if( IdleCapLightObj == null || WorkCapLightObj == null ) return;
		
		IdleCapLightObj.SetActive( !in_isWork );
		WorkCapLightObj.SetActive( in_isWork );
		
		m_correntRotationSpeed = in_isWork ? WORK_ROTATION_SPEED : IDLE_ROTATION_SPEED;
		m_currentRotationTransform = in_isWork ? WorkCapLightObj.transform : IdleCapLightObj.transform;
		m_transformInit = true;
	}
}
