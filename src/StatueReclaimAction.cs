/// <summary>
/// Builds the statue_reclaim action; Cost returns the drop in the first user resource whose name
/// parses as a CrystalType, or null when DryChanges is null or has no such entry.
/// </summary>
public class StatueReclaimAction : ActionBase {
	public StatueReclaimAction (int code, int state, int objId) :
		base (code, state, objId, 0) { }
	
	public override string ActionName {
		get {
			return "statue_reclaim";
		}
	}

	public CrystalCost Cost {
		get {
			if (DryChanges != null) {
				foreach (var cv in DryChanges) {
					CrystalType type;
					if(cv.Class == "user" && cv.Object == "resources" && EnumUtils.TryParse(cv.Name, out type)) {
						return new CrystalCost(cv.OldValue - cv.Value, type);
					}
				}
			}
			return null;
		}
	}
}
