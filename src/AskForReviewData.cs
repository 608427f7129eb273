/// <summary>
/// The "rate me" dialog state kept as JSON in the player prefs by AskForReviewSupport.
/// </summary>
public class AskForReviewData
{
    /// <summary>How many times the dialog was answered for this build; 0 means never.</summary>
    public int ask_count;
    /// <summary>UNIX time of the last answer.</summary>
    public int lastAskDate;
    /// <summary>BuildSettings.VERSION_NUMBER of the build that wrote this data.</summary>
    public int version_number;
    /// <summary>The player chose to rate the game.</summary>
    public bool already_reviewed;
    /// <summary>The player chose never to be asked again.</summary>
    public bool never_chosen;
}
