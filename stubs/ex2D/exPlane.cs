// Stand-in for the ex2D sprite kit: exPlane, the sized and anchored base of its components. Plain: values are kept, nothing is drawn.
using UnityEngine;

public class exPlane : MonoBehaviour
{
	public enum Anchor
	{
		TopLeft,
		TopCenter,
		TopRight,
		MidLeft,
		MidCenter,
		MidRight,
		BotLeft,
		BotCenter,
		BotRight
	}

	public Anchor anchor = Anchor.MidCenter;
	public float width;
	public float height;

	/// <summary>
	/// Applies pending changes to the mesh; there is no mesh here.
	/// </summary>
	public virtual void Commit()
	{
	}
}
