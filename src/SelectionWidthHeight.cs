using UnityEngine;

/// <summary>
/// Контроллер выделения объекта WidthHeight,
/// который задает размер выделения
/// </summary>
public class SelectionWidthHeight : MonoBehaviour
{
	/// <summary>
	/// Marker size, with Offset shifting it from the object.
	/// </summary>
	public float Width = 0;
	public float Height = 0;

	public Vector3 Offset = Vector3.zero;
}
