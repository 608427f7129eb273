/*
 * Full-screen blur overlay form that survives scene loads, sizes its collider, vignette and 3D
 * render widget to the screen, and shows a ship model with a particle environment through the
 * Renderer3D camera layer. OnEnable runs SetupBlurScreen, which saves the render camera's culling
 * mask, view angle and rotation speed and swaps camera depths; OnDisable puts that camera state,
 * the layer depths and the skybox mode back and destroys the environment object. A text hint with
 * a background sized to the text and a return-home button that starts a world request can be shown
 * over it.
 */
using PureGUI;
using UnityEngine;

public class FormBlurScreen : PureGUI.PureForm 
{
    public PureWidget Collider;

	public PureWidget VignettingWidget;

	public int TextSpriteBackgroundOffset = 10;
	public PureFXFLabelWidget TextSprite;

	public PureSprite TextSpriteBackground;

	public PureButton ReturnHomeButton;
	public PureFXFLabelWidget ReturnHomeButtonText;

	public PureRenderer3DSetup PureRenderer3DSetupWidget;

	/// <summary>
	/// Created in SetupUnits from the environment prefab; destroyed and cleared in OnDisable.
	/// </summary>
	private GameObject m_blurScreenHyperionEnvObj;

	[HideInInspector]
	public bool IsScan;
	
    /// <summary>
    /// Renderer3D camera state saved by SetCameraRender3D and put back by ResetCameraRender3D.
    /// </summary>
    private int _savedCullingMask;
    private float _savedAngle;
    private float _savedRotationSpeed;
	
    /// <summary>
    /// Set by SetText so the background width is computed once more in LateUpdate.
    /// </summary>
    private bool _refreshHintBackground;
	
	/// <summary>
	/// Blocks repeated return-home clicks; reset on each enable.
	/// </summary>
	private bool _returnHomeClicked;

    private void Awake()
    {
        // The object outlives scene loads, so OnEnable and OnDisable, not Awake, drive each
        // showing.
        DontDestroyOnLoad(gameObject);
    }

	protected override void OnEnable()
	{
		ReturnHomeButtonText.Text = GlobalConstants.FormPlayingReplayConstants.ReturnHomeButtonText;

		_returnHomeClicked = false;
		
		SetupBlurScreen();
	}
	
	protected override void OnDisable()
	{
		App.EnableCamera();
		
		// Requires the same two conditions under which SetupBlurScreen saved the camera state.
		if (PureCamera.IsInstantiated && PureCamera.IsSnapshotLayerInstantiated)
        {
			PureCamera.SnapshotLayer.EnableAnimationAllowance();
        	ResetCameraRender3D();
		}
		
        PureTransformHelper.UpdateAll();

		// Both layer depths go back to their initial values, undoing the swap in
		// SetCameraRender3D.
		if (PureCamera.IsInstantiated)
		{
			if (PureCamera.IsRenderer3DLayerInstantiated)
			{
				PureCamera.Renderer3DLayer.GetComponent<Camera>().depth = PureCamera.Renderer3DLayer.InitialCameraDepth;
			}

			if (PureCamera.IsOverClipLayerInstantiated)
			{
				PureCamera.OverClipLayer.GetComponent<Camera>().depth = PureCamera.OverClipLayer.InitialCameraDepth;
			}
		}

		if (SceneRenderMgr.Initialized)
		{
			SceneRenderMgr.instance.SetupSkyboxBlurScreenMode(false, 0);
		}

		fxLog.Internal(this, "BLUR SCREEN OnDisable (before destroy)");
		if (m_blurScreenHyperionEnvObj != null)
		{
			Destroy(m_blurScreenHyperionEnvObj);
			m_blurScreenHyperionEnvObj = null;
		}
	}


    private void LateUpdate()
    {
        if (_refreshHintBackground)
        {
            RefreshHintBackground();
            _refreshHintBackground = false;
        }
    }

	public void SetupBlurScreen()
	{ 
		if (PureCamera.IsInstantiated)
		{
			PureCamera funnyCamera = PureCamera.Instance;
			// Screen size scaled by the DPI factor, e.g. 1024 x 768 at factor 1 stays 1024 x 768.
			Vector2 funnyCameraAppropriateSize = new Vector2(funnyCamera.ScreenWidth, funnyCamera.ScreenHeight) * funnyCamera.AspectDPI;

			// Computing form widget sizes
			Collider.Transform.Dimension = funnyCameraAppropriateSize;
			Collider.Transform.UpdateTransform();

			VignettingWidget.Transform.Dimension = funnyCameraAppropriateSize;
			VignettingWidget.Transform.UpdateTransform();

			PureRenderer3DSetupWidget.Transform.Dimension = funnyCameraAppropriateSize;
			PureRenderer3DSetupWidget.Transform.UpdateTransform();

			// A rect centred on the origin, e.g. 1024 x 768 gives x -512, y -384.
			Rect renderArea = new Rect(-funnyCameraAppropriateSize.x * 0.5f, -funnyCameraAppropriateSize.y * 0.5f, funnyCameraAppropriateSize.x, funnyCameraAppropriateSize.y);
			PureRenderer3DSetupWidget.Area = renderArea;

			if (SceneRenderMgr.Initialized)
			{
				// The skybox is switched to blur mode on the blur renderer layer; OnDisable
				// switches it back.
				SceneRenderMgr.instance.SetupSkyboxBlurScreenMode(true, LayerMask.NameToLayer("PureGUI_BlurRenderer3D"));
			}

			if (PureCamera.IsSnapshotLayerInstantiated)
			{
				PureCamera.SnapshotLayer.DisableAnimationAllowance();
				SetCameraRender3D();
				// The model is loaded only while PopupManager reports no warning popup; the
				// variable holds the negated check.
				bool isWarningPopUp = !PopupManager.IsWarningPopupActive();
				if (isWarningPopUp) SetupUnits();
    		}
		}
	}

	private void SetupUnits()
    {
		if (!Config.isInstantinated || !Config.get.ConfigLoaded)
        {
			return;
		}
		if (PureRenderer3DSetupWidget != null)
        {
			// The user's upgrade value under key 90100 selects the model; zero falls back to
			// 90101.
			int modelIndex = ClassSingleton<LibModel>.get.GetFromOurWorldNoDry ("user", "upgrades", 90100.ToString ());
			if(modelIndex == 0)
			{
				modelIndex = 90101;
			}
			
			FormUtility.SetModelToRenderer(PureRenderer3DSetupWidget, null, modelIndex, "1", string.Empty);
			
			if (PureRenderer3DSetupWidget.ObjectToRender != null) 
			{          
				PureRenderer3DSetupWidget.ObjectToRender.name = "BlurShip";
			}

			Transform pivotTransform = PureRenderer3DSetupWidget.GetPivotTransform();
			
			if (pivotTransform != null)
			{
				// Fixed pose of the ship in front of the render camera.
				pivotTransform.localPosition = new Vector3(-0.5f, 1f, 14f);
				pivotTransform.localRotation = Quaternion.Euler(24, 140, 340);
			}
			else
			{
				fxLog.Warn(this, "BLUR SCREEN Pivot transform is null");
			}

			// Skipped when SetModelToRenderer produced no object or one without this component.
			HyperionAnimationController controller = PureRenderer3DSetupWidget.ObjectToRender != null ? PureRenderer3DSetupWidget.ObjectToRender.GetComponent<HyperionAnimationController>() : null;
			if (controller != null) controller.PrepareHyperionForBlurScreenFormAnimation();

			//special  env
			GameObject blurScreenHyperionEnvPrefab = ResourcesManager.FindPrefabForOtherObj("BlurScreenHyperionEnv", "1");
			if (blurScreenHyperionEnvPrefab != null) {
				m_blurScreenHyperionEnvObj = (GameObject)Instantiate (blurScreenHyperionEnvPrefab);

				Transform envPivotTransform = m_blurScreenHyperionEnvObj.transform;
				// Placed at the ship pivot so the particle environment lines up with the model.
				if (pivotTransform != null)
				{
					envPivotTransform.localPosition = pivotTransform.localPosition;
					envPivotTransform.localRotation = pivotTransform.localRotation;
				}

				BlurScreenHyperionEnv env = m_blurScreenHyperionEnvObj.GetComponent<BlurScreenHyperionEnv>();
				env.StartParticle();
			} else {
				fxLog.Warn(this, "BLUR SCREEN BlurScreenHyperionEnv");
			}
		}
    }

    public void SwitchOn3DModel()
    {
		Switch3DModel(true);
    }

    public void Hide3DModel()
    {
		Switch3DModel(false);
    }
    
    private void Switch3DModel(bool on)
    {
		if (PureRenderer3DSetupWidget != null)
		{
			Transform pivotTransform = PureRenderer3DSetupWidget.GetPivotTransform();
			if (pivotTransform != null)
			{
				pivotTransform.gameObject.SetActive(on);
			}

			if (m_blurScreenHyperionEnvObj != null)
			{
				m_blurScreenHyperionEnvObj.SetActive(on);
			}
		}
	}

	public void HideText()
	{
		TextSpriteBackground.Active = false;
	}
	
	public void HideButton()
	{
		ReturnHomeButton.Active = false;
	}

    private void SetCameraRender3D()
    { 
        Camera camera1 = PureCamera.Renderer3DLayer.GetComponent<Camera>(); 
        Camera camera2 = PureCamera.OverClipLayer.GetComponent<Camera>(); 
        
		// The Renderer3D camera is swapped into the OverClip layer's depth and the OverClip camera
		// into the Renderer3D depth.
		camera1.enabled = true;
		
        _savedCullingMask = camera1.cullingMask;
        _savedAngle = PureCamera.Renderer3DLayer.ObjectViewAngle;
        _savedRotationSpeed = PureCamera.Renderer3DLayer.ObjectRotationSpeed;

        camera2.depth = PureCamera.Renderer3DLayer.InitialCameraDepth;
        camera1.depth = PureCamera.OverClipLayer.InitialCameraDepth;

        if (PureRenderer3DSetupWidget != null)
        {        
        	// Only the widget's own layer is drawn, e.g. layer 9 gives mask 512.
        	camera1.cullingMask = 1 << PureRenderer3DSetupWidget.gameObject.layer;
        }
    }

    private void ResetCameraRender3D()
    {
        Camera camera1 = PureCamera.Renderer3DLayer.GetComponent<Camera>();
        
        camera1.enabled = true;
        // Restores the saved state and the initial depth; the OverClip depth is restored
        // separately in OnDisable.
        camera1.cullingMask = _savedCullingMask;

        camera1.depth = PureCamera.Renderer3DLayer.InitialCameraDepth;
        PureCamera.Renderer3DLayer.ObjectViewAngle = _savedAngle;
        PureCamera.Renderer3DLayer.ObjectRotationSpeed = _savedRotationSpeed;
    }

    public void SetText(string text)
    {
    	if (TextSprite != null) 
	    {
			// The background is shown only for non-empty text.
			TextSpriteBackground.Active = !string.IsNullOrEmpty(text);
			TextSprite.Text = text;
			// Sized now and again in the next LateUpdate, after the frame's other updates have
			// run.
			RefreshHintBackground();
			_refreshHintBackground = true;
	    }
    }
    
    private void RefreshHintBackground()
    {
        // Text width plus padding, e.g. 200 + 10 = 210.
        TextSpriteBackground.Transform.Width = (TextSprite.GetTextWidth() + TextSpriteBackgroundOffset);
        TextSpriteBackground.Transform.UpdateTransform();
    }
    
    #region PureMessages
    
    private void ReturnHomeClicked_PureMessage(object sender)
    {
		if (_returnHomeClicked)
		{
			return;
		}

		// Reuses the hint text to show the returning-home message.
		SetText(GlobalConstants.LoadingTextStrings.ReturningHome);
		
		if (SyncQueue.isInstantinated)
		{
			// Pending sync work is stopped before the new world request is sent.
			SyncQueue.get.StopAll(true, false);
		}

		if (App.isInstantinated)
		{
			App.get.SendNeedWorldRequest(true, true);
		}
		
		ReturnHomeButton.Active = false;

		_returnHomeClicked = true;
	}
	
	#endregion
	
	/// <summary>
	/// Turns off only the Renderer3D camera; ResetCameraRender3D in OnDisable turns it back on when
	/// the snapshot layer exists.
	/// </summary>
	public void Disable3DRenderer()
	{
		if (PureCamera.IsInstantiated)
		{
        	Camera camera1 = PureCamera.Renderer3DLayer.GetComponent<Camera>();
			camera1.enabled = false;
		}
	}
}
