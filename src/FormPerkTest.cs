/*
 * On each enable, when a PureCamera exists, it points the 3D renderer at the scene object named
 * AirStrike. Close deactivates the form.
 */
using UnityEngine;

using PureGUI;

public class FormPerkTest : PureForm {

	public PureRenderer3DSetup renderer;
	
	private void OnEnable()
	{
		base.OnEnable();
		
		if(PureCamera.IsInstantiated)
		{
			GameObject go = GameObject.Find("AirStrike");
			
			if(go != null)
				renderer.ObjectToRender = go; 
		}
	}
	
	private void Close_PureMessage(System.Object sender)
	{
		Widget.Active = false;		
	}
	
}
