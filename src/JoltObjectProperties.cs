/*
 * Each time the object is enabled, sends one camera shake with the set duration and strength,
 * taken from the object's position on the next frame.
 */
using UnityEngine;

public class JoltObjectProperties : MonoBehaviour
{
	public float effectTime = 1f;

	public float amplitude = 1f;

	private bool m_needSendJolt;

	private void OnEnable()
	{
		m_needSendJolt = true;
	}

	private void Update()
	{
		if (m_needSendJolt)
		{
			// Clearing the flag after the send limits each enable to a single shake.
			MonoSingleton<GameCamera>.get.viewControl.AddNewJolt(effectTime, amplitude, base.transform.position);
			m_needSendJolt = false;
		}
	}
}
