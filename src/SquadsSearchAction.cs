/// <summary>
/// Builds the squad_search action, sending the search text under the name_search key.
/// </summary>
public class SquadsSearchAction : ActionBase
{
	public SquadsSearchAction (int code, int state, int objId, string name_search)
		: base(code, state, objId, 0)
	{
		AddParameter("name_search", name_search);
	}

	public override string ActionName
	{
		get { return "squad_search"; }
	}
}
