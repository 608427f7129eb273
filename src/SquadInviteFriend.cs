/// <summary>
/// Builds the squad_invite_friend action, sending the given uid as the friend_uid parameter.
/// </summary>
public class SquadInviteFriend : ActionBase {
	public SquadInviteFriend (int code, int state, int objId, string friend_uid)
		: base (code, state, objId, 0)
	{
		AddParameter ("friend_uid",  friend_uid);
	}

	public override string ActionName {
		get { return "squad_invite_friend"; }
	}
}
