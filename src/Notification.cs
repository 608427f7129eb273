/*
 * Notify starts a Job coroutine that waits three seconds of real time, unaffected by time scale,
 * then sets readyToBeHidden and calls the callback.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

public class Notification : MonoBehaviour {
	public bool readyToBeHidden = false;

	private IEnumerator ShowRouting(Action cb) {
		float targetTime = Time.realtimeSinceStartup + 3f;
        while (Time.realtimeSinceStartup < targetTime)
        {
			yield return null;
        }
        readyToBeHidden = true;
		cb();
	}

	public void Notify(Action cb) {
		Job.make(ShowRouting(cb));
	}

}
