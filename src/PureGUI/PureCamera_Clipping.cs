/*
 * Drives a clipping camera from a stack of clipping setups. The most recently enabled setup sets
 * the camera's viewport and position, and each LateUpdate reapplies it. The camera stays disabled
 * whenever no setup is registered. Static helpers turn a setup's GUI-space area into a normalized
 * viewport rect or draw it as a gizmo.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PureGUI
{
	[RequireComponent(typeof(Camera))]
	[ExecuteInEditMode]
	[AddComponentMenu("")]
	[Serializable]
	public class PureCamera_Clipping : MonoSingleton<PureCamera_Clipping>
	{	
		private List<PureClippingSetup> clippings = new List<PureClippingSetup>();
		
		private void Start()
		{
			Rect debugRect = ConvertRect(
				new Vector3(-Screen.width / 2, Screen.height / 2, 0), 
				new Rect( 
					0, 
					0, 
					Screen.width, 
					Screen.height 
				)
			);
			if(clippings.Count == 0)
			{
				camera.enabled = false;
			}
		}
		
		private void LateUpdate()
		{
			if(clippings.Count > 0)
			{
				// Only the last-added setup is applied, so nested clippings behave as a stack and
				// removing the top one restores the one below.
				PureClippingSetup setup = clippings[clippings.Count - 1];
				SetScissorRect(camera, setup);
			}
			
		}
		
		public void EnableClipping(PureClippingSetup setup)
		{	
			camera.enabled = true;
			clippings.Add(setup);	
		}
		
		public void DisableClipping(PureClippingSetup setup)
		{
			clippings.Remove(setup);
			
			if(clippings.Count > 0)
			{
				PureClippingSetup setup_n1 = clippings[clippings.Count - 1];
				SetScissorRect(camera, setup_n1);
			}
			else
			{
				camera.enabled = false;
			}
		}
		
		static Rect ConvertRect(Vector3 position, Rect rect)
		{
			if(PureCamera.IsInstantiated)
			{
				// One screen pixel spans AspectDPI times OrtographicCoefficient GUI units, so
				// dividing by this factor turns GUI units into pixels.
				float x2d = PureCamera.Instance.AspectDPI * PureCamera.Instance.OrtographicCoefficient;
				
				position.x = position.x / x2d; 
				position.y = position.y / x2d;
				rect.x = rect.x / x2d;
				rect.y = rect.y / x2d;
				rect.width = rect.width / x2d;
				rect.height = rect.height / x2d;
			}
			
			
			// Example with factor 1 on an 800x600 screen, position (0,0) and rect (0,0,100,50): x
			// = 400 and y = 300-50 = 250, giving viewport (0.5, 0.417, 0.125, 0.083). The y is
			// flipped because GUI y grows downward while viewport y grows upward.
			rect.x = position.x + Screen.width / 2 + rect.x;
			rect.y = Screen.height / 2 - rect.height - rect.y + position.y;
			
			return new Rect()
			{
			    x = rect.x / Screen.width,
			    width = rect.width / Screen.width,
			    y = rect.y / Screen.height,
			    height = rect.height / Screen.height
			};
		}
		
		public static void SetScissorRect<T>(Camera in_camera, T in_clipingSetup) 
													where T : IClipingSetupInterface
		{
			if(in_camera==null||in_clipingSetup==null)
			{
				
				return;
			}
			
			Rect areaRect = in_clipingSetup.GetAreaRect();
			Vector3 pos = in_clipingSetup.GetTransform().position;
			// Setting the orthographic size to half the area height makes the camera's view
			// exactly as tall as the clipped area.
			in_camera.orthographicSize = areaRect.height * 0.5f;
			
			Rect pixelRc = ConvertRect(pos, areaRect);
			in_camera.rect = pixelRc;
			
			Vector3 cameraPos = pos;
			cameraPos.z = 0f;
			cameraPos.y -= areaRect.center.y;
			cameraPos.x += areaRect.center.x;
			in_camera.transform.position = cameraPos;
		}
		
		public static void DrawScissorRect<T>(T in_clipingSetup)
													where T : IClipingSetupInterface
		{
			Rect areaRect = in_clipingSetup.GetAreaRect();
			Gizmos.color = Color.red;
			Vector3 pos = in_clipingSetup.GetTransform().position;
			pos.y -= areaRect.center.y;
			pos.x += areaRect.center.x;
			Gizmos.DrawWireCube(pos, new Vector3(areaRect.width, areaRect.height, 0));
		}
	}
}
