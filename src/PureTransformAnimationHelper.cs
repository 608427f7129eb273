/*
 * Mirrors four public values onto a PureTransform. On first enable they are copied from the
 * target, and each frame while ShouldAnimate is set they are written back, so whatever changes
 * these fields moves the target.
 */
using UnityEngine;

public class PureTransformAnimationHelper : MonoBehaviour 
{
	public PureGUI.PureTransform AnimationTarget;
	
	public bool ShouldAnimate;
	
	public float X;
	
	public float Y;
	
	public float Width;
	
	public float Height;

	private bool _initialized;
	
	private void OnEnable()
	{
		Initialize();
	}
	
	private void Update()
	{
		if(!ShouldAnimate) return;
		
		AnimationTarget.X = X;
		AnimationTarget.Y = Y;
		AnimationTarget.Width = Width;
		AnimationTarget.Height = Height;
		AnimationTarget.UpdateTransform();
	}
	
	private void Initialize()
	{
		if(!_initialized)
		{
			X = AnimationTarget.X;
			Y = AnimationTarget.Y;
			Width = AnimationTarget.Width;
			Height = AnimationTarget.Height;
			
			_initialized = true;
		}
	}
}
