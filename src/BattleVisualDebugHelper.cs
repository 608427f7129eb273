/*
 * Static debug switches and helpers for battle visuals. It holds two public flags and a set of
 * unit class ids whose paths should be shown. It also has thin wrappers that request a cube or a
 * bubble from the shared ObjectsPool and hand it back. Each Release call passes the same id pair
 * and prefab type as its matching Request call, so the object goes back to the pool entry it came
 * from.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class BattleVisualDebugHelper
{
	public static bool DamageAndHP = false;
	public static bool ShowTurretTarget = false;

	/// <summary>
	/// Works as a set, because AddUnitToShowPath skips ids already present. Remove therefore drops
	/// the only copy, and PathEnabledForUnit turns false at once. Being static, the set is shared
	/// by every caller.
	/// </summary>
	static List<int> UnitsForPath = new List<int>();
	public static void AddUnitToShowPath(int classId)                            { if (!UnitsForPath.Contains(classId)) UnitsForPath.Add(classId); }
	public static void RemoveUnit(int classId)                                   { UnitsForPath.Remove(classId); }
	public static bool PathEnabledForUnit(int classId)                           { return UnitsForPath.Contains(classId); }
	                                                                             
	public static GameObject RequestDefaultCube(Vector3 pos)                     { return ObjectsPool.instance.request_obj_instance("7777777", "1", pos, Quaternion.identity, ObjectPrefabType.MapObject); }
	/// <summary>
	/// A null item is ignored, so passing on the null from a failed request does nothing.
	/// </summary>
	public static void ReleaseDefaultCube(GameObject item)                       { if (item == null) return; ObjectsPool.instance.disable_obj(item, "7777777", "1", ObjectPrefabType.MapObject, false); }
	                                                                             
	public static GameObject RequestDefaultBubbleAndSetup(Vector3 pos, Transform objTransform)                          
	{                                                                            
		GameObject result = ObjectsPool.instance.request_obj_instance("800002", "1", pos, Quaternion.identity, ObjectPrefabType.Bubble);     
		// On a failed pool request the method returns null before any component is touched.
		if (result == null) return null;                                         
		                                                                         
		// The prefab is expected to carry BubblesRotation. The bubble gets the spawn position, the
		// transform to follow and a fixed offset of 2 up on Y.
		BubblesRotation rotationScript = result.GetComponent<BubblesRotation>(); 
		rotationScript.no_obj_transform_position               = pos;            
		rotationScript.obj_transform                           = objTransform;   
		rotationScript.bubble_offset                           = new Vector3(0, 2, 0); 
		                                                                         
		return result;                                                           
	}                                                                            
	public static void ReleaseDefaultBubble(GameObject item)                     { if (item == null) return; ObjectsPool.instance.disable_obj(item, "800002", "1", ObjectPrefabType.Bubble, false); }
	                                                                             
	/// <summary>
	/// Does nothing when the item is null or has no HintBubble; the second hint argument is always
	/// empty.
	/// </summary>
	public static void UpdateHint(GameObject item, string val)                   { if (item == null) return; HintBubble s = item.GetComponent<HintBubble>(); if (s == null) return; s.UpdateHint(val, string.Empty); }
}
