/*
 * Runs the settings screen, wiring FormSettings callbacks to social sign-in and sign-out, support
 * mail, FAQ, audio volume and language selection. SocialAPI success and failure events keep the
 * Facebook and Google indicators in sync. When the form opens, saved volumes are loaded into the
 * sliders; Destroy saves them back and refreshes the main builder tool's sound button. Language
 * selection runs as a child tool, and the settings form reappears when that child is removed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class SettingsTool : ToolBase
{

    public SettingsTool(MapView view)
        : base(view)
    {

    }

    public static Type[] ToolForms = {
        typeof(FormSettings)
    };

    /// <summary>
    /// Read by OnChildRemoved; when true, removing a child tool does not bring the settings form
    /// back.
    /// </summary>
    public bool CloseClicked = false;

    /// <summary>
    /// Brings the form back after a child tool such as language selection closes, unless settings
    /// was closed or the view is being destroyed. A View that is not a BuilderMapView makes the
    /// cast null and the access throw.
    /// </summary>
    protected override void OnChildRemoved()
    {
        if (!CloseClicked && !(View as BuilderMapView).Destroying)
            ShowForm(FindForm<FormSettings>());
    }

    protected override void Initialize()
    {
        // Subscribes only if the social layer exists; UnsubscribeToEvents is guarded the same way.
        if (SocialAPI.isInstantinated)
        {
            SocialAPI.fbFailEvent += FacebookFailedHandler;
            SocialAPI.fbInitializedEvent += FacebookInitializedHandler;

            SocialAPI.gcFailEvent += GoogleFailedHandler;
            SocialAPI.gcInitializedEvent += GoogleInitializedHandler;
        }
    }

    protected override void UnsubscribeToEvents()
    {
        if (SocialAPI.isInstantinated)
        {
            SocialAPI.fbFailEvent -= FacebookFailedHandler;
            SocialAPI.fbInitializedEvent -= FacebookInitializedHandler;

            SocialAPI.gcFailEvent -= GoogleFailedHandler;
            SocialAPI.gcInitializedEvent -= GoogleInitializedHandler;
        }
    }

    /// <summary>
    /// Subscribes ten form callbacks, which RemoveAllForms removes one for one.
    /// </summary>
    private void InitializeSettingsForm(FormSettings form)
    {
        form.FacebookConnectCallback += this.FacebookConnectHandler;
        form.GoogleConnectCallback += this.GoogleConnectHandler;
        form.SupportCallback += this.SupportHandler;
        form.FAQCallback += this.FAQHandler;
        form.MusicVolumeChangedCallback += this.MusicVolumeChangedHandler;
        form.SFXVolumeChangedCallback += this.SFXVolumeChangedHandler;
        form.CloseCallback += this.OnClose;
        form.FacebookDisconnectCallback += this.FacebookDisconnectHandler;
        form.GoogleDisconnectCallBack += this.GoogleDisconnectHandler;
        form.SelectLanguageCallback += this.SelectLanguageHandler;

        // Added to Forms before the state updates, since UpdateFBState and UpdateGoogleState find
        // the form through FindForm.
        Forms.Add(form);

        UpdateFBState();
        UpdateGoogleState();
        ShowForm(form);

        float tempMusicVolume = 1f;
        // Volumes are stored as strings; a missing or unparsable value falls back to full volume,
        // 1.
        if (float.TryParse(PlayerPrefsManager.GetString("Music_Volume"), out tempMusicVolume))
        {
            form.SetMusicVolume(tempMusicVolume);
        }
        else
        {
            form.SetMusicVolume(1f);
        }

        float tempSFXVolume = 1f;
        if (float.TryParse(PlayerPrefsManager.GetString("SFX_Volume"), out tempSFXVolume))
        {
            form.SetSFXVolume(tempSFXVolume);
        }
        else
        {
            form.SetSFXVolume(1f);
        }

        form.SetTextForAndroid(GlobalConstants.FormSettingsConstants.AndroidMessage);
        form.SetTextForIOS(GlobalConstants.FormSettingsConstants.IosMessage);
    }

    public override void AddForm(string type)
    {
        if (type == typeof(FormSettings).Name)
        {
            var form = GUIBehaviour.instance.FindForm<FormSettings>();
            {
                if (form != null)
                {
                    InitializeSettingsForm(form);
                }
            }
        }
    }

    public override void AddAllForms()
    {
        AddForm(typeof(FormSettings).Name);
    }

    public override void RemoveAllForms()
    {
        var form = this.FindForm<FormSettings>();
        {
            if (form != null)
            {
                form.FacebookConnectCallback -= this.FacebookConnectHandler;
                form.GoogleConnectCallback -= this.GoogleConnectHandler;
                form.SupportCallback -= this.SupportHandler;
                form.FAQCallback -= this.FAQHandler;
                form.MusicVolumeChangedCallback -= this.MusicVolumeChangedHandler;
                form.SFXVolumeChangedCallback -= this.SFXVolumeChangedHandler;
                form.CloseCallback -= this.OnClose;
                form.FacebookDisconnectCallback -= this.FacebookDisconnectHandler;
                form.GoogleDisconnectCallBack -= this.GoogleDisconnectHandler;
                form.SelectLanguageCallback -= this.SelectLanguageHandler;
            }
        }
    }

    private void FacebookFailedHandler(FxError err)
    {
        fxLog.Warn(this, "[SettingTool] Facebook connection failed");
        UpdateFBState();
    }

    private void UpdateFBState()
    {
        FormSettings form = this.FindForm<FormSettings>();
        if (form != null)
        {
            form.UpdateFBState(SocialAPI.instance.SocialUser.has_fb());
        }
    }

    private void UpdateGoogleState()
    {
        FormSettings form = this.FindForm<FormSettings>();
        if (form != null)
        {
            fxLog.Debug(this, "[FormSettings->UpdateGoogleState] + " + SocialAPI.instance.SocialUser.has_gc());
            form.UpdateGoogleState(SocialAPI.instance.SocialUser.has_gc());
        }
    }

    private void FacebookInitializedHandler(SocialAPI.User user)
    {
        fxLog.Debug(this, "[SettingTool] Facebook initialized");
        UpdateFBState();
    }

    private void GoogleFailedHandler(string err)
    {
        fxLog.Warn(this, "[SettingTool] Google connection failed");
        UpdateGoogleState();
    }

    private void GoogleInitializedHandler(SocialAPI.User user)
    {
        fxLog.Debug(this, "[SettingTool] Google Initialized");
        UpdateGoogleState();
    }

    private void FacebookConnectHandler()
    {
        fxLog.Debug(this, "[SettingTool] Connect to Facebook");
        SocialConnectionHelper.instance.ConnectToFacebookWithoutDialog();
    }

    private void FacebookDisconnectHandler()
    {
        fxLog.Debug(this, "[SettingTool] Facebook disconnect handler");
        SocialAPI.instance.DisconnectFB(Disconnected);
    }

    private void GoogleDisconnectHandler()
    {
        fxLog.Debug(this, "[SettingTool] Google disconnect handler");
        SocialAPI.instance.DisconnectGC(Disconnected);
    }

    private void GoogleConnectHandler()
    {
        fxLog.Debug(this, "[SettingTool] Connect to Google");
        SocialConnectionHelper.instance.ConnectToGCWithoutDialog();
    }

    private void SupportHandler()
    {
        EmailManager.instance.composeZenDeskSupportEmail();
    }

    private void FAQHandler()
    {
        Dictionary<string, object> urls = LibProcessor.GetConfigUrlsByName("settings");
        // The configured FAQ entry is a format string that takes the current locale as its first
        // argument; a missing entry yields an empty URL, and only a warning is logged.
        string faqUrl = String.Format((string)urls.GetValueOrDefault("faq", string.Empty), App.instance.GetCurrentLocaleNotSafe());
        
        if(!String.IsNullOrEmpty(faqUrl))
        {
            Etcetera.showWebView(faqUrl);
        }
        else
        {
            fxLog.Warn(this, "FAQ url is empty");
        }
    }

    private void MusicVolumeChangedHandler(float volume)
    {
        MasterAudio.PlaylistMasterVolume = volume;
    }

    private void SFXVolumeChangedHandler(float volume)
    {
        MasterAudioConstants.SetGlobalSFXValue(volume);
    }

    /// <summary>
    /// Hides the settings forms while the language tool runs as a child; OnChildRemoved shows them
    /// again.
    /// </summary>
    private void SelectLanguageHandler()
    {
        CloseForms();
        LanguageSelectTool languageSelectTool = new LanguageSelectTool(View);
        languageSelectTool.SetupTool();
        AddChildTool(languageSelectTool);
    }

    private void OnClose()
    {
        Destroy();
    }

    public override void Destroy(bool stopAllJobs = false)
    {
        if (_isDestroying)
        {
            return;
        }

        // Volumes are saved before the base teardown, so changes made on this screen persist even
        // without an explicit save.
        SaveSoundPrefs();

        MainBuilderTool tool = View.ActiveTool as MainBuilderTool;

        if (tool != null)
        {
            tool.RefreshSoundButton();
        }

        base.Destroy(stopAllJobs);
    }

    private void SaveSoundPrefs()
    {
        PlayerPrefsManager.SetString("Music_Volume", MasterAudio.PlaylistMasterVolume.ToString());
        PlayerPrefsManager.SetString("SFX_Volume", MasterAudio.MasterVolumeLevel.ToString());
    }

    /// <summary>
    /// Shared by both disconnect calls, so it refreshes both the Facebook and the Google indicator.
    /// </summary>
    private void Disconnected()
    {
        fxLog.Debug(this, "[SettingTool->Disconnected]");
        UpdateFBState();
        UpdateGoogleState();
    }
}
