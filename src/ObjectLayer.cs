/*
 * Sets a GameObject's layer and can also set every descendant recursively. An object carrying
 * IgnoreLayerSetter is left unchanged along with its whole subtree, because the recursion stops
 * there. The mask arguments are layer indices written straight to layer.
 */
using UnityEngine;

public class ObjectLayer
{
    public static void SetLayerMask(GameObject go, int mask, bool includeChilds = false)
    {
        if (go.GetComponent<IgnoreLayerSetter>() != null)
        {
            return;
        }

        go.layer = mask;

        if (includeChilds)
            foreach(Transform t in go.transform)
                SetLayerMask(t.gameObject, mask, includeChilds);
    }

    /// <summary>
    /// Also skips any child, with its subtree, that is already on ignoreMask. The root itself is
    /// always set unless it has IgnoreLayerSetter.
    /// </summary>
    public static void SetLayerMask(GameObject go, int mask, int ignoreMask, bool includeChilds = false)
    {
        if (go.GetComponent<IgnoreLayerSetter>() != null)
        {
            return;
        }

        go.layer = mask;

        if (includeChilds)
            foreach (Transform t in go.transform)
            {
                if (t.gameObject.layer == ignoreMask) 
                    continue;

                SetLayerMask(t.gameObject, mask, ignoreMask,  includeChilds);
            }
    }

    /// <summary>
    /// Behaves the same as the first SetLayerMask overload.
    /// </summary>
    public static void SetLayerForObject(GameObject in_parentObject, int in_layerIndex, bool includeChilds = false)
    {
        if (in_parentObject.GetComponent<IgnoreLayerSetter>() != null)
        {
            return;
        }

        in_parentObject.layer = in_layerIndex;

        if (includeChilds)
        {
            foreach (Transform child in in_parentObject.transform)
            {
                SetLayerForObject(child.gameObject, in_layerIndex, includeChilds);
            }
        }
    }
}
