using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;



namespace PureGUI
{
public class PureCamera_BubbleRotator
{
	private bool m_isInited = false;
	
	private float m_heightInterval;
	
	/// <summary>
	/// Bubble scale goes from 1 at the lowest camera height down to 0.35 at the highest.
	/// </summary>
	private const float MIN_SCALE = 0.35f;
	
	private const float MAX_SCALE = 1.0f;
	
	/// <summary>
	/// Sorted bubbles get Z spread evenly from 900 up to 990; offscreen ones get -1000.
	/// </summary>
	private const float START_DEPTH = 990.0f;
	
	private const float END_DEPTH = 900.0f;
	
	private Camera m_currentGameCamera;
	
	private const int SORT_EVERY_N_FRAME = 30;				// DX and OpenGL most likely dont allow getting stencil value from frame buffer.
	// Order-independent-transparency via depth-peeling technique is also not suitable 
	// because it is not supported on mobile devices.
	// Only stencil sorting is left, because it is more predictable solution. 
	// But stencil sorting is slow and one-frame-per-30-frames workaround is used here.
	// Frames looks like: BDCABBDCA BDCABBDCA BDCABBDCA
	
	private const float MIN_SCALE_DELTA = 0.005f;
	
	public static float? WP8_BUBBLES_SCALE = null;
	
	private bool m_GameCameraLateUpdateComplete = true;		// always ok for LateUpdate of GameCamera to be invoked
	// for 1st frame
		
	private bool m_CameraViewControlLateUpdateComplete = true;	// always ok for LateUpdate of CameraViewControl to be invoked
	// for 1st frame
	
	private bool m_needCheckCameraViewControl = true;
	
	private HashSet< BubblesRotation > m_bubbleRotationSet = new HashSet< BubblesRotation >();
	
	private float m_minHeight = float.MinValue;
	
	private float m_maxHeight = float.MinValue;
	
	/// <summary>
	/// Starts at the sort threshold so the very first update sorts.
	/// </summary>
	private int currentFrame = SORT_EVERY_N_FRAME;
	
	public void UnlockGameCameraLateUpdate()
	{
		m_GameCameraLateUpdateComplete = true;
		TryUpdateBubbleTransform();
	}
	
	public void UnlockCameraViewControlLateUpdate()
	{
		m_CameraViewControlLateUpdateComplete = true;
		TryUpdateBubbleTransform();
	}
	
	public bool NeedCheckCameraViewControl
	{
		set
		{
			m_needCheckCameraViewControl = value;
		}
	}
	
	public void LockAllUpdate()
	{
		m_GameCameraLateUpdateComplete = false;
		m_CameraViewControlLateUpdateComplete = false;
	}
	
	public void AddBubble( BubblesRotation in_bubbleRotation )
	{
		if ( !m_bubbleRotationSet.Contains( in_bubbleRotation ) )
		{
			m_bubbleRotationSet.Add( in_bubbleRotation );
		}
	}
	
	public void RemoveBubble( BubblesRotation in_bubbleRotation )
	{
		m_bubbleRotationSet.Remove( in_bubbleRotation );
	}
	
	public void Clear()
	{
		m_bubbleRotationSet.Clear();
	}
	
	private List< BubblesRotation > _bubblesListForSort = new List< BubblesRotation >();
	
	public void TryUpdateBubbleTransform()
	{
		_bubblesListForSort.Clear();
		
		if( m_GameCameraLateUpdateComplete )
		{
			// With view control checking on, both camera LateUpdates must have run, else positions
			// would use a stale camera.
			if(m_needCheckCameraViewControl && ! m_CameraViewControlLateUpdateComplete)
			{
				return;
			}
									
			if ( ! m_isInited )
			{
				m_isInited = true;
				
				m_currentGameCamera = MonoSingleton<GameCamera>.@get.viewControl.mainCamera;
				
				// Height limits are read once from the first and last height positions, so a later
				// change to them is not picked up.
				m_minHeight = MonoSingleton<GameCamera>.@get.heightControl.positions[0].y;
				
				m_maxHeight = MonoSingleton<GameCamera>.@get.heightControl.positions[MonoSingleton<GameCamera>.@get.heightControl.positions.Length - 1].y;
				
				m_heightInterval = m_maxHeight - m_minHeight;
				
			}
			
			Vector3 l_worldPosition = Vector3.zero;
			
			Vector3 l_screenPosition = Vector3.zero;
			
			Vector3 l_scale = Vector3.one;
			
			float halfScreenWidth = PureCamera.Instance.ScreenWidth / 2.0f;
			
			float halfScreenHeight = PureCamera.Instance.ScreenHeight / 2.0f;

			float aspectDPI = PureCamera.Instance.AspectDPI;
			
			PureTransform pureTransform_tmp;
			
			foreach ( BubblesRotation currBubbleRotation in m_bubbleRotationSet )
			{
				if( currBubbleRotation.ParentExist )
				{
					l_worldPosition = currBubbleRotation.obj_transform.position;
				}
				else
				{
					l_worldPosition = currBubbleRotation.no_obj_transform_position;
				}
				
				Vector3 l_pointOnScreen = m_currentGameCamera.WorldToScreenPoint( l_worldPosition + currBubbleRotation.bubble_offset );
				
				pureTransform_tmp = currBubbleRotation.Obj.Transform;
				
				if (currBubbleRotation.AutoScaling == true) 
				{
					// Example: min 10, max 50, depth 30 gives factor 0.5 and scale 1 - 0.35*0.5 =
					// 0.825.
					float scaleFactor = ((l_pointOnScreen.z - m_minHeight) / m_heightInterval);
					
					float scale = 1.0f - MIN_SCALE * scaleFactor;
					
					scale = Mathf.Clamp( scale, MIN_SCALE, MAX_SCALE );
					
					l_scale.x = scale;
					
					l_scale.y = scale;
					
					l_scale.z = 1.0f;
					
					currBubbleRotation.Obj.transform.localScale = l_scale;
				}
				
				// Converts pixels from screen centre into interface units, with Y flipped because
				// screen Y grows upward.
				l_screenPosition.x = ( l_pointOnScreen.x - halfScreenWidth ) * aspectDPI;
				
				l_screenPosition.y = ( halfScreenHeight - l_pointOnScreen.y ) * aspectDPI;
				
				// Bubble (Buble (Shadow, Icon, Label))
				
				pureTransform_tmp.PositionXY = l_screenPosition;		// setting positions (don't forget to call UpdateTransform() )
				
				if(
					currentFrame < SORT_EVERY_N_FRAME				// check for periodicity to perform sorting
					|| l_pointOnScreen.z <= 0.0f						// no need to sort invisible elements
					)
				{
					if(l_pointOnScreen.z <= 0.0f)					// set pos_z for distance less than one meter not to clip sorted bubbles
					{
						pureTransform_tmp.Z = -1000f;
					}
				}
				else
				{
					currBubbleRotation.DistanceToCamera = l_pointOnScreen.z;
					_bubblesListForSort.Add(currBubbleRotation);
				}
			}
			
			if(currentFrame >= SORT_EVERY_N_FRAME)				// check for periodicity to perform sorting
			{
				currentFrame = 0;

				// With no sortable bubbles numBubbles is 0 and depthStep is infinite, but the loop
				// does not run.
				_bubblesListForSort.Sort();
				float numBubbles = _bubblesListForSort.Count;
				
				float depthStep = (START_DEPTH - END_DEPTH) / numBubbles;
				float currDepth = END_DEPTH;
				{
					BubblesRotation currBubbleRotation;
					for(int i = 0; i<numBubbles; ++i)
					{
						currBubbleRotation = _bubblesListForSort[i];
						pureTransform_tmp = currBubbleRotation.Obj.Transform;
						pureTransform_tmp.Z = currDepth;
						currDepth += depthStep;						
					}
				}				
			}
			
			UpdateBubblesTransforms();
			
			currentFrame += 1;

			CalculateWp8BubblesScale();
		}
	}
	
	void UpdateBubblesTransforms()
	{
		foreach ( BubblesRotation currBubbleRotation in m_bubbleRotationSet )
		{
			
			currBubbleRotation.Obj.Transform.UpdateTransform();
		}
	}
	
	void CalculateWp8BubblesScale()
	{		
	}
}
}
