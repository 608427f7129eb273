/*
 * Keeps reusable GameObjects per string code. request_object takes an inactive object from
 * objects_pool or instantiates the cached prefab, and records it in objects_taken.
 * return_object_to_pool deactivates it and puts it back, or destroys it when the prefab opts out
 * of pooling. Effects are also counted per target id and code, and each is returned by a timed Job
 * whose data sits in disable_effects_data under the same job id. Codes in use can be saved as JSON
 * to player prefs and pre-instantiated a few per frame on a later run. It also builds flat shadow
 * planes for units, caching one mesh per code.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PureGUI;

public class ObjectsPool {
    public enum UNIT_SHADOW_ENUM
    {
        LITE_GROUND_FORCES_SHADOW = 0,
        HEAVY_GROUND_FORCES_SHADOW = 1,            
        LITE_FLIGHT_FORCES_SHADOW = 2,
        HEAVY_FLIGHT_FORCES_SHADOW = 3
    }
    /// <summary>
    /// Limit on live effects with the same code for one target id; request_effect_instantiation
    /// returns null once the count reaches it.
    /// </summary>
    public const int MAX_EFFECTS_SAME_ID = 3;
    public const string SAVED_OBJECTS_KEY = "saved_objects";

    /// <summary>
    /// Seconds of real time pre_instantiation_routine may spend before it yields to the next frame.
    /// </summary>
    private const float MAX_TIME_PER_FRAME = 0.1f;

    #region Preload
    /// <summary>
    /// Set at random by preload_objects; true when that call chose to try preloading.
    /// </summary>
    public static bool PRELOADED = false;

    Job _pre_instantiation_job;
    #endregion
    /// <summary>
    /// Increasing key shared by disable_effect_jobs and disable_effects_data, so a timer and its
    /// effect data are found together.
    /// </summary>
    int job_id;
    /// <summary>
    /// Reset by every request_object call and set only when that call had to instantiate rather
    /// than reuse an idle object.
    /// </summary>
    public bool AddedDuringLastRequest;

    private bool m_replacePrefabsFromPreviewFolder;

    /// <summary>
    /// Inactive objects ready for reuse, by code; request_object always takes index 0.
    /// </summary>
    private Dictionary<string, List<GameObject>> objects_pool = new Dictionary<string, List<GameObject>>();
    /// <summary>
    /// Objects handed out and not yet returned, by code; its counts drive both the limit check and
    /// save_loaded_objects_info.
    /// </summary>
    private Dictionary<string, List<GameObject>> objects_taken = new Dictionary<string, List<GameObject>>();
    /// <summary>
    /// Prefab loaded once per code through ResourcesManager and instantiated for each new object.
    /// </summary>
    private Dictionary<string, GameObject> prefabs_by_code = new Dictionary<string, GameObject>();
    /// <summary>
    /// Per-code limits taken from LODPoolLimit and indexed by PerformanceMonitor.CurrentStatus (0
    /// high to 2 low).
    /// </summary>
    private Dictionary<string, int[]> limits_by_code = new Dictionary<string, int[]>();
    /// <summary>
    /// Live effect counts, keyed by target id and then by code.
    /// </summary>
    private Dictionary<int, Dictionary<string, int>> copies_by_id = new Dictionary<int, Dictionary<string, int>>();
    private Dictionary<int, Job> disable_effect_jobs = new Dictionary<int, Job>();

    private Dictionary<int, DisableEffectData> disable_effects_data = new Dictionary<int, DisableEffectData>();

    /// <summary>
    /// Number of shadow variants laid side by side across the shadow texture's width; each one gets
    /// a quarter of U.
    /// </summary>
    private int textureTypeCount = 4;
    /// <summary>
    /// One shadow quad per unit code, built from the first unit of that code and shared by all
    /// later ones.
    /// </summary>
    private Dictionary<string, Mesh> m_shadowMeshMap = new Dictionary<string, Mesh>();
    private Material m_shadowMaterialPrefubCache;

    /// <summary>
    /// Private, so only the instance getter creates the pool; the shadow material is looked up once
    /// here.
    /// </summary>
    private ObjectsPool() {
        InitShadowInstantiator();
    }
    static ObjectsPool _instance = null;
    public static ObjectsPool instance {
        get {
            if (_instance == null)
                _instance = new ObjectsPool();
            return _instance;
        }
    }

    /// <summary>
    /// Stores, for each code with objects handed out, how many are out, so a later run can preload
    /// that many. Codes with none out are left out; e.g. taken {a:[x,y], b:[]} saves {"a":2}.
    /// </summary>
    public void save_loaded_objects_info() 
    {
        Dictionary<string, int> codes = new Dictionary<string, int>();

        foreach (KeyValuePair<string, List<GameObject>> pair in objects_taken)	
        {
            if (pair.Value.Count == 0)
                continue;
            codes[pair.Key] = pair.Value.Count;
        }

        string res_str = Pathfinding.Serialization.JsonFx.JsonWriter.Serialize(codes);

        PlayerPrefsManager.SetString(SAVED_OBJECTS_KEY, res_str);
    }

    public void preload_objects() 
    {
        // Random.Range with ints excludes the upper bound, so this picks 0 or 1 and preloads on
        // about half the calls.
        PRELOADED = Random.Range(0, 2) == 0;

        if (!PRELOADED)
            return;

        if (!PlayerPrefsManager.HasKey(SAVED_OBJECTS_KEY))
            return;

        string json = PlayerPrefsManager.GetString(SAVED_OBJECTS_KEY);

        var codes = Pathfinding.Serialization.JsonFx.JsonReader.Deserialize<Dictionary<string, int>>(json);

        if (codes == null)
            return;

        // Saved codes are full keys, so the routine passes use_code true and type Unknown, which
        // makes prefab lookup go by path.
        _pre_instantiation_job = new Job(pre_instantiation_routine(codes));
    }

    public void delete_saved_objects() 
    {        
        // Overwrites rather than removes the key, so HasKey stays true and preload_objects goes on
        // to deserialize the stored value, stopping there if that yields null.
        PlayerPrefsManager.SetString(SAVED_OBJECTS_KEY, string.Empty);
    }

    IEnumerator pre_instantiation_routine(Dictionary<string, int> codes) {
        // Waits one frame before creating anything.
        yield return null;

        var started_at = Time.realtimeSinceStartup;
        
        foreach (KeyValuePair<string, int> item in codes) {
            check_and_fill(item.Key, string.Empty, ObjectPrefabType.Unknown, item.Value, true);

            // Yields only after a code's fill pushes the frame past MAX_TIME_PER_FRAME; a single
            // code's fill is never split across frames.
            if (Time.realtimeSinceStartup - started_at > MAX_TIME_PER_FRAME) {
                yield return null;
                started_at = Time.realtimeSinceStartup;
            }
        }
    }

    /// <summary>
    /// Kills only the preload job; objects it already created stay in the idle pool.
    /// </summary>
    public void stop_pre_instantiating() 
    {
        if (_pre_instantiation_job != null)
            _pre_instantiation_job.kill();
    }

    /// <summary>
    /// Always stops effect timers and destroys idle objects. Timers stop first because they hand
    /// their effects back to objects_pool, so those effects get destroyed too. With clearTaken it
    /// also clears the camera's bubble rotator, forgets prefabs, limits and effect counts, and
    /// destroys objects still handed out.
    /// </summary>
    public void reset(bool clearTaken = false) {
        stop_all_jobs();

        destroy_objects_from_dictionary(objects_pool);
        objects_pool.Clear();

        if (clearTaken) 
        {
            if (PureCamera.isInstantinated)
            {
                PureCamera_BubbleRotator rotator = PureCamera.Instance.GetRotator();
                if (rotator != null)
                {
                    rotator.Clear();
                }
            }

            prefabs_by_code.Clear();
            limits_by_code.Clear();
            copies_by_id.Clear();

            destroy_objects_from_dictionary(objects_taken);
            objects_taken.Clear();
        }
    }

    void destroy_objects_from_dictionary(Dictionary<string, List<GameObject>> objects) 
    {
        foreach(List<GameObject> list in objects.Values) 
        {
            for(int i = 0; i < list.Count; i++) 
            {
                GameObject obj = list[i];
                
                if (obj == null)
                    continue;
        
                obj.transform.parent = null;
                Object.Destroy(obj);
            }
        }
    }

    /// <summary>
    /// Kills each effect timer and returns its effect at once, lowering its copy count as the timer
    /// would have.
    /// </summary>
    public void stop_all_jobs() {
        if (disable_effect_jobs.Count > 0) {
            foreach(KeyValuePair<int, Job> pair in disable_effect_jobs) {
                pair.Value.kill();
                if (disable_effects_data.ContainsKey(pair.Key)) {
                    DisableEffectData data = disable_effects_data[pair.Key];
                    return_effect(data.effect, data.code, data.target_id);                                
                }
            }
            disable_effects_data.Clear();
        }
    }



/// <summary>
/// Effect, code and target id kept per job id, so the effect can be returned and its count lowered
/// without its timer.
/// </summary>
private struct DisableEffectData {
    public GameObject effect;
    public string code;
    public int target_id;
}        

    /// <summary>
    /// Hands out a timed effect for a target. It refuses when that target already has
    /// MAX_EFFECTS_SAME_ID live copies of code; otherwise it gets an object, counts it, may parent
    /// it to the owner and play a sound, then schedules its return. The default id -1 puts all
    /// untargeted effects under one count. Example: with 3 live "x" effects for target 7, a fourth
    /// request for 7 returns null.
    /// </summary>
    public GameObject request_effect_instantiation(string code, string asset_version, Vector3 position, Quaternion rotation, int target_id = -1, Transform ownerTransform = null, string soundName = null, float time_to_live_external = 0) {
        bool has_copies_id = copies_by_id.ContainsKey(target_id);
        bool has_copies_code = has_copies_id? copies_by_id[target_id].ContainsKey(code) : false;

        if (has_copies_id && has_copies_code) {
            if (copies_by_id[target_id][code] >= MAX_EFFECTS_SAME_ID)
                return null;
        }
        
        if (ownerTransform != null) {
            // The owner's position overrides the given position.
            position = ownerTransform.position;
        }
        
        float time_to_live = 0f;
        bool set_parent = false;    
        GameObject effect = request_object(code, asset_version, position, rotation, ObjectPrefabType.Effect, out time_to_live, out set_parent);
        // Returns before counting, so a failed request leaves copies_by_id unchanged.
        if (effect == null) return null;                

        effect.transform.parent = null;

        if(!has_copies_id)
            copies_by_id.Add(target_id, new Dictionary<string, int>());

        if (!has_copies_code)
            copies_by_id[target_id].Add(code, 0);

        copies_by_id[target_id][code] += 1;

        // Parents only when the prefab's SetDamagePointAsParent asks for it and the owner is
        // active in the hierarchy.
        if (ownerTransform != null && ownerTransform.gameObject.activeInHierarchy && set_parent) {
            effect.transform.parent = ownerTransform;
        }

        if (!string.IsNullOrEmpty(soundName) && MasterAudioConstants.SoundsEnabled()) {
            MasterAudio.PlaySound3DAtTransformAndForget(soundName, effect.transform);
        }

        // A non-zero caller lifetime wins over the prefab's DamageEffectTimeToLive; with both at
        // zero, the timer's wait loop ends at once.
        if (time_to_live_external != 0)
            time_to_live = time_to_live_external;
        
        make_disable_effect_job(code, target_id, time_to_live, effect);

        return effect;
    }

    /// <summary>
    /// Pre-increments job_id so ids start at 1; the routine gets the same id and removes both
    /// entries when it finishes.
    /// </summary>
    void make_disable_effect_job(string code, int target_id, float time_to_live, GameObject effect) {
        job_id++;
        disable_effect_jobs.Add(job_id, new Job(disable_effect_routine(effect, code, target_id, time_to_live, job_id)));
        disable_effects_data.Add(job_id, new DisableEffectData { effect = effect, code = code, target_id = target_id });
    }

    /// <summary>
    /// Cancels the timer, drops its bookkeeping and returns the effect to the pool at once, lowering
    /// its copy count as the timer would have.
    /// </summary>
    public void disable_effect_immediate(GameObject effect) {
        if (effect == null)
            return;
                        
        string code = string.Empty;
        int job_i = -1;
        // Linear search over pending timers; an effect that isn't found here, such as one already
        // returned, is ignored.
        foreach(KeyValuePair<int, DisableEffectData> pair in disable_effects_data) {
            if (pair.Value.effect == effect) {
                code = pair.Value.code;
                job_i = pair.Key;
                break;
            }
        }
        if (job_i >= 0 && !string.IsNullOrEmpty(code)) {
            if (!disable_effect_jobs.ContainsKey(job_i)) return; 
            JobHelper.kill_job(disable_effect_jobs[job_i]);
            return_effect(effect, code, disable_effects_data[job_i].target_id);
            disable_effect_jobs.Remove(job_i);

            if (disable_effects_data.ContainsKey(job_i))
                disable_effects_data.Remove(job_i);    
        }
    }

    /// <summary>
    /// Polls Time.time each frame, so time-scale pauses lengthen the wait; it also stops waiting
    /// once the App singleton is gone.
    /// </summary>
    IEnumerator disable_effect_routine(GameObject effect, string code, int target_id, float time_to_live, int job) {
        float startedAt = Time.time;
        
        while(Time.time < startedAt + time_to_live && App.isInstantinated) {
            yield return null;
        }
        
        return_effect(effect, code, target_id);
        
        disable_effect_jobs.Remove(job);
        disable_effects_data.Remove(job);
    }

    /// <summary>
    /// Pools or destroys the effect if it still exists, and always lowers its count, so a destroyed
    /// effect still frees its slot for the target. Expects copies_by_id to hold target_id and code.
    /// </summary>
    void return_effect(GameObject effect, string code, int target_id, bool force_delete = false) {
        if (effect != null) {
            effect.transform.parent = null;
            return_object_to_pool(effect, code, force_delete);            
        }

        copies_by_id[target_id][code]--;
    }

    /// <summary>
    /// Deactivates and detaches the object and drops it from objects_taken. It is destroyed when
    /// forced or when its prefab has StoreInPool off; otherwise it joins the idle list once, with
    /// duplicates ignored.
    /// </summary>
    void return_object_to_pool(GameObject obj, string code, bool force_delete) {
        obj.gameObject.SetActive(false);
        
        if (obj.transform != null) {
            obj.transform.parent = null;
        }
        
        if (objects_taken.ContainsKey(code)) {
            objects_taken[code].Remove(obj);            
        }
        
        if (force_delete) {            
            Object.Destroy(obj);
            return;
        }

        if (prefabs_by_code.ContainsKey(code)) {
            ObjectPropertiesCommon obj_props = prefabs_by_code[code].GetComponent<ObjectPropertiesCommon>();
            if (obj_props != null && !obj_props.StoreInPool) {
                Object.Destroy(obj);
                return;
            }
        }
        
        if(!objects_pool.ContainsKey(code)) {
            objects_pool[code] = new List<GameObject>();
        }
        
        if(!objects_pool[code].Contains(obj)) {
            objects_pool[code].Add(obj);
        }
    }

    /// <summary>
    /// Core of every request: check the limit, reuse the first idle object or instantiate the
    /// prefab (loading it if needed), record it as taken, then read lifetime and parenting from
    /// ObjectPropertiesCommon. Returns null when no PerformanceMonitor exists.
    /// </summary>
    GameObject request_object(string code, string asset_version, Vector3 position, Quaternion rotation, ObjectPrefabType type, out float time_to_live, out bool set_parent) {        
        AddedDuringLastRequest = false;

        time_to_live = 0;
        set_parent = false;

        if (!PerformanceMonitor.isInstantinated)
            return null;
        
        bool has_prefab = prefabs_by_code.ContainsKey(code);
        bool has_pool_list = objects_pool.ContainsKey(code);
        bool has_taken_list = objects_taken.ContainsKey(code);
        bool has_limit = limits_by_code.ContainsKey(code);

        // Limit depends on the current performance status; e.g. limits [10,5,2] with status 1 and
        // 5 taken returns null.
        if (has_taken_list && has_limit && objects_taken[code].Count >= limits_by_code[code][PerformanceMonitor.@get.CurrentStatus])
            return null;

        GameObject obj = null;

        if (!has_pool_list || objects_pool[code].Count == 0) {
            if (!has_prefab) {
                bool success = add_to_prefabs_by_code(type, code, asset_version);
                                
                if (!success)
                    return null;
            }

            if (!has_pool_list) {
                objects_pool.Add(code, new List<GameObject>());
            }

            obj = (GameObject)Object.Instantiate(prefabs_by_code[code], position, rotation);
            // Kept across scene loads, since the pool outlives scenes.
            Object.DontDestroyOnLoad(obj);
            AddedDuringLastRequest = true;
        }
        else {
            // Reused objects are moved before they are reactivated, so they never show up at their
            // old place.
            obj = objects_pool[code][0];
            objects_pool[code].RemoveAt(0);
            
            obj.transform.position = position;
            obj.transform.rotation = rotation;
            
            obj.gameObject.SetActive(true);
        }

        if (!has_taken_list) {
            objects_taken.Add(code, new List<GameObject>());
        }
        objects_taken[code].Add(obj);

        ObjectPropertiesCommon props = obj.GetComponent<ObjectPropertiesCommon>();
        bool no_props = props == null;

        // The limit comes from the first object carrying ObjectPropertiesCommon and stays until a
        // full reset.
        if (!has_limit && !no_props) {
            limits_by_code.Add(code, props.LODPoolLimit);
        }

        if (!no_props) {
            time_to_live = props.DamageEffectTimeToLive;
            set_parent = props.SetDamagePointAsParent;
        }
                        
        return obj;
    }

    /// <summary>
    /// Instantiates straight into the idle list, leaving deactivation to the caller. Expects the
    /// prefab to be in prefabs_by_code already.
    /// </summary>
    GameObject add_to_pool(string code, Vector3 position, Quaternion rotation) {
        if(!objects_pool.ContainsKey(code)) {
            objects_pool.Add(code, new List<GameObject>());
        }
        
        GameObject obj = (GameObject)Object.Instantiate(prefabs_by_code[code], position, rotation);
        Object.DontDestroyOnLoad(obj);
        objects_pool[code].Add(obj);
        return obj;
    }

   /// <summary>
   /// A changed value destroys idle objects through reset() without clearing taken objects, prefabs
   /// or limits.
   /// </summary>
   public bool ReplacePrefabsFromPreviewFolder
   {
         get { return m_replacePrefabsFromPreviewFolder; }
         set 
        {
             if ( m_replacePrefabsFromPreviewFolder != value )
             {
                 Debug.LogWarning("ReplacePrefabsFromPreviewFolder " +  value);
                 m_replacePrefabsFromPreviewFolder = value;

                 reset();
             }
         }
   }

   /// <summary>
   /// Loads the prefab for code by type and caches it; Unknown and every unlisted type load by
   /// path. Returns false and caches nothing when no prefab is found.
   /// </summary>
   bool add_to_prefabs_by_code(ObjectPrefabType type, string code, string asset_version) {        
       GameObject obj = null;
       
       switch (type) {
            case ObjectPrefabType.Effect:
                obj = ResourcesManager.FindPrefabForEffect(code, asset_version);
                break;
            
            case ObjectPrefabType.Bullet:
                obj = ResourcesManager.FindPrefabForBullet(code, asset_version);
                break;

            case ObjectPrefabType.BasicEffect:
                obj = ResourcesManager.FindPrefabForBasicEffect(code);
                break;

            case ObjectPrefabType.Bubble:
                obj = ResourcesManager.FindPrefabForOtherObj(code, asset_version);
                break;        

            case ObjectPrefabType.Unknown:
            default:
                obj = ResourcesManager.FindPrefabForPath(code);
                break;            
        }
        
        if (obj == null) {
            return false;
        }
        
        prefabs_by_code[code] = obj;        
        return true;
    }
   
   /// <summary>
   /// Bullets are keyed by their numeric code as a string.
   /// </summary>
   public GameObject request_bullet_instance(int code, string asset_version, Vector3 position, Quaternion rotation) {
        float time_to_live = 0;
        bool set_parent = false;
        GameObject obj = request_object(code.ToString(), asset_version, position, rotation, ObjectPrefabType.Bullet, out time_to_live, out set_parent);        
        return obj;
    }

    /// <summary>
    /// Bullets with a TrailRenderer anywhere under them are destroyed instead of pooled, and only
    /// when their code is tracked in objects_taken.
    /// </summary>
    public void disable_bullet(GameObject bullet, int code, bool force_delete = false) {
        // HACK to make LightningBullet work, we do not pool it
        if (bullet.GetComponentInChildren<TrailRenderer>() != null)
        {
            string str_code = code.ToString();

            if (objects_taken.ContainsKey(str_code))
            {
                objects_taken[str_code].Remove(bullet);
                Object.Destroy(bullet);
            }
        }
        else
        {
            return_object_to_pool(bullet, code.ToString(), force_delete);
        }
    }

    /// <summary>
    /// disable_basic_effect destroys these instead of returning them, so the idle list doesn't get
    /// them back from that path.
    /// </summary>
    public GameObject request_basic_effect_instance(string code, Vector3 position, Quaternion rotation) {
        float time_to_live = 0;
        bool set_parent = false;
        GameObject obj = request_object(code.ToString(), string.Empty, position, rotation, ObjectPrefabType.BasicEffect, out time_to_live, out set_parent);        
        return obj;
    }

    public void disable_basic_effect(GameObject effect, string code) {
        if (objects_taken.ContainsKey(code)) {
            objects_taken[code].Remove(effect);
            Object.Destroy(effect);            
        }
    }       

    /// <summary>
    /// Caches the shared material of the ShadowMaterialHolder prefab; if the prefab is missing,
    /// shadow planes get a null material.
    /// </summary>
    void InitShadowInstantiator()
    {
        GameObject shadowMaterialHolder = ResourcesManager.FindPrefabForShadow("ShadowMaterialHolder");
        if(shadowMaterialHolder != null)
        {
            m_shadowMaterialPrefubCache = shadowMaterialHolder.GetComponent<MeshRenderer>().sharedMaterial;
        }
    }

    /// <summary>
    /// Adds a flat quad named shadow(generated) under the unit when shadows are enabled, unless one
    /// is already there. If the scene renders real unit shadows, the unit's LODs cast shadows and
    /// no quad is made; otherwise casting is turned off and the quad stands in.
    /// </summary>
    public void request_shadow_instance(Unit in_unit, string in_code)
    {
        if (!Feature.ShadowsEnabled())
            return;

        if (in_unit.GameObject == null)
            return;
        // This name check keeps repeat calls from stacking planes.
        if (in_unit.GameObject.transform.FindChild("shadow(generated)") != null)
            return;

        if (in_unit.GOPropertiesCommon != null && in_unit.GOPropertiesCommon.ShadowPlaneEnable)
        {            
            if (SceneRenderMgr.instance.IsShadowsForUnitsEnable)
            {
                in_unit.LODScript.SetCastShadowsForAllLods(true);
                return;
            }
            else
            {
                in_unit.LODScript.SetCastShadowsForAllLods(false);
            }

            Vector2 offsetSize = in_unit.GOPropertiesCommon.ShadowSize;
            Vector2 offsetCenter = in_unit.GOPropertiesCommon.ShadowOffset;
            int indexShadowType = in_unit.GOPropertiesCommon.ShadowType;
            
            GameObject shadowPlane = new GameObject();
            shadowPlane.transform.localPosition = Vector3.zero;
            shadowPlane.name = "shadow(generated)";

            MeshRenderer meshRenderer = shadowPlane.AddComponent<MeshRenderer>();
            meshRenderer.receiveShadows = false;
            meshRenderer.castShadows = false;
            meshRenderer.sharedMaterial = m_shadowMaterialPrefubCache;

            MeshFilter meshFilter = shadowPlane.AddComponent<MeshFilter>();

            Mesh meshShadow = null;
            {
                if (!m_shadowMeshMap.ContainsKey(in_code))
                {
                    Vector3[] verts = new Vector3[4];

                    // The quad spans twice ShadowSize on each axis, centred on the unit in the XZ
                    // plane; e.g. size (1,2) covers x -1..1 and z -2..2.
                    verts[0] = new Vector3(-offsetSize.x, 0, -offsetSize.y);
                    verts[1] = new Vector3(-offsetSize.x, 0, offsetSize.y);
                    verts[2] = new Vector3(offsetSize.x, 0, offsetSize.y);
                    verts[3] = new Vector3(offsetSize.x, 0, -offsetSize.y);

                    // U picks one of textureTypeCount slices, so ShadowType 2 gives 0.5..0.75; V
                    // spans the full height.
                    float textureOffset = 1 / (float)textureTypeCount;

                    float textureMin = textureOffset * indexShadowType;
                    float textureMax = textureMin + textureOffset;
                    Vector2[] uvs = new Vector2[4];

                    uvs[0] = new Vector2(textureMin, 0);
                    uvs[1] = new Vector2(textureMin, 1);
                    uvs[2] = new Vector2(textureMax, 1);
                    uvs[3] = new Vector2(textureMax, 0);

                    // Two triangles, 0-1-2 and 2-3-0, cover the quad.
                    int[] triangleVertIndexies = new int[] { 0, 1, 2, 2, 3, 0 };

                    meshShadow = new Mesh();
                    meshShadow.name = in_code + "_shadow_mesh";
                    meshShadow.vertices = verts;
                    meshShadow.uv = uvs;
                    meshShadow.SetTriangles(triangleVertIndexies, 0);

                    // Cached by code only, so later units with this code reuse this size and
                    // slice.
                    m_shadowMeshMap.Add(in_code, meshShadow);
                }
                else
                {
                    meshShadow = m_shadowMeshMap[in_code];
                }
            }
            meshFilter.sharedMesh = meshShadow;

            // The local position is reset after parenting, which puts the quad at the unit's
            // origin.
            shadowPlane.transform.parent = in_unit.GameObject.transform;
            shadowPlane.transform.localPosition = Vector3.zero;
        }
    }




    /// <summary>
    /// Turns code into a full key with UpdateCodeForType and requests it. On stage with the preview
    /// flag set, it first tries "Preview/" plus the last path segment and then falls back to the
    /// normal key. Example: DestroyEffect "tank", "v2" gives "Effects/tank.v2.destroy" and first
    /// tries "Preview/tank.v2.destroy".
    /// </summary>
    public GameObject request_obj_instance(string code, string asset_version, Vector3 position, Quaternion rotation, ObjectPrefabType type = ObjectPrefabType.Bubble) {
        GameObject obj = null;
        float time_to_live = 0;
        bool set_parent = false;

        if (Feature.IsItStage() && m_replacePrefabsFromPreviewFolder)
        {
            // Find prefab in preview folder

            string newCodeForType = UpdateCodeForType(code, asset_version, type);

            string[] splittedCode = newCodeForType.Split('/');
            if (splittedCode.Length > 0)
            {
                string previewPath = "Preview/";
                previewPath += splittedCode[splittedCode.Length-1];     // get the name without path

                 obj = request_object(previewPath, asset_version, position, rotation, type, out time_to_live, out set_parent);
            }

            // if not found try to find prefab in normal way
            if (obj == null)
            {
                code = UpdateCodeForType (code, asset_version, type);
                obj = request_object(code, asset_version, position, rotation, type, out time_to_live, out set_parent);
            }
        }
        else
        {
            code = UpdateCodeForType (code, asset_version, type);
            obj = request_object(code, asset_version, position, rotation, type, out time_to_live, out set_parent);
        }


        return obj;
    }



    /// <summary>
    /// Adds a folder prefix and appends the asset version plus a suffix for each type; unlisted
    /// types such as Bubble pass through unchanged, and asteroids get no version. Example: Unit,
    /// "tank", "3" gives "Units/tank.3".
    /// </summary>
    private string UpdateCodeForType(string code, string asset_version, ObjectPrefabType type)
    {
        if (type == ObjectPrefabType.DestroyEffect)
        {
            string str = string.Format("{0}{1}.{2}{3}", "Effects/", code, asset_version, ".destroy");
            code = str;
        }
        else if (type == ObjectPrefabType.DamageEffect)
        {
            string str = string.Format("{0}{1}.{2}{3}", "Effects/", code, asset_version, ".damage");
            code = str;
        }
        else if (type == ObjectPrefabType.SelfDestroyEffect)
        {
            string str = string.Format("{0}{1}.{2}{3}", "Effects/", code, asset_version, ".selfdestroy");
            code = str;
        }
        else if (type == ObjectPrefabType.Backlayer)
        {
            string str = string.Format("{0}{1}.{2}{3}", "Other/", code, asset_version, ".backlayer");
            code = str;
        }
        else if (type == ObjectPrefabType.MapObject)
        {
            string str = string.Format("{0}{1}.{2}", "MapObjects/", code, asset_version);
            code = str;
        }
        else if (type == ObjectPrefabType.Asteroid)
        {
            string str = string.Format("{0}{1}", "Asteroids/", code);
            code = str;
        }
        else if (type == ObjectPrefabType.Obstacle)
        {
            string str = string.Format("{0}{1}.{2}", "Obstacles/", code, asset_version);
            code = str;
        }
        else if (type == ObjectPrefabType.Decor)
        {
            string str = string.Format("{0}{1}.{2}", "Decor/", code, asset_version);
            code = str;
        }
        else if (type == ObjectPrefabType.Unit)
        {
            string str = string.Format("{0}{1}.{2}", "Units/", code, asset_version);
            code = str;
        }
        else if (type == ObjectPrefabType.Destroyed)
        {
            string str = string.Format("{0}{1}.{2}{3}", "Effects/", code, asset_version, ".destroyed");
            code = str;
        }

        return code;
    }


    /// <summary>
    /// Needs the same code, version and type as the request, so that the rebuilt key matches the
    /// taken and idle lists.
    /// </summary>
    public void disable_obj(GameObject obj, string code, string asset_version, ObjectPrefabType type = ObjectPrefabType.Bubble, bool force_delete = false) {
        code = UpdateCodeForType (code, asset_version, type); 
        return_object_to_pool(obj, code, force_delete);
    }

    /// <summary>
    /// Tops the idle list up to required inactive objects, counting only idle ones; e.g. 1 idle
    /// with required 3 adds two. With use_code the code is already a full key. Codes whose prefab
    /// can't be found, or whose prefab opts out of pooling, are skipped.
    /// </summary>
    public void check_and_fill(string code, string asset_version, ObjectPrefabType type, int required, bool use_code = false) {
        if (!use_code) {
            code = UpdateCodeForType (code, asset_version, type);
        }
        
        bool add_success = true;

        if (!prefabs_by_code.ContainsKey(code)) {
            add_success = add_to_prefabs_by_code(type, code, asset_version);
        }
        
        if (!add_success)
            return;

        ObjectPropertiesCommon obj_props = prefabs_by_code[code].GetComponent<ObjectPropertiesCommon>();
        if (obj_props != null && !obj_props.StoreInPool) {
            return;
        }

        if(!objects_pool.ContainsKey(code)) {
            objects_pool.Add(code, new List<GameObject>());
        }
        
        if (objects_pool[code].Count < required) {
            for(int i = objects_pool[code].Count; i < required; i++) {
                GameObject added = add_to_pool(code, Vector3.zero, Quaternion.identity);
                added.gameObject.SetActive(false);
            }
        }
    }
}
