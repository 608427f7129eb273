/// <summary>
/// Plain-class singleton: SubsystemMgrBase's lazy instance (the first access creates T), under the accessor
/// names the game uses for its singletons (get, Get, instance, Instance, me, isInstantinated).
/// </summary>
public class ClassSingleton<T> : SubsystemMgrBase<T> where T : ClassSingleton<T>, new()
{
	/// <summary>
	/// True once the instance has been created; never creates it.
	/// </summary>
	public static bool isInstantinated
	{
		get { return Initialized; }
	}

	public static T Instance { get { return instance; } }

	public static T get { get { return instance; } }

	public static T Get { get { return instance; } }

	public static T me { get { return instance; } }
}
