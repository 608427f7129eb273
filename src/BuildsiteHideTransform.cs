/*
 * Hide deactivates and UnHide activates the GameObject of each listed transform, skipping null
 * entries and doing nothing when the array is unassigned.
 */
using UnityEngine;

public class BuildsiteHideTransform : MonoBehaviour
{
	public Transform[] HideUnhideTransformsArray;

	public void Hide()
	{
		HideUnhideAll(false);
	}

	public void UnHide()
	{
		HideUnhideAll(true);
	}

	private void HideUnhideAll(bool in_unhide)
	{
		if (HideUnhideTransformsArray == null)
		{
			return;
		}
		for (int i = 0; i < HideUnhideTransformsArray.Length; i++)
		{
			Transform transform = HideUnhideTransformsArray[i];
			if (!(transform == null))
			{
				transform.gameObject.SetActive(in_unhide);
			}
		}
	}
}
