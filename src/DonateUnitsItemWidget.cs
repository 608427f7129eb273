/*
 * Scroll row for one unit type in a donation list. Refresh reads a UnitDetails, locks the row when
 * nothing can be donated, and shows units left, stars and a running count of units donated from
 * this row. SpaceLeft and CanDonate must be set before Refresh. The donated counter changes only
 * through Increment and Clear, and it shows on the next Refresh.
 */
using System;
using PureGUI;

public class DonateUnitsItemWidget : PureScrollItem
{
    public PureSprite[]    Stars;
    public PureSprite      Icon;
    public PureFXFLabelWidget UnitsLeftSprite;
    public PureWidget      LockedGroup;
    public PureWidget      ActiveGroup;
    public PureWidget      UnitsCountGroup;
    public PureFXFLabelWidget UnitsCountSprite;
    public PureAutoButton  OrderButton;
    public PureButton      InfoButton;
    public int  ClassId;
    public int  SpaceLeft;
    public bool CanDonate;

    private bool _locked;
    public bool Locked
    {
        get
        {
            return _locked;
        }
        set
        {
            // The locked group and the order button are always set to opposite visibility.
            _locked = value;

            LockedGroup.Active = _locked;
            OrderButton.Active = !_locked;
        }
    }

    private int _donatedUnitsCount;

    public void EnableStars(int starsToEnable)
    {
        for (int i = 0; i < Stars.Length; i++)
        {
            Stars[i].Active = false;
        }
        if (starsToEnable > 0)
        {
            starsToEnable = Math.Min(starsToEnable, Stars.Length);
            for (int i = 0; i < starsToEnable; i++)
            {
                Stars[i].Active = true;
            }
        }
    }

    public override void Refresh(PureGUI.IScrollItemData data)
    {
        // Stored before the type check, so an item that is not UnitDetails is kept but leaves the
        // display unchanged.
        ScrollItemData = data;

        UnitDetails   model = data as UnitDetails;
        if(model == null)
        {
            return;
        }

        int unitsLeft = model.CurrentCountWithDonateQueue();
        // Locked when no units are left, when the unit needs more space than remains, or when
        // donating is off. Example: housing space 5 with SpaceLeft 3 locks the row.
        Locked = unitsLeft == 0 || model.HousingSpace > SpaceLeft || !CanDonate;

        UnitsLeftSprite.Text = string.Format("{0} " + GlobalConstants.FormDonateUnitsConstants.LeftText, unitsLeft);
        EnableStars(model.Level);

        // The counter group appears only after at least one donation.
        UnitsCountGroup.Active = _donatedUnitsCount > 0;
        UnitsCountSprite.Text = _donatedUnitsCount.ToString();
    }

    public void ShowSendingMessage()
    {
        UnitsLeftSprite.Text = GlobalConstants.FormDonateUnitsConstants.SendingText;
    }

    public void IncrementDonatedUnitsCount()
    {
        _donatedUnitsCount++;
    }

    public void ClearDonatedUnitsCounter()
    {
        _donatedUnitsCount = 0;
    }
}
