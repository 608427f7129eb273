/*
 * donate_unit request sending a unit code, recipient, action id and the smooth distribution
 * setting; Exp reads the experience gained from the dry-run changes.
 */
using System;

public class DonateUnitAction : ActionBase {
	public DonateUnitAction(int code, int state, int objId, int unit_code, string recipient_uid, int action_id) : base(code, state, objId) {
            AddParameter("unit_code", unit_code);
			AddParameter("recipient_uid", recipient_uid);
			AddParameter("action_id", action_id);
			AddParameter("smooth_units_distribution", ConfigConstants.smooth_units_distribution);
	}

	public override string ActionName {
		get {
			return "donate_unit";
		}
	}

	/// <summary>
	/// Experience gain as new minus old stats exp; 0 without a dry run or an exp change.
	/// </summary>
	public int Exp {
		get {
			if (DryChanges != null) {
				foreach (ChangeValue x in DryChanges) {
					if (x.Class == "user" && x.Object == "stats" && x.Name == "exp") {
						return x.Value - x.OldValue;
					}
				}
			}
			return 0;
		}
	}
}
