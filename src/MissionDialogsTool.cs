/*
 * Shows a sequence of tutorial dialogs described by a parameter dictionary, and removes itself
 * when there is nothing to show or a dialog is closed. SetupTool runs the base setup and then
 * reads the "dialogs" entry, passing each dialog's parameters to the base ShowGUIHandler for the
 * FormTutorial form. AddForm hooks the form's close, force-close and OK callbacks, and
 * RemoveAllForms unhooks them again.
 */
using System.Collections.Generic;
using PureGUI;
using UnityEngine;

public class MissionDialogsTool : ToolBase
{
    private Dictionary<string, object> _dialogsParams;

    public MissionDialogsTool(MapView view, Dictionary<string, object> dialogsParams)
        : base(view, true)
    {
        CameraCallbacksHere = true;
        _dialogsParams = dialogsParams;
    }

    public override void SetupTool()
    {
        base.SetupTool();
        InitForm();
    }

    protected override void Initialize()
    {
    }

    protected override void UnsubscribeToEvents()
    {
    }

    public override void AddForm(string type)
    {
        if (type == typeof(FormTutorial).Name)
        {
            FormTutorial form = MonoSingleton<GUIBehaviour>.get.FindForm<FormTutorial>();
            form.OnCloseClickedCallback += CloseFormWithParamsHandler;
            form.OnForceCloseClickedCallback += OnForceCloseClickedHandler;
            form.OnOkCallback += OkFormWithParamsHandler;
            Forms.Add(form);
            ShowForm(form);
        }
    }
    
    public override void AddAllForms()
    {
        AddForm(typeof(FormTutorial).Name);
    }

    public override void RemoveAllForms()
    {
        FormTutorial form = FindForm<FormTutorial>();
        if (form != null)
        {
            form.OnCloseClickedCallback -= CloseFormWithParamsHandler;
            form.OnForceCloseClickedCallback -= OnForceCloseClickedHandler;
            form.OnOkCallback -= OkFormWithParamsHandler;
        }
    }

    private void InitForm()
    {
        if (_dialogsParams == null)
        {
            Destroy(false);
            return;
        }
        
        // The entry must be exactly an array of dictionaries; any other type becomes null through
        // the as cast, so a missing, mistyped or empty entry destroys the tool.
        Dictionary<string, object>[] dialogs = DictionaryUtils.GetValueOrDefault(_dialogsParams, "dialogs", null) as Dictionary<string, object>[];
        if (dialogs == null || dialogs.Length == 0)
        {
            Destroy(false);
            return;               
        }
        
        string formType = typeof(FormTutorial).Name;
        for (int i = 0; i < dialogs.Length; i++)
        {
            ShowGUIHandler(formType, dialogs[i]);
        }
    }
    
    /// <summary>
    /// A forced close or a close message ends the whole tool, not just the current dialog.
    /// </summary>
    private void OnForceCloseClickedHandler(PureForm form)
    {
        Destroy(false);
    }

    protected override void OnCloseMessage()
    {
        Destroy(false);
    }
}
