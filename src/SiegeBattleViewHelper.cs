/// <summary>
/// Battle view helper that adds no behaviour to its base.
/// </summary>
public class SiegeBattleViewHelper : BattleViewHelperBase
{
	public SiegeBattleViewHelper()
	{
	}
}
