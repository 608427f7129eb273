/*
 * Plain holder of three factory unit counts; it has no behaviour.
 */
using UnityEngine;

#region Data Class
public class FactoriesData
{
	public int TotalLimit;
	public int BuiltUnits;
	public int ProductionUnits;
}
#endregion
