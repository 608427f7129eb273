/// <summary>
/// cancel_upgrade_unit request for the object given by code, state and id, with no extra
/// parameters.
/// </summary>
public class CancelUpgradeUnitAction : ActionBase {
	public CancelUpgradeUnitAction(int code, int state, int objId) : base(code, state, objId) {
		
	}
	
    public override string ActionName { get { return "cancel_upgrade_unit"; } }
}
