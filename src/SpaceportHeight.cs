using UnityEngine;

/// <summary>
/// Контроллер выделение объекта SpacePortHeight,
/// который задает размер форта
/// </summary>
public class SpaceportHeight : MonoBehaviour
{
	public int Width = 0;
	public int OffsetX = 0;

	public int Height = 0;
	public int OffsetY = 0;
}
