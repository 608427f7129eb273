/*
 * Builds and caches UnitDetails for each unit class, keyed by the class id as a string.
 * GetAllUnits reads the "units" config, keeps the first item seen per class id and skips lab
 * classes and items classed neither "units" nor "perks", then walks them in factory_pos order
 * through AddUnit. AddUnit finds the lowest factory and lab levels able to build the class, looks
 * up the player's upgrade code for it in the current or visited world, and stores details of that
 * levelled unit. Factory configs are cached, while lab configs are re-read on each call.
 * UpdateUnit refreshes one entry and UpdateAllUnits clears both caches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class AllUnits
{
	/// <summary>
	/// An empty dictionary means the units have not been built; GetAllUnits rebuilds them then.
	/// </summary>
	private static Dictionary<string, UnitDetails> _unitsList = new Dictionary<string, UnitDetails>();
	private static List<Dictionary<string, object>> _factoriesConfigs = new List<Dictionary<string, object>>();

	public static List<UnitDetails> GetAllUnitsByType(string productionType)
	{
		List<UnitDetails> allUnitsByType = new List<UnitDetails>();

		var overallUnitsList = GetAllUnits();

        foreach (var unit in overallUnitsList)
		{
			// Matches productionType exactly against the unit's config classes.
			bool canBuildCurrentType = Array.IndexOf(unit.Value.Classes, productionType) != -1;
            if(canBuildCurrentType)
			{
				allUnitsByType.Add(unit.Value);
			}
		}

		return allUnitsByType;
	}

	public static Dictionary<string, UnitDetails> GetAllUnits()
	{
		if(_unitsList.Count == 0)
		{
			var allItems = MonoSingleton<Config>.get.Value<Dictionary<string, object>>("units");

			var allFactoriesConfigs = GetFactories();
			var laboratoryConfigs = GetUnitsLabs();
			
			// Keyed by factory_pos, so units are added in ascending factory_pos order; two classes
			// with the same factory_pos make Add throw.
			var unitsItems = new SortedDictionary<int, int>();
			var unitsClasses = new List<int>();

			if(allItems != null)
			{
				foreach(var item in allItems)
				{
					var itemConfig = item.Value as Dictionary<string, object>;

					var class_ = (int)itemConfig.GetValueOrDefault("class_id", 0);
					// Only the first item of each class id is used; later items of the same class
					// are skipped.
					if(unitsClasses.Contains(class_) || class_ == (int)ItemId.TECH_LAB || class_ == (int)ItemId.UNIT_LAB)
					{
						continue;
					}
					var classes = itemConfig.GetValueOrDefault("classes", null) as string[];
					if(classes == null || (Array.IndexOf(classes, "units") == -1 && Array.IndexOf(classes, "perks") == -1))
					{
						continue;
					}
					else
					{
						unitsClasses.Add(class_);
						unitsItems.Add((int)itemConfig.GetValueOrDefault("factory_pos", 0), (int)itemConfig.GetValueOrDefault("code", 0));
					}
				}
			
				foreach(var uI in unitsItems)
				{
					// The code passed on is only a starting point; AddUnit swaps it for the
					// player's upgrade code for the class.
					var unitConfig = LibProcessor.GetConfigUnitByCode(uI.Value);
					AddUnit(unitConfig, allFactoriesConfigs, laboratoryConfigs);
				}
			}
		}
		
		return _unitsList;
	}

    private static void AddUnit(Dictionary<string, object> unitConfig, List<Dictionary<string, object>> factoriesConfigs, List<Dictionary<string, object>> labsConfigs)
    {
        if (unitConfig == null)
            return;
        // The class id as a string is both the cache key and the value matched against
        // CanBuildClasses.
        var class_ = (unitConfig.GetValueOrDefault("class_id", string.Empty).ToString());

        if (class_ == ((int)ItemId.TECH_LAB).ToString() || class_ == ((int)ItemId.UNIT_LAB).ToString())
            return;

        // Stays Int32.MaxValue if no factory lists the class; with factories of level 3 and 1
        // listing it, the result is 1.
        int minFactoryLevel = Int32.MaxValue;

        foreach (var allFactoryConfig in factoriesConfigs)
        {
            var canBuild = allFactoryConfig.GetValueOrDefault("CanBuildClasses", null) as string[];

            if (canBuild == null || (canBuild != null && Array.IndexOf(canBuild, class_) == -1))
                continue;

            var factoryLevel = (int)allFactoryConfig.GetValueOrDefault("level", 0);
            if (factoryLevel < minFactoryLevel)
            {
                minFactoryLevel = factoryLevel;
            }
        }

        // Read from the config passed in, before unitConfig is replaced by the levelled unit
        // below, so classes come from that first config.
        var classes = unitConfig.GetValueOrDefault("classes", null) as string[];
        bool isLab = false;
        if (classes != null && Array.IndexOf(classes, "lab_unit") != -1)
        {
            isLab = true;
        }

        // Like minFactoryLevel, stays Int32.MaxValue when no lab lists the class.
        int minLabLevel = Int32.MaxValue;

        foreach (var labConfig in labsConfigs)
        {
            var canBuild = labConfig.GetValueOrDefault("CanBuildClasses", null) as string[];

            if (canBuild == null || (canBuild != null && Array.IndexOf(canBuild, class_) == -1))
                continue;

            var labLevel = (int)labConfig.GetValueOrDefault("level", 0);
            if (labLevel < minLabLevel)
            {
                minLabLevel = labLevel;
            }
        }


        var model = ClassSingleton<LibModel>.get.world;
        // When visiting, upgrades are read from the visited world instead of the player's own.
        if (MonoSingleton<App>.get.AppState == AppState.Visit)
            model = ClassSingleton<LibModel>.get.visit_world;

        int unitCode = 0;
        // The lookup runs inside ExecuteOnWorld so that Get reads from the chosen model; the
        // result comes out through the captured unitCode.
        ClassSingleton<LibModel>.get.ExecuteOnWorld(model, new System.Action(() =>
            {
                unitCode = ClassSingleton<LibModel>.get.Get("user", "upgrades", class_);
            }));

        if (unitCode == 0)
        {
            // Zero means no upgrade is recorded; then class id + 1 is used, so class 100 gives
            // code 101.
            unitCode = Int32.Parse(class_) + 1;
        }

        unitConfig = LibProcessor.GetConfigUnitByCode(unitCode); //now get levelled unit

        UnitDetails unitDetails = new UnitDetails(Int32.Parse(class_),
            new CostValueType((int)unitConfig.GetValueOrDefault("Cost", 0), (ResourceType)Enum.Parse(typeof(ResourceType), unitConfig.GetValueOrDefault("Resource", string.Empty).ToString())),
            unitCode,
            (int)unitConfig.GetValueOrDefault("level", 0), minFactoryLevel, minLabLevel, true, classes);
        unitDetails.LabUnit = isLab;
        // The indexer overwrites any existing entry, which is how UpdateUnit replaces a unit after
        // an upgrade.
        _unitsList[class_] = unitDetails;
    }

	private static List<Dictionary<string, object>> GetUnitsLabs()
	{
		List<Dictionary<string, object>> labConfigs = new List<Dictionary<string, object>>();

        // Returns an empty list if Config is not instantiated or has no "units_lab" codes.
        if (!MonoSingleton<Config>.isInstantinated)
            return labConfigs;

        var laboratoryCodesList = MonoSingleton<Config>.get.classToCode.GetValueOrDefault("units_lab", null);

        if (laboratoryCodesList == null)
            return labConfigs;
		
		for(int i = 0; i < laboratoryCodesList.Count; i++)
		{
			var configItem = LibProcessor.GetConfigItemByCode(laboratoryCodesList[i]);
			if(configItem == null)
				continue;
			labConfigs.Add(configItem);
		}
		return labConfigs;
	}
	
	private static List<Dictionary<string, object>> GetFactories()
	{
		// Only a non-empty list counts as cached; if no factories are found, the scan runs again
		// on the next call.
		if(_factoriesConfigs.Count > 0)
		{
			return _factoriesConfigs;
		}
		
		var allItems = MonoSingleton<Config>.get.Value<Dictionary<string, object>>("items");

		foreach(var item in allItems)
		{
			var itemConfig = item.Value as Dictionary<string, object>;
			
			var classes = itemConfig.GetValueOrDefault("classes", null) as string[];
			
			if(classes == null)
				continue;
			
			// Items classed as "factory", "new_factory" or "ship" all count as factories.
			if(Array.IndexOf(classes, "factory") != -1 || Array.IndexOf(classes, "new_factory") != -1 || Array.IndexOf(classes, "ship") != -1)
			{
				_factoriesConfigs.Add(itemConfig);
			}
		}

		return _factoriesConfigs;
	}

    public static void UpdateUnit(int newCode)
    {
        // Only the class id of newCode's config affects the result; AddUnit uses the player's
        // recorded upgrade code for that class.
        var unitConfig = LibProcessor.GetConfigUnitByCode(newCode);
        if (unitConfig == null)
            return;

        AddUnit(unitConfig, GetFactories(), GetUnitsLabs());
    }
	
	public static void UpdateAllUnits()
	{
        // Clearing both caches makes the next GetAllUnits rebuild factories and all units from
        // config.
        _factoriesConfigs.Clear();
        _unitsList.Clear();
	}
}
