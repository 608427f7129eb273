using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace PureGUI
{
	///////////////////////////////////////////
	// Класс для  основной камеры слоя интерфейса
	///////////////////////////////////////////
	/// <summary>
	/// Класс для  основной камеры слоя интерфейса
	/// </summary>
	[RequireComponent(typeof(Camera))]
	[ExecuteInEditMode]
	[AddComponentMenu("")]
	[Serializable]
	public class PureCamera : MonoSingleton<PureCamera>
	{
		/// <summary>
		/// Names of the methods reached through SendMessage; a receiving widget must declare a
		/// method with exactly this spelling, so renaming one here silently stops its messages.
		/// </summary>
		public const string OnClickedMethod = "OnClickedGUI_Reciever";
		public const string OnActiveMethod = "OnActiveGUI_Reciever";
		public const string OnDeactiveMethod = "OnDeactiveGUI_Reciever";
		public const string OnHoverMethod = "OnHoverGUI_Reciever";
		public const string OnOutMethod = "OnOutGUI_Reciever";
		public const string OnMouseWheel = "OnMouseWheel_Reciever";
		/// <summary>
		/// Declared but not read by any code in this class, so changing it has no effect here.
		/// </summary>
		public float MinTimeBetweenClicks = 0.2f; // -1.0f to make it always click. Если два клика произашли слишком быстро, второй считается невалидным
		private const float TARGET_ASPECT_RATIO = 1.5f; // Отношение сторон, при котором размер канваса будет соответствовать размеру экрана,
		/// <summary>
		/// Canvas height in interface units at TARGET_ASPECT_RATIO; UpdateDPI scales screenDPI by
		/// the screen height divided by this value, and zero disables that scaling.
		/// </summary>
		public int TargetScreenHeight = 640;  // Высота канваса, при отношении сторон TARGET_ASPECT_RATIO, и DPI=300
		// заданному в поле TargetScreenHeight
		
		public PureSprite DebugInfoTrigger;
		
		public OrthoSizeChangeCallback OnOrthoSizeChangeCallback;
		
		public PureCallback OnScreenDimensionChangeCallback;
		       
		private PureHighlightMgr m_highlightMgr;
		
		int guiLayerMask; // mask of ClickLayers for optimization
		
		PureWidget currentWidget; 		// Current pressed widget (null if released)
		
		PureWidget activedWidget;		// Actived pressed widget (null if released)
		
		bool guiOneClick;				// click once on actived widget
		
		bool guiOneClickLock;			// lock false, because the click is happening
		
		bool skipClick;
		
		Vector3 guiLastPosition;		// GUI position at the time pressed
		
		bool guiHaveRay; 				// Ray was poked at least once since touch started
		
		bool guiHaveRayLock; 			// Ray was poked in current frame
		
		public List< LayerMask > ClickLayers;
		
		private Job _updateGestures;
		
		private Job _overGuiRoutingJob;

		private bool m_GuiIsLock=false;
		
		public bool GuiIsLock
		{
			get
			{
				return m_GuiIsLock;
			}
			set
			{
				m_GuiIsLock = value;
			}
		}
		
		
		float ortographicCoefficient = 1.0f;

		private PureCamera_BubbleRotator m_PureCamera_BubbleRotator =new PureCamera_BubbleRotator();
		public PureCamera_BubbleRotator GetRotator()
		{
			return m_PureCamera_BubbleRotator;
		}

		private PureTimer m_PureCamera_PureTimer = new PureTimer();

		public PureTimer GetPureTimer()
		{
			return m_PureCamera_PureTimer;
		}
		
		public bool m_neenRestoreScreenshot = false;
		 
		public bool m_isRestoreScreenshotNow = false;
		
		
		
		public PureWidget ActivedWidget
		{
			get { return activedWidget; }
		}	

		private bool _lastFrameClickedRaised = false;

		private PureWidget _currentWidgetForHover;

		protected void OnEnable()
		{
			m_PureCamera_PureTimer.TickStart();
		}
		
		
		protected void Start()
		{
			if(Application.isPlaying)
			{
				// initialization if called on object activation
				Gesture = new PureGesture();
				RestartRoutings();
			}
			if(ClickLayers!=null)			// compute mask of ClickLayers
			{
				foreach(var i in ClickLayers)
				{
					// Each listed LayerMask already holds layer bits, so its value is combined into
					// the mask as is.
					guiLayerMask |=i.value;
				}
			}
			OrtographicCoefficient = 1.0f;
			Init();
		}
		
		private void RestartRoutings()
		{
			if(Gesture == null)
			{
				Gesture = new PureGesture();
			}
			ReleaseUpdateGesturesJob();
			// Jobs are released before being recreated, so calling RestartRoutings again never
			// leaves two gesture or hover-timeout loops running.
			_updateGestures = new Job(Gesture.UpdateGestures(), true);
			ReleaseOverGuiRoutingJob();
			_overGuiRoutingJob = new Job(OverGUIRoutine(),true);
		}
		
		private void ReleaseUpdateGesturesJob()
		{
			if(_updateGestures != null && _updateGestures.running)
			{
				_updateGestures.kill();
			}
			_updateGestures = null;
		}
		
		private void ReleaseOverGuiRoutingJob()
		{
			if(_overGuiRoutingJob != null && _overGuiRoutingJob.running)
			{
				_overGuiRoutingJob.kill();
			}
			_overGuiRoutingJob = null;
		}
		
		protected void OnDestroy()
		{
			if(Gesture!=null)
			{
				Gesture.Release();
				Gesture=null;
			}
			ReleaseOverGuiRoutingJob();
			ReleaseUpdateGesturesJob();
		}
		
		protected void Reset()
		{
			Init();
		}
		
		/// <summary>
		/// Initializing internal variables with a proper values.
		/// </summary>
		private void Init()            							// Predefined setup of GUI Camera
		{
			// The camera outlives scene loads; Init also runs from Reset in the editor.
			DontDestroyOnLoad(gameObject);
			ResetPosition();
			
			// Setting -1 forces the next Update to see a size change and run UpdateDPI and the
			// dimension callbacks.
			screenWidth = -1;
			screenHeight = -1;
			m_fullScreen = Screen.fullScreen;
			
			if(gameObject.layer==LayerMask.NameToLayer("Default")) gameObject.layer=LayerMask.NameToLayer("PureGUI");   	// if layer=Default change to UI
			
			camera.orthographic = true; // switching to Orthographic projection
			camera.LayerCullingShow("PureGUI");
			camera.LayerCullingShow("MainBubbles");
			
			UpdateOrthographic();
		}
		
		public void ResetPosition()
		{	
			transform.position = Vector3.zero;
		}
		
		public int InterfaceDPI
		{
			get
			{
				return interfaceDPI;
			}
			set
			{
				// Values below 1 are raised to 1, so aspectDPI in UpdateOrthographic never divides
				// by zero.
				if( interfaceDPI != value )
				{
					interfaceDPI = value;
					if(interfaceDPI<1)
					{
						interfaceDPI = 1;
					}
				}
			}
		}
		
		public int ScreenDPI
		{
			get
			{
				return screenDPI;
			}
			set
			{
				if( screenDPI != value )
				{
					screenDPI = value;
					if(screenDPI<1)
					{
						screenDPI = 1;
					}
				}
			}
		}
		
		[SerializeField]
		private int interfaceDPI = 300;
		
		[SerializeField]
		private int screenDPI = 300;
		
		[SerializeField]
		private float screenWidth = -1;
		
		public float ScreenWidth
		{
			get
			{
				return screenWidth;
			}
		}
		
		[SerializeField]
		private float screenHeight = -1;
		
		public float ScreenHeight
		{
			get
			{
				return screenHeight;
			}
		}
		
		bool m_fullScreen = false;		
		
		float cachedOverGUITime = -1;		
		float _isOverGUICheckIntervalInSec = 0.2f;
		
		bool cachedIsOverGUI = false;
		
		public float OrtographicCoefficient
		{
			get
			{
				return ortographicCoefficient;
			}
			set
			{
				if(ortographicCoefficient!=value)
				{
					ortographicCoefficient=value;
					UpdateOrthographic();
				}
			}
		}							
		
		[SerializeField]
		private float aspectDPI;
		
		public float AspectDPI
		{
			get
			{
				return aspectDPI;
			}
		}
		
		Vector3? _cachedMousePosition = null;
		
		/// <summary>
		/// This method should be called for updating camera orthographic size in most cases.
		/// You do not need to call it often because it will be called from Update method.
		/// 
		/// For updating DPI properties use InterfaceDPI and ScreenDPI properties.
		/// If you do not know about this properties read class descriptions.
		/// </summary>
		public void UpdateOrthographic()
		{	
			// Example: interfaceDPI 300, screenDPI 600 gives aspectDPI 0.5, so a 1280-pixel-high
			// screen gets orthographic size 640 * 0.5 = 320 before OrtographicCoefficient.
			aspectDPI = (float)interfaceDPI / screenDPI;
			// Setup orthographic camera size - 50% of Height
		    var ortoSize = (Screen.height / 2) * aspectDPI;
		    var ortoSizeGui = ortoSize * OrtographicCoefficient;
		    // The helper cameras are only resized when the size changes, which keeps them in step
		    // with this camera; the snapshot layer is the only one skipped when not instantiated.
		    if(camera.orthographicSize != ortoSizeGui)
		    {
				camera.orthographicSize = ortoSizeGui;
				ClippingLayer.camera.orthographicSize = ortoSizeGui;
				if(IsSnapshotLayerInstantiated)
				{
					SnapshotLayer.camera.orthographicSize = ortoSizeGui;
				}
				Renderer3DLayer.camera.orthographicSize = ortoSizeGui;
				OverClipLayer.camera.orthographicSize = ortoSizeGui;
				TopmostLayer.camera.orthographicSize = ortoSizeGui;
		    
				if(OnOrthoSizeChangeCallback!=null)
				{
				 	OnOrthoSizeChangeCallback(ortoSizeGui);
				}
				
				
			}
		}		
		
		/// <summary>
		/// Do not use this method. 
		/// It will be called from Update if screen resolution has been changed. 	
		/// Also, it can be called from editor OnScreenDimensionChangeCallback.
		/// 
		/// For updating DPI properties use InterfaceDPI and ScreenDPI properties.
		/// If you do not know about this properties read class descriptions.
		/// </summary>
		public void UpdateDPI()
		{	// в данном случае, считается что TargetScreenHeight дает высоту канваса в  unity-units интерфейса,
			// при отношении сторон, которое определяется константой TARGET_ASPECT_RATIO, и экранной плотности DPI заданной 
			// в ConfigV2-View-UiDpiValue-DpiInterface
			if(TargetScreenHeight!=0)
			{
				// Example: interfaceDPI 300, screen height 1280, TargetScreenHeight 640 gives
				// screenDPI 600, i.e. aspectDPI 0.5, so the canvas stays 640 units high.
				screenDPI = (int)(interfaceDPI * (screenHeight/TargetScreenHeight));
				float ScreenAspectRatio =screenWidth / screenHeight;
				// Example: a 960x1280 screen has ratio 0.75 < 1.5, so screenDPI 600 becomes 600 *
				// 0.75 / 1.5 = 300, halving the density so the interface fits by width.
				if(ScreenAspectRatio < TARGET_ASPECT_RATIO)
				{
					// если ширина больше чем TARGET_ASPECT_RATIO*height то берем для  screenDPI высоту, иначе после 
					// умножения  интерфейс не поместится по ширине, а если ширина меньше чем TARGET_ASPECT_RATIO*height, 
					// то  в случае неуменьшения плотности, интерфейс не поместится по высоте.
					screenDPI = (int)((screenDPI) * ScreenAspectRatio / TARGET_ASPECT_RATIO); 
					// уменьшаем плотность, что бы внутренний интерфейс поместился по ширине.
				}
			}
		}
		
		
		
		/// <summary>
		/// LastFrameClickedRaised
		/// I would not recommend using this variable in your code.
		/// This code is risky because when you trigger new PureGUI event inside of Yours callback, 
		/// there can be situation where Your callback can be called twice. To avoid this problem you should
		/// refactor Your code as soon as possible
		/// </summary>
		public bool LastFrameClickedRaised
		{
			get
			{
				return _lastFrameClickedRaised;
			}
		}
		
		/// <summary>
		/// Basic PureGUI method which creates main functional like pressing, hovering, etc.
		/// Note: Target method will work only in case Application is playing.
		/// </summary>
		/// <param name="touchEmulation">
		/// An emulation object that creates it's own to emulate touch signals for desktop applications.
		/// </param>
		public void UpdateGUI(bool touchEmulation = false)
		{
			if(!Application.isPlaying)
			{
				return;
			}
			
			// Checked both before and after the flag reset; a locked GUI keeps the previous
			// frame's LastFrameClickedRaised value.
			if(GuiIsLock) return;
			
			_lastFrameClickedRaised = false;
			 
			if(GuiIsLock) return;
			
			var liveTest = false;
			var ray = new Nullable<Ray>();
			var ctrl = MonoSingleton<TouchControl>.@get;		// Converting Touches to Mouses
			
			ControlMouseWheelScroll();
			
			// Two or more touches freeze clicking until every finger is lifted, so a pinch never
			// ends as a click on a widget.
			if(skipClick)							// Freeze GUI while 2 finger gestures
			{
				if(ctrl.touchCount==0)	{			// Exit frozen state ( only when 2 fingers are up )
					skipClick=false;
				}
				return;
			}
			if(!skipClick)
			{
				if(ctrl.touchCount>1)				// Enter frozen state
				{
				  	skipClick = true;
					
					// Widgets deactivated while frozen are dropped so no later message goes to a
					// hidden object.
					if( currentWidget!=null && ! currentWidget.gameObject.activeSelf )
					{
						currentWidget = null;	 
					} 
					if( activedWidget!=null && ! activedWidget.gameObject.activeSelf )
					{
						activedWidget = null;	 
					} 
					return;
				}
			}
			if(ctrl.touchCount==1)
			{
				if(skipClick) return;
				
				guiHaveRay = guiHaveRayLock = true;
				guiLastPosition = ctrl.firstTouch.Value.position;
	
				ray = camera.ScreenPointToRay(guiLastPosition);
				liveTest = true;   
			}
			else if( guiHaveRayLock )
			{
				guiHaveRayLock = false;

				ray = camera.ScreenPointToRay(guiLastPosition);
			}else if(!guiHaveRayLock)
			{
				guiHaveRay = false;
			}		
			
			guiOneClick = false;

			if(liveTest==false)										// If GUI released
			{
				guiOneClickLock=false;								// open lock, because there is no click
			}
			
			// guiOneClick is true for a single frame per press; guiOneClickLock stays set until
			// the touch ends, which stops the widget being reactivated every frame.
			if(liveTest && (guiOneClickLock==false))
			{
				guiOneClick=true;									// state with only one frame
				guiOneClickLock = true;
			}
			
			// On desktop with no touches the mouse position replaces the ray, so hover works
			// without pressing.
			if(touchEmulation == false && ! PlatformHelper.IsMobilePlatform && ctrl.touchCount == 0)
			{
			    ray = camera.ScreenPointToRay(Input.mousePosition);
			}
			
			RaycastHit hitInfo = new RaycastHit();
			var hited = ray.HasValue ? Physics.Raycast(ray.Value, out hitInfo, camera.farClipPlane + 1.0f, guiLayerMask) : false;

			PureWidget currentWidgetNew = hited ? hitInfo.collider.gameObject.GetComponent<PureWidget>()
									 			  : null;
			
			ControlCurrentWidgetForHoverAndHoverOutEvents(currentWidgetNew);
									 			
			// Hover uses any hit, but the pressed widget only counts while a touch ray exists.
			currentWidget = guiHaveRay && hited ? currentWidgetNew : null;

			if( guiOneClick && currentWidget!=null && 						// click in actived widget
				activedWidget != currentWidget && activedWidget==null )	// new interation
			{
				currentWidget.SendMessage(OnActiveMethod,SendMessageOptions.DontRequireReceiver);
				activedWidget=currentWidget;
			}
			// A release sends OnClicked when it ends over the activated widget or the widget asks
			// for clicks outside; otherwise OnDeactive. Either way the activation ends.
			if(liveTest == false && activedWidget!=null)
			{
				if(currentWidget == activedWidget || activedWidget.GenerateClickedMessageEvenIfOutOfWidgetReleased) 
				{
					if(ctrl.touchCount == 0)							// If the action was taken inside the widget
					{
						_lastFrameClickedRaised = true;
						activedWidget.SendMessage(OnClickedMethod,SendMessageOptions.DontRequireReceiver);
						
					}
				}					
				else 												// If not inside -- error GUI
				{
					activedWidget.SendMessage(OnDeactiveMethod,SendMessageOptions.DontRequireReceiver);
				}
				activedWidget=null;
			}

			// Think it is need to perform here safe HUD destruction test.
			if( currentWidget!=null && ! currentWidget.gameObject.activeSelf )
			{
				currentWidget = null;	 
			}
			if( activedWidget!=null && ! activedWidget.gameObject.activeSelf )
			{
				activedWidget = null;	 
			}

			// A hit refreshes the IsOverGUI cache; OverGUIRoutine clears it once the check
			// interval passes without another hit.
			if (currentWidget != null)
			{
				cachedOverGUITime = Time.realtimeSinceStartup;
				cachedIsOverGUI = true;
			}
		}
		
		void ControlMouseWheelScroll()
		{
			if(PlatformHelper.IsMobilePlatform)
			{
				return;
			}
			if(Input.GetMouseButton(0))	// we use left mouse button for gestures only.
			{
				return;
			}
			// The axis is negated before sending, so receivers get the opposite sign of Unity's
			// scroll value.
			float mouse_scroll_axis_value = -1.0f * Input.GetAxis("Mouse ScrollWheel");
			if(mouse_scroll_axis_value!=0.0f)
			{
				
				RaycastHit hitInfo;
				var ray_of_the_mouse = camera.ScreenPointToRay(Input.mousePosition);
				if(Physics.Raycast(ray_of_the_mouse, out hitInfo, camera.farClipPlane+1.0f, guiLayerMask))
				{
					// Colliders on the GUI layers without a PureWidget receive no wheel message.
					var wheelWidget = hitInfo.collider.GetComponent<PureWidget>();
					if(wheelWidget != null)
					{
						wheelWidget.SendMessage(OnMouseWheel, mouse_scroll_axis_value, SendMessageOptions.DontRequireReceiver);
					}
				}
			}
			
		}
		
		public bool IsPointOverGUI( Vector3 point )
		{
			RaycastHit hitInfo;
			var ray = camera.ScreenPointToRay(point);
			if( Physics.Raycast(ray, out hitInfo, camera.farClipPlane+1.0f, guiLayerMask) )
			{
				return true;
			}
			return false;
		}
		
		void ControlCurrentWidgetForHoverAndHoverOutEvents(PureWidget hitResult)
		{
			bool is_new_hover_event = (hitResult != null 
										&& hitResult.gameObject.activeSelf 
										&& hitResult != _currentWidgetForHover);
			
			// OnOut goes to the previous widget when the pointer moves to another active widget or
			// to nothing, before the new widget receives OnHover; OnHover is then sent every frame
			// while hovering.
			if(is_new_hover_event || hitResult==null)
			{
				SendOnOutMessageForHoverWidget();
			}
			
			_currentWidgetForHover = hitResult;
			
			SendOnHoverMessageForHoverWidget();
			
			UpdateHighlightLogic();
		}
		
		public PureHighlightMgr GetHighlightMgr()
		{
			if ( m_highlightMgr == null )
				m_highlightMgr = new PureHighlightMgr();

			return m_highlightMgr;
		}
		
		void UpdateHighlightLogic()
		{
			UpdateHoverLogicForCamera();
			
			UpdateHighlight();
		}

		void UpdateHighlight()
		{
			GetHighlightMgr().SetCurrentHoverWidget( _currentWidgetForHover );
			
			if( GetHighlightMgr().HighlightEnable )
			{
				GetHighlightMgr().UpdateVisual();
			}
		}

		public void SetHighlightFeature( bool in_highlightEnable )
		{
			GetHighlightMgr().HighlightEnable = in_highlightEnable;
		}

		void UpdateHoverLogicForCamera()
		{
			if(_currentWidgetForHover != null)
			{
				PureWidget.UpdateHoverLogicForCamera(_currentWidgetForHover);
			}
		}
		
		void SendOnOutMessageForHoverWidget()
		{
			if(_currentWidgetForHover != null)
			{
				_currentWidgetForHover.SendMessage(OnOutMethod,SendMessageOptions.DontRequireReceiver);
			}
		}
		
		void SendOnHoverMessageForHoverWidget()
		{
			if(_currentWidgetForHover != null)
			{
				_currentWidgetForHover.SendMessage(OnHoverMethod,SendMessageOptions.DontRequireReceiver);
			}
		}
		
		/// <summary>
		/// If 4 fingers touch emulation is enabled, this property will return false before the first touch.
		/// </summary>
		public bool IsOverGUI
		{
			get
			{
				// With 4-finger show/hide enabled the cache is cleared on every read and the
				// answer is always false.
				if (FormDebugPanel.ShowHideGUIBy4Fingers)
				{
					ResetIsOverGUI();
					return false;
				}

				if( ! cachedIsOverGUI )
				{
					var ctrl = MonoSingleton<TouchControl>.@get;
					if (ctrl.touchCount == 0)
					{
						return false;
					}
					// Stops at the first touch over the GUI; the true result then persists until
					// the interval expires.
					foreach (var i in ctrl.touches)
					{
						RaycastHit hitInfo;
						var ray = camera.ScreenPointToRay(i.Value.position);
						if( Physics.Raycast(ray, out hitInfo, camera.farClipPlane+1.0f, guiLayerMask) ) 
						{
							cachedOverGUITime = Time.realtimeSinceStartup;
							cachedIsOverGUI = true;
							break;
						}
					}
				}
				

				return cachedIsOverGUI;
			}
		}
		
		public void ResetIsOverGUI()
		{
		    cachedIsOverGUI = false;
			cachedOverGUITime = -1;
		}
		
		bool _isOverGUICheckIntervalInitialized = false;
		
		void InitisOverGUICheckInterval()
		{
			// Waits until the config is loaded; until then the 0.2 second default is used. Config
			// values are in milliseconds, divided by 1000 to seconds.
			if(_isOverGUICheckIntervalInitialized
				|| (!MonoSingleton<Config>.isInstantinated)
				|| (!MonoSingleton<Config>.@get.ConfigLoaded)
			)
			{
				return;
			}
			
			_isOverGUICheckIntervalInSec = PlatformHelper.IsMobilePlatform
											? ConfigConstants.is_over_gui_check_interval_mobile_mc / 1000.0f
											: ConfigConstants.is_over_gui_check_interval_canvas_mc / 1000.0f;
			
			_isOverGUICheckIntervalInitialized = true;
		}
		
		IEnumerator OverGUIRoutine()
		{
			while(true)
			{
				InitisOverGUICheckInterval();
				
				if (cachedIsOverGUI)
				{
					if (Time.realtimeSinceStartup > cachedOverGUITime + _isOverGUICheckIntervalInSec)
					{
						ResetIsOverGUI();
					}					
				}
				
				yield return null;
			}
		}
		
		private static bool m_isDXRenderInit = false;
		
		private static bool m_isDXRender = false;

		public static bool IsDXRender
		{
			get
			{
				if(! m_isDXRenderInit)
				{
					m_isDXRenderInit = true;
					m_isDXRender = Application.platform == RuntimePlatform.WindowsWebPlayer 
									|| Application.platform == RuntimePlatform.WindowsEditor
									|| Application.platform == RuntimePlatform.WindowsPlayer
									|| Application.platform == RuntimePlatform.XBOX360 
									|| Application.platform == RuntimePlatform.WP8Player;
					
				}
				return m_isDXRender;
			}
		}
		
		public static PureCamera Instance
		{
			get
			{
				return MonoSingleton<PureCamera>.@get;
			}
		}
		
		public static bool IsInstantiated
		{
			get
			{
				return MonoSingleton<PureCamera>.isInstantinated;
			}
		}
		
		public static void ShowHideGUI()
		{
			if(! MonoSingleton<PureCamera>.isInstantinated)
			{
				return;
			}
			
			MonoSingleton<PureCamera>.@get.gameObject.SetActive( ! MonoSingleton<PureCamera>.@get.gameObject.activeSelf );
		}
		
		public PureGesture Gesture { get; private set; }
		
		//*****************************************
		// ClippingLayer
		//*****************************************
		public static PureCamera_Clipping ClippingLayer
		{
			get
			{
				return MonoSingleton<PureCamera_Clipping>.@get;
			}
		}
		
		public static bool IsClippingLayerInstantiated
		{
			get
			{
				return MonoSingleton<PureCamera_Clipping>.isInstantinated;
			}
		}
		//*****************************************
		// \ClippingLayer
		//*****************************************
		
		//*****************************************
		// SnapshotLayer
		//*****************************************
		/// <summary>
		/// Provides access to PureCamera instance for snapshotting.
		/// Note: Before using it You have to set up a variable PureCamera_SnapShot.IsActive = true;
		/// </summary>
		public static PureCamera_Snapshot SnapshotLayer
		{
			get
			{
				return MonoSingleton<PureCamera_Snapshot>.@get;
			}
		}
		
		public static bool IsSnapshotLayerInstantiated
		{
			get
			{
				return MonoSingleton<PureCamera_Snapshot>.isInstantinated;
			}
		}
		//*****************************************
		// \SnapshotLayer
		//*****************************************
		
		//*****************************************
		// Renderer3DLayer
		//*****************************************
		public static PureCamera_Renderer3D Renderer3DLayer
		{
			get
			{
				return MonoSingleton<PureCamera_Renderer3D>.@get;
			}
		}
		
		public static bool IsRenderer3DLayerInstantiated
		{
			get
			{
				return MonoSingleton<PureCamera_Renderer3D>.isInstantinated;
			}
		}
		//*****************************************
		// \Renderer3DLayer
		//*****************************************
		
		//*****************************************
		// OverClipLayer
		//*****************************************
		public static PureCamera_OverClip OverClipLayer
		{
			get
			{
				return MonoSingleton<PureCamera_OverClip>.@get;
			}
		}
		
		public static bool IsOverClipLayerInstantiated
		{
			get
			{
				return MonoSingleton<PureCamera_OverClip>.isInstantinated;
			}
		}
		//*****************************************
		// \OverClipLayer
		//*****************************************
		
		
		//*****************************************
		// TopmostLayer
		//*****************************************
		public static PureCamera_Topmost TopmostLayer
		{
			get
			{
				return MonoSingleton<PureCamera_Topmost>.@get;
			}
		}
		
		public static bool IsTopmostLayerInstantiated
		{
			get
			{
				return MonoSingleton<PureCamera_Topmost>.isInstantinated;
			}
		}
		//*****************************************
		// \TopmostLayer
		//*****************************************
		
		void Update()
		{
			m_PureCamera_PureTimer.TickUpdate();
			
			if(IsSnapshotLayerInstantiated)
			{
				if(SnapshotLayer.ScreenshotIsActive())
				{
					if(SnapshotLayer.GetRenderTexture()!=null)
					{
						// A render texture that is no longer created means its contents were lost,
						// so restoring is retried every frame until IsCreated turns true.
						if(SnapshotLayer.GetRenderTexture().IsCreated()==false)
						{
							m_neenRestoreScreenshot=true;
						}
						
						if(m_neenRestoreScreenshot)
						{
							m_isRestoreScreenshotNow=true;
						
							SnapshotLayer.TryRestoreSnapshotTextureAfterLostDevice();
							
							if(SnapshotLayer.GetRenderTexture().IsCreated())
							{
								m_neenRestoreScreenshot=false;
								m_isRestoreScreenshotNow=false;
							}
						}
					}
				}
			}
			
			bool new_aspect = false;
			if( screenWidth != Screen.width || screenHeight != Screen.height )
			{
				screenWidth = Screen.width;
				screenHeight = Screen.height;
				UpdateDPI();
				new_aspect = true;
				
				LostDeviceCheckerMgr.instance.MarkWhatCouldBeLostDevice();
				
				// A resolution or fullscreen change may lose render textures, so a snapshot
				// restore is requested.
				m_neenRestoreScreenshot = true;
			}
            if (m_fullScreen != Screen.fullScreen)
            {
                m_fullScreen = Screen.fullScreen;
				
				LostDeviceCheckerMgr.instance.MarkWhatCouldBeLostDevice();
				
				m_neenRestoreScreenshot=true;
            }
			UpdateOrthographic();	// we should do it always because of different Canvases might have different sizes.

			if( new_aspect == true )
			{
				if(OnScreenDimensionChangeCallback!=null)
				{
					OnScreenDimensionChangeCallback(this);
				}
				
				PureTransformHelper.UpdateAll();
				FXF_FontMgr.instance.CalculatePixelSizeForThisProjection(camera);
			}
			
			// Blocks bubble updates until GameCamera and CameraViewControl report their LateUpdate
			// through the Unlock methods.
			GetRotator().LockAllUpdate();
		}
		
		void LateUpdate()
		{
			// Input runs in LateUpdate so widgets see this frame's Update results.
			UpdateGUI();
		}
	}
}
