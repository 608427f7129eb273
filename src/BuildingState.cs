/// <summary>
/// Values of a map object's "state" whose timer ("at") finishes into a built object.
/// Buildsite is 1, the state MapObject shows as BuildingProcessState (MapObject.cs, state 1).
/// Prototype and Referral are not numbered by the code: Prototype takes 0, the other state before
/// an object stands, and Referral takes 6, past the states MapObject knows (0 to 5). Both are
/// guesses.
/// </summary>
public enum BuildingState
{
	Prototype = 0,
	Buildsite = 1,
	Referral = 6
}
