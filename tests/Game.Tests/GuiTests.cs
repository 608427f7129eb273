/*
 * Drives the game's PureGUI forms as a player would and checks what they show, what they store and
 * what reaches the server. Scene builds a bare scene with the resources manager, GUIBehaviour and
 * its forms ready, the realtime config and an empty user; Builder instead starts the whole game
 * against a GameServer with this test's map and chat zone, and keeps the server for Dispose.
 * Clicks are the press and release messages PureCamera sends, aimed at buttons found by their
 * handler name, and frames pass through Host.Step, TestHost.StepUntil or TestServer.Pump.
 * Server-side checks read the actions GameServer recorded from the builder's syncs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PureGUI;
using UnityEngine;
using Xunit;

/// <summary>
/// The GUI jobs the tools drive: forms opened through GUIBehaviour ("Forms/&lt;FormType&gt;"), clicks delivered
/// as PureCamera delivers them, the form's "*_PureMessage" handler calling back into its tool.
/// </summary>
public class GuiTests : IDisposable
{
    /// <summary>
    /// Set only by Builder; tests that use Scene leave it null, which Dispose checks.
    /// </summary>
    GameServer server;
    /// <summary>The chat zone of the test's own that Builder's config names.</summary>
    readonly string zone = "Zone" + Guid.NewGuid().ToString("N");

    public void Dispose()
    {
        // GameServer.Dispose also restores L10N.Localization and clears the static localization
        // code tables, so the next test starts with its own language state.
        if (server != null) server.Dispose();
    }

    /// <summary>
    /// Loaded by Scene only. Its name hides the Config class inside this class, which is why that
    /// class is reached as global::Config below.
    /// </summary>
    const string Config = @"{""configs"":{""realtime"":{""sf_connection"":{""ip"":""localhost"",""zone"":""TestZone""}}}}";

    /// <summary>A fresh scene with what App.Start makes before forms are asked for, the config and an empty user.</summary>
    static GUIBehaviour Scene()
    {
        TestHost.NewScene();
        ResourcesManager.Create();
        GUIBehaviour gui = GUIBehaviour.Create();
        // InitializeForms hands back an enumerator; draining it with MoveNext runs all its steps
        // at once instead of across frames, so forms can be found as soon as Scene returns.
        var init = gui.InitializeForms();
        while (init.MoveNext()) { }
        global::Config.get.LoadFromJSON(Config);
        // Both world fields point at one dictionary whose user part is empty, so code reading the
        // user finds a dictionary.
        LibModel.get.world = LibModel.get.our_world = new Dictionary<string, object> { { "user", new Dictionary<string, object>() } };
        return gui;
    }

    /// <summary>The button of the form's prefab that sends the handler of that name.</summary>
    internal static PureButton Button(Component parent, string clickedMessage)
    {
        // GetComponentsInChildren with true also searches inactive children, so buttons of a
        // hidden form are found; First throws when no button sends that handler, which fails the
        // test at the lookup.
        return parent.GetComponentsInChildren<PureButton>(true).First(b => b.ClickedMessage == clickedMessage + "_PureMessage");
    }

    /// <summary>The yes/no box that asks first, shown and answered yes.</summary>
    internal static FormMessageBoxYesNo Confirm()
    {
        FormMessageBoxYesNo box = GUIBehaviour.get.FindForm<FormMessageBoxYesNo>();
        // A missing confirmation fails here, instead of the click going to a hidden box.
        Assert.True(box.Widget.Active);
        Click(Button(box, "ButtonYesClicked"));
        // The box is handed back so callers can check that Yes closed it.
        return box;
    }

    /// <summary>A press and release over the widget, as PureCamera sends them.</summary>
    internal static void Click(PureWidget widget)
    {
        // Press first, then release over the widget; DontRequireReceiver lets the messages reach
        // objects without such a handler with no error. A press followed by OnDeactiveMethod
        // instead sends no click, as a test below shows.
        widget.gameObject.SendMessage(PureCamera.OnActiveMethod, SendMessageOptions.DontRequireReceiver);
        widget.gameObject.SendMessage(PureCamera.OnClickedMethod, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// The start program's scene with the test key and the test server (Data/gui_config.json with a chat zone of the
    /// test's own, a world with the command centre, the tech lab, the squad building and the user's part, our name "Me"): the builder's main tool.
    /// </summary>
    MainBuilderTool Builder(string user = "", Action<GameServer> setUp = null, string config = "gui_config.json")
    {
        // The user text is spliced in after the stats member inside the user object, so it must
        // start with a comma, as ",\"resources\":{\"spice\":50}" does. The map's objects have ids
        // 1, 25 and 30; the tech lab test finds its object by id 25.
        server = GameServer.StartBuilder("{\"user\":{\"tutor\":{\"completed\":1},\"stats\":{\"level\":1}" + user + "},\"map\":{\"1\":{\"code\":40101,\"state\":2,\"x\":10,\"y\":10},\"25\":{\"code\":37101,\"state\":2,\"x\":30,\"y\":30},\"30\":{\"code\":45101,\"state\":2,\"x\":20,\"y\":20}}}", config, s =>
        {
            // Points the game's chat at this test's own zone, where ChatClients.Join puts the
            // other players; the chat server lives for the whole process, so a shared zone would
            // let tests hear each other.
            s.Config = s.Config.Replace("TestZone", zone);
            // Runs after StartBuilder has set its OnSync, so a setUp that sets OnSync replaces it
            // and must give the name itself, as the tests below do with "\"name\":\"Me\",".
            if (setUp != null) setUp(s);
        });
        // StartBuilder has waited until the city view is initialized; the cast throws if its
        // active tool is any other tool.
        return (MainBuilderTool)App.get.CityMapView.ActiveTool;
    }

    /// <summary>A click on the HUD button, then the form its tool opens.</summary>
    static T Open<T>(PureWidget button) where T : PureForm
    {
        Click(button);
        T form = GUIBehaviour.get.FindForm<T>();
        // Up to 30 steps of 0.1 s for the tool to show the form; FindForm alone can return a form
        // that is still hidden.
        Assert.True(TestServer.Pump(() => form.Widget.Active, 0.1f, 30));
        return form;
    }

    #region Jobs

    [Fact]
    public void Popups_queue_and_the_bottom_button_shows_the_next()
    {
        GUIBehaviour gui = Scene();
        // Both popups are queued at once; only the first shows until its bottom button is clicked.
        PopupManager.ShowPopups(new[]
        {
            new PopupParameters { popup_type = "info", localized = true, title = "First", description = "one", buttons = new[] { new PopupButton { text = "Ok" } } },
            new PopupParameters { popup_type = "info", localized = true, title = "Second", description = "two", no_close = true },
        });
        FormPopup popup = gui.FindForm<FormPopup>();
        Assert.True(PopupManager.IsInfoPopupActive());
        Assert.Equal("First", popup.TitleText);

        // First has one Ok button, shown as the bottom button.
        Click(Button(popup, "BottomButtonClicked"));

        // The same FormPopup instance now shows the second popup instead of closing.
        Assert.True(popup.Widget.Active);
        Assert.Equal("Second", popup.TitleText);
        // The second popup sets no buttons and no_close, and the form hides both its bottom and
        // its close button for it.
        Assert.False(popup.BottomButtonVisibility);
        Assert.False(popup.CloseButtonVisibility);
        // CloseCurrentPopup returns true when a popup was open; with the queue now empty, no popup
        // stays active.
        Assert.True(PopupManager.CloseCurrentPopup());
        Assert.False(PopupManager.IsAnyPopupActive());
    }

    [Fact]
    public void A_server_popup_closes_on_a_button_press_and_the_next_one_presses_itself_when_its_time_is_up()
    {
        GUIBehaviour gui = Scene();
        // Popups without a popup_type land on FormCustomWindow, as the type test below also shows,
        // so it is looked up before showing them.
        FormCustomWindow window = gui.FindForm<FormCustomWindow>();
        PopupManager.ShowPopups(new[]
        {
            new PopupParameters { localized = true, title = "News", description = "d", buttons = new[]
                {
                    new PopupButton { text = "Later" },
                    new PopupButton { text = "Open", action = "url", url = "https://localhost/news" },
                } },
            new PopupParameters { localized = true, title = "Soon", description = "d", auto_handler_in = 2,
                buttons = new[] { new PopupButton { text = "Ok" } } },
        });
        Assert.Equal("News", window.TitleTextSprite.Text);
        // Buttons[1] is the second button, "Open", the one with the url action.
        Assert.True(window.Buttons[1].Active);
        Assert.Equal("Open", window.ButtonTexts[1].Text);

        // Pressing it closes News and shows Soon on the same window; Soon has a single button, so
        // Buttons[1] is hidden.
        Click(window.Buttons[1]);
        Assert.Equal("Soon", window.TitleTextSprite.Text);
        Assert.False(window.Buttons[1].Active);

        // 15 steps of 0.1 s come to 1.5 s, short of Soon's auto_handler_in of 2, so the window
        // must still be open.
        for (int i = 0; i < 15; i++) Host.Step(0.1f);
        Assert.True(window.Widget.Active);
        // Up to ten more 0.1 s steps reach 2.5 s, past the 2 s mark, when the popup presses its
        // own button and the queue empties.
        Assert.True(TestHost.StepUntil(() => !window.Widget.Active, 10, 0.1f));
        Assert.Null(PopupManager.CurrentPopup);
    }

    /// <summary>A warning closed by its button while its countdown runs: the next warning, on the same form, stays open.</summary>
    [Fact]
    public void A_warning_closed_while_its_countdown_runs_leaves_the_next_warning_open()
    {
        GUIBehaviour gui = Scene();
        PopupManager.ShowPopups(new[]
        {
            new PopupParameters { popup_type = "warning", localized = true, title = "First", description = "d", warning_param = new PopupWarningParam { total_time = 60 },
                buttons = new[] { new PopupButton { text = "Ok" } } },
            new PopupParameters { popup_type = "warning", localized = true, title = "Second", description = "d", warning_param = new PopupWarningParam { total_time = 60 },
                buttons = new[] { new PopupButton { text = "Ok" } } },
        });
        FormPopupWarning popup = gui.FindForm<FormPopupWarning>();
        // 0.3 s of the first warning's 60 s countdown run before its button is clicked.
        for (int i = 0; i < 3; i++) Host.Step(0.1f);

        Click(Button(popup, "BottomButtonClicked"));
        Assert.Equal("Second", popup.TitleText);
        // Another 0.5 s passes while the second warning is shown; it must stay open and still
        // count as the active warning.
        for (int i = 0; i < 5; i++) Host.Step(0.1f);

        Assert.True(popup.Widget.Active);
        Assert.True(PopupManager.IsWarningPopupActive());
        Assert.True(PopupManager.CloseCurrentPopup());
    }

    /// <summary>A popup type picks its form; the form's close button (the warning's only button) closes it.</summary>
    [Theory]
    [InlineData("info", typeof(FormPopup), "CloseClicked")]
    [InlineData("warning", typeof(FormPopupWarning), "BottomButtonClicked")]
    [InlineData("custom", typeof(FormCustomWindow), "Button")]
    [InlineData(null, typeof(FormCustomWindow), "Button")]
    [InlineData("unknown", typeof(FormCustomWindow), "Button")]
    public void A_popup_type_picks_its_form_and_its_button_closes_it(string popupType, Type formType, string close)
    {
        Scene();
        // Each case gives a warning_param, so the warning form has one, and a single Ok button.
        PopupManager.ShowPopups(new[] { new PopupParameters { popup_type = popupType, localized = true, title = "T", description = "D", warning_param = new PopupWarningParam(),
            buttons = new[] { new PopupButton { text = "Ok" } } } });

        // null and "unknown" fall to FormCustomWindow just as "custom" does.
        Assert.IsType(formType, PopupManager.CurrentPopup);
        Assert.True(PopupManager.IsAnyPopupActive());
        // Only the warning form counts as a warning popup.
        Assert.Equal(formType == typeof(FormPopupWarning), PopupManager.IsWarningPopupActive());
        // CurrentPopup is cast to Component so the shown form's buttons can be searched.
        Click(Button((Component)PopupManager.CurrentPopup, close));
        Assert.Null(PopupManager.CurrentPopup);
    }

    /// <summary>An AI left without collections (as an object's state makes it before any view gives them) does not
    /// stop the builder's set-up: the view gives its own.</summary>
    [Fact]
    public void The_builder_sets_up_with_its_own_AI_whatever_AI_was_left()
    {
        // Reset then GetInstance leaves a fresh AI made outside any view before the builder
        // starts.
        AI.Reset();
        AI.GetInstance();
        Assert.IsType<MainBuilderTool>(Builder());
    }

    [Fact]
    public void Shop_enables_the_categories_the_user_has_and_a_category_tile_shows_its_item_rows()
    {
        // Only Shield is enabled for this user, so the other categories are disabled.
        MainBuilderTool main = Builder(",\"shop_categories_enabled\":{\"Shield\":1}");
        FormShop form = Open<FormShop>(GUIBehaviour.get.FindForm<FormShopButton>().Button);
        var tool = Assert.IsType<ShopTool>(main.ChildTool);
        PureWidget army = form.Categories[(int)ShopCategory.Army];
        PureWidget shield = form.Categories[(int)ShopCategory.Shield];
        Assert.True(form.MainCategories.Active);
        Assert.False(army.Enabled);
        // A disabled category's icon is drawn at a quarter alpha.
        Assert.Equal(0.25f, form.CategoriesIcons[(int)ShopCategory.Army].Color.a);
        Assert.True(shield.Enabled);
        Assert.False(form.BackButton.Enabled);

        // Clicking a disabled category opens no sub-tool.
        Click(army);
        Assert.Null(tool.ChildTool);

        Click(shield);
        Assert.IsType<ShopShieldTool>(tool.ChildTool);
        Assert.False(form.MainCategories.Active);
        Assert.True(form.BackButton.Enabled);
        // Shield's rows come from the config file Builder loads: two items.
        Assert.True(TestHost.StepUntil(() => form.SubCategoryScroll.GetUsedElementItems().Count == 2));
        // Sorted by row index, so the check follows the list's order rather than the order
        // GetUsedElementItems returns rows in.
        Assert.Equal(new[] { 90001, 90002 }, form.SubCategoryScroll.GetUsedElementItems().OrderBy(r => r.Index).Select(r => ((ShopItemDetails)r.ScrollItemData).ItemCode));

        // Back drops the sub-tool and brings the category grid back.
        Click(form.BackButton);
        Assert.Null(tool.ChildTool);
        Assert.True(form.MainCategories.Active);
        Assert.False(form.SubCategory.Active);

        Click(Button(form, "CloseDialog"));
        Assert.False(form.Widget.Active);
    }

    /// <summary>The inbox button opens the inbox, which joins the global chat.</summary>
    FormInbox Inbox()
    {
        // Opening the inbox is what joins the global chat; the wait covers the chat login and the
        // room join.
        FormInbox inbox = Open<FormInbox>(GUIBehaviour.get.FindForm<FormInboxButton>().InboxButton);
        Assert.True(TestHost.StepUntil(() => SmartFoxManager.get.isGlobalChatAvailable()));
        return inbox;
    }

    [Fact]
    public void Inbox_chat_shows_a_message_sent_from_the_form_and_another_senders_menu_mutes_them()
    {
        Builder();
        FormInbox inbox = Inbox();

        // The label is set directly, as typed text would set it.
        inbox.ChatMessageLbl.Text = "hello squad";
        Click(Button(inbox, "Send"));
        // Our own message is listed once it comes back through the chat server.
        Assert.True(TestHost.StepUntil(() => inbox.ChatScrollList.GetUsedElementItems().Count == 1));
        var message = (SyncData.ChatMessage)inbox.ChatScrollList.ItemsData[0];
        Assert.Equal("hello squad", message.message);
        Assert.Equal(UserInfo.get.uniqueIdentifier, message.sender_uid);
        // A sent message clears the input.
        Assert.Equal(string.Empty, inbox.ChatMessageLbl.Text);

        // Another player's message: its row's menu asks to mute them, the yes/no box opens, and its Yes button mutes.
        var clients = new List<Sfs2X.SmartFox>();
        // A second player on a client of its own, in this test's zone and the global chat room.
        Sfs2X.SmartFox other = ChatClients.Join(clients, zone, "p2", "global_chat", new List<string>());
        // The extra client takes its events only when ProcessEvents is called, which
        // ChatClients.StepUntil does every frame and TestHost.StepUntil does not.
        Assert.True(ChatClients.StepUntil(clients, () => other.JoinedRooms.Count == 1));
        Action<string> say = text =>
        {
            Sfs2X.Entities.Data.SFSObject data = new Sfs2X.Entities.Data.SFSObject();
            data.PutInt("id", 2);
            data.PutUtfString("uid", "p2");
            data.PutInt("timestamp", 100);
            // The type member marks the message as a global chat message; the uid member is what
            // becomes its sender_uid.
            data.PutInt("type", (int)ChatMessageMode.GlobalChatMessage);
            other.Send(new Sfs2X.Requests.PublicMessageRequest(text, data, other.JoinedRooms[0]));
        };
        say("spam");
        Assert.True(ChatClients.StepUntil(clients, () => inbox.ChatScrollList.GetUsedElementItems().Count == 2));
        // Single picks p2's row; its menu button opens the form's selected-item menu.
        Click(inbox.ChatScrollList.GetUsedElementItems().Cast<ChatMessageWidget>().Single(r => ((SyncData.ChatMessage)r.ScrollItemData).sender_uid == "p2").MenuBtn);
        // Only the active menu buttons apply to this row; the Mute one is matched by its content
        // string.
        Click(inbox.SelectedItemMenu.Buttons.Single(b => b.Active && b.Content.ContentString == GlobalConstants.SelectedItemMenuConstants.Mute));
        // Confirm answers Yes, and the yes/no box must be closed after that.
        Assert.False(Confirm().Widget.Active);
        Assert.True(ChatMuteHelper.IsMuted("p2"));
        // Muting also removes p2's message already listed, leaving our own one.
        Assert.True(TestHost.StepUntil(() => inbox.ChatScrollList.ItemsData.Count == 1));

        say("muted now");
        // Three frames give a message time to arrive; the loop's result is ignored.
        ChatClients.StepUntil(clients, () => false, 3);
        Assert.DoesNotContain(inbox.ChatScrollList.ItemsData.Cast<SyncData.ChatMessage>(), m => m.message == "muted now");
        // These clients are not in a field, so Dispose does not close them.
        clients.ForEach(c => c.Disconnect());
    }

    [Fact]
    public void Closing_the_inbox_leaves_the_global_chat_and_opening_it_again_joins_it()
    {
        Builder();
        FormInbox inbox = Inbox();

        // Close leaves the global chat; opening the inbox again joins it again.
        Click(Button(inbox, "Close"));
        Assert.False(inbox.Widget.Active);
        Assert.True(TestHost.StepUntil(() => !SmartFoxManager.get.isGlobalChatAvailable()));

        // The reopened inbox is the hidden form from before, not a new one.
        Assert.Same(inbox, Inbox());
    }

    [Fact]
    public void The_chat_input_shows_what_is_typed_on_the_device_keyboard_and_enter_sends_it()
    {
        Builder();
        FormInbox inbox = Inbox();

        // The input button opens the device keyboard, whose text the form mirrors into its label.
        Click(Button(inbox, "ChatInput"));
        Assert.True(TestHost.StepUntil(() => MobileKeyboard.Active));
        // The tab is dropped from what the label shows: "hi\tthere" becomes "hithere".
        MobileKeyboard.Text = "hi\tthere";
        Assert.True(TestHost.StepUntil(() => inbox.ChatMessageLbl.Text == "hithere"));

        // Enter on the form's keyboard sends, as the Send button does.
        inbox.ChatKeyboard.SimulateEnterKeyPressed();
        Assert.True(TestHost.StepUntil(() => inbox.ChatScrollList.ItemsData.Count == 1));
        Assert.Equal("hithere", ((SyncData.ChatMessage)inbox.ChatScrollList.ItemsData[0]).message);
        Assert.Equal(string.Empty, inbox.ChatMessageLbl.Text);
    }

    [Fact]
    public void Inbox_chat_while_offline_keeps_the_text_and_the_message_box_reconnects()
    {
        Builder();
        FormInbox inbox = Inbox();
        SmartFoxManager.get.Disconnect();
        // Five 0.1 s steps let the chat state settle after the disconnect.
        for (int i = 0; i < 5; i++) Host.Step(0.1f);
        Assert.False(SmartFoxManager.get.isGlobalChatAvailable());

        inbox.ChatMessageLbl.Text = "too early";
        // Sending offline keeps the typed text and shows a message box instead.
        Click(Button(inbox, "Send"));

        Assert.Equal("too early", inbox.ChatMessageLbl.Text);
        FormMessageBox box = GUIBehaviour.get.FindForm<FormMessageBox>();
        Assert.True(box.Widget.Active);
        // Ok on that box starts a reconnect, after which the global chat is back.
        Click(Button(box, "Ok"));
        Assert.False(box.Widget.Active);
        Assert.True(TestHost.StepUntil(() => SmartFoxManager.get.isGlobalChatAvailable()));
    }

    /// <summary>A gift the server's reply puts in the inbox: its row's button takes it (the gift's rule gives minerals), the
    /// row goes, and the builder's send takes the gift's action to the server.</summary>
    [Fact]
    public void An_inbox_rows_button_takes_the_gift_and_its_action_reaches_the_server()
    {
        // Every reply carries one gift action for the inbox; the system part keeps the name "Me"
        // that StartBuilder's own OnSync would give.
        Builder(setUp: s => s.OnSync = r => s.Reply(r, ",\"actions_to_execute\":[{\"action_id\":7,\"cmd\":\"gift\",\"object_code\":40101,\"inbox\":true,"
            + "\"inbox_params\":{\"show_button\":true,\"button_text\":\"Take\",\"title\":\"A gift\"}}]", "\"name\":\"Me\","));
        FormInbox inbox = Inbox();
        Assert.True(TestHost.StepUntil(() => inbox.InboxMessagesScrollList.GetUsedElementItems().Count == 1));

        // The row's button takes the gift.
        Click(((InboxItemWidget)inbox.InboxMessagesScrollList.GetUsedElementItems().Single()).Button);

        Assert.Empty(inbox.InboxMessagesScrollList.ItemsData);
        // The take reaches the server only with a later sync, so the pump steps 1 s at a time for
        // up to 90 steps.
        Assert.True(TestServer.Pump(() => server.Sent("gift").Count == 1, 1f, 90));
        // 50 minerals, from the gift's rule in the config file.
        Assert.Equal(50, LibModel.instance.Get("user", "resources", "minerals"));
    }

    [Fact]
    public void Friends_lists_the_bound_friends_in_pairs_without_ourselves_and_closes()
    {
        Builder();
        var a = new SocialAPI.Friend { uid = "a" };
        var b = new SocialAPI.Friend { uid = "b" };
        var d = new SocialAPI.Friend { uid = "d" };
        // Five friends: a, ourselves by our uid, b, one with a name but no uid, and d.
        SocialAPI.get.friends.AddRange(new[] { a, new SocialAPI.Friend { uid = UserInfo.get.uniqueIdentifier }, b, new SocialAPI.Friend { name = "not playing" }, d });
        FormFriends form = Open<FormFriends>(GUIBehaviour.get.FindForm<FormFriendsButton>().Button);

        // Ourselves and the uid-less friend are left out, leaving a, b and d; in pairs that makes
        // two rows.
        Assert.True(TestHost.StepUntil(() => form.Scroll.GetUsedElementItems().Count == 2));
        var pairs = form.ScrollItemData.Cast<SocialAPI.PairOfFriends>().ToList();
        Assert.Same(a, pairs[0].Friend1);
        Assert.Same(b, pairs[0].Friend2);
        Assert.Same(d, pairs[1].Friend1);
        // Three friends fill one pair and half of another, so d's pair has no second friend.
        Assert.Null(pairs[1].Friend2);

        Click(Button(form, "Close"));
        Assert.False(form.Widget.Active);
    }

    [Fact]
    public void Settings_restore_the_saved_volumes_and_close_saves_the_slider_values()
    {
        Builder();
        // The music volume is saved before the form opens; the form reads it when shown.
        PlayerPrefsManager.SetString("Music_Volume", "0.25");
        FormSettings form = Open<FormSettings>(GUIBehaviour.get.FindForm<FormSettingsButton>().Button);
        Assert.Equal(0.25f, form.musicSlider.Value);
        Assert.Equal(1f, form.sfxSlider.Value);

        form.sfxSlider.Value = 0.4f;
        // Closing writes both sliders back, the untouched music one included.
        Click(Button(form, "OnCloseClicked"));

        Assert.False(form.Widget.Active);
        // Expected texts are built with float.ToString, so they follow the current culture's
        // format.
        Assert.Equal(0.25f.ToString(), PlayerPrefsManager.GetString("Music_Volume"));
        Assert.Equal(0.4f.ToString(), PlayerPrefsManager.GetString("SFX_Volume"));
    }

    /// <summary>
    /// Settings, language: the list rows, the current language first and chosen; back returns; a language, Yes:
    /// the client restarts, fetches that locale and shows its texts.
    /// </summary>
    [Fact]
    public void Choosing_a_language_restarts_the_client_in_that_languages_texts()
    {
        // A second locale, "de", with one text; the server's replies name every entry of Locales,
        // so the client offers en and de. This test loads builder_config.json rather than
        // Builder's default gui_config.json.
        MainBuilderTool main = Builder(setUp: s => s.Locales["de"] = "{\"l10n\":{\"ds_select_language\":{\"DE\":\"Sprache\"}}}", config: "builder_config.json");
        FormSettings settings = Open<FormSettings>(GUIBehaviour.get.FindForm<FormSettingsButton>().Button);
        var tool = Assert.IsType<SettingsTool>(main.ChildTool);
        FormLanguageSelect languages = GUIBehaviour.get.FindForm<FormLanguageSelect>();

        Click(Button(settings, "SelectLanguageClicked"));
        Assert.IsType<LanguageSelectTool>(tool.ChildTool);
        Assert.False(settings.Widget.Active);
        Assert.True(TestHost.StepUntil(() => languages.Scroll.GetUsedElementItems().Count == 2));
        // The current language is listed first.
        Assert.Equal(new[] { "en", "de" }, languages.Scroll.ItemsData.Cast<LanguageSelectItem>().Select(l => l.LocaleName));
        // The chosen row is held as the scroll's content string.
        Assert.Equal("en", languages.Scroll.Content.ContentString);
        Click(Button(languages, "LanguageSelectBackClicked"));
        // Back drops the language tool and shows settings again.
        Assert.Null(tool.ChildTool);
        Assert.True(settings.Widget.Active);

        Click(Button(settings, "SelectLanguageClicked"));
        Assert.True(TestHost.StepUntil(() => languages.Scroll.GetUsedElementItems().Count == 2));
        var german = languages.Scroll.GetUsedElementItems().Cast<LanguageSelectItemWidget>().Single(r => r.LocaleName == "de");
        // Picking German asks first; Confirm answers Yes.
        Click(Button(german, "LanguageItemClicked"));
        Confirm();

        // GameServer gives each locale the md5 "l-" plus its code, so "l-de" shows the German file
        // was fetched; the pump also waits for the city view the restart makes again.
        Assert.True(TestServer.Pump(() => global::Config.get.LocaleHash == "l-de" && App.get.CityMapView != null, 0.1f, 200));
        // The language code is held upper-case.
        Assert.Equal("DE", L10N.Localization);
        // The text comes from the German file served above.
        Assert.Equal("Sprache", GlobalConstants.DialogStrings.SelectLanguageButtonText);
    }

    /// <summary>
    /// The battle button opens the attack history: its load_replays goes out with the builder's send, the server's
    /// attacks make the rows, and a row's Replay button asks the server for that replay.
    /// </summary>
    [Fact]
    public void Attack_history_rows_come_from_the_server_and_a_rows_replay_button_asks_for_its_replay()
    {
        // The attack list comes only with the reply to a sync that carries load_replays.
        Builder(setUp: s => s.OnSync = r => s.Reply(r, GameServer.Asks(r, "load_replays") ? ",\"attacks\":[{\"id\":5,\"replay_day\":3,\"attacker_name\":\"Bob\",\"replay_available\":true}]" : "", "\"name\":\"Me\","));
        FormScanAndHistory form = Open<FormScanAndHistory>(GUIBehaviour.get.FindForm<FormBattleButton>().BattleButton);
        // Opening the form sends load_replays with the builder's next sync; its reply makes the
        // one row.
        Assert.True(TestServer.Pump(() => form.Scroll.GetUsedElementItems().Count == 1, 0.1f, 100));

        Click(Button(form.Scroll.GetUsedElementItems().Single(), "Replay"));

        Assert.True(TestServer.Pump(() => server.Sent("replay").Count == 1, 0.1f, 100));
        // The replay request carries the row's id and day, 5 and 3.
        Assert.Equal(5, Convert.ToInt32(server.Sent("replay")[0]["replay_id"]));
        Assert.Equal(3, Convert.ToInt32(server.Sent("replay")[0]["replay_day"]));
    }

    /// <summary>
    /// The ranks button opens the top: the server's top players make rows; a player's menu offers what applies to
    /// them, and its buttons visit, show their squad, or invite them to ours. The tabs switch the sheets, the squads'
    /// top coming from the server.
    /// </summary>
    [Fact]
    public void Top_players_rows_come_from_the_server_and_their_menu_visits_shows_the_squad_or_invites()
    {
        // p1 is in squad 9; p2 has no squad.
        const string players = "[{\"uid\":\"p1\",\"name\":\"A\",\"fame\":20,\"place\":1,\"squad_id\":9},{\"uid\":\"p2\",\"name\":\"B\",\"fame\":10,\"place\":2}]";
        MainBuilderTool main = Builder(setUp: s =>
        {
            // Our own squad is 7, named in both the reply and its system part.
            s.OnSync = r => s.Reply(r, ",\"squad\":{\"id\":7,\"name\":\"Owls\"}", "\"name\":\"Me\",\"squad_id\":7,");
            // Other routes: /top gives the same players for both of its lists, /squads_top squad 9
            // at first place, anything else an empty object.
            s.OnOther = r => Tuple.Create(200, TestCipher.Seal(r.PathAndQuery.StartsWith("/top") ? "{\"top100\":" + players + ",\"top_excerpt\":" + players + "}"
                : r.PathAndQuery.StartsWith("/squads_top") ? "{\"top500\":[{\"squad_id\":9,\"place\":1}]}" : "{}"));
        });
        FormTop form = Open<FormTop>(GUIBehaviour.get.FindForm<FormRanksButton>().Button);
        var top = Assert.IsType<TopTool>(main.ChildTool);
        // Null until the row for that uid is shown.
        Func<string, PureScrollItem> row = uid => form.TopPlayersScroll.GetUsedElementItems().FirstOrDefault(r => ((TopPlayersItem)r.ScrollItemData).Uid == uid);
        Assert.True(TestServer.Pump(() => row("p1") != null && row("p2") != null, 0.1f, 100));
        // Clicks the row, checks that the menu opened and returns its active button whose content
        // string is the title; "InviteToSquad" and "Visit" are the English texts GameServer's
        // locale gives those entries.
        Func<string, string, PureButton> menu = (uid, title) =>
        {
            Click(Button(row(uid), "PlayerItem"));
            Assert.True(form.SelectedItemMenu.Active);
            return form.SelectedItemMenu.Buttons.Single(b => b.Active && b.Content.ContentString == title);
        };

        // p2, who has no squad, is invited to ours; the invitation reaches the server with a sync.
        Click(menu("p2", "InviteToSquad"));
        Assert.True(TestServer.Pump(() => server.Sent("squad_invite_friend").Count == 1, 0.1f, 100));
        Assert.Equal("p2", server.Sent("squad_invite_friend")[0]["friend_uid"]);

        Click(menu("p1", GlobalConstants.SelectedItemMenuConstants.ViewSquad));
        // Viewing a squad opens SquadInfoTool under the top tool, which asks the server for squad
        // 9.
        Assert.IsType<SquadInfoTool>(top.ChildTool);
        Assert.True(TestServer.Pump(() => server.Sent("squad_get_info").Count == 1, 0.1f, 100));
        Assert.Equal(9, Convert.ToInt32(server.Sent("squad_get_info")[0]["squad_id"]));
        // Back from the squad info returns to the top form.
        Click(Button(GUIBehaviour.get.FindForm<FormSquadInfo>(), "Back"));
        Assert.True(form.Widget.Active);

        Click(form.TopSquadsButton);
        // The squads' tab fetches /squads_top and hides the players' list.
        Assert.True(TestServer.Pump(() => form.TopSquadsScroll.GetUsedElementItems().Any(r => ((SyncData.SquadInfo)r.ScrollItemData).id == 9), 0.1f, 100));
        Assert.False(form.TopPlayersScroll.Active);
        Click(form.TopFriendsButton);
        Assert.True(form.TopFriendsScroll.Active);
        Click(form.TopPlayersButton);
        Assert.True(form.TopPlayersScroll.Active);

        // Back on the players' tab, the Visit entry sends a visit request.
        Click(menu("p1", "Visit"));
        Assert.True(TestServer.Pump(() => server.Sent("visit").Count == 1, 0.1f, 100));
    }

    /// <summary>
    /// The tech lab's panel button "create" opens the lab, whose statue list makes a card per statue of the content tab
    /// chosen (none of the shadow type). The card's create button starts the statue, the same button finishes it for spice (the buy box's button),
    /// and reclaim (Yes) takes it apart for crystals; each reaches the server. Close closes the lab.
    /// </summary>
    [Fact]
    public void The_tech_labs_statue_cards_come_from_the_config()
    {
        // The user starts with 50 spice.
        Builder(",\"resources\":{\"spice\":50}");
        MapObject lab = App.get.CityMapView.FindObjectById(25);
        // The lab, map object 25, is touched at its map position, the map's y on the world's z
        // axis.
        GameCamera.get.raycastControl.OnTouch(new Vector3(lab.Position.x, 0, lab.Position.y));
        FormSelectedObject selected = GUIBehaviour.get.FindForm<FormSelectedObject>();
        Assert.True(TestHost.StepUntil(() => selected.Widget.Active, 10));

        // The panel's buttons follow AvailableActions, so the create action's index picks its
        // button.
        Click(selected.Buttons[selected.AvailableActions.IndexOf("create")]);

        FormTechLab form = GUIBehaviour.get.FindForm<FormTechLab>();
        // The tab the lab opens on shows one statue card.
        Assert.True(TestHost.StepUntil(() => form.Widget.Active && form.StatueScroll.GetUsedElementItems().Count == 1, 30));
        // The shadow tab has no statues, so its list is hidden.
        Click(form.ShadowButton);
        Assert.Equal(StatueType.Shadow, form.SelectedContentType);
        Assert.False(form.StatueScroll.Active);
        Click(form.EntityButton);
        Assert.True(form.StatueScroll.Active);
        StatueWidget card = (StatueWidget)form.StatueScroll.GetUsedElementItems().Single();
        Assert.Equal(95101, ((StatueItemData)card.ScrollItemData).ItemCode);

        Click(Button(card, "StatueItemClicked"));
        Assert.Equal(FormTechLab.State.StatueChosen, form.FormState);
        // The first press of this button starts the statue.
        Click(form.CreateFinishButton);
        Assert.True(TestHost.StepUntil(() => form.FormState == FormTechLab.State.InProcess, 10));
        // The second press asks to finish now; the buy box's button pays in spice.
        Click(form.CreateFinishButton);
        Click(GUIBehaviour.get.FindForm<FormBuyForSpice>().ButtonEnter);
        Assert.True(TestHost.StepUntil(() => form.FormState == FormTechLab.State.Finished, 10));
        // Finishing took all 50 spice.
        Assert.Equal(0, LibModel.get.Get("user", "resources", "spice"));
        Click(form.ReclaimStatueButton);
        // Reclaim asks first; Yes takes the statue apart.
        Confirm();
        Assert.True(TestHost.StepUntil(() => form.FormState == FormTechLab.State.Start, 10));
        // Reclaim gives 2 of entity_fr.
        Assert.Equal(2, LibModel.get.Get("user", "resources", "entity_fr"));
        // Each of the three commands reaches the server exactly once, each with a later sync.
        Assert.True(TestServer.Pump(() => new[] { "create", "finish_now", "reclaim" }.All(c => server.Sent(c).Count == 1), 1f, 90));

        Click(Button(form, "CloseButtonClicked"));
        Assert.False(form.Widget.Active);
    }

    [Theory]
    [InlineData(1, true)]
    [InlineData(0, false)]
    public void Account_select_lists_the_other_accounts_and_change_switches_to_the_chosen_one(int tutorialCompleted, bool closable)
    {
        Builder();
        // The user is replaced with only the tutorial flag, which decides whether the form can be
        // closed.
        LibModel.get.world["user"] = new Dictionary<string, object> { { "tutor", new Dictionary<string, object> { { "completed", tutorialCompleted } } } };
        var accounts = new[] { new SocialAPI.SendSocialStatusResponse.UserData { uid = "other-1" }, new SocialAPI.SendSocialStatusResponse.UserData { uid = "other-2" } };
        // The tool is set up directly, without any HUD button.
        new AccountSelectTool(App.get.CityMapView, accounts).SetupTool();
        FormAccountSelect form = GUIBehaviour.get.FindForm<FormAccountSelect>();

        Assert.True(form.Widget.Active);
        Assert.Equal(accounts, form.ScrollItemData);
        Assert.True(form.Scroll.Locked);
        // 1 gives a close button, 0 none.
        Assert.Equal(closable, form.CloseButton.Active);

        // A row click leaves the chosen uid in the scroll's content.
        Assert.True(TestHost.StepUntil(() => form.Scroll.GetUsedElementItems().Count == 2));
        Click(Button(form.Scroll.GetUsedElementItems().Single(r => ((SocialAPI.SendSocialStatusResponse.UserData)r.ScrollItemData).uid == "other-2"), "AccountItem"));
        Assert.Equal("other-2", form.Scroll.Content.ContentString);
        // Change switches to the uid the scroll's content holds.
        Click(Button(form, "Change"));

        Assert.Equal("other-2", UserInfo.get.uniqueIdentifier);
        Assert.False(form.Widget.Active);
    }
    #endregion

    #region Forms and widgets

    [Fact]
    public void Forms_are_made_once_hidden_and_made_again_after_they_are_destroyed()
    {
        GUIBehaviour gui = Scene();
        // Forms are made hidden on first request, and the same instance comes back after.
        FormMessageBox first = gui.FindForm<FormMessageBox>();
        Assert.False(first.Widget.Active);
        Assert.Same(first, gui.FindForm<FormMessageBox>());

        UnityEngine.Object.Destroy(first.gameObject);
        // Destroy takes effect at the end of the frame, so one step is needed before the entry is
        // gone.
        Host.Step(0.1f);
        Assert.False(gui.forms_instances.ContainsKey(typeof(FormMessageBox).Name));
        FormMessageBox second = gui.FindForm<FormMessageBox>();
        Assert.NotSame(first, second);

        bool done = false;
        // FindFormsAsync makes the forms not yet there and calls back once all are ready; the
        // existing message box is kept.
        gui.FindFormsAsync(new[] { typeof(FormMessageBox), typeof(FormPopup) }, () => done = true);
        Assert.True(TestHost.StepUntil(() => done));
        Assert.True(gui.forms_instances.ContainsKey(typeof(FormPopup).Name));
        Assert.Same(second, gui.FindForm<FormMessageBox>());
        Assert.False(gui.FindForm<FormLoading>().Widget.Active);
    }

    [Fact]
    public void The_server_allowed_forms_limit_what_a_tool_opens_unless_the_tool_ignores_them()
    {
        // Only FormMessageBox is allowed: the settings button stays hidden and SettingsTool makes
        // no FormSettings at all.
        Builder(",\"allowed_forms\":{\"FormMessageBox\":1}");
        Assert.False(GUIBehaviour.get.FindForm<FormSettingsButton>().Widget.Active);
        new SettingsTool(App.get.CityMapView).SetupTool();
        Assert.False(GUIBehaviour.get.forms_instances.ContainsKey(typeof(FormSettings).Name));

        // AccountSelectTool opens its form despite the limit, even with no accounts.
        new AccountSelectTool(App.get.CityMapView, null).SetupTool();
        Assert.True(GUIBehaviour.get.FindForm<FormAccountSelect>().Widget.Active);
    }

    /// <summary>Every form of the game.</summary>
    public static IEnumerable<object[]> FormTypes()
    {
        // Sorting by name gives the theory a stable order of cases.
        return typeof(GUIBehaviour).Assembly.GetTypes()
            .Where(t => t.IsSubclassOf(typeof(PureForm)) && !t.IsAbstract)
            .OrderBy(t => t.Name)
            .Select(t => new object[] { t });
    }

    /// <summary>Forms come from "Forms/&lt;type&gt;" with no exception in their set-up (Awake, OnEnable).</summary>
    [Theory]
    [MemberData(nameof(FormTypes))]
    public void Forms_open_from_their_prefab_without_errors(Type formType)
    {
        GUIBehaviour gui = Scene();
        var errors = new List<string>();
        // Unity reports exceptions thrown in Awake and OnEnable through its log rather than to the
        // caller, so they are collected from the log.
        Application.RegisterLogCallback((text, stack, type) =>
        {
            if (type == LogType.Exception) errors.Add(text + stack);
        });
        // FindForm is generic, so it is called through reflection; Type.EmptyTypes picks the
        // overload without parameters.
        var form = (PureForm)typeof(GUIBehaviour).GetMethod("FindForm", Type.EmptyTypes).MakeGenericMethod(formType).Invoke(gui, null);
        // Unregistered at once, so later tests log as before.
        Application.RegisterLogCallback(null);

        Assert.Same(form, gui.forms_instances[formType.Name]);
        // The failure message lists each collected exception with its stack.
        Assert.True(errors.Count == 0, string.Join("\n", errors));
    }

    [Fact]
    public void A_disabled_hidden_or_untriggered_button_ignores_clicks()
    {
        var form = Scene().FindForm<FormMessageBoxYesNo>();
        // The form is shown by hand, since a hidden form's buttons ignore clicks, as checked
        // below.
        form.Widget.Active = true;
        int no = 0;
        form.NoCallback += () => no++;
        PureButton button = Button(form, "ButtonNoClicked");

        // Disabled: no callback, and the disabled visual replaces the normal one.
        button.Enabled = false;
        Click(button);
        Assert.Equal(0, no);
        Assert.True(button.DisabledState.gameObject.activeSelf);
        Assert.False(button.NormalState.gameObject.activeSelf);

        // Enabled again, one click gives one callback and the normal visual.
        button.Enabled = true;
        Click(button);
        Assert.Equal(1, no);
        Assert.True(button.NormalState.gameObject.activeSelf);

        // On a hidden form the click is ignored.
        form.Widget.Active = false;
        Click(button);
        Assert.Equal(1, no);

        form.Widget.Active = true;
        // With IsTriggerEnable off the click is ignored even on a shown form.
        button.IsTriggerEnable = false;
        Click(button);
        Assert.Equal(1, no);
    }

    [Fact]
    public void A_press_shows_the_active_state_until_released_outside_and_then_sends_nothing()
    {
        var form = Scene().FindForm<FormMessageBoxYesNo>();
        form.Widget.Active = true;
        int no = 0;
        form.NoCallback += () => no++;
        PureButton button = Button(form, "ButtonNoClicked");
        var changes = new List<WIDGET_VISUAL_STATE_ENUM>();
        // Records each visual state the button moves to.
        button.PureWidgetStateChange += (sender, from, to) => changes.Add(to);

        button.gameObject.SendMessage(PureCamera.OnActiveMethod, SendMessageOptions.DontRequireReceiver);
        Assert.True(button.ActiveState.gameObject.activeSelf);
        Assert.False(button.NormalState.gameObject.activeSelf);
        // A release outside the button: back to Normal, and no click message.
        button.gameObject.SendMessage(PureCamera.OnDeactiveMethod, SendMessageOptions.DontRequireReceiver);

        Assert.True(button.NormalState.gameObject.activeSelf);
        Assert.Equal(new[] { WIDGET_VISUAL_STATE_ENUM.Active, WIDGET_VISUAL_STATE_ENUM.Normal }, changes);
        Assert.Equal(0, no);
    }

    [Fact]
    public void A_blocking_parent_turns_a_click_into_a_release()
    {
        var form = Scene().FindForm<FormMessageBoxYesNo>();
        form.Widget.Active = true;
        int no = 0, released = 0;
        form.NoCallback += () => no++;
        PureButton button = Button(form, "ButtonNoClicked");
        button.Released += s => released++;

        // The form blocks clicked messages, so the click raises Released instead of reaching the
        // No handler.
        form.BlockClickedMessage = true;
        Click(button);

        Assert.Equal(0, no);
        Assert.Equal(1, released);
    }

    [Fact]
    public void A_check_box_toggles_on_each_click_and_sends_its_message_after_the_change()
    {
        Scene();
        // The receiver is the box's parent, where its SoundToggled message is handled.
        var root = new GameObject("Root").AddComponent<CheckBoxReceiver>();
        var box = new GameObject("Sound").AddComponent<PureCheckBox>();
        box.transform.parent = root.transform;
        box.IsTriggerEnable = true;
        box.ClickedMessage = "SoundToggled";
        // InitContent and one frame set the box up before it is clicked.
        box.InitContent();
        Host.Step(0.1f);

        Click(box);
        Click(box);

        // Each call sees the state after its toggle: true after the first click, false after the
        // second.
        Assert.Equal(new[] { true, false }, root.Seen);
        Assert.False(box.IsChecked);
    }

    /// <summary>
    /// A PureWidget, so that it can take the box's message as its parent widget.
    /// </summary>
    class CheckBoxReceiver : PureWidget
    {
        public readonly List<bool> Seen = new List<bool>();

        /// <summary>
        /// The box's ClickedMessage plus "_PureMessage"; the sender is the box itself.
        /// </summary>
        void SoundToggled_PureMessage(object sender)
        {
            Seen.Add(((PureCheckBox)sender).IsChecked);
        }
    }

    [Fact]
    public void An_auto_button_held_down_repeats_after_its_delay_and_its_release_is_no_click()
    {
        Scene();
        var button = new GameObject("More").AddComponent<PureAutoButton>();
        button.IsTriggerEnable = true;
        // 0.5 s before the first repeat, then one every 0.2 s.
        button.AutoClickDelay = 0.5f;
        button.AutoClickRepeat = 0.2f;
        int auto = 0, clicked = 0;
        button.AutoClick += s => auto++;
        button.Clicked += s => clicked++;

        button.gameObject.SendMessage(PureCamera.OnActiveMethod, SendMessageOptions.DontRequireReceiver);
        // Held for nine 0.1 s steps, 0.9 s: repeats near 0.5, 0.7 and 0.9 s make three, or two if
        // the last frame falls short, hence the range below.
        for (int i = 0; i < 9; i++) Host.Step(0.1f);
        // A release after repeats sends no Clicked.
        button.gameObject.SendMessage(PureCamera.OnClickedMethod, SendMessageOptions.DontRequireReceiver);
        Host.Step(0.1f);

        Assert.InRange(auto, 2, 3);
        Assert.Equal(0, clicked);
    }

    [Fact]
    public void A_scroll_list_binds_the_visible_rows_to_the_data_and_reports_a_row_click()
    {
        Scene();
        var scroll = ScrollListOfFiveRows(out var data);
        IScrollItemData clicked = null;
        // The handler reads SelectedItem when the selection changes.
        scroll.OnSelectedItemChanged += s => clicked = scroll.SelectedItem;

        scroll.Refresh(data);
        Assert.True(TestHost.StepUntil(() => scroll.Initialized));

        var shown = scroll.GetUsedElementItems().OrderBy(r => r.Index).ToList();
        Assert.NotEmpty(shown);
        // A list 120 high fits only part of five rows 50 high, so not every message has a row.
        Assert.True(shown.Count < data.Count);
        // Each shown row is bound to the message at its own index.
        Assert.All(shown, r => Assert.Same(data[r.Index], ((TestRow)r).Bound));
        // Clicking the first shown row makes its message the selection.
        Click(shown[0]);
        Assert.Same(data[shown[0].Index], clicked);

        scroll.ScrollTo(data.Count - 1, false);
        // After scrolling to the last message its row shows, and each reused row is bound to the
        // message at its new index.
        Assert.True(TestHost.StepUntil(() => scroll.GetUsedElementItems().Any(r => r.Index == data.Count - 1)));
        Assert.All(scroll.GetUsedElementItems(), r => Assert.Same(data[r.Index], ((TestRow)r).Bound));
    }

    [Fact]
    public void A_scroll_list_reports_the_offset_of_the_value_it_scrolled_to()
    {
        Scene();
        var scroll = ScrollListOfFiveRows(out var data);
        scroll.Refresh(data);
        Assert.True(TestHost.StepUntil(() => scroll.Initialized));
        // -1 shows whether the event ever fired.
        float offset = -1f;
        scroll.OnOffsetChanged += o => offset = (float)o;

        scroll.ScrollTo(data.Count - 1, false);
        // Ten frames let the scroll settle; the loop's result is ignored.
        TestHost.StepUntil(() => false, 10);

        // The end of the list is the end of the scrollable length.
        Assert.Equal(1f, offset, 3);
    }

    [Fact]
    public void A_curve_animation_ends_on_the_curves_last_key()
    {
        Scene();
        var widget = new GameObject("Badge").AddComponent<PureWidget>();
        var animation = widget.gameObject.AddComponent<AnimationCurves>();
        // Two keys: scale 0 at 0 s, 2 at 0.25 s.
        animation.AnimationScaleCurve = new AnimationCurve();
        animation.AnimationScaleCurve.AddKey(0f, 0f);
        animation.AnimationScaleCurve.AddKey(0.25f, 2f);
        bool done = false;

        animation.StartAnimation(widget, () => done = true);

        // Frames of 0.1 s never land on the last key at 0.25 s.
        Assert.True(TestHost.StepUntil(() => done, 30, 0.1f));
        // Frames reach 0.3 s, past the last key; the scale must be exactly the last key's 2.
        Assert.Equal(2f, widget.transform.localScale.x);
    }

    /// <summary>A vertical list 120 high of rows 50 high (clickable), and five messages for it.</summary>
    static PureScrollList ScrollListOfFiveRows(out List<IScrollItemData> data)
    {
        // The template row the list copies; it stays inactive itself.
        var row = new GameObject("Row").AddComponent<TestRow>();
        row.IsTriggerEnable = true;
        row.Transform.Height = 50f;
        row.RootWidget = row;
        row.gameObject.SetActive(false);
        var list = new GameObject("List");
        // Unity delays Awake of components added to an inactive object until it is activated, so
        // the scroll's set-up sees Item, orientation and height already set.
        list.SetActive(false);
        var scroll = list.AddComponent<PureScrollList>();
        scroll.Item = row;
        scroll.ScrollOrientation = PureScrollStyle.Vertical;
        scroll.Transform.Height = 120f;
        list.SetActive(true);
        // Five messages, m0 to m4.
        data = Enumerable.Range(0, 5).Select(i => (IScrollItemData)new SyncData.ChatMessage { message = "m" + i }).ToList();
        return scroll;
    }

    class TestRow : PureScrollItem
    {
        /// <summary>
        /// The data the list last bound to this row.
        /// </summary>
        public IScrollItemData Bound;

        public override void Refresh(IScrollItemData data)
        {
            Bound = data;
        }
    }

    #endregion

    #region Rules the jobs rest on

    [Fact]
    public void Invitations_go_once_per_player()
    {
        // A fresh uid, so invitations from other tests cannot collide with it.
        string uid = "friend-" + Guid.NewGuid().ToString("N");
        Assert.False(InviteToSquadHelper.IsInvited(uid));
        // The first check also records the invitation; the second one refuses.
        Assert.True(InviteToSquadHelper.CanSendInvitation(uid));
        Assert.False(InviteToSquadHelper.CanSendInvitation(uid));
        Assert.True(InviteToSquadHelper.IsInvited(uid));
        // An empty uid is never invited.
        Assert.False(InviteToSquadHelper.CanSendInvitation(string.Empty));
        // Clear forgets every invitation.
        InviteToSquadHelper.Clear();
        Assert.True(InviteToSquadHelper.CanSendInvitation(uid));
    }

    [Fact]
    public void Mutes_are_saved_in_the_prefs_only_when_the_feature_is_on()
    {
        Scene();
        string first = "a-" + Guid.NewGuid().ToString("N");
        // Without the feature the mute is kept in memory only, and the prefs key stays empty.
        ChatMuteHelper.Mute(first);
        Assert.True(ChatMuteHelper.IsMuted(first));
        // An empty uid is never muted.
        Assert.False(ChatMuteHelper.IsMuted(string.Empty));
        Assert.Equal(string.Empty, PlayerPrefs.GetString("chat_muted_players", string.Empty));

        PerformanceMonitor.Create();
        // The feature is turned on under the current platform and environment, joined with "_".
        global::Config.get.LoadFromJSON("{\"configs\":{\"features\":{\"save_muted_players_in_chat\":{\""
            + PlatformHelper.currentPlatform() + "_" + Feature.Env() + "\":1}}}}");
        string second = "b-" + Guid.NewGuid().ToString("N");
        ChatMuteHelper.Mute(second);
        // Saved mutes are a comma-separated list.
        Assert.Contains(second, PlayerPrefs.GetString("chat_muted_players", string.Empty).Split(','));
    }

    [Theory]
    [InlineData(1234567, "1 234 567")]
    [InlineData(999, "999")]
    [InlineData(-1500, "-1 500")]
    public void Counters_show_digit_groups(int value, string shown)
    {
        // Groups of three digits from the right, split by spaces; the minus sign stays in front:
        // -1500 gives "-1 500".
        Assert.Equal(shown, value.ToDigitNumber());
        // The string overload gives the same text.
        Assert.Equal(shown, value.ToString().ToDigitNumber());
    }

    [Fact]
    public void Fractions_keep_two_decimals_and_text_that_is_no_number_stays()
    {
        // Trailing zeros go: 2.50 gives "2.5".
        Assert.Equal("2.5", 2.50f.ToDigitNumber());
        // The whole part of a fraction is grouped as well.
        Assert.Equal("1 000.25", "1000.25".ToDigitNumber());
        Assert.Equal("abc", "abc".ToDigitNumber());
    }

    [Theory]
    [InlineData("{0:lion,lions}", "1", "1 lion")]
    [InlineData("{0:lion,lions}", "10", "10 lions")]
    [InlineData("{0:a,b,c}", "2", "2 b")]
    [InlineData("{0:a,b,c}", "5", "5 c")]
    [InlineData("{0:a,b,c}", "11", "11 c")]
    [InlineData("{0:a,b,c}", "21", "21 a")]
    [InlineData("{0:a,b,c}", "1000", "1 000 c")]
    [InlineData("{0:lion,lions} left", "x", "lion left")]
    public void Plurals_pick_the_form_for_the_count(string text, string count, string shown)
    {
        // Two forms: 1 takes the first, 10 the second. Three forms: 21 takes the first, 2 the
        // second, while 5, 11 and 1000 take the third, 1000 being digit-grouped too. A count that
        // is no number leaves only the first form.
        Assert.Equal(shown, L10N.GetPluralized(text, count));
    }

    [Theory]
    [InlineData("EN", "place 21~", "place 21st")]
    [InlineData("EN", "place 12~", "place 12th")]
    [InlineData("EN", "place 22~ or 3~", "place 22nd or 3rd")]
    [InlineData("EN", "a~b {0}~", "ab {0}~")]
    [InlineData("RU", "place 21~", "place 21~")]
    public void English_ordinals_get_their_endings(string language, string text, string shown)
    {
        string was = L10N.Localization;
        try
        {
            // Localization is static, so it is restored in finally.
            L10N.Localization = language;
            // "~" after a number becomes its English ending: 21st, 12th, 22nd, 3rd; after a letter
            // it is dropped, after "{0}" it stays, and in RU the text is left as is.
            Assert.Equal(shown, L10N.ControlEnglishNumbersSuffix(text));
        }
        finally
        {
            L10N.Localization = was;
        }
    }

    [Fact]
    public void Localized_texts_come_from_the_locale_in_the_current_language_and_fill_their_slots()
    {
        Scene();
        // Three keys: one with a slot, one empty, one only in RU.
        global::Config.get.LoadLocaleFromJSON(@"{""l10n"":{
            ""greet"":{""EN"":""Hello {0}""},
            ""blank"":{""EN"":""""},
            ""other"":{""RU"":""x""}}}");
        string was = L10N.Localization;
        try
        {
            L10N.Localization = "EN";
            Assert.Equal("Hello {0}", L10N.GetLocalizedL10NInfo("greet"));
            Assert.Equal("Hello Bob", L10N.GetLocalizedL10NInfoWithParams("greet", "Bob"));
            // More arguments than slots: the text comes back unfilled.
            Assert.Equal("Hello {0}", L10N.GetLocalizedL10NInfoWithParams("greet", "Bob", "extra"));
            Assert.Equal(L10N.Empty, L10N.GetLocalizedL10NInfo("blank"));
            Assert.Equal(L10N.Empty, L10N.GetLocalizedL10NInfo("other"));
            // An empty text, a text in another language only and a missing key all give
            // L10N.Empty.
            Assert.Equal(L10N.Empty, L10N.GetLocalizedL10NInfo("missing"));
            // A missing key comes back as itself.
            Assert.Equal("missing", L10N.GetLocalizedOrInputValue("missing"));
        }
        finally
        {
            L10N.Localization = was;
        }
    }

    #endregion
}
