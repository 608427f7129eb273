using System;
using System.Collections;
using UnityEngine;

namespace PureGUI
{
	/// <summary>
	/// Recognises horizontal one-finger swipes from TouchControl. PureCamera runs UpdateGestures as
	/// a job for as long as it lives and calls Release when it goes.
	/// </summary>
	public class PureGesture
	{
		/// <summary>
		/// A swipe must cross this share of the screen width...
		/// </summary>
		private const float MIN_SWIPE_SCREEN_SHARE = 0.15f;
		/// <summary>
		/// ...within this many real seconds, and move at least twice as far across as up or down.
		/// </summary>
		private const float MAX_SWIPE_TIME = 0.5f;

		public PureSwipeCallback OnSwipe;

		private bool released;

		/// <summary>
		/// Endless loop, one pass per frame: follows a single touch from its start to its release
		/// and raises OnSwipe when the path was a swipe. A second finger cancels the touch.
		/// </summary>
		public IEnumerator UpdateGestures()
		{
			bool tracking = false;
			bool cancelled = false;
			Vector3 beganPosition = Vector3.zero;
			Vector3 lastPosition = Vector3.zero;
			float beganTime = 0f;
			while (!released)
			{
				TouchControl control = MonoSingleton<TouchControl>.get;
				int touchCount = control != null ? control.touchCount : 0;
				if (touchCount == 1 && !cancelled)
				{
					lastPosition = control.firstTouch.Value.position;
					if (!tracking)
					{
						tracking = true;
						beganPosition = lastPosition;
						beganTime = Time.realtimeSinceStartup;
					}
				}
				else if (touchCount > 1)
				{
					cancelled = true;
				}
				else if (touchCount == 0)
				{
					if (tracking && !cancelled)
					{
						TryRaiseSwipe(lastPosition - beganPosition, Time.realtimeSinceStartup - beganTime);
					}
					tracking = false;
					cancelled = false;
				}
				yield return null;
			}
		}

		private void TryRaiseSwipe(Vector3 in_move, float in_time)
		{
			if (in_time > MAX_SWIPE_TIME
				|| Mathf.Abs(in_move.x) < Screen.width * MIN_SWIPE_SCREEN_SHARE
				|| Mathf.Abs(in_move.x) < 2f * Mathf.Abs(in_move.y))
			{
				return;
			}
			if (OnSwipe != null)
			{
				// A finger moving to the left swipes left.
				OnSwipe(in_move.x < 0f ? SwipeType.Left : SwipeType.Right);
			}
		}

		/// <summary>
		/// Ends the UpdateGestures loop and drops the handlers.
		/// </summary>
		public void Release()
		{
			released = true;
			OnSwipe = null;
		}
	}
}
