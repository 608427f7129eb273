/*
 * Singleton that creates, caches and looks up forms, keyed by name. InitializeForms creates the
 * base forms flagged for loading, one per frame, then sets Initialized. FindForm returns a cached
 * form or instantiates its prefab synchronously, while FindFormsAsync shows the loading form,
 * waits a frame and instantiates the missing ones. New forms start inactive, persist across scene
 * loads, and are dropped from the cache when they raise FormDestroyed. The cache is created only
 * by InitializeForms, and the lookup paths read it directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PureGUI;
using UnityEngine;

[Serializable]
public class GUIBehaviour : MonoSingleton<GUIBehaviour>
{
    [Serializable]
    public class GUIForm
    {
        [SerializeField]
        public string Name;

        [SerializeField]
        public bool InitialzeOnLoading;
    }

    public bool Initialized
    {
        get { return _initialized; }
    }

    [SerializeField]
    public List<GUIForm> baseForms;

    /// <summary>
    /// forms instances slowly being filled as we create new forms
    /// </summary>
    [HideInInspector]
    public Dictionary<string, PureForm> forms_instances;

    private bool _initialized = false;

    public IEnumerator InitializeForms()
    {
        fxLog.Debug(this, "Initialzing GUIBehaviour forms");

        // Only the first call fills the cache; later calls just set the flag.
        if (forms_instances == null)
        {
            forms_instances = new Dictionary<string, PureForm>();

            foreach (var form in baseForms)
            {
                // Names already cached are skipped, so duplicate entries in baseForms create one
                // form.
                if (forms_instances.ContainsKey(form.Name) == false && form.InitialzeOnLoading == true)
                {
                    var form_instance = InstantiateForm(form.Name);
                    // Yields after each created form to spread instantiation over frames.
                    yield return null;
                }
            }
        }

        _initialized = true;
    }

    private PureForm InstantiateForm(string baseForm)
    {
        if (forms_instances.ContainsKey(baseForm))
        {
            return forms_instances[baseForm];
        }

        var game_object = GameObject.Instantiate(ResourcesManager.FindPrefabForForm(baseForm)) as GameObject;

        var form = game_object.GetComponent<PureForm>();

        // A prefab without a PureForm yields null and adds no cache entry.
        if (form != null)
        {
            form.FormDestroyed += FormDestroyed;

            form.name = form.GetType().ToString();
            // Forms are created hidden and become visible only when their Widget is activated.
            form.Widget.Active = false;
            form.gameObject.SetActive(false);
            form.UpdateOnInitialize();

            // Keeps the form alive across scene loads until it is destroyed explicitly.
            GameObject.DontDestroyOnLoad(form.gameObject);

            forms_instances.Add(baseForm, form);
        }

        return form;
    }

    public T FindForm<T>() where T : PureForm
    {
        return FindForm(typeof (T)) as T;
    }

    void InitFormLoading()
    {
        if (this._formLoading == null)
        {
            // The loading form is itself cached under its class name and created on first use.
            _formLoading = InstantiateForm(typeof (FormLoading).Name) as FormLoading;
        }
    }

    FormLoading _formLoading;

    public void ShowLoadingWithMessage()
    {
        InitFormLoading();
        _formLoading.Widget.Active = true;
        _formLoading.LoadingMessage.Active = true;
    }

    public void HideLoadingWithMessage()
    {
        HideLoadingForm();
        HideLoadingMessage();
    }

    void ShowLoadingForm()
    {
        InitFormLoading();
        // The snapshot layer is prepared before the loading form is shown.
        PureCamera.SnapshotLayer.PrepareScreenForDifferedScreen();
        _formLoading.Widget.Active = true;
    }

    void HideLoadingForm()
    {
        InitFormLoading();
        _formLoading.Widget.Active = false;
    }

    void ShowLoadingMessage()
    {
        InitFormLoading();
        _formLoading.LoadingMessage.Active = true;
    }

    void HideLoadingMessage()
    {
        InitFormLoading();
        _formLoading.LoadingMessage.Active = false;
    }

    public void FindFormsAsync(System.Type[] forms, System.Action cb)
    {
        Job.make(FindFormsAsyncRoutine(forms, cb));
    }

    /// <summary>
    /// Only forms not yet cached are created; if all exist, no loading screen is shown, but the
    /// hide calls and the callback still run.
    /// </summary>
    IEnumerator FindFormsAsyncRoutine(System.Type[] forms, System.Action cb)
    {
        var newForms = new List<string>();

        for (int i = 0; i < forms.Length; ++i)
        {
            if (!forms_instances.ContainsKey(forms[i].Name))
            {
                newForms.Add(forms[i].Name);
            }
        }

        if (newForms.Count > 0)
        {
            ShowLoadingForm();
            ShowLoadingMessage();

            // One frame passes so the loading screen can render before the synchronous
            // instantiation.
            yield return null;

            for (int i = 0; i < newForms.Count; i++)
            {
                InstantiateForm(newForms[i]);
            }
        }

        HideLoadingWithMessage();

        if (cb != null)
        {
            cb();
        }
    }

    PureForm FindForm(Type type)
    {
        PureForm form;
        if (forms_instances.TryGetValue(type.Name, out form))
        {
            return form;
        }

        return InstantiateForm(type.Name);
    }

    /// <summary>
    /// Removes the entry keyed by the form's class name and detaches the handler.
    /// </summary>
    void FormDestroyed(object sender)
    {
        var form = sender as PureForm;
        form.FormDestroyed -= FormDestroyed;
        forms_instances.Remove(form.GetType().Name);
    }

    /// <summary>
    /// Deactivates every active cached form, then clears the snapshot layer only if it already
    /// exists.
    /// </summary>
    internal void CloseAllForms()
    {
        foreach (var form in forms_instances)
        {
            if (form.Value.Widget.Active)
            {
                form.Value.Widget.Active = false;
            }
        }

        if (PureCamera.IsSnapshotLayerInstantiated)
        {
            PureCamera.SnapshotLayer.ClearAllFormsForRestoringSnapshot();
        }
    }
}
