/*
 * Draws a highlight plate under each registered map object. Per-width plate meshes are combined
 * into one mesh on a single generated object, and a material this class owns drives a pulsing
 * circle and a fade in or out. Registering or unregistering only marks the mesh dirty. The endless
 * coroutine started in OnMgrCreated rebuilds the mesh, advances the fade and the pulse, and
 * uploads the circle vector on each pass. Show and Hide only set the fade target. The object is
 * deactivated once a fade-out reaches zero, and the snapshot callback rebuilds early so pending
 * changes are included in the snapshot.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SelectRepairPlateRenderMgr : SubsystemMgrBase<SelectRepairPlateRenderMgr>
{
	SelectRepairPlatePropHolder m_propHolder;
	/// <summary>
	/// Keyed by map object, so each object has at most one plate; a second registration is ignored
	/// and keeps the first position.
	/// </summary>
	Dictionary<MapObject, RegisteredObjDescStruct> m_registeredForBacklayerObjectDict;
	
	bool m_needRebuildMesh;
	Material m_repairpPateMaterial;
	GameObject m_mergedBacklayerObject;
	MeshRenderer m_meshRender;
	Mesh m_mergedMesh;
	/// <summary>
	/// Maps an object width to its plate mesh: MeshHolder[0] serves width 1, MeshHolder[1] serves
	/// width 2, and so on.
	/// </summary>
	Dictionary<int, Mesh> m_backlayerMeshCache;
	
	int m_InearColorShaderPropID;
	int m_CircleTransformShaderPropID;
	Color m_startFrameColor;
	Color m_startInearColor;
	
	bool m_circleTransformIsDirty = true;
	/// <summary>
	/// x and y hold the negated wave center on the ground plane, z holds the pulse phase that grows
	/// and wraps, and w holds the wave width set at creation.
	/// </summary>
	Vector4 m_sysCircleTransform;
	
	float m_currentOpasity = 1;
	bool m_targetStateReached = true;
	bool m_targetStateIsShow;

	/// <summary>
	/// Read only in OnMgrCreated, which the instance getter calls right after construction, so
	/// changing this field later does not change the material's queue.
	/// </summary>
	public int REPAIR_PLATE_RENDER_QUEUE = 2003;
	
	protected override void OnMgrCreated()
	{
		m_registeredForBacklayerObjectDict = new Dictionary<MapObject, RegisteredObjDescStruct>();
		
		m_needRebuildMesh = false;
		
		GameObject propHolderObj = ResourcesManager.FindPrefabForOtherObj("SelectRepairPlatePropHolder", "1");
		m_propHolder = propHolderObj.GetComponent<SelectRepairPlatePropHolder>();
		
		// A private copy of the reference material, so fading and the circle vector affect only
		// these plates.
		m_repairpPateMaterial = new Material( m_propHolder.RepairPlateReferenceMaterial );
		m_repairpPateMaterial.renderQueue = REPAIR_PLATE_RENDER_QUEUE;
		
		m_backlayerMeshCache = new Dictionary<int, Mesh>();
		// Example: with three meshes in MeshHolder, keys 1, 2 and 3 are added, and a width-4
		// object later finds no mesh.
		int i = 1;
		int meshIndex = 0;
		while (meshIndex < m_propHolder.MeshHolder.Length)
		{
			m_backlayerMeshCache.Add(i, m_propHolder.MeshHolder[meshIndex]);
			++meshIndex;
			++i;
		}

		m_mergedBacklayerObject = new GameObject();
		m_mergedBacklayerObject.SetActive(false);
		m_mergedBacklayerObject.transform.localPosition = Vector3.zero;
		m_mergedBacklayerObject.name = "MergedRepairPlates(generated)";
		m_meshRender = m_mergedBacklayerObject.AddComponent< MeshRenderer >();
		m_meshRender.receiveShadows = false;
		m_meshRender.castShadows = false;
		m_meshRender.material = m_repairpPateMaterial;
		
		m_mergedMesh = new Mesh();
		m_mergedMesh.name = "GeneratedRepairPlatesMesh";
		MeshFilter meshFilter = m_mergedBacklayerObject.AddComponent< MeshFilter >();
		meshFilter.mesh = m_mergedMesh;
		
		m_InearColorShaderPropID = Shader.PropertyToID("_InearColor");
		m_CircleTransformShaderPropID = Shader.PropertyToID("_CircleTransform");
		
		// Full-opacity baseline colors that SetOpasity scales.
		m_startFrameColor = m_repairpPateMaterial.color;
		m_startInearColor = m_repairpPateMaterial.GetColor(m_InearColorShaderPropID);
		
		Job.make( Update() );
		
		if ( PureGUI.PureCamera.IsSnapshotLayerInstantiated ) {
			PureGUI.PureCamera.SnapshotLayer.StartRenderTextureCallback += OnSnapshotRTTStart;
		}

		// init start params for circlt
		m_sysCircleTransform.w = m_propHolder.WaveWide;
	}
	
	/// <summary>
	/// Each pass rebuilds the mesh if needed and moves opacity toward the target at FadeInSpeed or
	/// FadeOutSpeed per second; with a speed of 2, a full fade takes 0.5 s. It then advances the
	/// pulse and wraps it by WaveMaxScale, so with a maximum of 5 a value of 5.2 becomes 0.2.
	/// </summary>
	IEnumerator Update()
	{
		while (true)
		{
			RebuildMesh();
			
			if (!m_targetStateReached)
			{
				float dt = Time.deltaTime;
				if (m_targetStateIsShow)
				{
					m_currentOpasity += dt * m_propHolder.FadeInSpeed;
					if (m_currentOpasity >= 1)
					{
						m_currentOpasity = 1;
						m_targetStateReached = true;
					}
				} else
				{
					m_currentOpasity -= dt * m_propHolder.FadeOutSpeed;
					if (m_currentOpasity <= 0)
					{
						m_currentOpasity = 0;
						m_targetStateReached = true;
						
						// Only a completed fade-out hides the object; after Hide it stays active
						// until opacity reaches 0.
						m_mergedBacklayerObject.SetActive(false);
					}
				}
				SetOpasity(m_currentOpasity);
			}
			
			// update pulse disposition
			{
				float dt = Time.deltaTime;
				m_sysCircleTransform.z += dt * m_propHolder.WavePulseSpeed;
			}
			
			if (m_sysCircleTransform.z > m_propHolder.WaveMaxScale)
			{
				m_sysCircleTransform.z -= m_propHolder.WaveMaxScale;
			}
			m_circleTransformIsDirty = true;
			
			// update shader uniforms
			if (m_circleTransformIsDirty)
			{
				m_circleTransformIsDirty = false;
				m_repairpPateMaterial.SetVector(m_CircleTransformShaderPropID, m_sysCircleTransform);
			}
			
			yield return null;
		}
	}
	
	public void ClearAll()
	{
		// Each registered object's flag is reset before the table is emptied. The merged mesh is
		// cleared directly, since nothing is left to combine.
		foreach ( KeyValuePair<MapObject, RegisteredObjDescStruct> kvp in m_registeredForBacklayerObjectDict ) {
			kvp.Key.ResetUnderDroneBayBuffFlag();
		}
		m_registeredForBacklayerObjectDict.Clear();
		m_needRebuildMesh = false;
		m_mergedMesh.Clear(true);

	}

	public void RegisterMapObject(MapObject in_mapObject)
	{
		RegisterMapObjectWithPos(in_mapObject, in_mapObject.Position);
	}
	
	/// <summary>
	/// An object with width 0, or with a width missing from the cache, still gets an entry but no
	/// mesh, so RebuildMesh skips it.
	/// </summary>
	public void RegisterMapObjectWithPos(MapObject in_mapObject, Int2 in_targetPos)
	{
		if (!m_registeredForBacklayerObjectDict.ContainsKey(in_mapObject))
		{
			RegisteredObjDescStruct registerObjDesc = new RegisteredObjDescStruct();
			Vector3 fixedPosition = MapObject.GetFixedPosition(in_targetPos, in_mapObject.Width, in_mapObject.Height);
			registerObjDesc.objMatrix = Matrix4x4.TRS(fixedPosition, Quaternion.identity, Vector3.one);
			if (in_mapObject.Width > 0 && m_backlayerMeshCache.ContainsKey(in_mapObject.Width)) {
				registerObjDesc.targetMesh = m_backlayerMeshCache[in_mapObject.Width];
			} else {
				registerObjDesc.canUse = false;
			}
			
			m_registeredForBacklayerObjectDict.Add(in_mapObject, registerObjDesc);
			m_needRebuildMesh = true;
		}
	}
	
	/// <summary>
	/// Unknown objects are ignored; a removal only marks the mesh for the next rebuild.
	/// </summary>
	public void UnegisterMapObject(MapObject in_mapObject)
	{
		if (m_registeredForBacklayerObjectDict.ContainsKey(in_mapObject))
		{
			m_registeredForBacklayerObjectDict.Remove(in_mapObject);
			m_needRebuildMesh = true;
		}
	}
	
	/// <summary>
	/// Does nothing until the tutorial is completed. Otherwise the object is activated at once and
	/// fades in from its current opacity, so a Show during a fade-out reverses it.
	/// </summary>
	public void Show(bool in_smooth)
	{
		if (!ClassSingleton<LibModel>.@get.TutorialCompleted()) {
			return;
		}

		m_mergedBacklayerObject.SetActive(true);
		m_targetStateReached = false;
		m_targetStateIsShow = true;
	}

	public void Hide(bool in_smooth = true)
	{
		m_targetStateReached = false;
		m_targetStateIsShow = false;
	}

	public void UpdateWaveCenterPos(MapObject in_object, bool in_resetPhase)
	{
		Vector3 centerPos = MapObject.GetFixedPosition(in_object.Position, in_object.Width, in_object.Height);
		UpdateWaveCenterPos(centerPos, in_resetPhase);
	}

	/// <summary>
	/// Setting in_resetPhase restarts the pulse at 0; the dirty flag makes the next Update pass
	/// upload the vector.
	/// </summary>
	public void UpdateWaveCenterPos(Vector3 in_newPosition, bool in_resetPhase)
	{
		m_sysCircleTransform.x = -in_newPosition.x;
		m_sysCircleTransform.y = -in_newPosition.z;
		if (in_resetPhase)
		{
			m_sysCircleTransform.z = 0;
		}
		
		m_circleTransformIsDirty = true;
	}

	/// <summary>
	/// One CombineInstance is reused because List.Add copies the struct. Submeshes are merged into
	/// one, and each plate is placed by its stored matrix.
	/// </summary>
	void RebuildMesh()
	{
		if (m_needRebuildMesh)
		{
			m_needRebuildMesh = false;
			List< CombineInstance > combineInstanceList = new List<CombineInstance>(m_registeredForBacklayerObjectDict.Count);
			CombineInstance combineInstance = new CombineInstance();
			foreach( KeyValuePair< MapObject, RegisteredObjDescStruct > wallSegmentEntry in m_registeredForBacklayerObjectDict){
				if ( wallSegmentEntry.Value.targetMesh ){
					combineInstance.mesh = wallSegmentEntry.Value.targetMesh;
					combineInstance.transform = wallSegmentEntry.Value.objMatrix;
					
					combineInstanceList.Add(combineInstance);
				}
			}
			
			m_mergedMesh.CombineMeshes(combineInstanceList.ToArray(), true, true);
		}
	}

	Matrix4x4 GetMatrixByPos(MapObject in_object, Int2 in_targetPos)
	{
		Vector3 fixedPosition = MapObject.GetFixedPosition(in_targetPos, in_object.Width, in_object.Height);
		return Matrix4x4.TRS(fixedPosition, Quaternion.identity, Vector3.one);
	}

	/// <summary>
	/// Color multiplication scales all four channels, so an opacity of 0.5 halves both RGB and
	/// alpha of the frame and inner colors.
	/// </summary>
	void SetOpasity(float in_opasity)
	{
		m_repairpPateMaterial.color = m_startFrameColor * in_opasity;
		m_repairpPateMaterial.SetColor(m_InearColorShaderPropID, m_startInearColor * in_opasity);
	}

	/// <summary>
	/// Applies pending registration changes before a snapshot render starts, rather than waiting
	/// for the next Update pass.
	/// </summary>
	void OnSnapshotRTTStart(object obj)
	{
		RebuildMesh();
	}
	
	struct RegisteredObjDescStruct
	{
		public Mesh targetMesh;
		public Matrix4x4 objMatrix;
		public bool objMatrixIsValid;
		public bool canUse;
	}
}
