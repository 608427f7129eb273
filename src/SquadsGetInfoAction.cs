/// <summary>
/// Builds the squad_get_info action, sending the squad id under the squad_id key.
/// </summary>
public class SquadsGetInfoAction : ActionBase
{
	public SquadsGetInfoAction (int code, int state, int objId, int squadId)
		: base(code, state, objId, 0)
	{
		AddParameter("squad_id", squadId);
	}
	
	public override string ActionName
	{
		get { return "squad_get_info"; }
	}
}
