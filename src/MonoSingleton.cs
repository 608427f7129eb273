using UnityEngine;

/// <summary>
/// Base of the game's MonoBehaviour singletons. The accessors (get, Get, instance, Instance, me) are aliases:
/// they return the one live component of type T, found in the scene, or created on a new GameObject named after
/// T when there is none. Nothing is created once the application is quitting; the accessors then return null.
/// Subclasses declare their own private Awake/Start/OnApplicationQuit, so the base declares no Awake or Start.
/// </summary>
public class MonoSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
	static T _instance;

	// The quitting flag is one for all singletons: every closed type reads and writes the copy of
	// MonoSingleton<MonoBehaviour>, so a quit seen by any singleton stops the creation of every other.
	static bool _quitting;

	public static bool applicationIsQuitting
	{
		get { return MonoSingleton<MonoBehaviour>._quitting; }
	}

	/// <summary>
	/// True when a live instance exists; never creates one.
	/// </summary>
	public static bool isInstantinated
	{
		get { return Find() != null; }
	}

	public static T instance
	{
		get
		{
			if (Find() == null)
			{
				if (applicationIsQuitting)
				{
					return null;
				}

				// AddComponent runs the subclass's Awake, which may reach the accessors again: the
				// component is already on the GameObject by then, so Find returns it instead of a second one.
				GameObject go = new GameObject(typeof(T).Name);
				T component = go.AddComponent<T>();
				if (_instance == null)
				{
					_instance = component;
				}
				DontDestroyOnLoad(go);
			}
			return _instance;
		}
	}

	public static T Instance { get { return instance; } }

	public static T get { get { return instance; } }

	public static T Get { get { return instance; } }

	public static T me { get { return instance; } }

	/// <summary>
	/// Makes sure the singleton exists (finds it or creates it) and returns it.
	/// </summary>
	public static T Create()
	{
		return instance;
	}

	/// <summary>
	/// The cached instance while it lives (a destroyed component compares equal to null); otherwise the live
	/// component of type T in the scene, if any.
	/// </summary>
	static T Find()
	{
		if (_instance == null)
		{
			_instance = (T)FindObjectOfType(typeof(T));
		}
		return _instance;
	}

	void OnApplicationQuit()
	{
		MonoSingleton<MonoBehaviour>._quitting = true;
	}

	protected virtual void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}
}
