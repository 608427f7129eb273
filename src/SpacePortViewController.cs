/*
 * Shows one of four light objects chosen through the LightColor setter. Enabling shows gray if no
 * colour has been set yet.
 */
using UnityEngine;

public class SpacePortViewController : MonoBehaviour 
{
	public GameObject LightGray;
	public GameObject LightGreen;
	public GameObject LightYellow;
	public GameObject LightRed;
	
	private bool 			m_isColorInited;
	/// <summary>
	/// Starts as None, so the first assignment, even Gray, differs and takes effect.
	/// </summary>
	private ColorsValues 	m_colorValue = ColorsValues.None;
	
	private void OnEnable()
	{
		if (!m_isColorInited)
		{
			LightColor = ColorsValues.Gray;
		}
	}
	
	public ColorsValues LightColor
	{
		set
		{
			m_isColorInited = true;
			// Setting the same colour again does nothing.
			if (m_colorValue != value)
			{
				m_colorValue = value;
				LightGray.SetActive(false);
				LightGreen.SetActive(false);
				LightYellow.SetActive(false);
				LightRed.SetActive(false);
				switch (m_colorValue)
				{
				case ColorsValues.Green:
					LightGreen.SetActive(true);
					break;
				case ColorsValues.Yellow:
					LightYellow.SetActive(true);
					break;
				case ColorsValues.Red:
					LightRed.SetActive(true);
					break;
				// Gray, None and any other value show the gray light.
				default:
					LightGray.SetActive(true);
					break;
				}
			}
		}
	}
}
