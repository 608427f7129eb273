/*
 * Swaps the shaders of selected materials on registered map objects to a freeze shader and
 * animates its level over time. OnMgrCreated reads everything it needs from an inactive instance
 * of a helper prefab: the freeze shader, property IDs, the default texture and UV scale, the
 * animation timings and the set of replaceable shaders. It starts a per-frame job only if all of
 * these were found. RegisterMapObject swaps shaders and records each material with its original
 * shader. The job advances each object's time, drives the level from a curve, and restores and
 * drops objects whose fade-out has finished; the unregister and clear methods restore shaders
 * directly.
 */
using System;

using UnityEngine;

using System.Collections.Generic;


public class FreezeGameObjectRenderMgr : SubsystemMgrBase<FreezeGameObjectRenderMgr>
{
	// prefab with Freeze material;
	const string FREEZE_HELP_PREFAB_NAME = "FreezeEffectHelper";
	/// <summary>
	/// These names are resolved to IDs once in OnMgrCreated. The level is written every frame,
	/// while the texture and UV scale are written only when a material is first switched.
	/// </summary>
	const string GRANGE_LEVEL_SHADER_PROPETRY_NAME = "_GrangeLevel";
	const string GRANGE_TEXTURE_SHADER_PROPETRY_NAME = "_NoiseTex";
	const string GRANGEUV_TEXTURE_SHADER_PROPETRY_NAME = "_GrangeUVScale";

	Material m_baseMaterial;
	Shader m_freezeShader;
	int m_grangeValueShaderPropID;
	int m_grangeTextureShaderPropID;
	int m_grangeUVTextureShaderPropID;
	Texture m_baseGrangeTexture;
	float m_baseGrangeUVLevel;
	/// <summary>
	/// Set only if the renderer, material and animation properties were all found; every public
	/// method returns early while it is false.
	/// </summary>
	bool m_resourcesExist;


	BoostAnimationProperties m_animationProp;

	/// <summary>
	/// After this time a still-on object loops back to attackEffectTimeLong, and a turned-off one
	/// keeps running to m_animationEndTime. Both stay -1 when the animation properties are missing,
	/// but the update job then never starts.
	/// </summary>
	float m_releaseStartTime = -1.0f;
	float m_animationEndTime = -1.0f;

	struct MaterialAndBaseShaderPair
	{
		public Material material;
		public Shader baseShader;
	}

	// Single Game Object in cache description
	class FreezeHelpInfo
	{
		/// <summary>
		/// Becomes false when UnregisterMapObject asks for a fade-out; FreezeUpdate then lets the
		/// time run past the hold range to the curve end and removes the entry.
		/// </summary>
		public bool isTurnOn;

		public float currentAnimationTime;

		public HashSet<MaterialAndBaseShaderPair> materialSet;

		public FreezeHelpInfo()
		{
			isTurnOn = true;
			currentAnimationTime = 0.0f;
			materialSet = new HashSet<MaterialAndBaseShaderPair>();
		}
	}

	Dictionary<MapObject, FreezeHelpInfo> m_registeredMapObjectsDict;

	// help set for remove
	HashSet<MapObject> m_removeHelpSet;

	/// <summary>
	/// Shaders of the materials under the helper prefab's first child; only materials using one of
	/// these shaders are switched.
	/// </summary>
	HashSet<Shader> m_allowToChangeShaders;

	protected override void OnMgrCreated()
	{
		bool isResourcesCollected = true;

		// The prefab is instantiated and deactivated so its components can be read without it
		// being rendered.
		GameObject newObj = ResourcesManager.FindPrefabForOtherObj(FREEZE_HELP_PREFAB_NAME, "1");
		newObj = UnityEngine.Object.Instantiate(newObj, Vector3.zero, Quaternion.identity) as GameObject;
		if (newObj != null)
		{
			newObj.SetActive(false);

			// Get Material and Shader
			MeshRenderer renderer = newObj.GetComponent<MeshRenderer>();
			if (renderer)
			{
				m_baseMaterial = newObj.GetComponent<MeshRenderer>().material;
				if (m_baseMaterial != null)
				{
					m_freezeShader = m_baseMaterial.shader;
					m_grangeValueShaderPropID = Shader.PropertyToID(GRANGE_LEVEL_SHADER_PROPETRY_NAME);
					m_grangeTextureShaderPropID = Shader.PropertyToID(GRANGE_TEXTURE_SHADER_PROPETRY_NAME);
					m_grangeUVTextureShaderPropID = Shader.PropertyToID(GRANGEUV_TEXTURE_SHADER_PROPETRY_NAME);

					// save default values
					m_baseGrangeTexture = m_baseMaterial.GetTexture(m_grangeTextureShaderPropID);
					m_baseGrangeUVLevel = m_baseMaterial.GetFloat(m_grangeUVTextureShaderPropID);
				}
				else
				{
					isResourcesCollected = false;
				}
			}
			else
			{
				isResourcesCollected = false;
			}

			// get animation prop
			m_animationProp = newObj.GetComponent<BoostAnimationProperties>();
			if (m_animationProp)
			{
				// With attackEffectTimeLong 0.5 and pulseHoldTimeLong 1.0, the release starts at
				// 1.5.
				m_releaseStartTime = m_animationProp.attackEffectTimeLong + m_animationProp.pulseHoldTimeLong;

				AnimationCurve curve = m_animationProp.BoostAnimationHighlightCurve;
				// The time of the curve's last key marks the end of the fade-out.
				m_animationEndTime = curve.keys[curve.length - 1].time;
			}
			else
			{
				isResourcesCollected = false;
			}


			// collect shaders which are allowed to be replaced by the freeze shader
			m_allowToChangeShaders = new HashSet<Shader>();
			// With no child the set stays empty, so registration switches no material.
			if (newObj.transform.childCount != 0)
			{
				HashSet<Material> allDifferentMaterialsFromFreezeFX = new HashSet<Material>();
				AddAllChildMatToSet(allDifferentMaterialsFromFreezeFX, newObj.transform.GetChild(0));

				foreach (Material curMat in allDifferentMaterialsFromFreezeFX)
				{
					m_allowToChangeShaders.Add(curMat.shader);
				}
			}

		}
		else
		{
			isResourcesCollected = false;
		}

		if (!isResourcesCollected)
		{
			Debug.LogWarning("!!! Resource  FreezeEffectHelper for BOOST not found !!!");
		}
		else
		{
			m_resourcesExist = true;
		}

		m_registeredMapObjectsDict = new Dictionary<MapObject, FreezeHelpInfo>(8);

		m_removeHelpSet = new HashSet<MapObject>();

		// The job loops for as long as it runs, calling FreezeUpdate once per frame.
		if (m_resourcesExist)
			Job.make(FreezeUpdateRoutine());
	}

	public void Create()
	{
	}

	/// <summary>
	/// On first registration the entry is added and its shaders are switched with the level at 0.
	/// Without fade-in the time starts at attackEffectTimeLong, which skips the rise. A repeat call
	/// only turns the entry back on and keeps its time, so a fading object is pulled back into the
	/// hold loop on the next update.
	/// </summary>
	public void RegisterMapObject(MapObject in_object, bool in_withFadeInAnimation)
	{
		if (!m_resourcesExist || in_object.ObjectTransform == null)
			return;

		if (!m_registeredMapObjectsDict.ContainsKey(in_object))
		{
			FreezeHelpInfo helpInfo = new FreezeHelpInfo();
			helpInfo.isTurnOn = true;
			m_registeredMapObjectsDict.Add(in_object, helpInfo);

			// build material pair set
			this.CreateMaterialList(helpInfo, in_object.ObjectTransform);

			if (!in_withFadeInAnimation)
			{
				helpInfo.currentAnimationTime = m_animationProp.attackEffectTimeLong;
			}
		}
		else
		{
			m_registeredMapObjectsDict[in_object].isTurnOn = true;
		}
	}

	/// <summary>
	/// Restores the original shaders and rebuilds the material set from the current hierarchy; the
	/// entry's animation time and on state are kept.
	/// </summary>
	public void Reset(MapObject in_object)
	{
		if (!m_resourcesExist)
			return;

		if (m_registeredMapObjectsDict.ContainsKey(in_object))
		{
			FreezeHelpInfo helpInfo = m_registeredMapObjectsDict[in_object];
			this.RestoreAndClearAllMaterials(helpInfo);
			this.CreateMaterialList(helpInfo, in_object.ObjectTransform);
		}
	}

	void CreateMaterialList(FreezeHelpInfo in_boostHelpInfoObj, Transform in_rootTransform)
	{
		HashSet<Material> allDifferentMaterials = new HashSet<Material>();
		AddAllChildMatToSet(allDifferentMaterials, in_rootTransform);

		// Add latestly for repeate
		MaterialAndBaseShaderPair pairs;
		foreach (Material curMat in allDifferentMaterials)
		{
			if (m_allowToChangeShaders.Contains(curMat.shader))
			{
				// The original shader is stored before the swap so it can be restored later.
				pairs.material = curMat;
				pairs.baseShader = curMat.shader;
				in_boostHelpInfoObj.materialSet.Add(pairs);

				// setup boost shader
				curMat.shader = m_freezeShader;

				this.SetDefaultShaderParams(curMat);
			}
		}

		// Level 0 makes the switched materials start from the base value until the next update
		// evaluates the curve.
		this.SetShaderParam(in_boostHelpInfoObj, 0.0f);
	}

	/// <summary>
	/// Walks the hierarchy depth first, and a transform with IgnoreBoost excludes itself and all of
	/// its children. Reading .material gives each renderer its own material instance, so shader
	/// changes stay on that renderer, and the set keeps each instance once.
	/// </summary>
	void AddAllChildMatToSet(HashSet<Material> inout_set, Transform in_rootTransform)
	{
		if (in_rootTransform.GetComponent<IgnoreBoost>() != null)
		{
			return;
		}

		SkinnedMeshRenderer skin = in_rootTransform.GetComponent<SkinnedMeshRenderer>();

		if (skin != null && skin.material != null)
		{
			inout_set.Add(skin.material);
		}

		MeshRenderer meshRender = in_rootTransform.GetComponent<MeshRenderer>();
		if (meshRender != null && meshRender.material != null)
		{
			inout_set.Add(meshRender.material);
		}

		int childCount = in_rootTransform.childCount;
		for (int i = 0; i < childCount; ++i)
		{
			AddAllChildMatToSet(inout_set, in_rootTransform.GetChild(i));
		}
	}

	void RestoreAndClearAllMaterials(FreezeHelpInfo in_boostHelpInfoObj)
	{
		foreach (MaterialAndBaseShaderPair pair in in_boostHelpInfoObj.materialSet)
		{
			pair.material.shader = pair.baseShader;
		}
		in_boostHelpInfoObj.materialSet.Clear();
	}

	/// <summary>
	/// With fade-out the entry stays, and FreezeUpdate removes it when the curve ends. Without
	/// fade-out the shaders are restored and the entry is removed at once.
	/// </summary>
	public void UnregisterMapObject(MapObject in_object, bool in_withFadeout)
	{
		if (!m_resourcesExist)
			return;

		if (m_registeredMapObjectsDict.ContainsKey(in_object))
		{
			if (in_withFadeout)
			{
				m_registeredMapObjectsDict[in_object].isTurnOn = false;
			}
			else
			{
				FreezeHelpInfo helpInfo = m_registeredMapObjectsDict[in_object];
				foreach (MaterialAndBaseShaderPair pairs in helpInfo.materialSet)
				{
					pairs.material.shader = pairs.baseShader;
				}
				m_registeredMapObjectsDict.Remove(in_object);
			}
		}
	}

	/// <summary>
	/// Drops every entry without restoring shaders, so switched materials keep the freeze shader.
	/// </summary>
	public void UnsafeClearAll()
	{
		if (!m_resourcesExist)
			return;

		m_registeredMapObjectsDict.Clear();
	}

	public void ClearAllWithRestoreMaterial()
	{
		if (!m_resourcesExist)
			return;

		foreach (var pair in m_registeredMapObjectsDict)
		{
			RestoreAndClearAllMaterials(pair.Value);
		}

		m_registeredMapObjectsDict.Clear();
	}

	void SetDefaultShaderParams(Material in_material)
	{
		in_material.SetTexture(m_grangeTextureShaderPropID, m_baseGrangeTexture);
		in_material.SetFloat(m_grangeUVTextureShaderPropID, m_baseGrangeUVLevel);
	}

	/// <summary>
	/// Each entry's time grows by Time.deltaTime. With a release start of 1.5 and an attack time of
	/// 0.5, an on entry that goes from 1.49 to 1.51 is set back to 0.5, so it loops between 0.5 and
	/// 1.5. An off entry keeps going until it passes the curve end, and is then queued for removal.
	/// </summary>
	private void FreezeUpdate()
	{
		// update values 
		FreezeHelpInfo curValue;
		foreach (var pair in m_registeredMapObjectsDict)
		{
			curValue = pair.Value;

			float tmpCurrentTime = curValue.currentAnimationTime;

			tmpCurrentTime += Time.deltaTime;

			if (tmpCurrentTime > m_releaseStartTime)
			{
				if (curValue.isTurnOn)
				{
					tmpCurrentTime = m_animationProp.attackEffectTimeLong;
				}
				else
				{
					if (tmpCurrentTime > m_animationEndTime)
					{
						// Removal is queued because the dictionary cannot change while it is being
						// enumerated.
						m_removeHelpSet.Add(pair.Key);

						// skip disable material updating
						continue;
					}
				}
			}

			curValue.currentAnimationTime = tmpCurrentTime;

			float grangeLevel = m_animationProp.BoostAnimationHighlightCurve.Evaluate(tmpCurrentTime);
			this.SetShaderParam(curValue, grangeLevel);
		}

		// Clear Complete
		foreach (var pair in m_removeHelpSet)
		{
			// UnregisterMapObject without fade-out restores the original shaders and removes the
			// entry.
			UnregisterMapObject(pair, false);
			m_registeredMapObjectsDict.Remove(pair);
		}
		m_removeHelpSet.Clear();
	}

	System.Collections.IEnumerator FreezeUpdateRoutine()
	{
		while (true)
		{
			FreezeUpdate();
			// Yielding null resumes the loop on the next frame.
			yield return null;
		}
	}


	void SetShaderParam(FreezeHelpInfo in_helpInfoObj, float in_grangeLevel)
	{
		foreach (MaterialAndBaseShaderPair pair in in_helpInfoObj.materialSet)
		{
			pair.material.SetFloat(m_grangeValueShaderPropID, in_grangeLevel);
		}
	}
}
