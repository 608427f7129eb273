/*
 * Describes one unit type for scroll lists, with its cost, levels, class tags and an availability
 * flag that callers set. Counts are read from the shared model, and HousingSpace is loaded lazily
 * from the unit config and cached.
 */
using System.Collections.Generic;
using UnityEngine;
using PureGUI;

public class UnitDetails : IScrollItemData
{
    public bool Available            { get; set; }
    public bool LabUnit { get; set; }
    public bool IsNew                = false;
    public int ClassId               { get; private set; }
    public CostValueType UnitCost    { get; private set; }
    public int Code                  { get; private set; }
    public int Level                 { get; private set; }
    public int RequiredFactoryLevel  { get; private set; }
    public int RequiredUnitLabLevel  { get; private set; }
    public string[] Classes          { get; private set; }
    int _housingSpace;

    /// <summary>
    /// The short form leaves cost, code, levels and classes at their defaults.
    /// </summary>
    public UnitDetails(int classId, bool available)
    {
        ClassId = classId;
        Available = available;
    }

    public UnitDetails(int classId, CostValueType unitCost, int unitCode, int level, int requiredFactoryLevel, int requiredUnitLabLevel, bool available, string[] classes)
        : this(classId, available)
    {
        UnitCost = unitCost;
        Code = unitCode;
        Level = level;
        RequiredFactoryLevel = requiredFactoryLevel;
        RequiredUnitLabLevel = requiredUnitLabLevel;
        Classes = classes;
    }

    public int GetCurrentCountInModel()
    {
        return ClassSingleton<LibModel>.get.Get("army", Code.ToString(), "count");
    }

    public int CurrentCountWithDonateQueue()
    {
        // Units already queued for donation are subtracted from the model count, e.g. 12 in the
        // army with 3 queued gives 9.
        return GetCurrentCountInModel() - DonateData.GetUnitsCountForCode(Code); 
    }

    public int HousingSpace
    {
        get
        {
            // Zero means not loaded yet, so a unit whose config is missing or gives 0 is looked up
            // again on every read.
            if (_housingSpace != 0)
                return _housingSpace;

            Dictionary<string, object> unitConfig = LibProcessor.GetConfigUnitByCode(Code);
            if (unitConfig != null)
                _housingSpace = (int)DictionaryUtils.GetValueOrDefault(unitConfig, "HousingSpace", 0);

            return _housingSpace;
        }
    }
}
