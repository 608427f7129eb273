/*
 * Boost request whose getters read the dry-run changes to report the spice cost and the boost
 * duration.
 */
using System;

public class BoostAction : ActionBase {
	public BoostAction(int code, int state, int objId) : base(code, state, objId) {
	}

	/// <summary>
	/// Spice cost as old minus new spice in the first matching change; 0 without a dry run or a
	/// spice change.
	/// </summary>
	public int SpiceNeeded {
		get {
			if (DryChanges != null) {
				foreach (ChangeValue x in DryChanges) {
					if (x.Class == "user" && x.Object == "resources" && x.Name == ResourceType.spice.ToString()) {
						return x.OldValue - x.Value;
					}
				}
			}
			return 0;
		}
	}

	/// <summary>
	/// Matches the same spice change but measures against the current LibModel value, not the
	/// recorded old value; null if there is no match.
	/// </summary>
	public CostValueType BoostCost {
		get {
			if (DryChanges != null) {
				foreach (ChangeValue x in DryChanges) {
					if (x.Class == "user" && x.Object == "resources" && x.Name == ResourceType.spice.ToString()) {
						return new CostValueType(ClassSingleton<LibModel>.Instance.Get(x.Class, x.Object, x.Name)-x.Value, (ResourceType)(int)Enum.Parse(typeof(ResourceType), x.Name));
					}
				}
			}
			return null;
		}
	}

	/// <summary>
	/// Time from At to the object's new boost_till, for example 1500 minus 1200 gives 300; a
	/// non-positive result or no match gives 0.
	/// </summary>
	public int BoostPeriod {
		get {
			if (DryChanges != null) {
				string id = DictionaryUtils.GetValueOrDefault (Parameters, "object_id", string.Empty).ToString ();
				foreach (ChangeValue x in DryChanges) {
					if (x.Class == "map" && x.Object == id && x.Name == "boost_till") {
						int res = x.Value - At;
						if (res>0) return res;
						break;
					}
				}
			}
			return 0;
		}
	}

	public override string ActionName {
		get {
			return "boost";
		}
	}
}
