/// <summary>
/// cancel request for the object given by code, state and id, with no extra parameters.
/// </summary>
public class CancelAction : ActionBase {
    public CancelAction(int code, int state, int objId) : base(code, state, objId) {
	}

    public override string ActionName { get { return "cancel"; } }
}
