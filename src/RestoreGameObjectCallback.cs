using UnityEngine;

/// <summary>
/// Builds again the object that a RenderedToTextureObject renders, when it must be restored.
/// </summary>
public delegate GameObject RestoreGameObjectCallback();
