/*
 * Singleton that creates the input backend lazily on first access to manager; the backend is
 * always an InputImpl_Mobile component added to this same GameObject.
 */
using System;
using Object = UnityEngine.Object;

public class InputString : MonoSingleton<InputString>
{

    public enum InputType
    {
        Mobile,
        StandaloneOrEditorOrWeb
    }

    InputInterface _manager;

    public InputInterface manager
    {
        get
        {
            if (_manager == null)
            {
                CreateManager();
            }
            return _manager;
        }
    }


    void CreateManager()
    {
        _manager = gameObject.AddComponent<InputImpl_Mobile>();
    }
}
