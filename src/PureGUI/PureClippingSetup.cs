/*
 * Declares a clip Area for the clipping camera layer. Enabling registers it with
 * PureCamera.ClippingLayer, disabling unregisters it only if that layer still exists, and gizmos
 * draw the scissor rect.
 */
using UnityEngine;

namespace PureGUI
{
	public class PureClippingSetup : MonoBehaviour, IClipingSetupInterface
	{
		public Rect Area;
		
		private bool m_transformInit;
		private Transform m_transform;

		public Rect GetAreaRect()
		{
			return Area;
		}
		
		public Transform GetTransform ()
		{
			// The transform is cached behind a flag, so later calls skip the lookup.
			if(!m_transformInit) {
				m_transformInit = true;
				m_transform = transform;
			}
			return m_transform;
		}
		
		void OnEnable()
		{
			PureCamera.ClippingLayer.EnableClipping(this);
		}
		
		void OnDisable()
		{
			if(PureCamera.IsClippingLayerInstantiated) {
				PureCamera.ClippingLayer.DisableClipping(this);
			}
		}
		
		void OnDrawGizmos()
		{
			PureCamera_Clipping.DrawScissorRect<PureClippingSetup>(this);
		}
	
	}
}
