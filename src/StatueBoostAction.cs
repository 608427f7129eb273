/// <summary>
/// Builds the statue_boost action and reads its crystal cost and boost length from the DryChanges
/// the action holds.
/// </summary>
public class StatueBoostAction : ActionBase {
	public StatueBoostAction (int code, int state, int objId) :
		base (code, state, objId, 0) { }
	
	public override string ActionName {
		get {
			return "statue_boost";
		}
	}

	public CrystalCost BoostCost {
		get {
			if (DryChanges != null) {
				foreach (var cv in DryChanges) {
					CrystalType type;
					if(cv.Class == "user" && cv.Object == "resources" && EnumUtils.TryParse(cv.Name, out type)) {
						// Cost is the drop in the first matching user resource: old 50, new 30
						// gives 20.
						return new CrystalCost(cv.OldValue - cv.Value, type);
					}
				}
			}
			return null;
		}
	}
	
	public int BoostPeriod {
		get {
			if (DryChanges != null) {
				var statueId = DictionaryUtils.GetValueOrDefault(Parameters, "object_id", string.Empty).ToString();
				foreach (var cv in DryChanges) {
					if(cv.Class == "map" && cv.Object == statueId && cv.Name == "at") {
						// Length is the statue's new map at value minus this action's At, clamped
						// to 0.
						var result = cv.Value - At;
						return result < 0 ? 0 : result;
					}
				}
			}
			return 0;
		}
	}
}
