/// <summary>
/// deploy request placing the object at x,y under new_id, alongside the base code, state and id.
/// </summary>
public class DeployAction : ActionBase {
    public DeployAction(int code, int state, int objId, int x, int y, int new_id) : base(code, state, objId) {
        AddParameter("x", x);
        AddParameter("y", y);
        AddParameter("new_id", new_id);
	}

    public override string ActionName { get { return "deploy"; } }
}
