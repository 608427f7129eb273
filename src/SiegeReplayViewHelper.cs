/// <summary>
/// Replay view helper that adds no behaviour to its base.
/// </summary>
public class SiegeReplayViewHelper : BattleViewHelperBase
{
	public SiegeReplayViewHelper()
	{
	}
}
