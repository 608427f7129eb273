using System.Collections.Generic;

public static class DictionaryUtils{
	/// <summary>
	/// A null dictionary gives back defaultValue instead of throwing. A key that is present but
	/// holds null returns that null, not the default.
	/// </summary>
	public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
	{
		if(dictionary == null)
			return defaultValue;
		
		TValue value;

		return dictionary.TryGetValue(key, out value) ? value : defaultValue;
	}

	public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
	{
		return GetValueOrDefault(dictionary, key, default(TValue));
	}


	//только для случая, когда объект не может содержать вложенных словарей на глубину даже 2 уровня
	//вместо стандартного Serialize, Propellerhead ругается Serialize не поддерживается
	public static string ToFxJson(this object obj)
	{
		return Pathfinding.Serialization.JsonFx.JsonWriter.Serialize(obj);
	}
}
