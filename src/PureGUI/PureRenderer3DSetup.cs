/*
 * Shows a 3D model inside the GUI. The assigned object is parented under a generated pivot on the
 * Renderer3DLayer, posed from a PureRendererConfig or the layer's defaults, and then turned about
 * its own up axis every frame. Assigning ObjectToRender reparents and relayers the object and then
 * calls the virtual SetupNewObjectToRenderImpl. Update calls the virtual UpdateImpl, which
 * combines the base pose in m_localAngleRotation with the running angle m_yangle. While the user
 * drags over ClickHandler, a coroutine replaces the automatic spin with a pointer-driven angle. A
 * static list of enabled instances keeps the layer's clipping on until the last instance is
 * disabled.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

namespace PureGUI 
{
	[System.Serializable]
	[AddComponentMenu("PureGUI/Renderer3DSetup")]

	public class PureRenderer3DSetup : PureComponent {
		
		public PureWidget ClickHandler;
		public Rect Area;
		public bool LockPivotRotation;

		protected float m_rotationSpeed;
		protected GameObject m_objectToRender;
		protected GameObject m_pivot;
		
		private float m_yangle;
		private bool m_isDragged;
		private bool m_dragCorotineIsStarted;
		private Quaternion m_localAngleRotation = Quaternion.identity;
		
		public bool AutoDestroyObject = true;

		/// <summary>
		/// Shared by all instances; its count decides when clipping on the renderer layer is turned
		/// off.
		/// </summary>
		private static List<PureRenderer3DSetup> _renderers = new List<PureRenderer3DSetup>();


		public GameObject Pivot {
			get {
				return m_pivot;
			}
		}
		
		public virtual GameObject ObjectToRender {
			get {
				return m_objectToRender;
			}
			set {
				// Reassigning the same object does nothing, and null only logs a warning while
				// keeping the current object.
				if( value != null ) {
					if( value != m_objectToRender) {

						if(m_pivot == null) {
							m_pivot = new GameObject("PureRenderer3D.Pivot");
						}
						
						// The previous object is destroyed before the replacement is attached.
						// With AutoDestroyObject off, the caller keeps ownership of it.
						if( AutoDestroyObject && m_objectToRender != null ) {
							Destroy( m_objectToRender.gameObject );
						}

						m_objectToRender = value;
						m_objectToRender.transform.parent = m_pivot.transform;
						m_objectToRender.transform.localRotation = Quaternion.identity;

						// Passing true includes inactive children and the root itself, so every
						// part is moved to the renderer layer.
						var trs = m_objectToRender.GetComponentsInChildren<Transform>( true );
						for (int i = 0; i < trs.Length; i++) 
						{
							trs [i].gameObject.layer = PureCamera.Renderer3DLayer.gameObject.layer;
						}

						// Parts hidden here are shown again in OnDisable when AutoDestroyObject is
						// off.
						var pureModelHide = m_objectToRender.GetComponent<PureRendererModelHideTransforms>();
						if(pureModelHide != null)
						{
							pureModelHide.SetVisibility(false);
						}

						SetupNewObjectToRenderImpl();
					}
				} else {
					Debug.LogWarning( "GameObject ObjectToRender  is NULL" );	
				}
			}
		}
		
		protected virtual void SetupNewObjectToRenderImpl()
		{

			var pureRendererConfig = m_objectToRender.GetComponent<PureRendererConfig>();
			
			// When the object's config sets Override, setup is skipped and Update stops calling
			// UpdateImpl, which leaves the pose entirely to other code.
			overriden = pureRendererConfig != null && pureRendererConfig.Override;
			if( overriden ) {
				return;
			}
			
			m_pivot.transform.rotation = Quaternion.identity;
			m_pivot.transform.localRotation = Quaternion.Euler(-PureCamera.Renderer3DLayer.ObjectViewAngle, 0, 0);
			
			float distance;
			float offsetY;
			float offsetZ;
			bool needRorate180;
			
			if(pureRendererConfig != null) {
				distance = pureRendererConfig.Distance;
				offsetY = pureRendererConfig.OffsetY;
				offsetZ = pureRendererConfig.OffsetZ;
				needRorate180 = pureRendererConfig.NeedRotate180;
			} else {
				distance = PureCamera.Renderer3DLayer.DefaultDistance;
				offsetY = 0;
				offsetZ = 0;
				needRorate180 = false;
			}
			
			m_objectToRender.transform.localPosition = new Vector3(0, offsetY, offsetZ);
			m_pivot.transform.position = new Vector3(0,0, distance);

			// Resetting the angle makes each new object start from the base pose.
			m_yangle = 0;

			// The base pose is built in three steps: a tilt of -ObjectViewAngle about X, then a
			// 180 degree turn about Y unless NeedRotate180 is set, then the config's extra Euler
			// rotation. Each step is applied in the frame of the step before it.
			m_localAngleRotation = Quaternion.Euler(-PureCamera.Renderer3DLayer.ObjectViewAngle, 0, 0);

			if(!needRorate180) {
				m_localAngleRotation *= Quaternion.Euler(0, 180, 0);
			}

			if(pureRendererConfig != null) {
				m_localAngleRotation *= Quaternion.Euler(pureRendererConfig.rotation);
			}
			
			m_pivot.transform.localRotation = m_localAngleRotation;
			
			m_rotationSpeed = PureCamera.Renderer3DLayer.ObjectRotationSpeed;
		}
		
		protected void ChangeLayersRecursively(GameObject go, LayerMask layer)
		{
			foreach (Transform child in go.transform)
			{
			    // Only descendants change; the root passed in keeps its layer. A layer index
			    // passed as an int converts into LayerMask and back unchanged.
			    child.gameObject.layer = (int)layer;
				ChangeLayersRecursively(child.gameObject, layer);
			}
		}
		
		private bool overriden;
		
		void OnEnable()
		{
			Debug.Log( "Enable PureRendered3D, GO: " + gameObject.name );
			
			_renderers.Add(this);
			
			// Clipping is enabled only if the layer already exists.
			if(PureCamera.IsRenderer3DLayerInstantiated) 
			{
				PureCamera.Renderer3DLayer.EnableClipping(this);
			}
            
			if(ClickHandler != null) {
				ClickHandler.Actived += OnStartDrag;
				ClickHandler.Clicked += OnStopDrag;
				ClickHandler.Released += OnStopDrag;
			}
		}
		
		void OnDisable()
		{
			Debug.Log( "Disable PureRendered3D, GO: " + gameObject.name );

			// The instance is removed first, so the count below reflects only the instances still
			// enabled.
			_renderers.Remove(this);
			
			if(PureCamera.IsRenderer3DLayerInstantiated && _renderers.Count == 0) 
			{
				PureCamera.Renderer3DLayer.DisableClipping(this);
			}
			
			if(m_objectToRender != null) 
			{
				Debug.Log( "OnDisable() Object to render name: " + m_objectToRender.name );
				
				if( AutoDestroyObject ) {
					// While PureCamera reports a screenshot restore, the model and the pivot are
					// both left alive.
					if(!PureCamera.Instance.m_isRestoreScreenshotNow) 
					{
						if(m_objectToRender != null ) {
							
							m_objectToRender.transform.parent = null;
							Destroy( m_objectToRender.gameObject );
							m_objectToRender = null;
						}


					} else {
						
						Debug.LogWarning("SKIP Destroy 3DSetup objects becouse is restore screenchoot NOW");
					}
				} else {
					// Without auto-destroy, parts hidden by the setter are made visible again,
					// because the object outlives this component.
					var pureRendererModelHideTransforms = m_objectToRender.GetComponent<PureRendererModelHideTransforms>();
					if( pureRendererModelHideTransforms != null ) {
						pureRendererModelHideTransforms.SetVisibility(true);
					}
				}
			} else {
				Debug.LogWarning("OnDisable() Object to render IS NULL: ");
			}

			if(!PureCamera.Instance.m_isRestoreScreenshotNow && m_pivot != null && AutoDestroyObject ) 
			{		
				Destroy( m_pivot.gameObject );
				m_pivot = null;
			}
			
			
			if(ClickHandler != null) {
				ClickHandler.Actived -= OnStartDrag;
				ClickHandler.Clicked -= OnStopDrag;
				ClickHandler.Released -= OnStopDrag;
			}
		}

		private void OnStartDrag(object sender)
		{
			m_isDragged = true;
			
			// The flag stops a second Actived event from starting a duplicate coroutine. Starting
			// it by name lets StopCoroutine("DragRoutine") stop it.
			if(!m_dragCorotineIsStarted) {
				m_dragCorotineIsStarted = true;
				StartCoroutine("DragRoutine");
			}
		}
		
		private void OnStopDrag(object sender)
		{
			m_isDragged = false;
			
			// Both Clicked and Released end the drag.
			if(m_dragCorotineIsStarted) {
				m_dragCorotineIsStarted = false;
				StopCoroutine("DragRoutine");
			}
		}
		
		private IEnumerator DragRoutine()
		{
			TouchControl touchControl = MonoSingleton<TouchControl>.get;
			// On mobile, a drag counts only while exactly one touch is down; any other count ends
			// it here or at the check inside the loop.
			if(PlatformHelper.IsMobilePlatform && touchControl.touchCount != 1) {
				m_isDragged = false;
				yield break;
			}

			// Holds the pointer x at drag start. Each frame the angle is the start angle plus the
			// distance the pointer has moved left, so moving 30 pixels right from an angle of 10
			// gives -20.
			float indicator = PlatformHelper.IsMobilePlatform ? touchControl.firstTouch.Value.position.x : Input.mousePosition.x;
			
			float ry = m_yangle;
			
			while( m_isDragged ) {
				m_yangle = ry + indicator - (PlatformHelper.IsMobilePlatform ? touchControl.firstTouch.Value.position.x : Input.mousePosition.x);
				
				if(PlatformHelper.IsMobilePlatform && touchControl.touchCount != 1) {
					m_isDragged = false;
				}
				
				yield return null;
			}
		}
		
		void Update()
		{
			if(overriden) {
				return;
			}
			
			UpdateImpl();
		}
		
		protected virtual void UpdateImpl()
		{
			if(m_pivot == null) 
			{
				return;
			}

			if( LockPivotRotation ) {
				return ;
			}
			
			// The automatic spin advances by m_rotationSpeed times PureTimer.DeltaTime, and only
			// while no drag is active.
			if( !m_isDragged ) {
				
				m_yangle += m_rotationSpeed * PureTimer.DeltaTime ;
				
				// Wraps long spins while keeping the sign, since C# % keeps the sign of the
				// dividend: 365 becomes 5 and -370 becomes -10.
				if( Mathf.Abs (m_yangle) > 360 ) {
					m_yangle = m_yangle % 360;
				}
			}

			// The yaw is multiplied on the right, so the turn is about the pivot's tilted up axis
			// rather than world Y.
			Quaternion am = m_localAngleRotation * Quaternion.Euler(0, m_yangle, 0);
			
			m_pivot.transform.localRotation = am;
			

		}
		
		void OnDrawGizmos()
		{
			Gizmos.color = Color.red;
			// Area x runs right and y runs down from the transform, so Area (10, 20, 100, 50)
			// centres the box at (+60, -45).
			Gizmos.DrawWireCube(new Vector3(transform.position.x + (Area.width / 2 + Area.xMin),
													transform.position.y - (Area.height / 2 + Area.yMin),
													transform.position.z), new Vector3(Area.width, Area.height, 0));
		}
		
		public Transform GetPivotTransform()
		{
			// Returns null before the first object is assigned and after OnDisable has destroyed
			// the pivot.
			if(m_pivot == null) 
			{
				return null;	
			}
			
			return m_pivot.transform;
		}
		
	}
};
