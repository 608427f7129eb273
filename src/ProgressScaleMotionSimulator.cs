/*
 * Animates a progress sprite as a moving, shrinking bar. Setting Percentage maps a 0..1 value to a
 * width between the min and max widths. StartSimulation sets that value and starts a job whose
 * coroutine slides the sprite right while narrowing it, wrapping back to the start x. Percentage
 * may change while the job runs, and the loop folds the change into the current width.
 * StopSimulation kills the job and resets the sprite to the start x and min width.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class ProgressScaleMotionSimulator : MonoBehaviour
{
	public PureGUI.PureSprite Target;
	
	public float MinScaleMotionSimulationSpriteWidth;
	public float MaxScaleMotionSimulationSpriteWidth;
	
	public float StartScaleMotionSimulationSpriteX;
	public float FinalScaleMotionSimulationSpriteX;
	
	public float ScaleMotionSimulationSpeed;
	
	public float MotionSimulationMinDeltaX;
	
	private float _percentage;
	private float _progressWidth;
	
	private Job _progressMotionJob;
	
	public float Percentage
	{
		get
		{
			return _percentage;
		}
		set
		{
			_percentage = value;
			
			// Linear map from [0, 1] to [Min, Max]: the ratio is Max − Min and the offset works
			// out to Min. With Min 10, Max 110 and percentage 0.5, the width is 60.
			float _ratio = (MaxScaleMotionSimulationSpriteWidth - MinScaleMotionSimulationSpriteWidth) / (1f - 0f);
			float _yOffset = MaxScaleMotionSimulationSpriteWidth - (_ratio * 1f);
			
			_progressWidth = (_ratio * _percentage) + _yOffset;
		}
	}
	
	public bool Running
	{
		get
		{
			return _progressMotionJob != null && _progressMotionJob.running;
		}
	}
	
	public void StartSimulation(float percentage)
	{
		Percentage = percentage;
		ReleaseProgressMotionJob();
		_progressMotionJob = new Job(MotionSimulator(),true);
	}
	
	public void StopSimulation()
	{
		ReleaseProgressMotionJob();
		
		SetXAndWidthToTarget(StartScaleMotionSimulationSpriteX, MinScaleMotionSimulationSpriteWidth);
		_progressWidth = MinScaleMotionSimulationSpriteWidth;
		
	}
	
	private void ReleaseProgressMotionJob()
	{
		if(_progressMotionJob != null && _progressMotionJob.running)
		{
			_progressMotionJob.kill();
		}
		_progressMotionJob = null;
	}
	
	private IEnumerator MotionSimulator()
	{	
		if(Target == null) yield break;

		Target.Active = true;
		
		float time = Time.realtimeSinceStartup;
		float delta = 0.0f;
		
		SetXAndWidthToTarget(StartScaleMotionSimulationSpriteX,_progressWidth);
		
		float x = Target.Transform.X;
		float width = _progressWidth;
		
		Target.Transform.Width = _progressWidth;
		Target.Transform.UpdateTransform();
		
		float additionToWidth = 0.0f;
		float _prevOutSetWidth = _progressWidth;
		while(true) 
		{
			yield return null;
			
			// Width change since the last frame, coming from a Percentage set while running; it is
			// added to the bar so the bar grows or shrinks with progress.
			additionToWidth = _progressWidth != _prevOutSetWidth ? _progressWidth - _prevOutSetWidth : 0;
			_prevOutSetWidth = _progressWidth;
			
			delta = Time.realtimeSinceStartup - time;
			delta *= ScaleMotionSimulationSpeed;
			
			// time resets only when a step is taken, so small per-frame deltas build up until they
			// reach MotionSimulationMinDeltaX.
			if(delta >= MotionSimulationMinDeltaX)
			{
				time = Time.realtimeSinceStartup;
				
				x += delta;
				width = width - delta + additionToWidth;
				
				// Once x passes the end, the bar restarts at the start x with the full current
				// progress width.
				if(x >= FinalScaleMotionSimulationSpriteX)
				{
					x = StartScaleMotionSimulationSpriteX;
					width = _progressWidth;
				}
				
				SetXAndWidthToTarget(x, width);
			}

		}
	}
	
	private void SetXAndWidthToTarget(float x, float width)
	{
		if(Target == null) return; 

		Target.Transform.Width = Mathf.Clamp(width,0,MaxScaleMotionSimulationSpriteWidth);
		Target.Transform.X = x;
		
		Target.Transform.UpdateTransform();
	}
}
