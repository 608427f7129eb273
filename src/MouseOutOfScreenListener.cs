using System.Collections;
using UnityEngine;

/// <summary>
/// Web player only: while the mouse pointer is outside the player's area, touch control is locked, so the
/// camera does not follow a pointer that left the page's canvas; it is unlocked when the pointer comes back.
/// </summary>
public class MouseOutOfScreenListener : MonoSingleton<MouseOutOfScreenListener>
{
	Job _listenJob;
	bool _lockedByUs;

	public void StartListen()
	{
		if (_listenJob != null && _listenJob.running)
		{
			return;
		}
		_listenJob = Job.make(Listen(), true);
	}

	IEnumerator Listen()
	{
		while (true)
		{
			Vector3 mouse = Input.mousePosition;
			bool outside = mouse.x < 0f || mouse.y < 0f || mouse.x > Screen.width || mouse.y > Screen.height;

			if (outside && !_lockedByUs && TouchControl.isInstantinated && !TouchControl.get.Locked)
			{
				TouchControl.get.Lock();
				_lockedByUs = true;
			}
			else if (!outside && _lockedByUs)
			{
				if (TouchControl.isInstantinated)
				{
					TouchControl.get.Unlock();
				}
				_lockedByUs = false;
			}

			yield return null;
		}
	}

	protected override void OnDestroy()
	{
		JobHelper.kill_job(_listenJob);
		base.OnDestroy();
	}
}
