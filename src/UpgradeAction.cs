/// <summary>
/// Builds the upgrade action with its extra flags and reads the resource spent from the DryChanges
/// the action holds.
/// </summary>
public class UpgradeAction : ActionBase {
	public UpgradeAction (int code, int state, int objId) :
		base (code, state, objId, 0) {
		// walls_for_uranium is added only when the feature check passes, while find_match_enable
		// is always sent as 1.
		if(Feature.WallsForUranium()) {
			AddParameter("walls_for_uranium", 1);
		}
		AddParameter("find_match_enable", 1);
	}
	
	public override string ActionName {
		get {
			return "upgrade";
		}
	}
	
	public CostValueType UpgradeCost
	{
		get{
			if ( DryChanges != null )
			{
				// Returns the first user resources change named minerals, uranium or gold_ore as
				// old minus new value, with the type parsed from that name; null when DryChanges
				// is null or nothing matches.
				foreach ( ChangeValue change in DryChanges )
					if (change.Class == "user" && change.Object == "resources") 
						if (change.Name == ResourceType.minerals.ToString() || change.Name == ResourceType.uranium.ToString() || change.Name == ResourceType.gold_ore.ToString()) 
							return new CostValueType(change.OldValue - change.Value, (ResourceType)System.Enum.Parse (typeof(ResourceType), change.Name));
			}
			return null;
		}
	}
}

/// <summary>
/// Same cost lookup as UpgradeAction, for an upgrade_unit action that sends the unit class id.
/// </summary>
public class UpgradeUnitAction : ActionBase
{
	public UpgradeUnitAction (int code, int state, int objId, int classId) :
		base (code, state, objId, 0)
	{
		AddParameter ("unit_class_id", classId);
	}
	
	public override string ActionName
	{
		get
		{
			return "upgrade_unit";
		}
	}
	
	public CostValueType UpgradeCost
	{
		get{
			if ( DryChanges != null )
			{
				foreach ( ChangeValue change in DryChanges )
					if (change.Class == "user" && change.Object == "resources") 
						if (change.Name == ResourceType.minerals.ToString() || change.Name == ResourceType.uranium.ToString() || change.Name == ResourceType.gold_ore.ToString()) 
							return new CostValueType(change.OldValue - change.Value, (ResourceType)System.Enum.Parse (typeof(ResourceType), change.Name));
			}
			return null;
		}
	}
}
