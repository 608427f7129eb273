/*
 * Merges one small back-plate mesh per registered map object into a single combined mesh that one
 * generated renderer draws. Setup loads plate meshes by child name from a helper prefab and reads
 * a code-to-name table from a text asset. Registering picks a mesh and a placement matrix for each
 * object, and any change only sets a dirty flag. A per-frame job and the snapshot render-texture
 * callback both call RebuildMesh, which recombines everything only when that flag is set, so many
 * changes in one frame cost one rebuild.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Text;
using System.Collections.Generic;

public class BackPlateRenderMgr : SubsystemMgrBase<BackPlateRenderMgr>
{
    /// <summary>
    /// Per-object data kept for combining: the chosen plate mesh, which stays null when no cache
    /// entry matched, and its world placement matrix.
    /// </summary>
    private struct RegisteredObjDescStruct {
        public Mesh targetMesh;
        public Matrix4x4 objMatrix;
        public bool objMatrixIsValid;
        public bool canUse;
    }

    /// <summary>
    /// Render queue written to the plate material once, during setup.
    /// </summary>
    public int BACK_PLATE_RENDER_QUEUE = 2002;
    Dictionary<MapObject, RegisteredObjDescStruct> m_registeredForBacklayerObjectDict;
    bool m_needRebuildBacklayerMesh;
    GameObject m_mergedBacklayerObject;
    MeshRenderer m_meshRender;
    Mesh m_mergetWallMesh;
    Dictionary<string, Mesh> m_backlayerMeshCache;

    BackLayerCustomPlateProp m_customProp;
    Dictionary<int, string> m_CodeAndPlatformNameDict;

    protected override void OnMgrCreated()
    {

        m_registeredForBacklayerObjectDict = new Dictionary<MapObject, RegisteredObjDescStruct>();
        m_needRebuildBacklayerMesh = false;

        // init mesh materials
        GameObject container = ResourcesManager.FindPrefabForOtherObj("BackLayerHelper", "1");
        // Each child of the helper prefab supplies one plate mesh keyed by its GameObject name.
        // Every child needs a MeshFilter, and two children with the same name make Dictionary.Add
        // throw.
        int childCount = container.transform.childCount;
        m_backlayerMeshCache = new Dictionary<string, Mesh>(childCount);
        Transform grandParent = container.transform;
        for (int i = 0; i < childCount;++i) {
            m_backlayerMeshCache.Add(grandParent.GetChild(i).gameObject.name,
                    grandParent.GetChild(i).gameObject.GetComponent<MeshFilter>().sharedMesh);
        }

        m_CodeAndPlatformNameDict = new Dictionary<int, string>();
        m_customProp = container.GetComponent<BackLayerCustomPlateProp>();
        // Table lines take the form "code/name", so "12/Wide" maps code 12 to the mesh named
        // "Wide". Splitting on both CR and LF leaves empty entries for CRLF text; those fail the
        // length check and are skipped, as are lines whose code is not an integer. A code listed
        // twice makes Add throw.
        string[] nameMaps = m_customProp.CustomPlateMap.text.Split(new char[] {'\r', '\n'});
        foreach (string perMap in nameMaps) {
            string[] pair = perMap.Split(new char[] {'/'});
            if (pair.Length == 2) {
                int codeInt = 0;
                if (int.TryParse(pair[0], out codeInt)) {
                    m_CodeAndPlatformNameDict.Add(codeInt, pair[1]);
                }
            }
        }

        // create generating object
        m_mergedBacklayerObject = new GameObject();
        m_mergedBacklayerObject.transform.localPosition = Vector3.zero;
        m_mergedBacklayerObject.name = "MergedBackPlates(generated)";
        m_meshRender = m_mergedBacklayerObject.AddComponent<MeshRenderer>();
        m_meshRender.receiveShadows = false;
        m_meshRender.castShadows = false;
        // Reading .material gives this renderer its own material instance, so the render queue
        // change below does not alter the shared PlateMaterial asset.
        m_meshRender.material = m_customProp.PlateMaterial;
        m_meshRender.material.renderQueue = BACK_PLATE_RENDER_QUEUE;

        // create merged mesh
        m_mergetWallMesh = new Mesh();
        m_mergetWallMesh.name = "GeneratedBackPlatesMesh";
        MeshFilter newMeshFilter = m_mergedBacklayerObject.AddComponent<MeshFilter>();
        newMeshFilter.mesh = m_mergetWallMesh;

        // Starts the coroutine that calls RebuildMesh once per frame.
        Job.make(Update());

        // Rebuilding when a snapshot render texture starts means pending registration changes show
        // up in the capture without waiting for the coroutine step.
        if (PureGUI.PureCamera.IsSnapshotLayerInstantiated) {
            PureGUI.PureCamera.SnapshotLayer.StartRenderTextureCallback += OnSnapshotRTTStart;
        }
    }

    System.Collections.IEnumerator Update()
    {
        while(true)
        {
            RebuildMesh();
            yield return null;
        }
    }

    /// <summary>
    /// Drops all registrations and empties the combined mesh at once. It also clears the dirty
    /// flag, so no rebuild runs from stale state.
    /// </summary>
    public void ClearAll() {
        m_registeredForBacklayerObjectDict.Clear();
        m_needRebuildBacklayerMesh = false;
        m_mergetWallMesh.Clear(true);
    }

    public void RegisterBacklayerSegment(MapObject in_mapObject) {
        RegisterBacklayerSegmentWithPos(in_mapObject, in_mapObject.Position);
    }

    /// <summary>
    /// An object that is already registered is ignored, so its position and mesh are not updated;
    /// unregister it first to move it.
    /// </summary>
    public void RegisterBacklayerSegmentWithPos(MapObject in_mapObject, Int2 in_targetPos) {
        if (!m_registeredForBacklayerObjectDict.ContainsKey(in_mapObject)) {
            RegisteredObjDescStruct tempDesc;
            tempDesc = new RegisteredObjDescStruct();
            // The matrix holds only a translation, with identity rotation and unit scale.
            Vector3 pos = MapObject.GetFixedPosition(in_targetPos, in_mapObject.Width, in_mapObject.Height);
            tempDesc.objMatrix = Matrix4x4.TRS(pos ,Quaternion.identity, Vector3.one);
            string idKey = string.Empty;
            // Mesh names are looked up in order: the object's Code, then its ClassId, then a key
            // built from Height, so Height 2 gives "2x2". If the key names no cached mesh,
            // targetMesh stays null and the object is registered but adds nothing to the combined
            // mesh.
            if (m_CodeAndPlatformNameDict.ContainsKey(in_mapObject.Code)) {
                idKey = m_CodeAndPlatformNameDict[in_mapObject.Code];
            }
            else if (m_CodeAndPlatformNameDict.ContainsKey(in_mapObject.ClassId)) {
                idKey = m_CodeAndPlatformNameDict[in_mapObject.ClassId];
            }
            else if (in_mapObject.Height != 0){
                StringBuilder sb = new StringBuilder();
                sb.Append(in_mapObject.Height).Append("x").Append(in_mapObject.Height);
                idKey = sb.ToString();
            }

            if (m_backlayerMeshCache.ContainsKey(idKey)) {
                tempDesc.targetMesh = m_backlayerMeshCache[idKey];
            }

            m_registeredForBacklayerObjectDict.Add(in_mapObject, tempDesc);
            m_needRebuildBacklayerMesh = true;
        }
    }

    /// <summary>
    /// Marks the mesh for rebuild only if the object was present, so removing unknown objects costs
    /// nothing.
    /// </summary>
    public void UnregisterWallSegment(MapObject in_mapObject) {
        if (m_registeredForBacklayerObjectDict.ContainsKey(in_mapObject)) {
            m_registeredForBacklayerObjectDict.Remove(in_mapObject);
            m_needRebuildBacklayerMesh = true;
        }
    }

    public void RebuildMesh()
    {
        // The flag is cleared before combining, and the whole mesh is rebuilt from the dictionary
        // each time rather than patched.
        if (m_needRebuildBacklayerMesh)
        {
            // reset bool
            m_needRebuildBacklayerMesh = false;
            // rebuild mesh-list
            List<CombineInstance> tempList = new List<CombineInstance>(m_registeredForBacklayerObjectDict.Count);
            // CombineInstance is a struct, so List.Add stores a copy and one variable can be
            // reused for every entry.
            CombineInstance tempInstance;
            tempInstance = new CombineInstance();

            foreach(KeyValuePair<MapObject, RegisteredObjDescStruct> pair in m_registeredForBacklayerObjectDict) {
                // Unity's bool conversion is false for null or destroyed meshes, so objects with
                // no matched plate are skipped.
                if ((bool)pair.Value.targetMesh) {
                    tempInstance.mesh = pair.Value.targetMesh;
                    tempInstance.transform = pair.Value.objMatrix;
                    tempList.Add(tempInstance);
                }
            }

            // Merges all submeshes into one and applies each matrix, so a single material covers
            // every plate; an empty list leaves the mesh empty.
            m_mergetWallMesh.CombineMeshes(tempList.ToArray(), true, true);
        }
    }

    private Matrix4x4 GetMatrixByPos(MapObject in_object, Int2 in_targetPos) {
        Vector3 pos = MapObject.GetFixedPosition(in_targetPos, in_object.Width, in_object.Height);
        return Matrix4x4.TRS(pos,Quaternion.identity, Vector3.one);
    }

    private void OnSnapshotRTTStart(object obj)
    {
        RebuildMesh();
    }

    /// <summary>
    /// Write-only property that forwards to the generated renderer.
    /// </summary>
    public bool ReceiveShadows
    {
        set {
            m_meshRender.receiveShadows = value;
        }
    }
}
