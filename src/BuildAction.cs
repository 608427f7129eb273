/*
 * Build request that places an object at x,y under a new id, optionally with a factory id and a
 * check_cc_lvl value, and reports its cost from the dry-run changes.
 */
using System;

public class BuildAction : ActionBase {
	/// <summary>
	/// When set, Execute always runs dry, whatever the caller passes.
	/// </summary>
	bool _dryOnly;

	public BuildAction(int code, int objId, int x, int y, int newId, int check_cc_lvl = 0, bool dryOnly = false, int factory_id = -1) : base(code, 0, objId) {
		AddParameter("x", x);
		AddParameter("y", y);
		// factory_id and check_cc_lvl are sent only when positive.
		if (factory_id > 0) {
			AddParameter("factory_id", factory_id);
		}
		if (check_cc_lvl > 0) {
			AddParameter("check_cc_lvl", check_cc_lvl);
		}
		AddParameter("new_id", newId);
		_dryOnly = dryOnly;
	}

	public override string Execute (bool dry = true, bool sendAndCommit = true, bool doNotLogGets = true, bool clearDryWorld = true)
	{
		if (_dryOnly) {
			dry = true;
		}
		return base.Execute (dry, sendAndCommit, doNotLogGets, clearDryWorld);
	}	

	/// <summary>
	/// Cost of the first minerals, uranium or gold ore change, as the current LibModel value minus
	/// the new value; null when there is no such change.
	/// </summary>
	public CostValueType BuildCost {
		get {
			if (DryChanges != null) {
				foreach (ChangeValue x in DryChanges) {
					if (x.Class == "user" && x.Object == "resources") {
						if (x.Name == ResourceType.minerals.ToString () ||
							x.Name == ResourceType.uranium.ToString () ||
							x.Name == ResourceType.gold_ore.ToString ()) {
							return new CostValueType (ClassSingleton<LibModel>.Instance.Get (x.Class, x.Object, x.Name) - x.Value, (ResourceType)(int)Enum.Parse (typeof (ResourceType), x.Name));
						}
					}
				}
			}
			return null;
		}
	}

	public override string ActionName {
		get {
			return "build";
		}
	}
}
