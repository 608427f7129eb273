/// <summary>
/// Builds the squad_reject_invite action, sending the whole uid list as one uids parameter, so
/// several uids go in a single action.
/// </summary>
public class SquadRejectInviteAction : ActionBase
{
	public SquadRejectInviteAction (int code, int state, int objId, System.Collections.Generic.List<string> uids)
        : base(code, state, objId, 0)
	{
		AddParameter("uids", uids);
	}
	
	public override string ActionName
	{
		get { return "squad_reject_invite"; }
	}
}
