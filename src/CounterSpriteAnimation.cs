/*
 * Runs a set of curve animations on widgets as one group and reports when the whole group ends.
 * Awake takes a snapshot of each animated widget's position, size, opacity, scale and rotation,
 * keyed by its index in Animations. StartAnimation launches every AnimationCurves entry and counts
 * the entries down in their completion callbacks. When the count reaches zero, the stored callback
 * fires once, unless AlwaysAnimate is set; in that case the snapshot is restored and a restart job
 * calls StartAnimation again one frame later with the same callback. StopAnimation and
 * ReleaseRestartJob zero the counter and kill any pending restart, so Running becomes false.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using PureGUI;

public class CounterSpriteAnimation : MonoBehaviour
{
	#region Fields

	public AnimationCurves[] Animations;

	#endregion

	#region Editor

	/// <summary>
	/// Filled once in Awake and keyed by index in Animations. Entries whose element or widget was
	/// missing are absent, so Restore simply finds nothing for them.
	/// </summary>
	private Dictionary<int, RestoreData> _restoreData;
	private Action<CounterSpriteAnimation, bool> _completedCallback;
	public bool AlwaysAnimate;
	public bool StopAnimationaWhenFirstAnimationCompleted;

	public class RestoreData
	{
		public float X, Y;
		public float Width, Height;
		public Vector4 Opacity;
		public Vector3 Scale;
		public Vector3 EulerAngles;
		
	}

	private Job _restartJob;
	private bool _restarting;
	/// <summary>
	/// Number of animations that have not yet reported completion. Running is true while this is
	/// above zero or while a restart is pending.
	/// </summary>
	private int _runningAnimationsCount;

	/// <summary>
	/// Prevents RestartJobCompleted from being added twice to the same job's jobComplete event.
	/// </summary>
	private bool _subscribedToRestartJob;

	public bool Running
	{
		get
		{
			return _runningAnimationsCount > 0 || _restarting;
		}
	}

	public bool Restarting
	{
		get
		{
			return _restarting;
		}
	}

	#endregion

	private void Awake()
	{
		SaveDataForRestore();
	}

	public void StartAnimation(Action<CounterSpriteAnimation, bool> cb = null)
	{
		// Any queued restart is killed first, so a manual start cannot overlap a restart left over
		// from an earlier run.
		ReleaseRestartJob();

		_runningAnimationsCount = 0;

		if(Animations == null || Animations.Length == 0)
		{
			if (cb != null)
			{
				cb(this, false);
			}

			return;
		}

		_completedCallback = cb;
		_runningAnimationsCount = Animations.Length;


		foreach (AnimationCurves animation in Animations)
		{
			animation.StartAnimation(animation.GetComponent<PureWidget>(), () =>
				{
					_runningAnimationsCount--;

					// StopAnimation(false) sets the counter to 0 without firing the callback. The
					// check below then treats the group as finished, so the first completed
					// animation ends the group and reports true, or restarts it.
					if(StopAnimationaWhenFirstAnimationCompleted)
					{
						StopAnimation(false);
					}

					if (_runningAnimationsCount == 0)
					{
						if (AlwaysAnimate)
						{
							Restore();
							// The closure carries the original cb into the restart. The stored
							// callback is never fired on this path, so each loop re-registers the
							// same cb.
							RestartAnimations(cb);
						}
						else
						{
							OnCompleted(true);
						}
					}
				});
		}
	}

	private void RestartAnimations(Action<CounterSpriteAnimation, bool> cb)
	{
		_restarting = true;
		ReleaseRestartJob();
		// The Restart coroutine waits one frame before calling StartAnimation again.
		_restartJob = new Job(Restart(cb), true);

		SubscribeToRestartJob();
	}

	private void SubscribeToRestartJob()
	{
		if(_subscribedToRestartJob)
			return;

		_restartJob.jobComplete += RestartJobCompleted;
		_subscribedToRestartJob = true;
	}

	private void RestartJobCompleted(bool obj)
	{
		ReleaseRestartJob();
	}

	public void StopAnimation(bool callCompletedCallback = true)
	{
		ReleaseRestartJob();
		_runningAnimationsCount = 0;

		if(Animations == null || Animations.Length == 0)
		{
			return;
		}

		for(int i = 0; i < Animations.Length; i++)
		{
			Animations[i].StopAnimation();
		}

		if(callCompletedCallback)
			OnCompleted(false);
	}

	public void Restore()
	{
		if(Animations == null || Animations.Length == 0)
		{
			return;
		}
		
		if (_restoreData == null || _restoreData.Count == 0)
		{
			return;
		}

		foreach(KeyValuePair<int, RestoreData> d in _restoreData)
		{
			// Skips snapshot indexes that no longer fit the array, for example when Animations has
			// become shorter since Awake.
			if(d.Key > Animations.Length - 1)
			{
				continue;
			}

			AnimationCurves animationCurves = Animations[d.Key];

			PureWidget widget = animationCurves.GetComponent<PureWidget>();

			if(widget == null)
			{
				continue;
			}

			RestoreData data = d.Value;

			widget.Transform.X = data.X;
			widget.Transform.Y = data.Y;
			widget.Transform.Width = data.Width;
			widget.Transform.Height = data.Height;
			animationCurves.SetOpacity(widget, data.Opacity);
			animationCurves.SetScaleValue(widget, data.Scale);
			animationCurves.transform.localRotation = Quaternion.Euler(data.EulerAngles);			

			widget.Transform.UpdateTransform();
		}
	}

	private void ReleaseRestartJob()
	{
		if(_restartJob == null)
			return;

		_restartJob.jobComplete -= RestartJobCompleted;
		_subscribedToRestartJob = false;

		// Cleared whenever the job is released, whether it finished or was killed, so both
		// Restarting and Running drop the pending restart.
		_restarting = false;
		JobHelper.kill_job(_restartJob);
		_restartJob = null;
	}

	private IEnumerator Restart(Action<CounterSpriteAnimation, bool> cb = null)
	{
		yield return null;
		StartAnimation(cb);
	}

	private void OnCompleted(bool normalFinishAnimations)
	{
		if (_completedCallback != null)
		{
			_completedCallback(this, normalFinishAnimations);
			// Cleared after the call, so the callback fires at most once for each StartAnimation.
			_completedCallback = null;
		}
	}

	private void SaveDataForRestore()
	{
		if(Animations == null)
		{
			return;
		}

		// Built only when Animations is non-null. Otherwise _restoreData stays null and Restore
		// returns early.
		_restoreData = new Dictionary<int,RestoreData>();

		for(int i = 0; i < Animations.Length; i++)
		{
			AnimationCurves animationCurves = Animations[i];
			
			if(animationCurves == null)
			{
				continue;
			}

			PureWidget widget = animationCurves.GetComponent<PureWidget>();

			if (widget == null)
			{
				continue;
			}

			RestoreData data = new RestoreData()
			{
				X	  = widget.Transform.X,
				Y	  = widget.Transform.Y,
				Width = widget.Transform.Width,
				Height= widget.Transform.Height,
				Opacity = animationCurves.GetOpacity(widget),
				EulerAngles = new Vector3(widget.transform.eulerAngles.x, widget.transform.eulerAngles.y, widget.transform.eulerAngles.z),
				Scale = animationCurves.GetScale(widget)
			};

			_restoreData.Add(i, data);
		}
	}
}
