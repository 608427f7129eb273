using System;
using UnityEngine;

namespace PureGUI
{
	/// <summary>
	/// Put beside a looping Unity Animation so that it plays on the GUI clock (PureTimer) rather
	/// than on game time: each frame its clip's speed cancels the game's time scale.
	/// </summary>
	[Serializable]
	[AddComponentMenu("PureGUI/Animation Timer")]
	public class PureAnimationTimer : PureComponent
	{
		void Update()
		{
			Animation anim = animation;
			if (anim == null || anim.clip == null)
			{
				return;
			}
			// Unity moves the state by deltaTime * timeScale * speed each frame; this speed makes
			// that step equal to the real time step. A stopped game (time scale 0) stops it too.
			anim[anim.clip.name].speed = Time.timeScale > 0f ? 1f / Time.timeScale : 1f;
		}
	}
}
