/*
 * Shows one info popup configured from the given parameters and destroys itself when the popup is
 * closed or its bottom button is pressed. AddForm subscribes to the form, configures it and only
 * then shows it; RemoveAllForms unsubscribes and closes the popup.
 */
using UnityEngine;
using PureGUI;

public class PopupInfoTool : ToolBase
{
    private PopupParameters _popupParameters;

    public PopupInfoTool(MapView view, PopupParameters popupParameters)
        : base(view, true)
    {
        _popupParameters = popupParameters;
    }

    protected override void Initialize()
    {
    }
    
    protected override void UnsubscribeToEvents()
    {
    }

   public override void AddForm(string type)
    {
        if (type == typeof(FormPopup).Name)
        {
            FormPopup form = MonoSingleton<GUIBehaviour>.get.FindForm<FormPopup>();
            form.OnCloseClickedCallback += OnPopupFormClosed;
            form.OnBottomButtonClickedCallback += OnPopupApplyClicked;
            Forms.Add(form);
            // Configuration comes before ShowForm so the popup opens with its parameters; null
            // parameters leave the form unconfigured.
            InitPopupForm();
            ShowForm(form);
        }
    }
    
    private void InitPopupForm()
    {
        if (_popupParameters == null)
        {
            return;
        }
        FormPopup popupForm = FindForm<FormPopup>();
        if (popupForm != null)
        {
            popupForm.InitializePopup(_popupParameters, null);
            // The popup decides whether the Android back button is ignored for this tool.
            IgnoreAndroidBackButton = popupForm.IgnoreBackButton();
        }
    }
    
    public override void AddAllForms()
    {
        AddForm(typeof(FormPopup).Name);
    }

    public override void RemoveAllForms()
    {
        FormPopup form = FindForm<FormPopup>();
        if (form != null)
        {
            form.OnCloseClickedCallback -= OnPopupFormClosed;
            form.OnBottomButtonClickedCallback -= OnPopupApplyClicked;
            form.ClosePopup();
        }
    }

    private void OnPopupApplyClicked(string action, string url, bool disableBlurscreen)
    {
        Destroy(false);
        // After this tool is destroyed, the view's active tool is checked; if it is a
        // MainBuilderTool, the ship and army hint descriptions move the camera to the ship or
        // military base, and other descriptions do nothing.
        MainBuilderTool mainTool = View.ActiveTool as MainBuilderTool;
        if (mainTool != null)
        {
            if (_popupParameters.description == GlobalConstants.GuiHintsButtons.HintShip)
            {
                mainTool.MoveCameraToShip();
            }
            else if (_popupParameters.description == GlobalConstants.GuiHintsButtons.HintArmy)
            {
                mainTool.MoveCameraToMilitaryBase();
            }
        }
    }

    private void OnPopupFormClosed(string action, string url, bool disableBlurscreen)
    {
        FormPopup popupForm = FindForm<FormPopup>();
        if (popupForm != null)
        {
            popupForm.UpdateWidgets();
        }
        Destroy(false);
    }
}
