/// <summary>
/// Builds the squad_make_sergeant action, sending the given uid as the uid parameter.
/// </summary>
public class SquadMakeSergeantAction : ActionBase {
	public SquadMakeSergeantAction (int code, int state, int objId, string uid)
		: base (code, state, objId, 0) 
	{
		AddParameter ("uid", uid);
	}
	
	public override string ActionName
	{
		get { return "squad_make_sergeant"; }
	}
}
