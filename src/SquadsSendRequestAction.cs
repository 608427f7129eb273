/// <summary>
/// Builds the squad_send_request action, sending the squad id under the squad_id key.
/// </summary>
public class SquadsSendRequestAction : ActionBase
{
	public SquadsSendRequestAction (int code, int state, int objId, int squadId)
		: base(code, state, objId, 0)
	{
		AddParameter("squad_id", squadId);
	}
	
	public override string ActionName
	{
		get { return "squad_send_request"; }
	}
}
