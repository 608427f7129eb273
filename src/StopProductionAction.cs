/// <summary>
/// Builds the stop_production action, passing all four constructor values straight to the base.
/// </summary>
public class StopProductionAction : ActionBase {
	public StopProductionAction(int code, int state, int objId, int at) : base(code, state, objId, at) { }

	public override string ActionName
	{
		get { return "stop_production"; }
	}
}
