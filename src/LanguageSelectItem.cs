/*
 * Row data for the language list: it holds locale, display name, flag id and scroll position, and
 * looks up the flag icon code only when a flag id is given, leaving IconCode at -1 otherwise.
 */
using PureGUI;

public class LanguageSelectItem : IScrollItemData
{
    public string LocaleName = string.Empty;
    public string LanguageName = string.Empty;
    public int IconCode = -1;
    public int ScrollIndex = -1;
    public int FlagId = -1;
    
    public LanguageSelectItem(string localeName, string languageName, int flagId, int scrollIndex)
    {
        LanguageName = languageName;
        LocaleName = localeName;
        ScrollIndex = scrollIndex;
        FlagId = flagId;

        if (flagId != -1)
        {
            IconCode = GlobalConstants.LanguageFlagIcons.LanguageToIconsMap[localeName];
        }
    }

}
