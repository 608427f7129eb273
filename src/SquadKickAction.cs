/// <summary>
/// Builds the squad_kick action, sending the given uid as its uid parameter.
/// </summary>
public class SquadKickAction : ActionBase
{
	public SquadKickAction (int code, int state, int objId, string uid)
		: base(code, state, objId, 0)
	{
		AddParameter("uid", uid);
	}
	
	public override string ActionName
	{
		get { return "squad_kick"; }
	}
}
