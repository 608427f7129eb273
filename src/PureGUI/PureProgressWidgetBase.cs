using System;
using System.Collections;
using UnityEngine;

namespace PureGUI
{
	/// <summary>
	/// Progress indicator with a value from 0 to 1. SetValue shows a value at once; SetValueSmooth
	/// moves the shown value to it over SmoothTime seconds of GUI time. Subclasses draw the shown
	/// value in ShowValue.
	/// </summary>
	[Serializable]
	public class PureProgressWidgetBase : PureWidget
	{
		/// <summary>
		/// Seconds a smooth change takes from its start to its end.
		/// </summary>
		public float SmoothTime = 0.5f;

		[SerializeField]
		private float value = 0f;

		private float smoothFrom;
		private float smoothTarget;
		private float smoothElapsed;
		private bool smoothRunning;

		public void SetValue(float in_value)
		{
			smoothRunning = false;
			value = Mathf.Clamp01(in_value);
			ShowValue(value);
		}

		/// <summary>
		/// Starts from the value shown now; a hidden widget takes the value at once.
		/// </summary>
		public void SetValueSmooth(float in_value)
		{
			smoothFrom = value;
			smoothTarget = Mathf.Clamp01(in_value);
			smoothElapsed = 0f;
			if (!gameObject.activeInHierarchy || SmoothTime <= 0f)
			{
				SetValue(smoothTarget);
				return;
			}
			if (!smoothRunning)
			{
				smoothRunning = true;
				StartCoroutine(SmoothRoutine());
			}
		}

		private IEnumerator SmoothRoutine()
		{
			while (smoothRunning)
			{
				smoothElapsed += PureTimer.DeltaTime;
				float t = Mathf.Clamp01(smoothElapsed / SmoothTime);
				value = Mathf.Lerp(smoothFrom, smoothTarget, t);
				ShowValue(value);
				if (t >= 1f)
				{
					smoothRunning = false;
				}
				yield return null;
			}
		}

		/// <summary>
		/// Draws the shown value; the base draws nothing.
		/// </summary>
		protected virtual void ShowValue(float in_value)
		{
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			if (smoothRunning)
			{
				smoothRunning = false;
				value = smoothTarget;
			}
		}
	}
}
