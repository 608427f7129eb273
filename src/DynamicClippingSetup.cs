/*
 * Marks a rectangular clipping area on a layer. It announces itself through static callbacks when
 * enabled or disabled, and DynamicClippingManager uses those callbacks to give it a camera.
 */
using UnityEngine;
using PureGUI;

public class DynamicClippingSetup : MonoBehaviour, IClipingSetupInterface
{
	public static CallbackDCS OnEnableClippingSetup;
	public static CallbackDCS OnDisableClippingSetup;

	public bool ManualSetEnableClippingSetup = false;
	private bool _needToSetEnableClippingSetup = false;
	
	public Rect Area;

	private bool m_transformInit = false;
	private Transform m_transform;

	public int Layer = -1;
	
	public Rect GetAreaRect()
	{
		return Area;
	}

	public Transform GetTransform()
	{
		// Caches the transform on the first call.
		if (false == m_transformInit)
		{
			m_transformInit = true;
			this.m_transform = transform;
		}
		
		return this.m_transform;
	}

	private void OnEnable()
	{
		if (OnEnableClippingSetup != null)
		{
			OnEnableClippingSetup(this);

			if (ManualSetEnableClippingSetup)
			{
				this._needToSetEnableClippingSetup = false;
			}
		}
	}

	private void OnDisable()
	{
		if (OnDisableClippingSetup != null)
		{
			OnDisableClippingSetup(this);

			if (ManualSetEnableClippingSetup)
			{
				this._needToSetEnableClippingSetup = true;
			}
		}
	}

	/// <summary>
	/// Changes the area by unregistering and then re-registering, which replaces the manager's
	/// camera entry. When the object is inactive, the new area is only stored and a pending flag is
	/// set.
	/// </summary>
	public void ManualResetClippingSetup(Rect area)
	{
		if (OnDisableClippingSetup != null)
		{
			OnDisableClippingSetup(this);
		}

		// Set new clip area
		this.Area = area;

		if (OnEnableClippingSetup != null)
		{
			if (this.gameObject.activeInHierarchy)
			{
				OnEnableClippingSetup(this);
			}
			else
			{
				this._needToSetEnableClippingSetup = true;
			}
		}
	}

	void OnDrawGizmos()
	{
		PureCamera_Clipping.DrawScissorRect(this);
	}
}
