/*
 * A variant of PureRenderer3DSetup that places the pivot from its own public fields instead of a
 * PureRendererConfig. UpdateImpl is empty, so neither the automatic spin nor drag rotation reaches
 * the pivot.
 */
using UnityEngine;

namespace PureGUI
{
	[System.Serializable]
	[AddComponentMenu("PureGUI/PureBlurRenderer3DSetup")]
	
	public class PureBlurRenderer3DSetup : PureRenderer3DSetup {
		
		public float angle = 0f;
		public float distance = 0f;
		public float speed = 0f;
		public float xOffset = 0f;
		public float yOffset = 0f;	
		
		protected override void SetupNewObjectToRenderImpl()
		{
			// Moves the pivot's descendants, but not the pivot itself, to this component's layer,
			// replacing the renderer layer that the base setter assigned.
			ChangeLayersRecursively(m_pivot, gameObject.layer);
			// x and y are relative to the 3D renderer layer's position, but z is the absolute
			// distance.
			m_pivot.transform.position = new Vector3(PureCamera.Renderer3DLayer.transform.position.x + xOffset, PureCamera.Renderer3DLayer.transform.position.y + yOffset, distance);
			m_objectToRender.transform.localPosition = Vector3.zero;
			m_rotationSpeed = speed;
			m_pivot.transform.localRotation = Quaternion.Euler(angle, 180, 0);
		}
		
		protected override void UpdateImpl()
		{	
		}
	
	}
}
