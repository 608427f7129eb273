/*
 * Gives registered map objects a timed boost highlight. It switches their eligible materials to a
 * boost shader and drives that shader's highlight and rim values from animation curves every
 * frame. Setup instantiates a helper prefab to read the boost material, the default shader values,
 * the timing curves and the set of shaders allowed to be switched; if any of these are missing,
 * public methods return early and no update job starts. Each object's entry keeps its animation
 * time, an on/off flag and the original shader of each switched material, which restoring relies
 * on. Objects turned off with fade-out play the release part of the curve, and the update loop
 * restores and removes them once it ends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BoostGameObjectRenderMgr : SubsystemMgrBase<BoostGameObjectRenderMgr> {

    /// <summary>
    /// Per-object state: isTurnOn keeps the pulse looping, currentAnimationTime is the position on
    /// the curves in seconds, and materialSet pairs each switched material with its original
    /// shader.
    /// </summary>
    private class BoostHelpInfo {
        public bool isTurnOn = true;
        public float currentAnimationTime = 0;
        public HashSet<MaterialAndBaseShaderPair> materialSet = new HashSet<MaterialAndBaseShaderPair>();
    }

    /// <summary>
    /// Used as a HashSet element; equality compares both fields, so the same material with the same
    /// base shader is stored once.
    /// </summary>
    private struct MaterialAndBaseShaderPair {
        public Material material;
        public Shader baseShader;
    }

    private  Material m_baseBoostMaterial;
    private  const string BOOST_HELP_PREFAB_NAME = "BoostEffectHelper";
    
    private const string HIGHLIGHT_LEVEL_SHADER_PROPETRY_NAME = "_HighlightLevel";
    private const string RIM_HIGHLIGHT_LEVEL_SHADER_PROPETRY_NAME = "_HexagonRimHiglight";
    private const string HIGHLIGHT_TEXTURE_SCALE_SHADER_PROPETRY_NAME = "_HexagonScale";
    private const string HIGHLIGHT_TEXTURE_MAP_SHADER_PROPETRY_NAME = "_HexagonBase";
    private const string HIGHLIGHT_COLOR_PROPETRY_NAME = "_Color";

    /// <summary>
    /// Both stay -1 until timing is read from BoostAnimationProperties.
    /// </summary>
    private float m_releaseStartTime = -1;
    private float m_animationEndTime = -1;

    private Shader m_boostShader;
    private int m_higlightValueShaderPropID;
    private int m_rimHiglightValueShaderPropID;
    private int m_higlightTextureScaleShaderPropID;
    private int m_higlightTextureMapShaderPropID;
    private int m_colorShaderPropID;

    private float m_baseHexagonTextureScaleValue = 1.0f;
    private Texture m_baseHexagonTexture;
    private Color m_color;
    
    private bool m_resourcesExist = false;

    private  Dictionary<MapObject, BoostHelpInfo> m_registeredMapObjectsDict;
    private  HashSet<MapObject> m_removeHelpSet;
    private BoostAnimationProperties m_animationProp;
    private  HashSet<Shader> m_allowToChangeShaders;

    protected override void OnMgrCreated() {
        // init resources
        bool resourcesExist = true;
        // These early returns leave the dictionaries null and m_resourcesExist false; the public
        // methods check that flag before touching the dictionaries.
        if (!ResourcesManager.isInstantinated) {
            return;
        }
        GameObject tempObj = ResourcesManager.FindPrefabForOtherObj(BOOST_HELP_PREFAB_NAME, "1");
        if (tempObj == null) {
            return;
        }
        // copy object, because animation-curve location
        tempObj = UnityEngine.Object.Instantiate(tempObj, Vector3.zero, Quaternion.identity) as GameObject;
        if (tempObj != null) {
            tempObj.SetActive(false);
            MeshRenderer rend = tempObj.GetComponent<MeshRenderer>();
            if (rend) {
                // The copy's material instance supplies the boost shader, and its texture, color
                // and scale become the defaults written into every switched material.
                m_baseBoostMaterial = tempObj.GetComponent<MeshRenderer>().material;
                if (m_baseBoostMaterial != null) {
                    m_boostShader = m_baseBoostMaterial.shader;
                    m_higlightValueShaderPropID = Shader.PropertyToID(HIGHLIGHT_LEVEL_SHADER_PROPETRY_NAME);
                    m_rimHiglightValueShaderPropID = Shader.PropertyToID(RIM_HIGHLIGHT_LEVEL_SHADER_PROPETRY_NAME);
                    m_higlightTextureScaleShaderPropID = Shader.PropertyToID(HIGHLIGHT_TEXTURE_SCALE_SHADER_PROPETRY_NAME);
                    m_higlightTextureMapShaderPropID = Shader.PropertyToID(HIGHLIGHT_TEXTURE_MAP_SHADER_PROPETRY_NAME);
                    m_colorShaderPropID = Shader.PropertyToID(HIGHLIGHT_COLOR_PROPETRY_NAME);
                    m_baseHexagonTexture = m_baseBoostMaterial.GetTexture(m_higlightTextureMapShaderPropID);
                    m_color = m_baseBoostMaterial.GetColor(m_colorShaderPropID);
                    m_baseHexagonTextureScaleValue = m_baseBoostMaterial.GetFloat(m_higlightTextureScaleShaderPropID);
                } else {
                    resourcesExist = false;
                }
            } else {
                resourcesExist = false;
            }

            m_animationProp = tempObj.GetComponent<BoostAnimationProperties>();
            if (m_animationProp) {
                // Release starts after the attack and pulse-hold durations, so an attack of 0.5 s
                // plus a hold of 1.0 s gives 1.5 s.
                m_releaseStartTime = m_animationProp.attackEffectTimeLong + m_animationProp.pulseHoldTimeLong;
                
                AnimationCurve attackToReleaseCurve = m_animationProp.BoostAnimationHighlightCurve;
                // The animation ends at the time of the highlight curve's last key.
                m_animationEndTime = attackToReleaseCurve.keys[attackToReleaseCurve.length - 1].time;
            } else {
                resourcesExist = false;
            }

            m_allowToChangeShaders = new HashSet<Shader>();
            // Only shaders used by materials under the prefab's first child may be switched. With
            // no children the set stays empty and registration switches no material.
            if (tempObj.transform.childCount != 0) {
                // collect sources
                HashSet<Material> tempMatSet = new HashSet<Material>();
                AddAllChildMatToSet(tempMatSet, tempObj.transform.GetChild(0));

                // collect info
                foreach (Material mat in tempMatSet) {
                    m_allowToChangeShaders.Add(mat.shader);
                }

            }
        } else {
            resourcesExist = false;
        }

        if (!resourcesExist) {
            Debug.LogWarning("!!! Resource  " + BOOST_HELP_PREFAB_NAME + " for BOOST not found !!!");
        } else {
            m_resourcesExist = true;
        }


        m_registeredMapObjectsDict = new Dictionary<MapObject, BoostHelpInfo>(8);
        m_removeHelpSet = new HashSet<MapObject>();
        if (m_resourcesExist) {
            Job.make(this.BoostUpdateRoutine());
        }
    }

    public void Create() {

    }

    /// <summary>
    /// Adds an object and switches its eligible materials. Without fade-in, its time starts at
    /// attackEffectTimeLong, which skips the attack part. Registering an object that is already
    /// present only turns it back on; this stops a pending fade-out but keeps its current time.
    /// </summary>
    public void RegisterMapObject(MapObject in_object, bool in_withFadeInAnimation) {

        if (!m_resourcesExist) {
            return;
        }

        if (!m_registeredMapObjectsDict.ContainsKey(in_object)) {
            BoostHelpInfo newHelperInfo = new BoostHelpInfo();
            newHelperInfo.isTurnOn = true;
            m_registeredMapObjectsDict.Add(in_object, newHelperInfo);
            CreateMaterialList(newHelperInfo, in_object.ObjectTransform);

			if (!in_withFadeInAnimation) {
				newHelperInfo.currentAnimationTime = m_animationProp.attackEffectTimeLong;
			}
        } else {
            m_registeredMapObjectsDict[in_object].isTurnOn = true;
        }
    }

    /// <summary>
    /// Restores the original shaders and collects materials again from the current hierarchy, for
    /// objects whose renderers changed. Animation time and on/off state are kept.
    /// </summary>
    public void Reset(MapObject in_object) {
        if (!m_resourcesExist) {
            return;
        }
        
        if (m_registeredMapObjectsDict.ContainsKey(in_object)) {
            BoostHelpInfo info = m_registeredMapObjectsDict[in_object];
            RestoreAndClearAllMaterials(info);
            CreateMaterialList(info, in_object.ObjectTransform);
        }
    }


    private void CreateMaterialList(BoostHelpInfo in_boostHelpInfoObj, Transform in_rootTransform) {

        // collect sources
        HashSet<Material> tempMatSet = new HashSet<Material>();
        AddAllChildMatToSet(tempMatSet, in_rootTransform);

        // collect info
        MaterialAndBaseShaderPair tempPair;
        foreach (Material mat in tempMatSet) {
            // Materials whose shader is not in the allowed set are left untouched. The original
            // shader is recorded before switching so it can be restored later.
            if (m_allowToChangeShaders.Contains(mat.shader)) {
                tempPair.material = mat;
                tempPair.baseShader = mat.shader;
                in_boostHelpInfoObj.materialSet.Add(tempPair);

                mat.shader = m_boostShader;
                SetDefaultShaderParams(mat);
            }
        }

        // init some props
        SetShaderParam(in_boostHelpInfoObj, 0, 0);
    }
    
    /// <summary>
    /// Walks the hierarchy depth-first, and a node with IgnoreBoost excludes its whole subtree.
    /// Reading .material gives each renderer its own instance, so switching shaders does not touch
    /// shared material assets, and the set keeps each instance once.
    /// </summary>
    private void AddAllChildMatToSet(HashSet<Material> inout_set, Transform in_rootTransform) {
        if (in_rootTransform.GetComponent<IgnoreBoost>() != null) {
            return;
        }
        SkinnedMeshRenderer skinned = in_rootTransform.GetComponent<SkinnedMeshRenderer>();

        if (skinned != null && skinned.material != null) {
            inout_set.Add(skinned.material);
        } 

        MeshRenderer renderer = in_rootTransform.GetComponent<MeshRenderer>();
        if (renderer != null && renderer.material != null) {
            inout_set.Add(renderer.material);
        } 
        for (int i = 0, imax = in_rootTransform.childCount; i < imax; ++i) {
            AddAllChildMatToSet(inout_set, in_rootTransform.GetChild(i));
        }
    }

    private void RestoreAndClearAllMaterials(BoostHelpInfo in_boostHelpInfoObj) {

        foreach (MaterialAndBaseShaderPair pair in in_boostHelpInfoObj.materialSet) {
            pair.material.shader = pair.baseShader;
        }

        in_boostHelpInfoObj.materialSet.Clear();
    }

    /// <summary>
    /// With fade-out, the entry stays and only stops looping; BoostUpdate restores and removes it
    /// after the curve ends. Without fade-out, the shaders are restored and the entry is removed at
    /// once.
    /// </summary>
    public void UnregisterMapObject(MapObject in_object, bool in_withFadeout) {

        if (!m_resourcesExist) {
            return;
        }

        if (m_registeredMapObjectsDict.ContainsKey(in_object)) {
            if (in_withFadeout) {
                m_registeredMapObjectsDict[in_object].isTurnOn = false;
            } else {
                foreach (MaterialAndBaseShaderPair pair in m_registeredMapObjectsDict[in_object].materialSet) {
                    pair.material.shader = pair.baseShader;
                }

                m_registeredMapObjectsDict.Remove(in_object);
            }
        }
    }

    /// <summary>
    /// Drops all entries without restoring shaders, so switched materials keep the boost shader.
    /// </summary>
    public void UnsafeClearAll() {
        if (!m_resourcesExist) {
            return;
        }

        m_registeredMapObjectsDict.Clear();
    }

    /// <summary>
    /// Puts back every object's original shaders, then forgets all objects.
    /// </summary>
    public void ClearAllWithRestoreMaterial() {
        if (!m_resourcesExist) {
            return;
        }

        foreach (KeyValuePair<MapObject, BoostHelpInfo > pair in m_registeredMapObjectsDict) {
            RestoreAndClearAllMaterials(pair.Value);
        }

        m_registeredMapObjectsDict.Clear();
    }

    private void SetDefaultShaderParams(Material in_material) {
        in_material.SetTexture(m_higlightTextureMapShaderPropID, m_baseHexagonTexture);
        in_material.SetColor(m_colorShaderPropID, m_color);
        in_material.SetFloat(m_higlightTextureScaleShaderPropID, m_baseHexagonTextureScaleValue);
    }

    private void BoostUpdate() {
        BoostHelpInfo tempHelpObj;
        foreach (KeyValuePair<MapObject, BoostHelpInfo> pair in m_registeredMapObjectsDict) {
            tempHelpObj = pair.Value;
            float tempTime = tempHelpObj.currentAnimationTime;
            tempTime += Time.deltaTime;
            // With release at 1.5 s and attack at 0.5 s, an object still turned on that reaches
            // 1.52 s jumps back to 0.5 s, so the pulse between attack end and release start
            // repeats. An object turned off runs on past 1.5 s until it passes the curve end time,
            // and is then queued for removal.
            if (tempTime > m_releaseStartTime) {
                if (tempHelpObj.isTurnOn) {
                    tempTime = m_animationProp.attackEffectTimeLong;
                } else {
                    if (tempTime > m_animationEndTime) {
                        m_removeHelpSet.Add(pair.Key); // unregister later
                        continue;
                    }
                }
            }
            tempHelpObj.currentAnimationTime = tempTime;

            // Both curves are sampled at the same time, so highlight and rim stay in step.
            float higlightValue = m_animationProp.BoostAnimationHighlightCurve.Evaluate(tempTime);
            float rimHiglightValue = m_animationProp.BoostAnimationRimHighlightCurve.Evaluate(tempTime);
            SetShaderParam(tempHelpObj, higlightValue, rimHiglightValue);
        }

        // here for safety, no effect on foreach collection
        foreach (MapObject obj in m_removeHelpSet) {
            UnregisterMapObject(obj, false);
            m_registeredMapObjectsDict.Remove(obj);
        }
        m_removeHelpSet.Clear();
    }

    private System.Collections.IEnumerator BoostUpdateRoutine() {
        while (true) {
            this.BoostUpdate();
            yield return null;
        }
    }

    /// <summary>
    /// Writes both highlight levels to every switched material of one object.
    /// </summary>
    private void SetShaderParam(BoostHelpInfo in_boostHelpInfoObj, float in_higlightLevel, float in_rimHighlight) {
        foreach (MaterialAndBaseShaderPair pair in in_boostHelpInfoObj.materialSet) {
            pair.material.SetFloat(m_higlightValueShaderPropID, in_higlightLevel);
            pair.material.SetFloat(m_rimHiglightValueShaderPropID, in_rimHighlight);
        }
    }
}
