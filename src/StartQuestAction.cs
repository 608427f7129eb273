/// <summary>
/// Builds the start_quest action with fixed base code, state and object id values and the given at;
/// outside dry mode, its immediate execution is wrapped in quest queue calls.
/// </summary>
public class StartQuestAction : ActionBase
{
	public StartQuestAction(int questId, int at) : base(40101, -1, 1, at)
	{
		AddParameter("quest_id", questId);
	}
	
	public override string ActionName
	{
		get { return "start_quest"; }
	}
	
	public override System.Collections.Generic.Dictionary<string, object> ExecuteImmediate()
    {
		if(!ClassSingleton<LibModel>.get.DryMode)
		{
	        var questId = (int)this.Parameters["quest_id"];
	        ClassSingleton<LibProcessor>.get.DequeueQuest(questId);
		}

        var result = base.ExecuteImmediate();

		if(!ClassSingleton<LibModel>.get.DryMode)
		{
	        var questId = (int)this.Parameters["quest_id"];
	        // OnQuestStarted runs only when the base execution returns null or an empty
	        // dictionary.
	        if (result == null || result.Count == 0)
	        {
	            ClassSingleton<LibProcessor>.get.OnQuestStarted(questId, At, SendAndCommit);
	        }
		}

        return result;
    }
}
