using System;
using System.Collections;
using UnityEngine;

namespace PureGUI
{
	/// <summary>
	/// Horizontal slider: Value goes from 0 (thumb at the left edge) to 1 (right edge). Pressing
	/// the slider or its thumb and moving the pointer drags the value.
	/// </summary>
	[Serializable]
	[AddComponentMenu("PureGUI/Slider")]
	public class PureSlider : PureWidget
	{
		public PureCallback OnValueChanged;

		/// <summary>
		/// The handle; its X follows the value from -Width/2 to Width/2.
		/// </summary>
		public PureWidget Thumb;

		[SerializeField]
		private float value = 0f;

		private bool dragged;
		private float dragStartPointerX;
		private float dragStartValue;

		/// <summary>
		/// Clamped to 0..1; a change moves the thumb and raises OnValueChanged.
		/// </summary>
		public float Value
		{
			get
			{
				return value;
			}
			set
			{
				float clamped = Mathf.Clamp01(value);
				bool changed = this.value != clamped;
				this.value = clamped;
				UpdateThumb();
				if (changed && OnValueChanged != null)
				{
					OnValueChanged(this);
				}
			}
		}

		private void UpdateThumb()
		{
			if (Thumb == null)
			{
				return;
			}
			Thumb.Transform.X = (value - 0.5f) * Transform.Width;
			Thumb.Transform.UpdateTransform();
		}

		/// <summary>
		/// A press on the slider or anything in it (the thumb) starts a drag.
		/// </summary>
		void OnChildActived_PureMessageInternal(object sender)
		{
			dragStartPointerX = MonoSingleton<TouchControl>.get.mousePosition.x;
			dragStartValue = value;
			if (!dragged)
			{
				dragged = true;
				StartCoroutine(DragRoutine());
			}
		}

		void OnChildReleased_PureMessageInternal(object sender)
		{
			dragged = false;
		}

		void OnChildClicked_PureMessageInternal(object sender)
		{
			dragged = false;
		}

		/// <summary>
		/// The pointer's move in pixels is turned into interface units (AspectDPI) and then into a
		/// share of the slider's width.
		/// </summary>
		private IEnumerator DragRoutine()
		{
			while (dragged)
			{
				float width = Transform.Width;
				if (width > 0f)
				{
					float aspect = PureCamera.IsInstantiated ? PureCamera.Instance.AspectDPI : 1f;
					float move = (MonoSingleton<TouchControl>.get.mousePosition.x - dragStartPointerX) * aspect;
					Value = dragStartValue + move / width;
				}
				yield return null;
			}
		}

		protected override void Start()
		{
			base.Start();
			UpdateThumb();
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			dragged = false;
		}
	}
}
