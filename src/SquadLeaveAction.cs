/// <summary>
/// Builds the squad_leave action, which adds no parameters of its own.
/// </summary>
public class SquadLeaveAction : ActionBase
{
	public SquadLeaveAction (int code, int state, int objId) : base(code, state, objId, 0)
	{
	}
	
	public override string ActionName
	{
		get { return "squad_leave"; }
	}
}
