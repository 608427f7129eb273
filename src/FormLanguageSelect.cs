/*
 * Language picker that lists the supported locales in a scroll list, with the system language
 * moved to the top. InitForm stores the current locale in the scroll's content string, builds the
 * item data on the first call only, and refreshes the list on every call. While a refresh runs, a
 * loading label is shown; a one-shot ScrollInitialized handler hides it and unsubscribes, and
 * OnDisable unsubscribes too. An item click is passed on only when it picks a locale other than
 * the current one.
 */
using System.Collections.Generic;
using PureGUI;
using UnityEngine;

public class FormLanguageSelect: PureForm
{
    public PureFXFLabelWidget WindowTitle;
    public PureFXFLabelWidget BackButtonText;
    public PureScrollList Scroll;

    public Callback FormCloseCallback;
    public Callback FormBackCallback;
    public CallbackObject LanguageItemClickedCallback;

    /// <summary>
    /// Guards against adding ScrollInitialized to the callback twice when the list is refreshed
    /// again before it finishes.
    /// </summary>
    private bool _subscribedToScrollInitialized;

    private List<IScrollItemData> _scrollData = new List<IScrollItemData>();
    private string _currentLocale = string.Empty;

    public PureFXFLabelWidget LoadingTextSprite;

    private bool _inited;

    protected override void OnEnable()
    {
        base.OnEnable();

        WindowTitle.Text = GlobalConstants.DialogStrings.SelectLanguageButtonText;
        BackButtonText.Text = GlobalConstants.FormSquadControlConstants.SquadInfoBackButton;
        LoadingTextSprite.Text = GlobalConstants.DialogStrings.Loading;
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        UsubscribeFromScrollInitialized();
    }

    public override void UpdateWidgets()
    {
        UpdateScrollList();
    }

    private void UpdateScrollList()
    {
        LoadingTextSprite.Active = true;
        SubscribeToScrollInitialized();
        Scroll.Refresh(_scrollData);
    }

    private void SubscribeToScrollInitialized()
    {
        if (_subscribedToScrollInitialized)
        {
            return;
        }

        Scroll.ScrollInitializedCallback += ScrollInitialized;
        _subscribedToScrollInitialized = true;
    }

    private void UsubscribeFromScrollInitialized()
    {
        Scroll.ScrollInitializedCallback -= ScrollInitialized;
        _subscribedToScrollInitialized = false;
    }

    private void ScrollInitialized(object obj)
    {
        UsubscribeFromScrollInitialized();
        LoadingTextSprite.Active = false;
    }

    public void InitForm()
    {
        UpdateLocale();

        if (!_inited)
        {
            CreateScrollItems();
            UpdateWidgets();
            _inited = true;
        }
        else
        {
            UpdateWidgets();
        }
    }

    public void UpdateLocale()
    {
        Scroll.Content.ContentString = App.get.GetCurrentLocaleNotSafe();
    }

    private void CreateScrollItems()
    {
        _scrollData.Clear();

        // Moves the system language to index 0 by shifting the entries before it one place right,
        // for example [en, de, fr] with fr becomes [fr, en, de]. The shared
        // ConfigConstants.supported_languages array is changed in place, so the new order is kept
        // after this form is gone. If the language is not in the array, it is left as it was.
        string systemLang = GlobalConstants.languageMap.GetValueOrDefault(Application.systemLanguage.ToString(), string.Empty);
        int index = System.Array.FindIndex(ConfigConstants.supported_languages, i => i == systemLang);
        if (index != -1)
        {
            for (int i = index; i > 0; i--)
            {
                ConfigConstants.supported_languages[i] = ConfigConstants.supported_languages[i-1];
            }

            ConfigConstants.supported_languages[0] = systemLang;
        }

        for (int i = 0; i < ConfigConstants.supported_languages.Length; i++)
        {
            string locale = ConfigConstants.supported_languages[i];

            string key = string.Format("lang_{0}", locale);
            string name = L10N.GetLocalizedL10NInfo(key);
            // -1 when no flag icon is mapped for the locale.
            int icon = GlobalConstants.LanguageFlagIcons.LanguageToIconsMap.GetValueOrDefault(locale, -1);

            var languageItem = new LanguageSelectItem(locale, name, icon, i);
            _scrollData.Add(languageItem);
        }
    }

    private void LanguageSelectCloseClicked_PureMessage(object sender)
    {
        if (FormCloseCallback != null)
        {
            FormCloseCallback();
        }
    }

    private void LanguageSelectBackClicked_PureMessage(object sender)
    {
        if (FormBackCallback != null)
        {
            FormBackCallback();
        }
    }

    private void LanguageItemClicked_PureMessage(object senderButton)
    {
        var item = FormUtility.FindParentWidgetItem<LanguageSelectItemWidget>(senderButton as PureWidget);
        if (item != null && LanguageItemClickedCallback != null && App.get.GetCurrentLocale() != item.LocaleName)
        {
            LanguageItemClickedCallback(item);
        }
    }
}
