/*
 * Moves a resource sprite every frame along a cos/sin path that spans up to 40% of the screen
 * width and height around the origin, with random per-axis speeds chosen in Start.
 */
using PureGUI;
using UnityEngine;

public class DebugResourceSprite : MonoBehaviour
{
	public PureResourceSprite Sprite;

	private float dx;
	private float dy;

	void Start()
	{
		dx = Random.Range(0.1f, 1f);
		dy = Random.Range(0.1f, 1f);
	}
	void Update()
	{
		Sprite.Transform.X = Mathf.Cos(Time.realtimeSinceStartup * dx) * Screen.width * 0.4f;
		Sprite.Transform.Y = Mathf.Sin(Time.realtimeSinceStartup * dy) * Screen.height * 0.4f;
		Sprite.Transform.UpdateTransform();
	}
}
