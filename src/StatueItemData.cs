using PureGUI;

/// <summary>
/// One statue the tech lab can create, built from config by AllStatues and shown as a row of the
/// tech lab's statue scroll.
/// </summary>
public class StatueItemData : IScrollItemData
{
    public StatueType Type;
    public int ItemCode;
    public string ItemName;
    public int ClassId;
    public CrystalCost Cost;
    /// <summary>Build time in seconds.</summary>
    public int BuildTime;
    /// <summary>True when the lab cannot create this statue now.</summary>
    public bool Locked;
    public string LockedTextBlue;
    public string LockedTextWhite;
    /// <summary>Crystals given back when the statue is reclaimed.</summary>
    public CrystalCost ReclaimCrystal;
    public string BuffText;
    public string ShortBuffText;
}
