/*
 * Serialized holder that pairs a string with a Unity object reference. It is hidden from the Add
 * Component menu and has no behaviour.
 */
using UnityEngine;
using System;

namespace PureGUI
{
	[Serializable]
	[AddComponentMenu("")]
	public class PureContent : PureComponent
	{
		[SerializeField]
		private string contentString;
		[SerializeField]
		private UnityEngine.Object contentObject;
		
		
		public string ContentString
		{
			get { return contentString; }
			set { contentString = value; }
		}
		
		public UnityEngine.Object ContentObject
		{
			get { return contentObject; }
			set { contentObject = value; }
		}
	}
}
