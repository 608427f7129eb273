/// <summary>
/// Builds the squad_join_open action, sending the squad id under the squad_id key.
/// </summary>
public class SquadsJoinOpenAction : ActionBase
{
	public SquadsJoinOpenAction (int code, int state, int objId, int squadId)
		: base(code, state, objId, 0)
	{
		AddParameter("squad_id", squadId);
	}
	
	public override string ActionName
	{
		get { return "squad_join_open"; }
	}
}
