/*
 * Drives the settings screen: on start it shows the widget group for the running platform and
 * caches the slider border sprites. On every enable it refills all labels from the localized
 * constants, shows the flag for the current locale and subscribes to both volume sliders. Owning
 * code pushes state in through the public setters (social login state, volumes, platform texts)
 * and receives user actions through the public callback fields. Slider moves report the new volume
 * and stretch a border sprite to follow the thumb. OnDisable removes the slider subscriptions that
 * OnEnable added.
 */
using UnityEngine;
using PureGUI;

public class FormSettings : PureForm
{
    /// <summary>
    /// Base width of each slider's border sprite; the thumb-derived offset is added to it, so the
    /// border grows as the thumb moves toward larger x.
    /// </summary>
    const int initialBorderWidth = 78;

    // Use this for initialization
    private void Start()
    {
        // Platform group choice and border lookup run once here, but Unity calls OnEnable before
        // Start on the first activation, so slider events can arrive before the borders are
        // cached; that is why the change handlers look them up again when null.
        InitWidgets();
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // Labels are reassigned on every enable, not only once, so they show whatever the
        // constants return at the moment the form opens.
        LocalizeLocalizableTextSprites();
       
        // Each subscription is undone in OnDisable; without that, every re-enable would stack
        // another handler and one slider move would report its volume once per stacked handler.
        musicSlider.OnValueChanged += OnMusicVolumeChanged;
        sfxSlider.OnValueChanged += OnSFXVolumeChanged;
    }
        
    protected override void OnDisable()
    {
        base.OnDisable();
        musicSlider.OnValueChanged -= OnMusicVolumeChanged;
        sfxSlider.OnValueChanged -= OnSFXVolumeChanged;
    }

    private void LocalizeLocalizableTextSprites()
    {
        TitleText.Text = GlobalConstants.FormSettingsConstants.TitleText;
        MusicAndSoundLabelText.Text = GlobalConstants.FormSettingsConstants.MusicAndSoundLabel;

        MusicLabelText.Text = GlobalConstants.FormSettingsConstants.MusicLabel;
        SfxLabelText.Text = GlobalConstants.FormSettingsConstants.SfxLabel;

        SupportButtonText.Text = GlobalConstants.FormSettingsConstants.SupportButtonText;
        FaqButtonText.Text = GlobalConstants.FormSettingsConstants.FaqButtonText;
        AboutButtonText.Text = GlobalConstants.FormSettingsConstants.AboutButtonText;

        ConnectToFacebookAndroidButtonText.Text = GlobalConstants.FormSettingsConstants.ConnectToFacebookButtonText;
        ConnectToFacebookIosButtonText.Text = GlobalConstants.FormSettingsConstants.ConnectToFacebookButtonText;
        ConnectToFacebookAmazonButtonText.Text = GlobalConstants.FormSettingsConstants.ConnectToFacebookButtonText;
        ConnectToFacebookWP8ButtonText.Text = GlobalConstants.FormSettingsConstants.ConnectToFacebookButtonText;
        SignInWithGoogleButtonText.Text = GlobalConstants.FormSettingsConstants.SignInWithGoogleButtonText;

        LogoutFacebookAndroidButtonText.Text = GlobalConstants.FormSettingsConstants.LogoutButtonText;
        LogoutFacebookIosButtonText.Text = GlobalConstants.FormSettingsConstants.LogoutButtonText;
        LogoutFacebookAmazonButtonText.Text = GlobalConstants.FormSettingsConstants.LogoutButtonText;
        LogoutFacebookWP8ButtonText.Text = GlobalConstants.FormSettingsConstants.LogoutButtonText;
        DisconnectGoogleButtonText.Text = GlobalConstants.FormSettingsConstants.DisconnectButtonText;

        SelectLanguageButtonText.Text = GlobalConstants.DialogStrings.SelectLanguageButtonText;
        ChangeYourLanguageText.Text = GlobalConstants.FormSettingsConstants.ChangeYourLanguage;
        YouArePlayingText.Text = GlobalConstants.FormSettingsConstants.YouArePlayingGalaxyControl;

        // Clears any Amazon-specific message left from an earlier opening; owning code can set it
        // again through SetTextForAmazon.
        SetTextForAmazon(string.Empty);

        string currentLocale = MonoSingleton<App>.get.GetCurrentLocaleNotSafe();

        // -1 is the fallback passed for a locale missing from the flag map; the icon id is only
        // used as a presence test, because the sprite path is built from the locale string.
        int flagId = DictionaryUtils.GetValueOrDefault(GlobalConstants.LanguageFlagIcons.LanguageToIconsMap, currentLocale, -1);

        // The flag is hidden for unmapped locales, and the resource path is only written when
        // there is a flag to show.
        FlagSprite.Active = flagId != -1;
        if (flagId != -1)
        {
            FlagSprite.ResourceUri = string.Format(ConfigConstants.flags_pics_path_format, currentLocale);
        }
    }

    private void InitWidgets()
    {
        // Each named platform shows only its own group (android, amazon, ios or wp8) and hides
        // FacebookGroup; any other platform hides all four and shows FacebookGroup instead.
        switch (PlatformHelper.currentPlatform())
        {
            case Platforms.android:
                android.Active = true;
                ios.Active = false;
                amazon.Active = false;
                wp8.Active = false;
                FacebookGroup.Active = false;
                break;
            case Platforms.amazon:
                android.Active = false;
                ios.Active = false;
                amazon.Active = true;
                wp8.Active = false;
                FacebookGroup.Active = false;
                break;
            case Platforms.iphone:
                android.Active = false;
                ios.Active = true;
                FacebookGroup.Active = false;
                amazon.Active = false;
                wp8.Active = false;
                break;
            case Platforms.win8:
                android.Active = false;
                ios.Active = false;
                FacebookGroup.Active = false;
                amazon.Active = false;
                wp8.Active = true;
                break;
            default:
                android.Active = false;
                ios.Active = false;
                amazon.Active = false;
                wp8.Active = false;
                FacebookGroup.Active = true;
                break;
        }

        // These cached border references are what the volume handlers resize; the sprite is
        // searched under the named child of each slider.
        _sfxBorder = sfxSlider.transform.FindChild("SFX_Brd").GetComponentInChildren<exSpriteBorder>();
        _musicBorder = musicSlider.transform.FindChild("Music_Brd").GetComponentInChildren<exSpriteBorder>();
    }


    /// <summary>
    /// All four platforms' connect/disconnect pairs are switched, including those in hidden groups,
    /// so whichever group is showing already has the right button; connect is visible when has_fb
    /// is false and disconnect when it is true.
    /// </summary>
    public void UpdateFBState(bool has_fb)
    {
        connectToFacebookAndroidButton.Widget.Active = !has_fb;
        disconnectFromFacebookAndroidButton.Widget.Active = has_fb;

        connectToFacebookIOSButton.Widget.Active = !has_fb;
        disconnectFromFacebookIOSButton.Widget.Active = has_fb;

        connectToFacebookAmazonButton.Widget.Active = !has_fb;
        disconnectFromFacebookAmazonButton.Widget.Active = has_fb;

        connectToFacebookWP8Button.Widget.Active = !has_fb;
        disconnectFromFacebookWP8Button.Widget.Active = has_fb;

        // UpdateWidgets follows each state change here and in the other setters so the form
        // applies the new values.
        UpdateWidgets();
    }

    /// <summary>
    /// Same complementary pattern as UpdateFBState for the single Google pair: exactly one of
    /// connect or disconnect is active.
    /// </summary>
    public void UpdateGoogleState(bool has_gc)
    {
        connectToGoogleButton.Widget.Active = !has_gc;
        disconnectFromGoogleButton.Widget.Active = has_gc;
        UpdateWidgets();
    }

    public void SetTextForIOS(string text)
    {
        IosText.Text = text;
    }

    public void SetTextForAmazon(string text)
    {
        AmazonText.Text = text;
    }

    public void SetTextForAndroid(string text)
    {
        AndroidText.Text = text;
    }

    public void SetMusicVolume(float volume)
    {
        musicSlider.Value = volume;
        UpdateWidgets();
    }

    public void SetSFXVolume(float volume)
    {
        sfxSlider.Value = volume;
        UpdateWidgets();
    }

    /// <summary>
    /// The handlers with the _PureMessage suffix are not called anywhere in this class; each only
    /// forwards the click to its callback field when one is assigned, so a null field makes that
    /// click do nothing.
    /// </summary>
    void OnFacebookClicked_PureMessage(object sender)
    {
        if (FacebookConnectCallback != null)
        {
            FacebookConnectCallback();
        }
    }

    void OnGooglePlusClicked_PureMessage(object sender)
    {
        if (GoogleConnectCallback != null)
        {
            GoogleConnectCallback();
        }
    }
    void OnSupportClicked_PureMessage(object sender)
    {
        if (SupportCallback != null)
        {
            SupportCallback();
        }
    }

    void OnFAQClicked_PureMessage(object sender)
    {
        if (FAQCallback != null)
        {
            FAQCallback();
        }       
    }
    
    /// <summary>
    /// Serves both the owning code's volume callback and the border resize; the border is fetched
    /// lazily because this can run before Start has cached it.
    /// </summary>
    private void OnMusicVolumeChanged(object sender)
    {
        if (_musicBorder == null)
        {
            _musicBorder = this.musicSlider.transform.FindChild("Music_Brd")
                .GetComponentInChildren<exSpriteBorder>();
        }

        // A sender that is not a PureSlider is ignored entirely, so neither the callback nor the
        // border update happens.
        PureSlider slider = sender as PureSlider;
        if (slider != null)
        {
            float volume = slider.Value;
            // The volume callback runs before the border resize, so owning code still gets the
            // value when no border sprite was found.
            if (MusicVolumeChangedCallback != null)
            {
                MusicVolumeChangedCallback(volume);
            }

            if (_musicBorder != null)
            {
                // Thumb x is shifted by half the slider width; e.g. with a 200-wide slider and the
                // thumb at x = -40, xOffset is 60 and the border becomes 78 + 60 = 138, while a
                // thumb at -100 leaves the base 78.
                float xOffset = musicSlider.Thumb.transform.localPosition.x + musicSlider.Transform.Width * 0.5f;
                _musicBorder.width = initialBorderWidth + xOffset;
                UpdateWidgets();
            }
        }
    }

    /// <summary>
    /// Mirrors OnMusicVolumeChanged for the SFX slider and its SFX_Brd border, with the same lazy
    /// lookup, sender check and width formula.
    /// </summary>
    private void OnSFXVolumeChanged(object sender)
    {
        if (_sfxBorder == null)
        {
            _sfxBorder = this.sfxSlider.transform.FindChild("SFX_Brd").GetComponentInChildren<exSpriteBorder>();
        }

        PureSlider slider = sender as PureSlider;
        if (slider != null)
        {
            float volume = slider.Value;
            if (SFXVolumeChangedCallback != null)
            {
                SFXVolumeChangedCallback(volume);
            }

            if (_sfxBorder != null)
            {
                float xOffset = sfxSlider.Thumb.transform.localPosition.x + sfxSlider.Transform.Width * 0.5f;
                _sfxBorder.width = initialBorderWidth + xOffset;
                UpdateWidgets();
            }
        }
    }

    void OnCloseClicked_PureMessage(object sender)
    {
        if (CloseCallback != null)
        {
            CloseCallback();
        }
    }

    void OnFacebookDisconnectClicked_PureMessage(object sender)
    {
        if (FacebookDisconnectCallback != null)
        {
            FacebookDisconnectCallback();
        }
    }

    void OnGoogleDisconnectClicked_PureMessage(object sender)
    {
        if (GoogleDisconnectCallBack != null)
        {
            GoogleDisconnectCallBack();
        }
    }

    private void SelectLanguageClicked_PureMessage(object sender)
    {
        if (SelectLanguageCallback != null)
        {
            SelectLanguageCallback();
        }
    }

    public Callback FacebookConnectCallback;
    public Callback FacebookDisconnectCallback;

    public Callback GoogleDisconnectCallBack;
    public Callback GoogleConnectCallback;

    public Callback FAQCallback;
    public Callback SupportCallback;
    public Callback CloseCallback;

    /// <summary>
    /// Receive the new slider value on every change, before the border sprite is resized.
    /// </summary>
    public System.Action<float> MusicVolumeChangedCallback;
    public System.Action<float> SFXVolumeChangedCallback;


    /// <summary>
    /// Per-platform groups toggled by InitWidgets; on a named platform only one of the four is
    /// active.
    /// </summary>
    public PureWidget android;
    public PureWidget ios;
    public PureWidget amazon;
    public PureWidget wp8;
    public PureSlider musicSlider;
    public PureSlider sfxSlider;
    public PureFXFLabelWidget IosText;
    public PureFXFLabelWidget AndroidText;
    public PureFXFLabelWidget AmazonText;
    public PureWidget connectToFacebookAndroidButton;
    public PureWidget connectToFacebookIOSButton;
    public PureWidget connectToFacebookAmazonButton;

    public PureWidget connectToGoogleButton;

    public PureWidget connectToFacebookWP8Button;
    public PureWidget disconnectFromFacebookAndroidButton;
    public PureWidget disconnectFromFacebookIOSButton;
    public PureWidget disconnectFromFacebookAmazonButton;
    public PureWidget disconnectFromGoogleButton;
    public PureWidget disconnectFromFacebookWP8Button;

    //Localizable sprites
    public PureFXFLabelWidget TitleText;

    public PureFXFLabelWidget MusicAndSoundLabelText;
    public PureFXFLabelWidget MusicLabelText;
    public PureFXFLabelWidget SfxLabelText;

    public PureFXFLabelWidget SupportButtonText;
    public PureFXFLabelWidget FaqButtonText;
    public PureFXFLabelWidget AboutButtonText;

    public PureFXFLabelWidget ConnectToFacebookAndroidButtonText;
    public PureFXFLabelWidget ConnectToFacebookIosButtonText;
    public PureFXFLabelWidget ConnectToFacebookAmazonButtonText;
    public PureFXFLabelWidget ConnectToFacebookWP8ButtonText;
    public PureFXFLabelWidget SignInWithGoogleButtonText;

    public PureFXFLabelWidget LogoutFacebookAndroidButtonText;
    public PureFXFLabelWidget LogoutFacebookIosButtonText;
    public PureFXFLabelWidget LogoutFacebookAmazonButtonText;
    public PureFXFLabelWidget LogoutFacebookWP8ButtonText;
    public PureFXFLabelWidget DisconnectGoogleButtonText;
    public PureFXFLabelWidget SelectLanguageButtonText;
    public PureResourceSprite FlagSprite;

    public Callback SelectLanguageCallback;

    public PureWidget FacebookGroup;

    public PureFXFLabelWidget YouArePlayingText;
    public PureFXFLabelWidget ChangeYourLanguageText;

    /// <summary>
    /// Border sprites under the sliders, cached by InitWidgets or on the first slider change, and
    /// resized to track the thumb.
    /// </summary>
    private exSpriteBorder _musicBorder;
    private exSpriteBorder _sfxBorder;
}
