/*
 * Activates or deactivates every listed transform's GameObject together. It also runs in the
 * editor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PureRendererModelHideTransforms : MonoBehaviour {
    public Transform[] HideTransforms;

    public void SetVisibility(bool in_isVisible)
    {
        for (int i = 0; i < HideTransforms.Length; i++) {
            HideTransforms[i].gameObject.SetActive(in_isVisible);
        }
    }
}
