using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PureGUI
{
	/// <summary>
	/// Camera layer that shows a captured (and maybe blurred) picture of the game screen as the
	/// backdrop of panels that open over it. Every CaptureScreen is matched by a ClearScreenShot;
	/// the backdrop stays while any capture is left (Counter), and it opens and closes with a short
	/// animation when animations are allowed.
	/// </summary>
	/// <remarks>
	/// Drawing the picture (render to texture, blur, the curve of the animation) is the camera's
	/// part; the counting, the texture's life, the animation timing and the callbacks are here.
	/// </remarks>
	[RequireComponent(typeof(Camera))]
	[ExecuteInEditMode]
	[AddComponentMenu("")]
	[Serializable]
	public class PureCamera_Snapshot : MonoSingleton<PureCamera_Snapshot>
	{
		/// <summary>
		/// Seconds of GUI time the open and the close animation take.
		/// </summary>
		private const float ANIMATION_TIME = 0.3f;

		/// <summary>
		/// Breadcrumbs for crash reports (App connects it to the crash reporter).
		/// </summary>
		public static Action<string> SendMintBreadcrumbMessage;

		/// <summary>
		/// True while an open or close animation of the backdrop runs.
		/// </summary>
		public static bool IsAnimating { get; private set; }

		/// <summary>
		/// Raised with the capture as sender once an open animation has finished.
		/// </summary>
		public PureCallback CreateAnimationComplete;
		/// <summary>
		/// Raised just before the screen is rendered into the texture.
		/// </summary>
		public PureCallback StartRenderTextureCallback;
		/// <summary>
		/// True on every capture, false when the last capture is cleared.
		/// </summary>
		public PureInBoolCallback OnScreenshotCaptureOrClearCallback;
		/// <summary>
		/// True when an open animation starts, false when a close animation ends.
		/// </summary>
		public PureInBoolCallback OnScreenshotStartOpenEndCloseAnimationCallback;

		[SerializeField]
		private bool alowScreenshot = true;
		[SerializeField]
		private bool alowBlurScreenshot = true;
		[SerializeField]
		private ScreenshotMethod screenshotMethod = ScreenshotMethod.RenderTexture;
		[SerializeField]
		private float gameScreenQuality = 1f;
		[SerializeField]
		private MotionCurveMethod useMotionCurve = MotionCurveMethod.Normal;

		private int counter;
		private bool animationAllowed = true;
		private RenderTexture renderTexture;
		private Camera gameCamera;
		private Camera[] additionalCameras;
		private List<PureForm> openedForms = new List<PureForm>();

		public static void OnSendMintBreadcrumbMessage(string message)
		{
			if (SendMintBreadcrumbMessage != null)
			{
				SendMintBreadcrumbMessage(message);
			}
		}

		public bool AlowScreenshot
		{
			get { return alowScreenshot; }
			set { alowScreenshot = value; }
		}

		public bool AlowBlurScreenshot
		{
			get { return alowBlurScreenshot; }
			set { alowBlurScreenshot = value; }
		}

		public ScreenshotMethod ScreenshotMethod
		{
			get { return screenshotMethod; }
			set { screenshotMethod = value; }
		}

		/// <summary>
		/// Size of the texture as a share of the screen size.
		/// </summary>
		public float GameScreenQuality
		{
			get { return gameScreenQuality; }
			set { gameScreenQuality = value; }
		}

		public MotionCurveMethod UseMotionCurve
		{
			get { return useMotionCurve; }
			set { useMotionCurve = value; }
		}

		/// <summary>
		/// Captures not cleared yet.
		/// </summary>
		public int Counter
		{
			get { return counter; }
		}

		/// <summary>
		/// Takes a picture of the screen as the backdrop and shows it, opening with the animation
		/// when in_animated is set and animations are allowed.
		/// </summary>
		public void CaptureScreen(bool in_animated)
		{
			++counter;
			PrepareRenderTexture();
			if (StartRenderTextureCallback != null)
			{
				StartRenderTextureCallback(this);
			}
			camera.enabled = true;
			if (OnScreenshotCaptureOrClearCallback != null)
			{
				OnScreenshotCaptureOrClearCallback(true);
			}
			StopAllCoroutines();
			if (in_animated && animationAllowed && gameObject.activeInHierarchy)
			{
				StartCoroutine(AnimationRoutine(true));
			}
			else
			{
				IsAnimating = false;
				if (CreateAnimationComplete != null)
				{
					CreateAnimationComplete(this);
				}
			}
		}

		/// <summary>
		/// Drops one capture; the last one hides the backdrop (after the close animation when
		/// in_animated is set and animations are allowed) and frees the texture.
		/// </summary>
		public void ClearScreenShot(bool in_animated)
		{
			if (counter == 0)
			{
				return;
			}
			--counter;
			if (counter > 0)
			{
				return;
			}
			StopAllCoroutines();
			if (in_animated && animationAllowed && gameObject.activeInHierarchy)
			{
				StartCoroutine(AnimationRoutine(false));
			}
			else
			{
				IsAnimating = false;
				HideSnapshot();
			}
		}

		public bool ScreenshotIsActive()
		{
			return counter > 0;
		}

		public RenderTexture GetRenderTexture()
		{
			return renderTexture;
		}

		/// <summary>
		/// Makes the texture again after the device lost it; the picture in it is the camera's to
		/// draw again.
		/// </summary>
		public void TryRestoreSnapshotTextureAfterLostDevice()
		{
			if (renderTexture != null && !renderTexture.IsCreated())
			{
				renderTexture.Create();
			}
		}

		/// <summary>
		/// Gets the texture ready before a screen that will capture later (the loading form) is
		/// shown, so the capture does not have to make it then.
		/// </summary>
		public void PrepareScreenForDifferedScreen()
		{
			PrepareRenderTexture();
		}

		public void NotifySnapshotOnOpenedForm(PureForm in_form)
		{
			if (in_form != null && !openedForms.Contains(in_form))
			{
				openedForms.Add(in_form);
			}
		}

		public void NotifySnapshotOnCloseForm(PureForm in_form)
		{
			openedForms.Remove(in_form);
		}

		/// <summary>
		/// All forms were hidden at once: every capture is dropped and the backdrop hidden without
		/// animation.
		/// </summary>
		public void ClearAllFormsForRestoringSnapshot()
		{
			openedForms.Clear();
			StopAllCoroutines();
			IsAnimating = false;
			if (counter > 0)
			{
				counter = 0;
				HideSnapshot();
			}
		}

		public void EnableAnimationAllowance()
		{
			animationAllowed = true;
		}

		public void DisableAnimationAllowance()
		{
			animationAllowed = false;
		}

		/// <summary>
		/// The game cameras whose picture is captured: the main one and the extra ones drawn over
		/// it.
		/// </summary>
		public void SetupAdditionalCameras(Camera in_main, Camera[] in_additional)
		{
			gameCamera = in_main;
			additionalCameras = in_additional;
		}

		private IEnumerator AnimationRoutine(bool in_open)
		{
			IsAnimating = true;
			if (in_open && OnScreenshotStartOpenEndCloseAnimationCallback != null)
			{
				OnScreenshotStartOpenEndCloseAnimationCallback(true);
			}
			float time = 0f;
			while (time < ANIMATION_TIME)
			{
				yield return null;
				time += PureTimer.DeltaTime;
			}
			IsAnimating = false;
			if (in_open)
			{
				if (CreateAnimationComplete != null)
				{
					CreateAnimationComplete(this);
				}
			}
			else
			{
				HideSnapshot();
				if (OnScreenshotStartOpenEndCloseAnimationCallback != null)
				{
					OnScreenshotStartOpenEndCloseAnimationCallback(false);
				}
			}
		}

		/// <summary>
		/// Makes the texture at GameScreenQuality of the screen size, or keeps the one there is.
		/// </summary>
		private void PrepareRenderTexture()
		{
			if (renderTexture != null)
			{
				return;
			}
			int width = Mathf.Max(1, (int)(Screen.width * gameScreenQuality));
			int height = Mathf.Max(1, (int)(Screen.height * gameScreenQuality));
			renderTexture = new RenderTexture(width, height, 24, RenderTextureFormat.ARGB32);
			renderTexture.Create();
		}

		private void HideSnapshot()
		{
			camera.enabled = false;
			if (renderTexture != null)
			{
				renderTexture.Release();
				renderTexture = null;
			}
			if (OnScreenshotCaptureOrClearCallback != null)
			{
				OnScreenshotCaptureOrClearCallback(false);
			}
		}

		void Start()
		{
			camera.enabled = counter > 0;
		}
	}
}
