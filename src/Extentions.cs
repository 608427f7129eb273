/*
 * Extension methods for finding objects in a Unity hierarchy. Search and SearchAll look only at
 * direct children. Childrens walks every descendant depth-first and backs the
 * GetScript(s)InChildrens lookups. Path and GetTransformByPath build and resolve slash-separated
 * names from the root down, and GetComponentByPath adds GetComponent to the resolve step and logs
 * a warning on a miss.
 */
using UnityEngine;
using System.Collections.Generic;

public static class Extentions
	{
		/// <summary>
		/// Checks direct children only and returns the first exact name match, or null.
		/// </summary>
		public static Transform Search(this Transform target, string name)
		{
			var childCount = target.childCount;
			for(int i = 0; i < childCount; ++i)
			{
				var child = target.GetChild(i);
				if (child.name == name)
				   return child;
			}
			
			return null;
		}
		
		public static Transform[] SearchAll(this Transform target, string name)
		{
			var founded = new List<Transform>();
			
			var childCount = target.childCount;
			for(int i = 0; i < childCount; ++i)
			{
				var child = target.GetChild(i);
				if (child.name == name)
					founded.Add(child);
			}
			
			// Returns null rather than an empty array when nothing matches, so callers must check
			// for null.
			if (founded.Count == 0)
				return null;
			
			return founded.ToArray();
		}
		
		/// <summary>
		/// Null or empty arrays give default(T), which for value types can't be told apart from a
		/// stored default.
		/// </summary>
		public static T Last<T>(this T[] target)
		{
			if (target == null || target.Length == 0)
				return default(T);
			
			return target[target.Length-1];
		}
		
		/// <summary>
		/// Pre-order depth-first walk in which each child comes before its own subtree. For root A
		/// with children B (holding C) and D, it yields B, C, D. The starting transform itself is
		/// never yielded, and recursion depth follows hierarchy depth.
		/// </summary>
		public static IEnumerable<Transform> Childrens(this Transform transform)
		{
			for(var i=0; i < transform.childCount; i++)
			{			
				Transform child = transform.GetChild(i);
				yield return child;
				
				foreach (var item in Childrens(child))
				{
					yield return item;
				}
			}
		}
		
		/// <summary>
		/// Prepends each parent's name while walking up. Root &gt; Ship &gt; Gun gives
		/// "Root/Ship/Gun".
		/// </summary>
		public static string Path(this Transform transform)
		{
			string path = transform.name;
			while (transform.parent != null)
			{
				path = string.Format("{0}/{1}", transform.parent.name, path);
				transform = transform.parent;
			}
			return path;
		}
		
		/// <summary>
		/// Searches descendants only, not the object itself, and returns the first component in
		/// Childrens order.
		/// </summary>
		public static T GetScriptInChildrens<T>(this GameObject go) where T: Component
		{
			foreach (var item in Childrens(go.transform))
			{
				var components = item.GetComponents<T>();
				if (components.Length > 0)
					return components[0];
			}
			
			return null;
		}
		
		public static T GetScriptInChildrens<T>(this Transform go) where T: Component
		{
			foreach (var item in Childrens(go))
			{
				var components = item.GetComponents<T>();
				if (components.Length > 0)
					return components[0];
			}
			
			return null;
		}
		
		/// <summary>
		/// Returns an empty array, not null, when nothing is found, unlike SearchAll.
		/// </summary>
		public static T[] GetScriptsInChildrens<T>(this GameObject go) where T: Component
		{
			List<T> founded = new List<T>();
			
			foreach (var item in Childrens(go.transform))
			{
				founded.AddRange(item.GetComponents<T>());
			}
			
			return founded.ToArray();
		}
		
		public static T[] GetScriptsInChildrens<T>(this Transform go) where T: Component
		{
			List<T> founded = new List<T>();
			
			foreach (var item in Childrens(go))
			{
				founded.AddRange(item.GetComponents<T>());
			}
			
			return founded.ToArray();
		}
		
		public static T GetComponentByPath<T>(this Transform transform, string path) where T : Component
		{
			transform = GetTransformByPath(transform, path);
			if (transform != null)
				return transform.GetComponent<T>();
			
			fxLog.Warn("Extentions -> GetComponentByPath<T>", string.Format("Transform {0} not found", path));
			return null;
		}
		
		public static Transform GetTransformByPath(this Transform transform, string path)
		{
			// The first segment must name the starting transform itself, or that name plus
			// "(Clone)" as Unity names instantiated copies. Each later segment steps one child
			// level down. "Ship/Gun/Barrel" on "Ship(Clone)" returns Barrel under Gun.
			var pathParts = new List<string>(path.Split(new char[]{'/'}));
			var e = pathParts.GetEnumerator();
			
			if(e.MoveNext())
				if  (transform.name != e.Current && transform.name != string.Format("{0}(Clone)", e.Current))
					return null;
			
			while (e.MoveNext())
			{
				transform = transform.FindChild(e.Current);
				if (transform == null)
					return null;
			}
			
			return transform;
		}
		

	}
