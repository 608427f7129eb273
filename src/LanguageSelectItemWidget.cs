/*
 * Fills one language-list row from a LanguageSelectItem: a flag icon from a path formatted with
 * the locale, the name label, and the selected or unselected group, chosen by whether the owning
 * scroll list's content string equals this row's locale.
 */
using System;
using UnityEngine;
using PureGUI;

public class LanguageSelectItemWidget : PureScrollItem
{
    public int Index = -1;
    public string LanguageNameString = string.Empty;
    public string LocaleName = string.Empty;

    public PureWidget SelectedGroup;
    public PureWidget UnselectedGroup;
    public PureResourceSprite LanguageIcon;
    public PureFXFLabelWidget LanguageName;

    public PureSprite CheckBox;

    private PureScrollList _ownerScroll;

    public override void Refresh(IScrollItemData data)
    {
        LanguageSelectItem info = data as LanguageSelectItem;

        Index = info.ScrollIndex;

        LanguageIcon.Active = (info.FlagId != -1);
        LanguageIcon.ResourceUri = string.Format(ConfigConstants.flags_pics_path_format,
            info.LocaleName);
        LanguageName.Text = info.LanguageName;

        LanguageNameString = info.LanguageName;
        LocaleName = info.LocaleName;
        
        // The parent scroll list is looked up once and cached for later refreshes.
        if (_ownerScroll == null)
        {
            _ownerScroll = FormUtility.FindParentWidgetItem<PureScrollList>(Transform.Widget);
        }
        bool currentLanguage = (_ownerScroll.Content.ContentString == info.LocaleName);
        SelectedGroup.Active = currentLanguage;
        UnselectedGroup.Active = !currentLanguage;
        
        Transform.UpdateTransform();
    }
    
}
