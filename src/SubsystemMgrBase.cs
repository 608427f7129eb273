/// <summary>
/// Lazily creates one shared T on first access to instance and calls OnMgrCreated before returning
/// it.
/// </summary>
public class SubsystemMgrBase <T> where T: SubsystemMgrBase<T>, new() 
{
	public static bool Initialized = false;
	virtual protected void OnMgrCreated() {}
	
	static T _instance;
	static public T instance { get
		{
			if ( _instance == null ) {
				_instance = new T();
				_instance.OnMgrCreated();
				Initialized = true;
			}
			return _instance;
		} 
	}
}
