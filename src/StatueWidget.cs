using PureGUI;

/// <summary>
/// A row of the tech lab's statue scroll: name, crystal cost, and the locked texts when the lab
/// cannot create the statue. FormTechLab reads the clicked row's ScrollItemData.
/// </summary>
[System.Serializable]
public class StatueWidget : PureScrollItem
{
    public PureFXFLabelWidget NameText;
    public IconValueCostCounter CostCounter;
    public PureWidget LockedGroup;
    public PureFXFLabelWidget LockedTextBlue;
    public PureFXFLabelWidget LockedTextWhite;

    public override void Refresh(IScrollItemData data)
    {
        var statue = data as StatueItemData;
        NameText.Text = statue.ItemName;
        if (statue.Cost != null)
        {
            CostCounter.Setup(statue.Cost);
        }
        LockedGroup.Active = statue.Locked;
        LockedTextBlue.Text = statue.LockedTextBlue ?? string.Empty;
        LockedTextWhite.Text = statue.LockedTextWhite ?? string.Empty;
        SetGrayscalesValueForStates(statue.Locked);
    }
}
