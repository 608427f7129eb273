/*
 * Drives the squad and donation features through the start program's real scene and GUI against an
 * in-process game server and chat server. Builder starts the builder world and sets how the server
 * answers each sync request, optionally as a squad member with the given role. Tests then click
 * through the forms, step frames with StepUntil until the expected state appears, and read what
 * the server received through Sent. Answers of the chat server's squad extension are delivered
 * straight to our client by ExtensionAnswers. Other squad members log in on extra clients kept in
 * clients. Dispose closes the server, empties the donate queue and disconnects those clients.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Pathfinding.Serialization.JsonFx;
using PureGUI;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using UnityEngine;
using Xunit;

/// <summary>
/// Squads and donations from the start program's scene with the test key and the test server (Data/gui_config.json:
/// the squad building, its commands, the chat server): the squad building's request through the rules and the squad
/// chat, the chat server's donation answers, the squad forms the builder's squad button opens, and the squad data a
/// response puts on the model. The game server's side (the `squad_*` rules, the chat server's squad extension) is
/// not here: where its answer matters, the test gives it, as the server would.
/// </summary>
public class SquadTests : IDisposable
{
    /// <summary>
    /// Our squad's id, as the server's replies give it.
    /// </summary>
    const int SquadId = 7;
    /// <summary>
    /// The uid and name of the other squad member in the tests.
    /// </summary>
    const string Friend = "friend01";

    // a zone of this test's own: the chat server lives for the whole process
    readonly string zone = "Zone" + Guid.NewGuid().ToString("N");
    /// <summary>
    /// The extra clients that Player logs in; Dispose disconnects each.
    /// </summary>
    readonly List<Sfs2X.SmartFox> clients = new List<Sfs2X.SmartFox>();
    /// <summary>
    /// Set by Builder; null in a test that does not start the builder.
    /// </summary>
    GameServer server;

    public void Dispose()
    {
        if (server != null) server.Dispose();
        // The donate queue is cleared so queued donations do not reach another test.
        DonateData.ResetDonateQueue();
        clients.ForEach(c => c.Disconnect());
    }

    /// <summary>
    /// The builder on the command centre, the squad building (room for 10 donated units) and a military base with our
    /// three marines at it, we being "Me"; with members, our squad (7, "Owls") and its members as the server's replies
    /// give them (a member without uid is us). answer: more of a reply to a request, by the request; constants: more of the
    /// config's constants.
    /// </summary>
    BuilderMapView Builder(SyncData.SquadMember[] members = null, Func<Dictionary<string, object>, string> answer = null, string constants = "")
    {
        // The world: the tutorial done, the squad building built with a donate limit of 10, unit
        // 10100 upgraded to 10101, the command centre (1), the squad building (30), a military
        // base (31) and three 10101 units.
        server = GameServer.StartBuilder("{\"user\":{\"tutor\":{\"completed\":1},\"squad\":{\"built\":1,\"donate_limit\":10},\"upgrades\":{\"10100\":10101}},"
            + "\"map\":{\"1\":{\"code\":40101,\"state\":2,\"x\":10,\"y\":10},\"30\":{\"code\":45101,\"state\":2,\"x\":20,\"y\":20},"
            + "\"31\":{\"code\":60101,\"state\":2,\"x\":30,\"y\":10,\"factory_id\":3}},\"army\":{\"10101\":{\"count\":3}}}",
            "gui_config.json", s =>
            {
                // The config gets the test's own zone, and the extra constants are put at the
                // start of the constants object, so they must end with a comma.
                s.Config = s.Config.Replace("TestZone", zone).Replace("\"constants\":{", "\"constants\":{" + constants);
                // Runs for each sync request; the reply always adds the login password and then
                // whatever answer returns for that request.
                s.OnSync = r =>
                {
                    string extra = ",\"login_password\":\"pass\"" + (answer != null ? answer(r) : "");
                    // Without members the user is only named "Me" and has no squad.
                    if (members == null) return s.Reply(r, extra, "\"name\":\"Me\",");
                    // A member given without uid takes the uid of the user who asks, which is how
                    // a member row becomes us.
                    foreach (SyncData.SquadMember m in members) m.uid = m.uid ?? (string)r["user_id"];
                    var squad = new SyncData.SquadInfo { id = SquadId, name = "Owls", members_count = members.Length, members = members };
                    // The reply carries our squad's basic info, its full info under "squads", and
                    // squad_id 7 on the user.
                    return s.Reply(r, extra + ",\"squad\":{\"id\":7,\"name\":\"Owls\"},\"squads\":{\"7\":" + JsonWriter.Serialize(squad) + "}",
                        "\"name\":\"Me\",\"squad_id\":7,");
                };
            });
        // The scene's map view is the builder's once the builder has started.
        return (BuilderMapView)App.get.CityMapView;
    }

    /// <summary>The actions of that command the server received, once it has received one.</summary>
    List<Dictionary<string, object>> Sent(string cmd)
    {
        // Waits up to 100 frames for the first action of that command, then returns all received
        // so far.
        Assert.True(StepUntil(() => server.Sent(cmd).Count > 0, 100));
        return server.Sent(cmd);
    }

    /// <summary>The squad button, then the form the squad tool opens.</summary>
    T OpenSquad<T>() where T : PureForm
    {
        // A squad member gets FormSquadControl, one without a squad gets
        // FormSearchJoinCreateSquad, as the callers ask.
        GuiTests.Click(GUIBehaviour.get.FindForm<FormSquadButton>().SquadButton);
        T form = GUIBehaviour.get.FindForm<T>();
        // The form opens in a later frame, so this waits until it is active.
        Assert.True(StepUntil(() => form.Widget.Active));
        return form;
    }

    /// <summary>
    /// A press on the form's input, then the text typed on the device keyboard that opens for it (the one left open
    /// before put away first).
    /// </summary>
    void Type(PureForm form, string input, string text, PureFXFLabelWidget label)
    {
        // Closed first so that the wait below sees the keyboard opened by this press.
        MobileKeyboard.Active = false;
        GuiTests.Click(GuiTests.Button(form, input));
        Assert.True(StepUntil(() => MobileKeyboard.Active));
        MobileKeyboard.Text = text;
        // The typed text reaches the form's label only after a frame, so this waits for it.
        Assert.True(StepUntil(() => label.Text == text));
    }

    // Another squad member on a client of the test's own, logged in under the name and in the squad room.
    Sfs2X.SmartFox Player(string name, List<string> heard) => ChatClients.Join(clients, zone, name, "squad_" + SquadId, heard);

    /// <summary>
    /// Pumps frames of 0.1 s, up to frames of them, handling the extra clients' events each time,
    /// until done returns true.
    /// </summary>
    bool StepUntil(Func<bool> done, int frames = 30) => TestServer.Pump(() => { clients.ForEach(c => c.ProcessEvents()); return done(); }, 0.1f, frames);

    /// <summary>
    /// An answer of the chat server's squad extension (which the in-process server does not run) reaching our
    /// client, as the server would send it.
    /// </summary>
    static void ExtensionAnswers(string cmd, SFSObject data)
    {
        // The private SmartFox client inside SmartFoxManager, read by reflection.
        var client = typeof(SmartFoxManager).GetField("smartFox", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(SmartFoxManager.get);
        // The extension-response event for cmd with data as its parameters.
        Func<Sfs2X.SmartFox, BaseEvent> answer = c => new SFSEvent(SFSEvent.EXTENSION_RESPONSE, new Hashtable { { "cmd", cmd }, { "params", data } });
        // The client's private Deliver runs the event on our client as if the server had sent it.
        typeof(Sfs2X.SmartFox).GetMethod("Deliver", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(client, new object[] { answer });
        // One frame so the handlers have acted before the test reads the result.
        Host.Step(0.1f);
    }

    static SFSObject DonateRequest(string uid, int sfTimestamp, int limitLeft)
    {
        SFSObject data = new SFSObject();
        data.PutUtfString("uid", uid);
        data.PutUtfString("name", uid);
        // Requests from the same uid are compared by this: a lower value than the stored one
        // leaves it as it is, a higher one replaces it.
        data.PutInt("sf_timestamp", sfTimestamp);
        // A request of 10 units with limit_left of them still open, at most 4 from each donor.
        data.PutInt("limit", 10);
        data.PutInt("limit_left", limitLeft);
        data.PutInt("user_limit", 4);
        data.PutUtfString("msg", "need marines");
        return data;
    }

    static SyncData.SquadMember Member(string uid, SquadMemberRole role)
    {
        // A null uid is named "Me"; Builder fills in its uid.
        return new SyncData.SquadMember { uid = uid, name = uid ?? "Me", type = (int)role };
    }

    static IEnumerable<T> Items<T>(PureScrollList list)
    {
        // An empty list before the list has data.
        return list.ItemsData == null ? Enumerable.Empty<T>() : list.ItemsData.Cast<T>();
    }

    #region Donations

    [Fact]
    public void The_squad_building_posts_a_donation_request_only_while_the_squad_chat_is_up()
    {
        // We are a recruit; FindSquad gives the squad building.
        var squad = (SquadBuilderMapObject)Builder(new[] { Member(null, SquadMemberRole.recruit) }).FindSquad();
        Assert.True(StepUntil(() => SmartFoxManager.get.isSquadChatAvailable()));

        // The constant is the result of a request that was sent.
        Assert.Equal(GlobalConstants.FormSelectedObjectConstants.DonateRequestSent, squad.SendDonateRequest("help"));
        Dictionary<string, object> sent = Assert.Single(Sent("send_request"));
        Assert.Equal("help", sent["message"]);
        // The rules set the request's timeout to 600.
        Assert.Equal(600, Convert.ToInt32(sent["req_timeout"]));
        // The request went to the chat server through SmartFoxManager: it took the first message id.
        SmartFoxManager.get.SendChatMessageToSquad("hi");
        Assert.Equal(1, SmartFoxManager.get.SquadMessages().Single().id);

        SmartFoxManager.get.Disconnect();
        Assert.True(StepUntil(() => !SmartFoxManager.get.isSquadChatAvailable()));
        // With the chat down the request is refused with this message.
        Assert.Contains("server is not available", squad.SendDonateRequest("help"));
    }

    [Fact]
    public void A_members_donation_request_arrives_as_a_request_message_newer_ones_replace_it_and_a_delete_removes_it()
    {
        Builder(new[] { Member(null, SquadMemberRole.recruit) });
        Assert.True(StepUntil(() => SmartFoxManager.get.isSquadChatAvailable()));
        var requests = new List<SyncData.ChatMessage>();
        var deleted = new List<string>();
        Action<SyncData.ChatMessage> onRequest = requests.Add;
        Action<string> onDeleted = deleted.Add;
        // The events are static, so they are taken off again in finally.
        SmartFoxManager.onDonateRequest += onRequest;
        SmartFoxManager.onDonateRequestDeleted += onDeleted;
        try
        {
            // A request of the friend at time 100 with 6 of the 10 units open arrives as one squad
            // message.
            ExtensionAnswers("squad_donate_request_message", DonateRequest(Friend, 100, 6));
            SyncData.ChatMessage request = SmartFoxManager.get.SquadMessages().Single();
            Assert.Same(request, requests.Single());
            Assert.Equal(ChatMessageMode.DonateMessage, request.type);
            Assert.Equal(6, request.min_limit_left);
            Assert.True(request.CanDonate());

            // one from the past leaves the stored request as it was
            ExtensionAnswers("squad_donate_request_message", DonateRequest(Friend, 50, 1));
            Assert.Same(request, SmartFoxManager.get.SquadMessages().Single());

            // Time 200 is newer: the stored request now has 2 units left.
            ExtensionAnswers("squad_donate_request_message", DonateRequest(Friend, 200, 2));
            Assert.Equal(2, SmartFoxManager.get.SquadMessages().Single().min_limit_left);

            SFSObject delete = new SFSObject();
            delete.PutUtfString("uid", Friend);
            ExtensionAnswers("squad_request_deleted", delete);
            // The second delete finds nothing, so it raises no second event.
            ExtensionAnswers("squad_request_deleted", delete);
            Assert.Empty(SmartFoxManager.get.SquadMessages());
            Assert.Equal(new[] { Friend }, deleted);
        }
        finally
        {
            SmartFoxManager.onDonateRequest -= onRequest;
            SmartFoxManager.onDonateRequestDeleted -= onDeleted;
        }
    }

    [Fact]
    public void Donating_to_a_request_in_the_squad_chat_counts_the_unit_against_the_request_and_sends_it()
    {
        // The friend must be a member for its request to show.
        Builder(new[] { Member(null, SquadMemberRole.recruit), Member(Friend, SquadMemberRole.recruit) });
        var form = OpenSquad<FormSquadControl>();
        Assert.True(StepUntil(() => SmartFoxManager.get.isSquadChatAvailable()));
        ExtensionAnswers("squad_donate_request_message", DonateRequest(Friend, 100, 6));
        SyncData.ChatMessage request = Items<SyncData.ChatMessage>(form.ChatScrollList).Single();
        Assert.Equal(ChatMessageMode.DonateMessage, request.type);

        // the request's row in the chat
        Assert.True(StepUntil(() => form.ChatScrollList.GetUsedElementItems().Any(r => r.ScrollItemData == request)));
        GuiTests.Click(GuiTests.Button(form.ChatScrollList.GetUsedElementItems().Single(r => r.ScrollItemData == request), "ChatDonate"));
        FormDonateUnits donate = GUIBehaviour.get.FindForm<FormDonateUnits>();
        Assert.True(donate.Widget.Active);
        // The donate form lists the upgraded marine 10101, while its widget keeps the class 10100.
        Assert.Equal(new[] { 10101 }, donate.UnitsInfo.Select(u => u.Code));

        DonateUnitsItemWidget marine = donate.GetComponentsInChildren<DonateUnitsItemWidget>(true).Single(w => w.ClassId == 10100);
        GuiTests.Click(marine.OrderButton);
        // One marine is queued for the friend.
        Assert.Equal(1, DonateData.GetUnitsCountForUid(Friend));
        // The request's 6 open units drop to 4 with the queued donation.
        Assert.Equal(4, request.MinLimitLeftWithAllRequests());
        // The friend's limit of 4 per donor, less the one marine.
        Assert.Equal(3, request.CurrentUserDonateLimitLeft());

        // the builder's send job takes the queued donation to the chat server
        Assert.True(StepUntil(() => !DonateData.HasDonateActions(), 100));
        // The count for the friend stays 1 after the queue is sent.
        Assert.Equal(1, DonateData.GetUnitsCountForUid(Friend));
    }

    #endregion

    #region Squad tool and forms

    [Fact]
    public void The_squad_tool_shows_our_squad_marks_members_in_the_squad_room_online_and_chats_there()
    {
        // We are the commander, the friend a recruit.
        Builder(new[] { Member(null, SquadMemberRole.commander), Member(Friend, SquadMemberRole.recruit) });
        var form = OpenSquad<FormSquadControl>();
        Assert.True(StepUntil(() => SmartFoxManager.get.isSquadChatAvailable()));
        Assert.Equal("Owls", form.SquadNameText.Text);

        var heard = new List<string>();
        Sfs2X.SmartFox friend = Player(Friend, heard);
        // The friend is marked online once its client is in the squad room.
        Assert.True(StepUntil(() => Items<SyncData.SquadMember>(form.MembersScrollList).Any(m => m.uid == Friend && m.online)));

        form.ChatMessageLbl.Text = "hello";
        GuiTests.Click(GuiTests.Button(form, "Send"));
        SFSObject data = new SFSObject();
        data.PutInt("id", 1);
        data.PutUtfString("uid", Friend);
        data.PutInt("timestamp", 100);
        // The friend's message carries the id, uid and timestamp the chat reads.
        friend.Send(new PublicMessageRequest("hi", data, friend.JoinedRooms[0]));
        // Waits until the friend has heard our message and both messages are in the list.
        Assert.True(StepUntil(() => heard.Contains("hello") && Items<SyncData.ChatMessage>(form.ChatScrollList).Count() == 2));
        // "hi" comes before "hello" in the list.
        Assert.Equal(new[] { "hi", "hello" }, Items<SyncData.ChatMessage>(form.ChatScrollList).Select(m => m.message));
    }

    [Fact]
    public void Leave_asks_first_and_leaves_the_squad()
    {
        // A recruit leaving a squad led by the friend.
        Builder(new[] { Member(null, SquadMemberRole.recruit), Member(Friend, SquadMemberRole.commander) });
        var form = OpenSquad<FormSquadControl>();

        GuiTests.Click(GuiTests.Button(form, "Leave"));
        // The leave asks first; the command is sent after the confirm.
        GuiTests.Confirm();
        Assert.Single(Sent("squad_leave"));
        // Our squad id is cleared and the form closes.
        Assert.Equal(0, LibModel.get.squadId);
        Assert.False(form.Widget.Active);
    }

    [Fact]
    public void The_request_button_asks_for_the_reinforcement_requests_message()
    {
        Builder(new[] { Member(null, SquadMemberRole.recruit) });
        var form = OpenSquad<FormSquadControl>();
        Assert.True(StepUntil(() => SmartFoxManager.get.isSquadChatAvailable()));

        GuiTests.Click(form.RequestButton);
        // The request button opens the yes/no input form for the request's message.
        Assert.True(GUIBehaviour.get.FindForm<FormMessageInputYesNo>().Widget.Active);
    }

    /// <summary>
    /// An applicant's join request in the squad chat: its Yes or No button, or Accept all, asks first and sends the
    /// answer for the applicant.
    /// </summary>
    [Theory]
    [InlineData("ChatYes", "squad_accept_invite")]
    [InlineData("ChatNo", "squad_reject_invite")]
    [InlineData("AcceptAll", "squad_accept_invite")]
    public void An_applicant_is_answered_from_the_join_request_in_the_chat_or_accepted_with_all(string button, string cmd)
    {
        // We command; the friend is an applicant.
        Builder(new[] { Member(null, SquadMemberRole.commander), Member(Friend, SquadMemberRole.apprentice) });
        var form = OpenSquad<FormSquadControl>();
        Assert.True(StepUntil(() => SmartFoxManager.get.isSquadChatAvailable()));
        SFSObject data = new SFSObject();
        data.PutInt("id", 1);
        data.PutInt("type", (int)ChatMessageMode.YesNoMessage);
        data.PutUtfString("uid", Friend);
        data.PutUtfString("name", Friend);
        Sfs2X.SmartFox friend = Player(Friend, new List<string>());
        // The friend's message can only go once it is in the squad room.
        Assert.True(StepUntil(() => friend.JoinedRooms.Count == 1));
        // A message of type YesNoMessage is the join request.
        friend.Send(new PublicMessageRequest("may I join?", data, friend.JoinedRooms[0]));
        Assert.True(StepUntil(() => form.ChatScrollList.GetUsedElementItems().Count == 1));

        // the request's row's button, or the form's
        GuiTests.Click(GuiTests.Button(button == "AcceptAll" ? form : form.ChatScrollList.GetUsedElementItems().Single(), button));
        GuiTests.Confirm();
        // The answer goes with the applicant's uid in "uids".
        Assert.Equal(new[] { Friend }, ((IEnumerable<object>)Assert.Single(Sent(cmd))["uids"]).Cast<string>());
    }

    [Theory]
    [InlineData(SquadMemberRole.commander, SquadMemberRole.recruit, "Visit PromoteToSergeant KickFromSquad")]
    [InlineData(SquadMemberRole.commander, SquadMemberRole.sergeant, "Visit PromoteToCommander DemoteToRecruit KickFromSquad")]
    [InlineData(SquadMemberRole.sergeant, SquadMemberRole.recruit, "Visit KickFromSquad")]
    [InlineData(SquadMemberRole.sergeant, SquadMemberRole.sergeant, "Visit")]
    [InlineData(SquadMemberRole.recruit, SquadMemberRole.recruit, "Visit")]
    [InlineData(SquadMemberRole.commander, SquadMemberRole.apprentice, "Visit AcceptMenu RejectMenu")]
    [InlineData(SquadMemberRole.sergeant, SquadMemberRole.apprentice, "Visit AcceptMenu RejectMenu")]
    [InlineData(SquadMemberRole.recruit, SquadMemberRole.apprentice, "Visit")]
    public void A_members_menu_offers_what_our_role_allows(SquadMemberRole ours, SquadMemberRole theirs, string titles)
    {
        Builder(new[] { Member(null, ours), Member(Friend, theirs) });
        var form = OpenSquad<FormSquadControl>();
        // the friend's row of the members list
        Func<PureScrollItem> row = () => form.MembersScrollList.GetUsedElementItems().SingleOrDefault(r => r.ScrollItemData is SyncData.SquadMember m && m.uid == Friend);
        // Waits for the friend's row to be built.
        Assert.True(StepUntil(() => row() != null));
        // The applicant buttons show only for an applicant and only when we are not a recruit.
        Assert.Equal(theirs == SquadMemberRole.apprentice && ours != SquadMemberRole.recruit, form.ApplicantsButtonsGroup.Active);
        GuiTests.Click(GuiTests.Button(row(), "MemberItemMenu"));

        Assert.True(form.SelectedItemMenu.Active);
        // The active menu buttons, in order, must be the expected titles.
        Assert.Equal(titles.Split(' '), form.SelectedItemMenu.Buttons.Where(b => b.Active).Select(b => b.Content.ContentString));
        if (titles.Contains("KickFromSquad"))
        {
            // Kick also asks first, then sends the friend's uid.
            GuiTests.Click(form.SelectedItemMenu.Buttons.Single(b => b.Active && b.Content.ContentString == "KickFromSquad"));
            GuiTests.Confirm();
            Assert.Equal(Friend, Assert.Single(Sent("squad_kick"))["uid"]);
        }
    }

    [Fact]
    public void Without_a_squad_the_tool_offers_squads_to_join_and_a_search_shows_what_the_server_found()
    {
        // The server offers squad 9 to join and finds nothing on a search.
        Builder(answer: r => GameServer.Asks(r, "squad_find_to_join") ? ",\"squad_search_results_random\":[{\"id\":9}]"
            : GameServer.Asks(r, "squad_search") ? ",\"squad_search_results\":[]" : "");
        var form = OpenSquad<FormSearchJoinCreateSquad>();
        // Opening the form without a squad asks for squads to join.
        Assert.Single(Sent("squad_find_to_join"));
        Assert.True(StepUntil(() => form.FindToJoinScroll.GetUsedElementItems().Count == 1));

        // Typed with spaces around it.
        Type(form, "SearchInput", " owl ", form.SearchLbl);
        GuiTests.Click(GuiTests.Button(form, "Search"));
        Assert.Equal("Searching", form.MessagePanelSearchSquadText.Text);
        // The name is sent without the spaces.
        Assert.Equal("owl", Assert.Single(Sent("squad_search"))["name_search"]);

        // The empty result is shown as NotFound.
        Assert.True(StepUntil(() => form.MessagePanelSearchSquadText.Text == "NotFound"));
        Assert.True(form.MessagePanelSearchSquadText.Active);
        Assert.True(form.SearchResultsScroll.Active);
    }

    [Fact]
    public void The_create_sheet_takes_the_name_and_description_typed_on_the_device_keyboard_and_creates_the_squad()
    {
        Builder();
        var form = OpenSquad<FormSearchJoinCreateSquad>();
        // the form's first frame: its tabs take clicks from then on
        Host.Step(0.1f);
        GuiTests.Click(form.CreateSquadButton);
        // The create tab shows its group and hides the join group.
        Assert.True(form.CreateSquadGroup.Active);
        Assert.False(form.JoinSquadGroup.Active);

        Type(form, "NameInput", "Eagles", form.NameLbl);
        Type(form, "DescriptionInput", "we fly", form.DescriptionLbl);
        GuiTests.Click(GuiTests.Button(form, "CreateSquad"));
        // Creating asks first.
        GuiTests.Confirm();
        Dictionary<string, object> sent = Assert.Single(Sent("squad_create"));
        Assert.Equal("Eagles", sent["name"]);
        Assert.Equal("we fly", sent["description"]);
    }

    /// <summary>
    /// The new squad's badge colours, from the config's channel lists, go to the server packed as r*1000000 + g*1000 + b,
    /// and the sheet's badge shows the same channels.
    /// </summary>
    [Fact]
    public void The_create_sheet_sends_the_generated_badge_colours_packed_exactly()
    {
        // One entry in each list, so the generated badge is fixed: colour 200,100,50 and back
        // colour 17,0,3.
        Builder(constants: "\"squad_badge_colors\":{\"value\":[\"c1\"]},\"squad_badge_back_colors\":{\"value\":[\"c2\"]},"
            + "\"squad_badge_images\":{\"value\":[\"i1\"]},\"i1\":{\"value\":\"image_1\"},"
            + "\"c1\":{\"value\":[\"200\",\"100\",\"50\"]},\"c2\":{\"value\":[\"17\",\"0\",\"3\"]},");
        var form = OpenSquad<FormSearchJoinCreateSquad>();
        Host.Step(0.1f);
        // The blue channel 50 is on the badge as a 0–1 colour, so it is scaled back by 255.
        Assert.Equal(50, Mathf.RoundToInt(form.Badge.ImageSprite.Sprite.NormalState.Color.b * 255));
        GuiTests.Click(form.CreateSquadButton);
        Type(form, "NameInput", "Eagles", form.NameLbl);
        GuiTests.Click(GuiTests.Button(form, "CreateSquad"));
        GuiTests.Confirm();
        var badge = (Dictionary<string, object>)Assert.Single(Sent("squad_create"))["badge"];
        // 200 × 1000000 + 100 × 1000 + 50 = 200100050.
        Assert.Equal(200100050L, Convert.ToInt64(badge["ic"]));
        // 17 × 1000000 + 0 × 1000 + 3 = 17000003.
        Assert.Equal(17000003L, Convert.ToInt64(badge["bc"]));
    }

    /// <summary>
    /// A squad's row in the squads to join opens its info (the server's squad_get_info answer): how an open, a
    /// by-request or a closed squad is joined; joining by request sends the request and disables the join button.
    /// </summary>
    [Theory]
    [InlineData(0, "SquadInfoJoinButton", true)]
    [InlineData(1, "SquadJoinRequestButton", true)]
    [InlineData(2, "SquadJoinRequestButton", false)]
    public void Squad_info_shows_how_an_open_a_by_request_or_a_closed_squad_is_joined(int type, string joinText, bool canJoin)
    {
        // Squad 9 with the given join type and the friend as its single member.
        string hawks = "{\"id\":9,\"name\":\"Hawks\",\"type\":" + type + ",\"members_count\":1,\"members\":[{\"uid\":\"" + Friend + "\",\"type\":2}]}";
        // The same squad is offered to join and returned as the squad_get_info answer.
        Builder(answer: r => GameServer.Asks(r, "squad_find_to_join") ? ",\"squad_search_results_random\":[" + hawks + "]"
            : GameServer.Asks(r, "squad_get_info") ? ",\"squads\":{\"9\":" + hawks + "}" : "");
        var search = OpenSquad<FormSearchJoinCreateSquad>();
        Assert.True(StepUntil(() => search.FindToJoinScroll.GetUsedElementItems().Count == 1, 100));
        GuiTests.Click(GuiTests.Button(search.FindToJoinScroll.GetUsedElementItems().Single(), "SquadItem"));
        var form = GUIBehaviour.get.FindForm<FormSquadInfo>();
        // Waits for the server's info to fill the form.
        Assert.True(StepUntil(() => form.Widget.Active && form.SquadNameText.Text == "Hawks", 100));

        Assert.Equal(joinText, form.JoinButtonTextSprite.Text);
        // A closed squad (type 2) keeps the join button disabled.
        Assert.Equal(canJoin, form.JoinButton.Enabled);
        Assert.Equal(Friend, ((SyncData.SquadMember)form.MembersScroll.ItemsData.Single()).uid);
        if (type == 1)
        {
            GuiTests.Click(GuiTests.Button(form, "Join"));
            GuiTests.Confirm();
            // The request names squad 9.
            Assert.Equal(9, Convert.ToInt32(Assert.Single(Sent("squad_send_request"))["squad_id"]));
            // The button stays disabled after the request.
            Assert.False(form.JoinButton.Enabled);
        }
    }

    [Fact]
    public void A_friends_menu_invites_them_to_our_squad_once()
    {
        // The invite helper is cleared before the test.
        InviteToSquadHelper.Clear();
        Builder(new[] { Member(null, SquadMemberRole.commander) });
        // The friend is added to the social friends list the friends form shows.
        SocialAPI.get.friends.Add(new SocialAPI.Friend { uid = Friend });
        GuiTests.Click(GUIBehaviour.get.FindForm<FormFriendsButton>().Button);
        var form = GUIBehaviour.get.FindForm<FormFriends>();
        // the friend's row of the friends list
        Assert.True(StepUntil(() => form.Scroll.GetUsedElementItems().Count == 1));
        PureButton menu = GuiTests.Button(form.Scroll.GetUsedElementItems().Single(), "Friend1MenuClicked");

        for (int i = 0; i < 2; i++)
        {
            GuiTests.Click(menu);
            Assert.Equal(new[] { "Visit", "InviteToSquad" }, form.SelectedItemMenu.Buttons.Where(b => b.Active).Select(b => b.Content.ContentString));
            // The second button is InviteToSquad.
            GuiTests.Click(form.SelectedItemMenu.Buttons[1]);
        }
        // Two invites, but only one is sent.
        Assert.Equal(Friend, Assert.Single(Sent("squad_invite_friend"))["friend_uid"]);
    }

    #endregion

    #region Squad data from the server

    [Fact]
    public void A_response_puts_our_squad_its_members_role_and_the_search_results_on_the_model_and_a_world_without_squad_clears_them()
    {
        // No builder here: the response is applied to the battle scene's model directly.
        App app = BattleScene.Start();
        // Our uid, matched against the squad members to find our role.
        UserInfo.get.uniqueIdentifier = "me01";
        var squads = new Dictionary<string, SyncData.SquadInfo>
        {
            { "7", new SyncData.SquadInfo { id = 7, name = "Owls", members = new[]
                {
                    new SyncData.SquadMember { uid = Friend, name = "F", type = 0 },
                    new SyncData.SquadMember { uid = "me01", name = "Me", type = 1 },
                } } },
        };
        SyncData response = BattleScene.Battle(BattleScene.World(100, 0), null);
        // The user's squad id.
        response.system.squad_id = 7;
        response.squad = new SyncData.SquadBasicInfo { id = 7, name = "Owls" };
        response.squads = squads;
        response.squad_search_results = new[] { new SyncData.SquadInfo { id = 9 } };
        app.FillModel(response, AppState.Battle);

        LibModel model = LibModel.get;
        Assert.Equal(7, model.squadId);
        Assert.Equal("Owls", model.OurSquadBasicInfo.name);
        Assert.Same(squads["7"], model.OurSquadInfo);
        Assert.Equal(LoadingStateEnum.LOADED, model.OurSquadInfoLoadingState);
        // Our member entry (me01) has type 1, and the role is read from it.
        Assert.Equal((int)SquadMemberRole.sergeant, model.OurSquadBasicInfo.role);
        Assert.Equal(9, model.SquadSearchResults.Single().id);
        Assert.Equal(LoadingStateEnum.LOADED, model.SquadsSearchLoadingState);

        // A response with no squad data.
        app.FillModel(BattleScene.Battle(BattleScene.World(100, 0), null), AppState.Battle);
        Assert.Equal(0, model.squadId);
        Assert.Null(model.OurSquadBasicInfo);
        Assert.Null(model.OurSquadInfo);
        Assert.Null(model.SquadSearchResults);
        // The search results go back to EMPTY as well.
        Assert.Equal(LoadingStateEnum.EMPTY, model.SquadsSearchLoadingState);
    }

    #endregion
}
