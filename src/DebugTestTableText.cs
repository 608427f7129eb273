/*
 * Debug label that, on request, runs a coroutine moving the label along a random cos/sin path of
 * up to 40% of the screen width and 10% of the screen height. When turned off, it snaps the label
 * back to the origin.
 */
using System.Collections;
using PureGUI;
using UnityEngine;

public class DebugTestTableText : MonoBehaviour
{
	public PureWidget Widget;
	public PureFXFLabelWidget Sprite;

	private float dx;
	private float dy;

	private float px;
	private float py;

	void Start()
	{
		dx = Random.Range(0.1f, 1f);
		dy = Random.Range(0.1f, 1f);
	}
	public void UseAnimation(bool flag)
	{
		if (flag)
		{
			// Started by name so that StopCoroutine("Animate") can stop it. Unity's string-based
			// stop only affects coroutines started through the string overload.
			StartCoroutine("Animate"); 
		}
		else
		{
			StopCoroutine("Animate");
			Sprite.Transform.X = 0f;
			Sprite.Transform.Y = 0f;
			Sprite.Transform.UpdateTransform();
		}
	}

	private IEnumerator Animate()
	{
		while (true)
		{
			Sprite.Transform.X = Mathf.Cos(Time.realtimeSinceStartup * dx) * Screen.width * 0.4f;
			Sprite.Transform.Y = Mathf.Sin(Time.realtimeSinceStartup * dy) * Screen.height * 0.1f;
			Sprite.Transform.UpdateTransform();
			yield return null;
		}
	}
}
