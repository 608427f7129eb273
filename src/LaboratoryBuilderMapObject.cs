/*
 * Builder-mode laboratory. It shows a research hint bubble when some upgrade is affordable, and
 * shows the class being upgraded on its progress bubble while working. CanResearch caches its
 * answer until CanResearchActual is set back to false. It gathers the unit classes buildable at
 * three factories' current upgrade levels, then looks for a unit this laboratory upgrades that has
 * an upgrade target, an affordable price and a research level within the laboratory's level.
 */
using System;
using System.Collections.Generic;
using Object = System.Object;
using UnityEngine;


public class LaboratoryBuilderMapObject : BuilderMapObject
{
    /// <summary>
    /// Cache flag for CanResearch. Setting it to false forces the next check to recompute.
    /// </summary>
    public bool CanResearchActual;
    private bool _canResearch;
    public override void UpdateHintBubble()
    {
        // The bubble shows only in builder mode for an unselected laboratory that is neither
        // building nor working and can research. Otherwise any existing bubble goes back to the
        // pool.
        if (CanResearch() && !Selected && !(ObjState is BuildingProcessState) && !(ObjState is WorkingProcessState)
			&& (MonoSingleton<App>.Get.AppState == AppState.Builder) && ObjectTransform != null)
        {
			//бабл ареда создается только для локального мира
			if(_hintBubble == null)
			{
				_hintBubble = ObjectsPool.instance.request_obj_instance("800002", "1", GameObject.transform.position, Quaternion.identity, ObjectPrefabType.Bubble);
			}

			if(_hintBubble == null)
			{
				return;
			}

			SetBubbleRotationScript(_hintBubble, this.BubbleOffset, true);

            HintBubble areaBubble = _hintBubble.GetComponent<HintBubble>();
            areaBubble.UpdateHint(GlobalConstants.BubblesStrings.Research, string.Empty);
		}
		else if(_hintBubble != null)
        {
            ReturnHintBubbleToPool();
        }
    }

    private bool CanResearch()
    {
        if (CanResearchActual)
        {
            return _canResearch;
        }
        _canResearch = false;

        int level = (int) Properties.GetValueOrDefault("level", 0);

        // Each factory's current upgrade code selects its config item, and a factory without a
        // config adds no classes.
        int attackFactoriesLevel = ClassSingleton<LibModel>.Get.Get("user", "upgrades", (50100).ToString());
        var attackFactoryConfig = LibProcessor.GetConfigItemByCode(attackFactoriesLevel);

        int defenceFactoriesLevel = ClassSingleton<LibModel>.Get.Get("user", "upgrades", (90100).ToString());
        var defenceFactoryConfig = LibProcessor.GetConfigItemByCode(defenceFactoriesLevel);

        int supportFactoriesLevel = ClassSingleton<LibModel>.Get.Get("user", "upgrades", (50200).ToString());
        var supportFactoryConfig = LibProcessor.GetConfigItemByCode(supportFactoriesLevel);

        List<string> canBuildClasses = new List<string>();
        FillCanBuildClasses(attackFactoryConfig, canBuildClasses);
        FillCanBuildClasses(defenceFactoryConfig, canBuildClasses);
        FillCanBuildClasses(supportFactoryConfig, canBuildClasses);

	    if (canBuildClasses.Count > 0)
	    {


		    foreach (KeyValuePair<string, UnitDetails> rec in AllUnits.GetAllUnits())
		    {
			    if (!canBuildClasses.Contains(rec.Value.ClassId.ToString()))
			    {
					continue;
			    }

			    // UpgradeClasses holds unit keys, and a unit missing from that list is skipped.
			    string[] canBeUpgradedClasses = Properties.GetValueOrDefault("UpgradeClasses") as string[];
			    if (canBeUpgradedClasses == null || Array.IndexOf(canBeUpgradedClasses, rec.Key) == -1)
			    {
					continue;
			    }


			    int unitTypeCode = ClassSingleton<LibModel>.Get.Get("user", "upgrades", rec.Key);

			    // With no recorded upgrade, the lookup falls back to the key plus one. Example:
			    // key 1000 reads config 1001.
			    if (unitTypeCode == 0)
			    {
				    unitTypeCode = int.Parse(rec.Key) + 1;
			    }

			    var unit = LibProcessor.GetConfigUnitByCode(unitTypeCode);
			    int upgradeToClass = (int) unit.GetValueOrDefault("UpgradeTo", 0);
			    if (upgradeToClass == 0)
			    {
				    continue;
			    }

			    var upgradedUnit = LibProcessor.GetConfigUnitByCode(upgradeToClass);
			    if (upgradedUnit == null)
			    {
				    continue;
				}

			    int upgradePrice = (int) unit.GetValueOrDefault("UpgradeCost", 0);
			    var upgradeResource = ResourceType.none;
			    EnumUtils.TryParse(unit.GetValueOrDefault("UpgradeResource", ResourceType.none).ToString(),
				    out upgradeResource);
			    int upgradeLvl = (int) upgradedUnit.GetValueOrDefault("ResearchLevel", 0);
			    // A unit qualifies when it has a resource and a positive price, the user holds at
			    // least that amount, and the upgraded unit's ResearchLevel does not exceed this
			    // laboratory's level. The first qualifying unit ends the search.
			    if (upgradeResource != ResourceType.none && 
					upgradePrice > 0 && 
					ClassSingleton<LibModel>.Get.Get("user", "resources", upgradeResource.ToString()) >= upgradePrice &&
			        upgradeLvl <= level)
			    {
					_canResearch = true;
					break;
			    }
		    }
	    }

	    // The result is cached even when it is false, including when no factory class was found.
	    CanResearchActual = true;

        return _canResearch;
    }

    private void FillCanBuildClasses(Dictionary<string, object> factoryConfig, List<string> canBuildClasses)
    {
		if(factoryConfig == null) return;
		
		// Classes from the three factories are appended one after another, so a class may appear
		// more than once.
		string[] classes = factoryConfig.GetValueOrDefault("CanBuildClasses") as string[];
		if(classes == null) return;

		canBuildClasses.AddRange(classes);
    }
	
	private int GetMaxFactoryLevel(string factoryClass)
	{
		var factoryClassLevel  =  ClassSingleton<LibModel>.Get.Get("user", "upgrades", factoryClass);
		
		var factoryConfig = LibProcessor.GetConfigItemByCode(factoryClassLevel);
		int factoryLevel = 0;
		if(factoryConfig != null) factoryLevel = (int) factoryConfig.GetValueOrDefault("level", 0);
		
		return factoryLevel;
	}
	
	protected override ResourceType GetConsumingResourceInWorkingState()
	{
		return GetConsumingResourceByUnitByParamName("upgrade_class");
	}			
				
	protected override void SetupIconForProgress()
	{
		ObjectPropertiesCommon bubbleObjectPropertiesCommon =
			_progressBubble.GetComponent<ObjectPropertiesCommon>();

		if(bubbleObjectPropertiesCommon == null)
		{
			return;
		}

		if (ObjState is WorkingProcessState && GetObjectType() != MapObjectType.Obstacle)
		{
			bubbleObjectPropertiesCommon.BubbleIconGroupTransform.gameObject.SetActive(true);
			bubbleObjectPropertiesCommon.BubbleIcon.Active = true;

			// -1 means no icon. Only an object whose Classes include laboratory reads the
			// upgrading class from its map record.
			var iconClass = -1;
			if (Array.IndexOf(Classes, "laboratory") != -1)
			{
				iconClass = ClassSingleton<LibModel>.Get.Get("map", ObjectId.ToString(), "upgrade_class");
			}

			// The icon is set only when the class differs from the last one shown, so repeated
			// progress updates leave it alone.
			if (iconClass != -1 && _lastIconClassForProgress != iconClass)
			{
				FormUtility.SetIcon(ref bubbleObjectPropertiesCommon.BubbleIcon, iconClass, "PureGUI", true);
			}
				
			_lastIconClassForProgress = iconClass;
		}
		else
		{
			// Clearing the last class forces the icon to be set again the next time work starts.
			_lastIconClassForProgress = -1;
			if (bubbleObjectPropertiesCommon.BubbleIconGroupTransform.gameObject.activeSelf)
			{
				bubbleObjectPropertiesCommon.BubbleIconGroupTransform.gameObject.SetActive(false);
			}
		}
	}

	
}
