/// <summary>
/// build_obst request placing the object at x,y and passing an explicit time to the base action.
/// </summary>
public class BuildObstAction : ActionBase {
	public BuildObstAction(int code, int objId, int x, int y, int at) : base(code, 0, objId, at) {
		AddParameter("x", x);
		AddParameter("y", y);
	}

	public override string ActionName
	{
		get
		{
			return "build_obst";
		}
	}
}
