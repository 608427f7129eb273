/*
 * Replaces individual wall segment objects with one merged mesh. Registering a segment hides its
 * GameObject, caches its part meshes by code, and marks the merged mesh for rebuild. An endless
 * coroutine started by the constructor calls RebuildMesh on each pass, and that method only does
 * work when the flag is set. It combines each segment's active parts at their world matrices. The
 * lazily created instance builds its merged object and renderer in the constructor, with shadows
 * off until SceneRenderMgr sets them, and unregistering shows the original object again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WallRenderMgr{
	HashSet< MapObject > m_registeredWallSet;
	bool m_needRebuild;
	
	Material m_WallMaterialPrefabCache;
	GameObject m_MergedWallsObject;
	MeshRenderer m_meshRender;
	Mesh m_mergetWallMesh;
	/// <summary>
	/// Part meshes per wall code; the first registered segment of a code supplies the meshes for
	/// every segment that shares it.
	/// </summary>
	Dictionary< int, WallDescStruct > m_wallDescCache;
	static WallRenderMgr _instance;
	public static bool Initialized = false;
	static public WallRenderMgr instance{ get{ if( _instance == null ){ _instance = new WallRenderMgr(); } return _instance; } }
	
	public WallRenderMgr()
	{
		Initialized = true;
		m_registeredWallSet = new HashSet< MapObject >();
		m_wallDescCache = new Dictionary<int, WallDescStruct>();
		m_needRebuild = false;

		GameObject wallMaterialHolder = ResourcesManager.FindPrefabForOtherObj("WallMaterialHolder", "1");
		m_WallMaterialPrefabCache = wallMaterialHolder.GetComponent< MeshRenderer >().sharedMaterial;

		// The merged object has no parent and sits at the origin, so combining with each part's
		// localToWorldMatrix places vertices at their world positions.
		m_MergedWallsObject = new GameObject();
		m_MergedWallsObject.transform.localPosition = Vector3.zero;
		m_MergedWallsObject.name = "MergedWalls(generated)";
		m_meshRender = m_MergedWallsObject.AddComponent< MeshRenderer >();
		m_meshRender.receiveShadows = false;
		m_meshRender.castShadows = false;
		m_meshRender.sharedMaterial = m_WallMaterialPrefabCache;

		m_mergetWallMesh = new Mesh();
		m_mergetWallMesh.name = "GeneratedWallMesh";
		MeshFilter meshFilter = m_MergedWallsObject.AddComponent< MeshFilter >();
		meshFilter.mesh = m_mergetWallMesh;

		Job.make( WallsUpdate() );
	}
	
	IEnumerator WallsUpdate()
	{
		while (true)
		{
			RebuildMesh();
			yield return null;
		}
	}

	/// <summary>
	/// Clears data only: the hidden wall objects stay inactive and no rebuild is queued, since the
	/// mesh is already empty.
	/// </summary>
	public void ClearAll()
	{
		if (m_mergetWallMesh != null) {
			m_mergetWallMesh.Clear();
		}
		if (m_registeredWallSet != null) {
			m_registeredWallSet.Clear();
		}
		if (m_wallDescCache != null) {
			m_wallDescCache.Clear();
		}
	}
	
	/// <summary>
	/// Only registered walls queue a rebuild, for example after a segment changes which of its
	/// parts are active.
	/// </summary>
	public void DoOnWallSegmentChanged(MapObject in_wall)
	{
		if ( m_registeredWallSet.Contains( in_wall ) ) {
			m_needRebuild = true;
		}
	}
	
	/// <summary>
	/// in_forceCheck reruns registration for a wall that is already registered. The set ignores the
	/// duplicate, but the object is hidden again and a rebuild is queued. A wall with no
	/// ObjectTransform is not registered.
	/// </summary>
	public void RegisterWallSegment( MapObject in_wall, bool in_forceCheck)
	{
		if ( in_forceCheck || !m_registeredWallSet.Contains( in_wall ) ){
			if(in_wall.ObjectTransform != null){
				GameObject wallGameObject = in_wall.ObjectTransform.gameObject;
				m_registeredWallSet.Add( in_wall );
				m_needRebuild = true;
				wallGameObject.SetActive(false);
				AddCodeToCache(in_wall, wallGameObject);
			}
		}
	}
	
	/// <summary>
	/// The object needs children named tower, wall_x, wall_z, long_wall_x and long_wall_z, each
	/// with a MeshFilter; if one is missing, FindChild returns null and the call throws.
	/// </summary>
	void AddCodeToCache(MapObject in_wall, GameObject gameObject)
	{
		if (!m_wallDescCache.ContainsKey(in_wall.Code))
		{
			WallDescStruct wallDesc = new WallDescStruct();
			
			MeshFilter towerMeshFilter = gameObject.transform.FindChild("tower").GetComponent<MeshFilter>();
			wallDesc.towerMesh = towerMeshFilter.sharedMesh;
			
			MeshFilter wallxMeshFilter = gameObject.transform.FindChild("wall_x").GetComponent<MeshFilter>();
			wallDesc.wallXMesh = wallxMeshFilter.sharedMesh;

			MeshFilter wallzMeshFilter = gameObject.transform.FindChild("wall_z").GetComponent<MeshFilter>();
			wallDesc.wallZMesh = wallzMeshFilter.sharedMesh;
			
			MeshFilter longWallxMeshFilter = gameObject.transform.FindChild("long_wall_x").GetComponent<MeshFilter>();
			wallDesc.longWallXMesh = longWallxMeshFilter.sharedMesh;

			MeshFilter longWallzMeshFilter = gameObject.transform.FindChild("long_wall_z").GetComponent<MeshFilter>();
			wallDesc.longWallZMesh = longWallzMeshFilter.sharedMesh;
			
			m_wallDescCache[in_wall.Code] = wallDesc;
		}
	}

	
	/// <summary>
	/// Reactivating the original object lets it draw itself again once it is left out of the merged
	/// mesh.
	/// </summary>
	public void UnregisterWallSegment( MapObject in_wall )
	{
		if ( m_registeredWallSet.Contains( in_wall ) ) {
			m_registeredWallSet.Remove( in_wall );
			m_needRebuild = true;
			if (in_wall.ObjectTransform != null) {
				in_wall.ObjectTransform.gameObject.SetActive( true );
			}
		}
	}

	/// <summary>
	/// The segment root is inactive, so parts are tested with activeSelf, their own flag. An active
	/// tower contributes the tower plus whichever of wall_x and wall_z are active; otherwise only
	/// the active long walls are added. Segments missing any of the five transforms are skipped,
	/// and the list capacity assumes three parts per segment.
	/// </summary>
	public void RebuildMesh()
	{
		if ( m_needRebuild ) {
			m_needRebuild = false;
			List< CombineInstance > combineInstanceList = new List<CombineInstance>( m_registeredWallSet.Count * 3 );
			
			CombineInstance combineInstance = new CombineInstance();
			foreach( MapObject wallSegmentEntry in m_registeredWallSet ){
				if (wallSegmentEntry.TowerTransform == null || wallSegmentEntry.WallXTransform == null || wallSegmentEntry.WallZTransform == null || wallSegmentEntry.LongWallXTransform == null || wallSegmentEntry.LongWallZTransform == null) continue;
				if ( wallSegmentEntry.TowerTransform.gameObject.activeSelf ) {

					combineInstance.mesh = m_wallDescCache[ wallSegmentEntry.Code ].towerMesh;
					combineInstance.transform = wallSegmentEntry.TowerTransform.localToWorldMatrix;
					
					combineInstanceList.Add(combineInstance);
					
					
					if (wallSegmentEntry.WallXTransform.gameObject.activeSelf) {

						combineInstance.mesh = m_wallDescCache[ wallSegmentEntry.Code ].wallXMesh;
						combineInstance.transform = wallSegmentEntry.WallXTransform.localToWorldMatrix;
						
						combineInstanceList.Add(combineInstance);
					}
					
					if (wallSegmentEntry.WallZTransform.gameObject.activeSelf) {

						combineInstance.mesh = m_wallDescCache[ wallSegmentEntry.Code ].wallZMesh;
						combineInstance.transform = wallSegmentEntry.WallZTransform.localToWorldMatrix;
						
						combineInstanceList.Add(combineInstance);
					}

				} else {

					if (wallSegmentEntry.LongWallXTransform.gameObject.activeSelf) {

						combineInstance.mesh = m_wallDescCache[ wallSegmentEntry.Code ].longWallXMesh;
						combineInstance.transform = wallSegmentEntry.LongWallXTransform.localToWorldMatrix;
						
						combineInstanceList.Add(combineInstance);
					}

					if (wallSegmentEntry.LongWallZTransform.gameObject.activeSelf) {

						combineInstance.mesh = m_wallDescCache[ wallSegmentEntry.Code ].longWallZMesh;
						combineInstance.transform = wallSegmentEntry.LongWallZTransform.localToWorldMatrix;
						
						combineInstanceList.Add(combineInstance);
					}
					
				}
			}
			
			m_mergetWallMesh.CombineMeshes(combineInstanceList.ToArray(), true, true);
		}
	}

	/// <summary>
	/// Write-only switches for the merged renderer, which SceneRenderMgr sets along with the shadow
	/// quality.
	/// </summary>
	public bool ReceiveShadows
	{
		set
		{
			m_meshRender.receiveShadows = value;
		}
	}
	public bool CastShadows
	{
		set
		{
			m_meshRender.castShadows = value;
		}
	}

	struct WallDescStruct
	{
		public Mesh towerMesh;
		public Mesh wallXMesh;
		public Mesh wallZMesh;
		public Mesh longWallXMesh;
		public Mesh longWallZMesh;
	}
}
