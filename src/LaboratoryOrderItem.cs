/*
 * Shows one laboratory order slot in one of its states. SetLockedStatus swaps the active and
 * locked groups, SetMaxLevelStatus hides the active group and shows the max-level group, and
 * SetStars switches star sprites. The max-level label is refilled from constants each time the
 * widget is enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PureGUI;
using UnityEngine;

public class LaboratoryOrderItem : PureWidget
{

    public PureSprite Icon;
    public IconValueCostCounter CostCounter;
    public PureFXFLabelWidget LockedReasonText;
    public PureFXFLabelWidget MaxLevelLabelText;

    public PureWidget OrderButton;

    public PureWidget ActiveGroup;
    public PureWidget LockedGroup;
    public PureWidget MaxLevelGroup;

    public int Class = 0;

    public List<PureSprite> Stars; 

    protected override void OnEnable()
    {
        base.OnEnable();

        MaxLevelLabelText.Text = GlobalConstants.FormLaboratoryResearchConstants.MaxLevelText;
    }

    public void SetLockedStatus(bool locked)
    {
        if (locked)
        {
            ActiveGroup.Active = false;
            LockedGroup.Active = true;
        }
        else
        {
            ActiveGroup.Active = true;
            LockedGroup.Active = false;
        }
    }


    public void SetMaxLevelStatus()
    {
        ActiveGroup.Active = false;
        MaxLevelGroup.Active = true;
    }

    public void SetStars(int number)
    {
        for (int i = 1; i < Stars.Count; ++i)
        {
            Stars[i].Active = false;
        }

        // Clamps the count to the number of stars, so the second loop stays inside the list.
        number = Mathf.Min(number, Stars.Count);
        for (int j = 1; j < number; ++j)
        {
            Stars[j].Active = true;
        }
    }
}
