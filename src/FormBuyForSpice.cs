/*
 * Confirmation dialog for buying a resource with spice: UpdateWidgets copies the Title, Message
 * and ButtonText fields into labels, shows the icon for ResourceWeAreBuying and positions the
 * spice icon, resource icon and counter group from the measured text widths. Awake shows the field
 * defaults, so callers set the fields and call UpdateWidgets again; the buy and close buttons
 * reach callers through the Callback fields, and a null callback is ignored.
 */
using UnityEngine;
using PureGUI;
using System.Text.RegularExpressions;

public class FormBuyForSpice : PureGUI.PureForm
{
	public Callback OnCloseClickedCallback;

	[HideInInspector]
	public string Title = "Title";
	
	[HideInInspector]
	public string Message = "Message";
	
	[HideInInspector]
	public string ButtonText = string.Empty;

	public Callback OnBuySpiceCallback;
	
	public ResourceType ResourceWeAreBuying;

	public PureButton ButtonEnter;

	public PureFXFLabelWidget TitleSprite;
	
	public PureFXFLabelWidget MessageSprite;

	public PureFXFLabelWidget ButtonTextSprite;
	
	public PureSprite IconSpice;
    public PureSprite IconUranium;
    public PureSprite IconMinerals;
    public PureSprite IconGoldOre;
	
	public PureWidget UpgradeCounterGroup;
	
    private void Awake()
	{
		UpdateWidgets();
	}
	
	public override void UpdateWidgets() 
	{
		TitleSprite.Text = Title;
		MessageSprite.Text = Message;
		// Only all-digit texts of four or more digits are reformatted, e.g. "12500"; "999" or
		// "12a45" are shown as they are.
		ButtonTextSprite.Text = Regex.IsMatch(ButtonText, @"^\d{4,}$") ? PureGUI.PureTextHelper.ToDigitNumber(ButtonText) : ButtonText;
		
		// Puts the spice icon just right of the button text, e.g. text width 80 and icon width 20
		// give X 50.
		float buttonTextHalfWidth = PureTextHelper.GetTextWidth(ButtonTextSprite) / 2f + IconSpice.Transform.Width / 2f;
		// The minerals icon width is used for all three resource icons, which sit left of the
		// message.
		float messageTextHalfWidth = PureTextHelper.GetTextWidth(MessageSprite) / 2f + IconMinerals.Transform.Width;
		
        // At most one resource icon is shown; a resource type other than the three leaves all
        // hidden.
        IconUranium.Active = false;
        IconMinerals.Active = false;
        IconGoldOre.Active = false;
		if (ResourceWeAreBuying == ResourceType.minerals)
        {
            IconMinerals.Active = true;
		}
		else if (ResourceWeAreBuying == ResourceType.uranium)
        {
            IconUranium.Active = true;
		}
		else if (ResourceWeAreBuying == ResourceType.gold_ore)
        {
            IconGoldOre.Active = true;
		}

		IconSpice.Transform.X = buttonTextHalfWidth;
		IconMinerals.Transform.X = -messageTextHalfWidth;
		IconUranium.Transform.X = -messageTextHalfWidth;
		IconGoldOre.Transform.X = -messageTextHalfWidth;
		IconSpice.Transform.UpdateTransform();
		IconUranium.Transform.UpdateTransform();
		IconMinerals.Transform.UpdateTransform();
		IconGoldOre.Transform.UpdateTransform();

		// Moved left by a quarter of the button text width plus the spice icon offset term.
		UpgradeCounterGroup.Transform.X = -buttonTextHalfWidth / 2f;
		UpgradeCounterGroup.Transform.UpdateTransform();
	}
	
    #region PureMessages
	
	private void BuyForSpice_PureMessage(object sender)
	{
		if (OnBuySpiceCallback != null)
		{
			OnBuySpiceCallback();
		}
	}

    private void Close_PureMessage(object sender)
    {
    	if (OnCloseClickedCallback != null)
    	{
    		OnCloseClickedCallback ();
    	}
    }

    #endregion
}
