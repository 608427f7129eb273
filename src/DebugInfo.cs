/*
 * Opens the debug panel form when the DebugInfoInitializer on the same object reports a swipe.
 * This happens only if the pointer is not over the GUI, the loaded level equals EnableInScene, and
 * Feature.IsItStage() holds.
 */
using UnityEngine;

public class DebugInfo : MonoSingleton<DebugInfo>
{
    private FormDebugPanel _form;
    private DebugInfoInitializer initializer;

    private bool _inited = false;

    public string EnableInScene = string.Empty;

    /// <summary>
    /// Runs once, and only after GUIBehaviour exists. It needs a DebugInfoInitializer on this
    /// object.
    /// </summary>
    public void Init()
    {
        if (_inited || !GUIBehaviour.isInstantinated)
            return;

        _form = GUIBehaviour.get.FindForm<FormDebugPanel>();

        initializer = gameObject.GetComponent<DebugInfoInitializer>();
        initializer.OpenFormCallback += OpenFormHandler;
        initializer.Init();

        _inited = true;
    }

    private void OpenFormHandler()
    {
        if (PureGUI.PureCamera.IsInstantiated && PureGUI.PureCamera.Instance.IsOverGUI)
            return;

        if (Application.loadedLevelName != EnableInScene)
            return;

        if (!Feature.IsItStage())
            return;

        if (_form != null)
        {
            _form.Widget.Active = true;
            _form.Init();
        }
    }
}
