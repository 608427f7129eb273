using System;
using System.Collections;
using UnityEngine;

namespace PureGUI
{
	/// <summary>
	/// The GUI clock: real time, so GUI motion goes on at the same pace whatever Time.timeScale the
	/// game runs at. PureCamera ticks it every frame; without a PureCamera it ticks itself on the
	/// first read of a frame.
	/// </summary>
	public class PureTimer
	{
		/// <summary>
		/// One frame never counts for more than this, as with Unity's maximum delta time, so a stall
		/// does not make motions jump.
		/// </summary>
		private const float MAX_DELTA_TIME = 1f / 3f;
		/// <summary>
		/// Share of the new frame time taken into SmoothDeltaTime each frame.
		/// </summary>
		private const float SMOOTH_FACTOR = 0.2f;

		private static float s_deltaTime;
		private static float s_smoothDeltaTime;
		private static float s_lastTime = -1f;
		private static int s_lastFrame = -1;

		/// <summary>
		/// Real seconds since the previous GUI frame.
		/// </summary>
		public static float DeltaTime
		{
			get
			{
				Tick();
				return s_deltaTime;
			}
		}

		public static float SmoothDeltaTime
		{
			get
			{
				Tick();
				return s_smoothDeltaTime;
			}
		}

		/// <summary>
		/// Waits the given number of real seconds (use with StartCoroutine).
		/// </summary>
		public static IEnumerator Wait(float seconds)
		{
			float end = Time.realtimeSinceStartup + seconds;
			while (Time.realtimeSinceStartup < end)
			{
				yield return null;
			}
		}

		/// <summary>
		/// Restarts the clock so the time while the camera was off does not count.
		/// </summary>
		public void TickStart()
		{
			s_lastTime = Time.realtimeSinceStartup;
			s_lastFrame = Time.frameCount;
			s_deltaTime = 0f;
		}

		public void TickUpdate()
		{
			Tick();
		}

		/// <summary>
		/// Counts one frame at most once, whoever asks first.
		/// </summary>
		private static void Tick()
		{
			int frame = Time.frameCount;
			if (frame == s_lastFrame)
			{
				return;
			}
			float now = Time.realtimeSinceStartup;
			s_deltaTime = s_lastTime < 0f ? 0f : Mathf.Min(now - s_lastTime, MAX_DELTA_TIME);
			s_smoothDeltaTime = s_smoothDeltaTime == 0f ? s_deltaTime : Mathf.Lerp(s_smoothDeltaTime, s_deltaTime, SMOOTH_FACTOR);
			s_lastTime = now;
			s_lastFrame = frame;
		}
	}
}
