/*
 * Builds statue item data from config and caches it in one static dictionary grouped by
 * StatueType. GetAllStatues fills the cache only when it is empty and a techLab is given, taking
 * codes from the "statue" entry of Config.classToCode. GetStatueDataByCode turns each code into
 * StatueItemData; with a techLab it dry-runs a CreateAction to set lock state, build time and lock
 * texts. The lock state of the first techLab used stays cached until Reset.
 */
using System;
using System.Collections.Generic;


public static class AllStatues
{
	/// <summary>
	/// An empty dictionary means the cache has not been built yet.
	/// </summary>
	private static Dictionary<StatueType, List<StatueItemData>> _statuesList = new Dictionary<StatueType, List<StatueItemData>>();

    public static List<StatueItemData> GetAllStatuesByType(StatueType type, MapObject techLab)
    {
        Dictionary<StatueType, List<StatueItemData>> statuesByType = GetAllStatues(techLab);
        // Returns null when no statue of the given type exists.
        List<StatueItemData> statues = statuesByType.GetValueOrDefault(type, null);
        return statues;
    }
    
    public static Dictionary<StatueType, List<StatueItemData>> GetAllStatues(MapObject techLab)
    {
        // With no techLab the cache is returned as it is, even if empty, and is not built.
        if (techLab == null)
        {
            return _statuesList;
        }

        if (_statuesList.Count == 0)
        {
            var codesList = MonoSingleton<Config>.get.classToCode.GetValueOrDefault("statue", null);

            // With no statue codes the cache stays empty, so the next call tries the build again.
            if (codesList == null)
                return _statuesList;

            foreach (var itemCode in codesList)
            {
                // Codes are stored as strings; a non-numeric code makes Int32.Parse throw.
                int itemCodeInt = Int32.Parse(itemCode);
                StatueItemData item = AllStatues.GetStatueDataByCode(itemCodeInt, techLab);

                if (item == null)
                {
                    // Codes without an item config are left out of the cache.
                    continue;
                }

                if (!_statuesList.ContainsKey(item.Type))
                {
                    _statuesList.Add(item.Type, new List<StatueItemData>());
                }

                _statuesList[item.Type].Add(item);
            }
        }

        return _statuesList;
    }
    
	public static StatueItemData GetStatueDataByCode(int code, MapObject techLab = null)
	{
		var itemConfig = LibProcessor.GetConfigItemByCode(code);
		
		if(itemConfig == null)
		{
			return null;
		}
		
		StatueItemData itemData = new StatueItemData();

		itemData.ItemCode = code;
		
		itemData.ClassId = (int)itemConfig.GetValueOrDefault("class_id", 0);
        itemData.ItemName = L10N.GetLocalizedL10NInfoClassIdOrCode(string.Empty, code.ToString(), "shop_item_");
        // costValue starts as CrystalType.none before parsing; the same holds for reclaimValue
        // below.
        var cost = itemConfig.GetValueOrDefault("RequiredCrystal", CrystalType.none.ToString());
        CrystalType costValue = CrystalType.none;
        EnumUtils.TryParse(cost, out costValue);

        itemData.Cost = new CrystalCost((int)itemConfig.GetValueOrDefault("CrystalCost", 0), costValue);

        var reclaim = itemConfig.GetValueOrDefault("ReclaimCrystal", CrystalType.none.ToString());

        CrystalType reclaimValue = CrystalType.none;
        EnumUtils.TryParse(reclaim, out reclaimValue);

        itemData.ReclaimCrystal = new CrystalCost((int)itemConfig.GetValueOrDefault("ReclaimValue", 0), reclaimValue);

        if (techLab != null)
		{
			var action = new CreateAction(techLab.Code, techLab.State, techLab.ObjectId, code);
			// A non-empty error string from this run marks the statue as locked.
			var err = action.Execute(true, true, true, true);

			itemData.Locked = (!string.IsNullOrEmpty(err));
			itemData.BuildTime = action.BuildTime;
			
			itemData.LockedTextBlue = string.Empty;
			itemData.LockedTextWhite = string.Empty;

            var firstError = action.GetFirstError();
            var errrorCode = action.ErrorCode(firstError);
			
            // Any first error that has an error code shows the insufficient-resources text, with
            // the plural name of the cost crystal type.
            if(errrorCode != null)
            {
                itemData.LockedTextBlue = GlobalConstants.ActionsErrorsCodes.LocalizationCodes["err_aec_insufficient_resources"];
                itemData.LockedTextWhite = string.Format(GlobalConstants.FormTechLabConstants.StatueWidgetErrorDescription, 
                                                         L10N.GetPluralOfCrystalTypeEnum(int.MaxValue, costValue, true, true));
            }
		}
        else
        {
            // Without a techLab the build time comes straight from config and Locked keeps its
            // default.
            itemData.BuildTime = (int)itemConfig.GetValueOrDefault("BuildTime", 0);
        }

        // Type is parsed from the same class_id as ClassId and serves as the grouping key in
        // GetAllStatues.
        EnumUtils.TryParse((int)itemConfig.GetValueOrDefault("class_id", 0), out itemData.Type);
			
		return itemData;
	}

    public static void Reset()
    {
        // The next GetAllStatues call with a techLab rebuilds the cache.
        _statuesList.Clear();
    }
}
