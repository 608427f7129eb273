using System;
using UnityEngine;
using System.Collections;

public class NetworkManager  {
	private static NetworkManager _instance;

	public NetworkManager() {}

	public static NetworkManager Instance() {
		if (_instance == null)	{
			_instance = new NetworkManager();
		}
		return _instance;
	}

	public static void TestInstanceSet(NetworkManager mgr){
		_instance = mgr;
	}

	public virtual WWWwrapper Send(string url, byte[] postData, Hashtable headers)
	{
		WWWwrapper www = new WWWwrapper (url, postData, headers);
		return www;
	}

	public virtual WWWwrapper Send(string url)
	{
		WWWwrapper www = new WWWwrapper (url);
		return www;
	}

	/// <summary>
	/// Returns the wrapper untouched; it neither blocks nor polls.
	/// </summary>
	public virtual WWWwrapper Wait(WWWwrapper www){
		return www;
	}
}

public class WWWwrapper : IDisposable {
	private WWW _www;
	private bool _isDone, _waiting;

	public WWWwrapper(string url, byte[] postData, Hashtable headers) {
		_www = new WWW (url, postData, headers);
	}

	public WWWwrapper(string url) {
		_www = new WWW (url);
	}

	public virtual string error {
		get { 
			return _www.error;
		}
	}

	public virtual string text {
		get {
			return _www.text;
		}
	}

	public virtual byte[] bytes {
		get {
			return _www.bytes;
		}
	}

	public virtual bool IsDone {
		get {
			return _isDone;
		}
	}

	public virtual bool Waiting {
		get{
			return _waiting;
		}
	}

	public virtual void SetWaiting(bool waiting) {
		_waiting = waiting;
	}

	public virtual void SetIsDone(bool done) {
		_isDone = done;
	}

	public virtual WWW GetWaitObj() {
		return _www;
	}

	/// <summary>
	/// Disposes only the wrapped WWW; the wrapper's own flags are left as they were.
	/// </summary>
	public void Dispose() {
		_www.Dispose ();
	}
}
