/// <summary>
/// Builds the switch action, passing 0 as the base constructor's last argument.
/// </summary>
public class SwitchAction : ActionBase {
	public SwitchAction (int code, int state, int objId) :
	base (code, state, objId, 0) { }
	
	public override string ActionName {
		get {
			return "switch";
		}
	}
}
