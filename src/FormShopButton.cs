/*
 * Puts the build button that opens the shop on screen, with a badge counting newly available
 * buildings, and passes clicks to ShopHandler with this form as the argument.
 */
using PureGUI;
using UnityEngine;

public class FormShopButton : PureForm
{
  public PureWidget CounterNewItemsGroup;
  public PureFXFLabelWidget CounterNewItems;
  public PureButton Button;
  public PureFXFLabelWidget ButtonText;
  public CallbackObject ShopHandler;
  private float _buttonInitialY;

  public FormShopButton()
  {
  }

    /// <summary>
    /// The starting Y is cached before any state change can move the button, giving the shared
    /// layout helper a fixed base.
    /// </summary>
    private void Awake()
    {
        this._buttonInitialY = this.Button.Transform.Y;
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        this.ButtonText.Text = GlobalConstants.GuiButtons.BuildText;
        // Subscribing here and unsubscribing in OnDisable keeps exactly one handler attached while
        // the form is active.
        this.Button.PureWidgetStateChange += new OnPureWidgetStateChange(this.OnButtonStateChange);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        this.Button.PureWidgetStateChange -= new OnPureWidgetStateChange(this.OnButtonStateChange);
    }

    private void OnButtonStateChange(PureWidget in_targetWidget, WIDGET_VISUAL_STATE_ENUM in_fromState, WIDGET_VISUAL_STATE_ENUM in_toState)
    {
        float? yBottomPure = null;
        GlobalConstants.GuiButtons.SetupButtonTextYPositionAndCounterGroup(null, this._buttonInitialY, this.Button, this._buttonInitialY, in_toState, yBottomPure);
    }

    public void SetNumberOfAvailableShopBuildings(int number)
    {
        // The badge is hidden for zero or negative counts, though its text is still updated.
        this.CounterNewItemsGroup.Active = number > 0;
        this.CounterNewItems.Text = number.ToString();
    }

    private void OpenDialog_PureMessage(object sender)
    {
        if(this.ShopHandler != null)
        {
            this.ShopHandler.Invoke(this);
        }
    }
}
