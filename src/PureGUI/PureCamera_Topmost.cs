/*
 * Singleton marker component on a Camera, hidden from the Add Component menu, with no behaviour of
 * its own.
 */
using UnityEngine;
using System;
using Object = UnityEngine.Object;

namespace PureGUI
{
	[Serializable]
	[RequireComponent(typeof(Camera))]
	[ExecuteInEditMode]
	[AddComponentMenu("")]
	
	public class PureCamera_Topmost : MonoSingleton<PureCamera_Topmost>
	{
		
	}
};
