/// <summary>
/// Values of the scan command's "check_shield" parameter: attack checks the player's shield (1,
/// what every ordinary scan sends) and neighbour skips the check (0, what ScanAndHistoryTool sends
/// after the player agreed to lose the shield).
/// </summary>
public static class MapType
{
	public const int neighbour = 0;
	public const int attack = 1;
}
