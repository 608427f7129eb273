using UnityEngine;

using System.Collections.Generic;
using System;

/// <summary>
/// Swaps per-object materials for an effect and restores them later. Each child object can belong
/// to only one active effect per root at a time.
/// </summary>
public class GameObjectMaterialSwitchMgr : SubsystemMgrBase<GameObjectMaterialSwitchMgr>
{
	public enum EFFECT_TYPE_ENUM
	{
		NONE,
		BOOST,
		HIGHLIGHT,
		FREEZE,
		DAMAGED
	};

	class BaseMaterialAndCurrentMaterialPair
	{
		public bool isSkinRender;
		public Material baseMaterial;
		public Material currentCloneEffectMaterial;
	};

	// single effect story
	class SingleEffectHelpInfo
	{
		// for restore
		public Dictionary<GameObject, BaseMaterialAndCurrentMaterialPair> m_baseMaterialDict = new Dictionary<GameObject, BaseMaterialAndCurrentMaterialPair>();
		// for release list
		public HashSet<Material> m_materialHolder = new HashSet<Material>();
	};

	// all effect for one root GameObject
	class AllEffectsHelpInfo
	{
		// for every effect
		public Dictionary<EFFECT_TYPE_ENUM, SingleEffectHelpInfo> m_effectDict = new Dictionary<EFFECT_TYPE_ENUM, SingleEffectHelpInfo>();
		// for check if we try to process same object twise
		public HashSet<GameObject> m_usedGameObjects = new HashSet<GameObject>();
	};

	// if we have a case (and we have it) when we try process multiple effect for one pack - first we independent
	// instantinate new clone material for every game object, get record for effect
	// secondly remember or cashed ever game object mechanism for relese effect and return cloned materal and release it

	Dictionary<GameObject, AllEffectsHelpInfo> m_EffectHelperDictionaty = new Dictionary<GameObject, AllEffectsHelpInfo>();

	public HashSet<Material> GetMaterialListOfEffectInGameObject(GameObject in_rootGameObject, EFFECT_TYPE_ENUM in_effectType)
	{
		if(m_EffectHelperDictionaty.ContainsKey(in_rootGameObject))
		{
			AllEffectsHelpInfo allEffectsInfo = m_EffectHelperDictionaty[in_rootGameObject];
			if(allEffectsInfo.m_effectDict.ContainsKey(in_effectType))
			{
				return allEffectsInfo.m_effectDict[in_effectType].m_materialHolder;
			}
		}
		else
		{
			fxLog.Error(this, "!!! Try get matrial set, but object without curent object");
		}
		return new HashSet<Material>();
	}

	public HashSet<Material> StartMaterialEffectToGameObject(GameObject in_rootGameObject, EFFECT_TYPE_ENUM in_effectType)
	{
		MaterialEffectObjectSet materialEffectSet = in_rootGameObject.GetComponent<MaterialEffectObjectSet>();
		if (materialEffectSet == null)
		{
			return null;
		}

		if (in_effectType == EFFECT_TYPE_ENUM.NONE)
		{
			return null;
		}

		GameObject[] gameObjectsArray = null;

		switch (in_effectType)
		{
			case EFFECT_TYPE_ENUM.BOOST:
				gameObjectsArray = materialEffectSet.m_boost;
				break;
			case EFFECT_TYPE_ENUM.HIGHLIGHT:
				gameObjectsArray = materialEffectSet.m_higlight;
				break;
			case EFFECT_TYPE_ENUM.FREEZE:
				gameObjectsArray = materialEffectSet.m_freeze;
				break;
			// An effect type without a case would leave the array null, and the foreach below
			// would throw.
			case EFFECT_TYPE_ENUM.DAMAGED: gameObjectsArray = materialEffectSet.m_damaged; break;

		}

		AllEffectsHelpInfo allEffectInfo;
		if (m_EffectHelperDictionaty.ContainsKey(in_rootGameObject))
		{
			allEffectInfo = m_EffectHelperDictionaty[in_rootGameObject];
		}
		else
		{
			allEffectInfo = new AllEffectsHelpInfo();
			m_EffectHelperDictionaty.Add(in_rootGameObject, allEffectInfo);
		}

		SingleEffectHelpInfo singleEffectInfo;
		if (allEffectInfo.m_effectDict.ContainsKey(in_effectType))
		{
			singleEffectInfo = allEffectInfo.m_effectDict[in_effectType];
			// Restarting an effect clears the returned material set but keeps the earlier
			// base-material records. Objects already in use are skipped, so they are not re-added.
			singleEffectInfo.m_materialHolder.Clear();
		}
		else
		{
			singleEffectInfo = new SingleEffectHelpInfo();
			allEffectInfo.m_effectDict.Add(in_effectType, singleEffectInfo);
		}

		HashSet<Material> changedMatrialSet = null;

		foreach (GameObject curObject in gameObjectsArray)
		{
			// check if we are already use this object for any process
			if (allEffectInfo.m_usedGameObjects.Contains(curObject))
			{
				continue;
			}

			BaseMaterialAndCurrentMaterialPair prepMaterial = PrepareMatPairToGameObject(curObject);
			if (prepMaterial != null)
			{
				// Objects without a usable renderer are still marked as used, so no later effect
				// of this root will try them until this effect stops.
				singleEffectInfo.m_baseMaterialDict.Add(curObject, prepMaterial);
				singleEffectInfo.m_materialHolder.Add(prepMaterial.currentCloneEffectMaterial);
			}
			allEffectInfo.m_usedGameObjects.Add(curObject);
		}

		changedMatrialSet = singleEffectInfo.m_materialHolder;

		return changedMatrialSet;
	}

	public void StopMaterialEffectToGameObject(GameObject in_rootGameObject, EFFECT_TYPE_ENUM in_effectType)
	{
		if (in_rootGameObject == null)
		{
			return;
		}

		if (m_EffectHelperDictionaty.ContainsKey(in_rootGameObject))
		{
			AllEffectsHelpInfo allEffectInfo = m_EffectHelperDictionaty[in_rootGameObject];
			if (allEffectInfo.m_effectDict.ContainsKey(in_effectType))
			{
				SingleEffectHelpInfo singleEffectInfo = allEffectInfo.m_effectDict[in_effectType];

				// restore base materijals
				foreach (KeyValuePair<GameObject, BaseMaterialAndCurrentMaterialPair> nextObject in singleEffectInfo.m_baseMaterialDict)
				{
					// get object from dict
					BaseMaterialAndCurrentMaterialPair materialPair = nextObject.Value;

				    if (materialPair.isSkinRender)
					{
						SkinnedMeshRenderer renderer = nextObject.Key.GetComponent<SkinnedMeshRenderer>();
                        // The saved shared material is assigned back. This drops the
                        // per-renderer instance the effect was using.
                        renderer.sharedMaterial = materialPair.baseMaterial;
					}
					else
					{
						MeshRenderer associator = nextObject.Key.GetComponent<MeshRenderer>();
                        associator.sharedMaterial = materialPair.baseMaterial;
					}
					UnityEngine.Object.Destroy(materialPair.currentCloneEffectMaterial);
					allEffectInfo.m_usedGameObjects.Remove(nextObject.Key);
				}

				// dismiss loaded resources

				singleEffectInfo.m_baseMaterialDict.Clear();
				singleEffectInfo.m_materialHolder.Clear();

				//removing all data
				allEffectInfo.m_effectDict.Remove(in_effectType);
			}

			// The root entry goes away once no effect remains, including when an unknown effect
			// type was asked to stop.
			if (allEffectInfo.m_effectDict.Count == 0)
			{
				m_EffectHelperDictionaty.Remove(in_rootGameObject);
			}
		}
	}

	/// <summary>
	/// Returns null when the object has neither renderer with a material. A skinned renderer takes
	/// priority, and then the mesh renderer is never checked.
	/// </summary>
	static BaseMaterialAndCurrentMaterialPair PrepareMatPairToGameObject(GameObject in_gameObject)
	{
		BaseMaterialAndCurrentMaterialPair cashedPair = null;
		SkinnedMeshRenderer skin = in_gameObject.GetComponent<SkinnedMeshRenderer>();
		if (skin != null)
		{
			if (skin.sharedMaterial != null)
			{
				cashedPair = new BaseMaterialAndCurrentMaterialPair();

                // Save the shared material before reading .material, since that call gives the
                // renderer its own instance, which is the one returned for the effect.
                var newMaterial = skin.sharedMaterial; // set cashed info for later restore process
				cashedPair.baseMaterial = newMaterial;

				// save effected material for release
				cashedPair.currentCloneEffectMaterial = skin.material;
				cashedPair.isSkinRender = true;
			}
		}
		else
		{
			MeshRenderer meshRender = in_gameObject.GetComponent<MeshRenderer>();
			if (meshRender != null && meshRender.sharedMaterial != null)
			{
				cashedPair = new BaseMaterialAndCurrentMaterialPair();

				Material newMaterial = meshRender.sharedMaterial; // set cashed info for later restore process
				cashedPair.baseMaterial = newMaterial;

				// save effected material for release
				cashedPair.currentCloneEffectMaterial = meshRender.material;
				cashedPair.isSkinRender = false;
			}
		}
		return cashedPair;
	}
}
