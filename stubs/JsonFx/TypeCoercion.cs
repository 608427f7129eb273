// Stand-in for the JsonFx 1.x fork (Pathfinding.Serialization.JsonFx): binding untyped JSON values to typed targets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace Pathfinding.Serialization.JsonFx
{
	/// <summary>
	/// Turns the reader's untyped values into a requested type: public fields and settable public
	/// properties of classes and structs (under their [JsonName]), arrays, lists, dictionaries with
	/// string keys, enums (by name or number), and the primitive conversions.
	/// </summary>
	internal static class TypeCoercion
	{
		private static readonly Dictionary<Type, Dictionary<string, MemberInfo>> memberMaps = new Dictionary<Type, Dictionary<string, MemberInfo>>();

		public static object CoerceType(Type targetType, object value)
		{
			if (targetType == null || targetType == typeof(object))
			{
				return value;
			}
			Type underlying = Nullable.GetUnderlyingType(targetType);
			if (value == null)
			{
				// a null value type member gets its default value
				return targetType.IsValueType && underlying == null ? Activator.CreateInstance(targetType) : null;
			}
			if (underlying != null)
			{
				targetType = underlying;
			}
			if (targetType.IsInstanceOfType(value))
			{
				return value;
			}

			try
			{
				if (targetType.IsEnum)
				{
					return CoerceEnum(targetType, value);
				}
				Dictionary<string, object> dictionary = value as Dictionary<string, object>;
				if (dictionary != null)
				{
					return CoerceObject(targetType, dictionary);
				}
				Array array = value as Array;
				if (array != null && targetType != typeof(string))
				{
					return CoerceList(targetType, array);
				}
				string text = value as string;
				if (text != null)
				{
					if (targetType == typeof(DateTime))
					{
						return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
					}
					if (targetType == typeof(Guid))
					{
						return new Guid(text);
					}
					if (targetType == typeof(Uri))
					{
						return new Uri(text, UriKind.RelativeOrAbsolute);
					}
					if (targetType == typeof(TimeSpan))
					{
						return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
					}
				}
				return Convert.ChangeType(value, targetType, CultureInfo.InvariantCulture);
			}
			catch (JsonTypeCoercionException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new JsonTypeCoercionException(String.Format("Error converting {0} to {1}", value.GetType().FullName, targetType.FullName), ex);
			}
		}

		private static object CoerceEnum(Type enumType, object value)
		{
			string text = value as string;
			if (text == null)
			{
				return Enum.ToObject(enumType, Convert.ChangeType(value, Enum.GetUnderlyingType(enumType), CultureInfo.InvariantCulture));
			}
			foreach (FieldInfo field in enumType.GetFields(BindingFlags.Public | BindingFlags.Static))
			{
				string name = JsonNameAttribute.GetJsonName(field);
				if (name != null && name == text)
				{
					return field.GetValue(null);
				}
			}
			return Enum.Parse(enumType, text, true);
		}

		private static object CoerceObject(Type targetType, Dictionary<string, object> value)
		{
			Type valueType;
			if (IsStringDictionary(targetType, out valueType))
			{
				IDictionary result = (IDictionary)Instantiate(targetType.IsInterface ? typeof(Dictionary<,>).MakeGenericType(typeof(string), valueType) : targetType);
				foreach (KeyValuePair<string, object> pair in value)
				{
					result[pair.Key] = CoerceType(valueType, pair.Value);
				}
				return result;
			}

			object target = Instantiate(targetType);
			Dictionary<string, MemberInfo> members = GetMemberMap(targetType);
			foreach (KeyValuePair<string, object> pair in value)
			{
				MemberInfo member;
				if (!members.TryGetValue(pair.Key, out member))
				{
					// keys with no member are skipped
					continue;
				}
				FieldInfo field = member as FieldInfo;
				if (field != null)
				{
					field.SetValue(target, CoerceType(field.FieldType, pair.Value));
				}
				else
				{
					PropertyInfo property = (PropertyInfo)member;
					property.SetValue(target, CoerceType(property.PropertyType, pair.Value), null);
				}
			}
			return target;
		}

		private static object CoerceList(Type targetType, Array value)
		{
			if (targetType.IsArray)
			{
				Type elementType = targetType.GetElementType();
				Array result = Array.CreateInstance(elementType, value.Length);
				for (int i = 0; i < value.Length; i++)
				{
					result.SetValue(CoerceType(elementType, value.GetValue(i)), i);
				}
				return result;
			}

			Type itemType = typeof(object);
			Type listType = targetType;
			if (targetType.IsGenericType)
			{
				Type[] arguments = targetType.GetGenericArguments();
				if (arguments.Length == 1)
				{
					itemType = arguments[0];
				}
				if (targetType.IsInterface)
				{
					listType = typeof(List<>).MakeGenericType(itemType);
				}
			}
			else if (targetType.IsInterface)
			{
				listType = typeof(ArrayList);
			}
			else
			{
				foreach (Type face in targetType.GetInterfaces())
				{
					if (face.IsGenericType && face.GetGenericTypeDefinition() == typeof(ICollection<>))
					{
						itemType = face.GetGenericArguments()[0];
					}
				}
			}

			object list = Instantiate(listType);
			IList plain = list as IList;
			MethodInfo add = plain == null ? listType.GetMethod("Add", new Type[] { itemType }) : null;
			if (plain == null && add == null)
			{
				throw new JsonTypeCoercionException("Cannot fill " + targetType.FullName + " from a JSON array.");
			}
			foreach (object item in value)
			{
				object coerced = CoerceType(itemType, item);
				if (plain != null)
				{
					plain.Add(coerced);
				}
				else
				{
					add.Invoke(list, new object[] { coerced });
				}
			}
			return list;
		}

		private static bool IsStringDictionary(Type type, out Type valueType)
		{
			valueType = null;
			Type generic = null;
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IDictionary<,>))
			{
				generic = type;
			}
			else
			{
				foreach (Type face in type.GetInterfaces())
				{
					if (face.IsGenericType && face.GetGenericTypeDefinition() == typeof(IDictionary<,>))
					{
						generic = face;
						break;
					}
				}
			}
			if (generic != null)
			{
				Type[] arguments = generic.GetGenericArguments();
				if (arguments[0] != typeof(string))
				{
					throw new JsonTypeCoercionException("Types which implement Generic IDictionary<TKey, TValue> need to have string keys to be deserialized. (" + type + ")");
				}
				valueType = arguments[1];
				return true;
			}
			if (typeof(IDictionary).IsAssignableFrom(type))
			{
				valueType = typeof(object);
				return true;
			}
			return false;
		}

		private static object Instantiate(Type type)
		{
			if (type.IsInterface || type.IsAbstract)
			{
				throw new JsonTypeCoercionException("Interfaces and abstract classes cannot be deserialized. (" + type.FullName + ")");
			}
			if (type.IsValueType)
			{
				return Activator.CreateInstance(type);
			}
			ConstructorInfo ctor = type.GetConstructor(Type.EmptyTypes);
			if (ctor == null)
			{
				throw new JsonTypeCoercionException("Only objects with default constructors can be deserialized. (" + type.FullName + ")");
			}
			return ctor.Invoke(null);
		}

		/// <summary>
		/// The members a JSON object binds to, by JSON name: settable public instance properties,
		/// then public instance fields.
		/// </summary>
		private static Dictionary<string, MemberInfo> GetMemberMap(Type type)
		{
			lock (memberMaps)
			{
				Dictionary<string, MemberInfo> map;
				if (memberMaps.TryGetValue(type, out map))
				{
					return map;
				}
				map = new Dictionary<string, MemberInfo>();
				foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
				{
					if (!property.CanRead || !property.CanWrite || property.GetIndexParameters().Length != 0)
					{
						continue;
					}
					map[JsonNameAttribute.GetJsonName(property) ?? property.Name] = property;
				}
				foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
				{
					map[JsonNameAttribute.GetJsonName(field) ?? field.Name] = field;
				}
				memberMaps[type] = map;
				return map;
			}
		}
	}
}
