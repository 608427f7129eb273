/*
 * Shows a factory's status light and drives its gate animation. Setting LightColor activates
 * exactly one of four light objects, and OnEnable falls back to gray only if no color was ever
 * set. The gate methods either play the gate object's Animation from the start or pose the gate at
 * the first frame of its default clip.
 */
using UnityEngine;

public class FactoryController : MonoBehaviour
{
    public GameObject LightGray;
    public GameObject LightGreen;
    public GameObject LightYellow;
    public GameObject LightRed;

    public GameObject GateDummy;

    private bool m_isColorInited = false;

    private ColorsValues m_colorValue = ColorsValues.None;
    public ColorsValues LightColor
    {
        set
        {
            // The flag is set even when the value is unchanged, so an early assignment of None
            // stops the gray fallback and leaves the lights as they were.
            m_isColorInited = true;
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
                    // Gray and None both land here and show the gray light.
                    default:
                        LightGray.SetActive(true);
                        break;
                }
            }
        }
    }

    private void OnEnable()
    {
        //fallback value to gray if no initial light color was set
        if (!m_isColorInited)
        {
            LightColor = ColorsValues.Gray;
        }
    }

	public void PlayOpenGateAnimation()
	{
	    if (GateDummy != null)
	    {
            var animation = GateDummy.animation;

            if (animation != null)
            {
                animation.Rewind();
                animation.Play();
            }
	    }
	}
	
	public void ResetGates() 
	{
	    if (GateDummy != null)
	    {
            var animation = GateDummy.animation;

            if (animation != null)
            {
                ResetAnimationClipByName(animation, animation.clip.name);
            }
		}
	}
	
	private void ResetAnimationClipByName(Animation in_animation, string in_clipName)
	{
		if(in_animation != null)
		{
            AnimationClip clip = in_animation.GetClip(in_clipName);
			if(clip != null)
			{
                // Sampling the clip at time 0 poses the gate in its first frame without starting
                // playback.
                in_animation.gameObject.SampleAnimation(clip, 0.0f);
			}
		}
	}
}
