/// <summary>
/// Keeps the screen awake while the player waits or fights, and gives the choice back to the system in the
/// base (WakeLogUtils does the switching).
/// </summary>
public class ScreenTimeout : MonoSingleton<ScreenTimeout>
{
	public void Loading()
	{
		WakeLogUtils.DisableScreenTimeout();
	}

	public void InBattle()
	{
		WakeLogUtils.DisableScreenTimeout();
	}

	public void BattleEnded()
	{
		WakeLogUtils.RevertToSystemTimeout();
	}

	public void InBuilder()
	{
		WakeLogUtils.RevertToSystemTimeout();
	}
}
