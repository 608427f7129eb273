/// <summary>
/// cancel_unit request that adds an index to the object's code, state and id.
/// </summary>
public class CancelUnitAction : ActionBase {
	public CancelUnitAction(int code, int state, int objId, int index) : base(code, state, objId) {
		AddParameter("index", index);
	}

	public override string ActionName { get { return "cancel_unit"; } }
}
