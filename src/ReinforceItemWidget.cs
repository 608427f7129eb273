/*
 * Shows one reinforcement entry in a scroll list from a DeployedUnits record: an icon, a count and
 * level stars. Energy records show the energy resource icon and no stars. Refresh sets the energy
 * flag first because both the UnitClass setter and SetStars read it.
 */
using System;

using UnityEngine;

using PureGUI;

[Serializable]
public class ReinforceItemWidget : PureScrollItem
{
	public PureFXFLabelWidget CountText;
	public PureSprite Icon;
	public PureWidget StarsGroup;
	
	public string LayerName = "PureGUI_Clipping";
	
	public static string WidgetName = string.Empty;
	
	private bool _energy = false;
	[SerializeField]
	private int unitClass;
	[SerializeField]
	private int unitCount;

	public int UnitClass
	{
		set
		{
			// For energy the class value is ignored, and the stored unitClass keeps its old value.
			if ( _energy )
			{
				FormUtility.SetIcon( ref Icon, ResourceType.energy.ToString() , LayerName, false);
				return;
			}

			unitClass = value;
			FormUtility.SetIcon( ref Icon, unitClass, LayerName , true);
		}

		get { return unitClass; }
	}

	public int UnitCount
	{
		set
		{
			// Text is written only when the count changes, so a count equal to the serialized
			// value leaves the label as it is.
			if ( unitCount != value )
			{
				unitCount = value;
				CountText.Text = unitCount.ToString();	
			}
		}
		get { return unitCount; }
	}

	private bool _starsArrayInited = false;
	public PureSprite[] Stars;

	private void SetStars( DeployedUnits unit )
	{
		for ( int i = 0; i < Stars.Length; i++ )
		{
			Stars[i].Active = false;	
		}

		if ( _energy )
		{
			return;
		}

		int starsToShow = Math.Min( Stars.Length, unit.UnitLevel );
		for ( int i = 0; i < starsToShow; i++ )
			Stars[i].Active = true;
	}
	
	public override void Refresh( IScrollItemData data )
	{
		DeployedUnits deployedUnit = data as DeployedUnits;

		_energy = deployedUnit.Energy;
		LayerName = deployedUnit.LayerName;
		UnitClass = deployedUnit.UnitClass;
		UnitCount = deployedUnit.UnitsCount;
		SetStars(deployedUnit);
	}
	
}
