using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Pathfinding.Serialization.JsonFx;
using PureGUI;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Sfs2X.Util;
using UnityEngine;
using Xunit;

/// <summary>
/// Squads and donations: the squad building's request through the rules and the squad chat, the chat server's
/// donation answers, the squad tool's forms, and the squad data a response puts on the model. The game server's
/// side (the `squad_*` rules, the chat server's squad extension) is not here: where its answer matters, the test
/// gives it, as the server would.
/// </summary>
public class SquadTests : IDisposable
{
    const int SquadCode = 45101, SquadId = 7;
    const string Friend = "friend01";

    // a zone of this test's own: the chat server lives for the whole process
    readonly string zone = "Zone" + Guid.NewGuid().ToString("N");
    readonly List<Sfs2X.SmartFox> clients = new List<Sfs2X.SmartFox>();
    // as App does once the chat login is done
    readonly Action joinSquad = () => SmartFoxManager.get.ConnectToSquad(SquadId);
    ToolBase tool;

    public SquadTests()
    {
        RulesWorld.Start(AppState.Builder);
        StatUtils.DisableStats = true;
        LoadConfig();
        UserInfo.get.uniqueIdentifier = "me01";
        UserInfo.get.userName = "Me";
        LibModel.get.SFLoginPassword = "pass";
        DonateData.ResetDonateQueue();
        AllUnits.UpdateAllUnits();
        SmartFoxManager.onLoggedIn += joinSquad;
        // What the locale gives the squad forms' texts: each its own text.
        foreach (Type texts in new[] { typeof(GlobalConstants.FormSquadControlConstants), typeof(GlobalConstants.FormSearchJoinCreateSquadConstants) })
        {
            foreach (FieldInfo field in texts.GetFields().Where(f => f.FieldType == typeof(string)))
            {
                field.SetValue(null, field.Name);
            }
        }
    }

    public void Dispose()
    {
        if (tool != null) tool.Destroy();
        DonateData.ResetDonateQueue();
        SmartFoxManager.onLoggedIn -= joinSquad;
        StatUtils.DisableStats = false;
        clients.ForEach(c => c.Disconnect());
    }

    /// <summary>The rules config with the squad building, its commands and the chat server of this test.</summary>
    void LoadConfig()
    {
        string path = Path.Combine(TestHost.RepoRoot, "tests", "Game.Tests", "Data", "rules_config.json");
        var root = JsonReader.Deserialize<Dictionary<string, object>>(File.ReadAllText(path));
        var configs = (Dictionary<string, object>)root["configs"];
        var squad = JsonReader.Deserialize<Dictionary<string, object>>(@"{
            ""item"":{""code"":45101,""class_id"":""45100"",""classes"":[""building"",""squad""],""donate_req_time"":600},
            ""actions"":{""2"":{
                ""send_request"":[{""modifier"":""sfs_create_request_client""}],
                ""squad_kick"":[{""modifier"":""squad_kick""}],
                ""squad_search"":[{""modifier"":""squad_search""}],
                ""squad_find_to_join"":[{""modifier"":""squad_find_to_join""}],
                ""squad_send_request"":[{""modifier"":""squad_send_request""}],
                ""squad_invite_friend"":[{""modifier"":""squad_invite_friend""}]}}}");
        ((Dictionary<string, object>)configs["items"])[SquadCode.ToString()] = squad["item"];
        ((Dictionary<string, object>)configs["actions"])["squad"] = squad["actions"];
        // marines can be donated
        var marine = (Dictionary<string, object>)((Dictionary<string, object>)configs["units"])["10101"];
        marine["classes"] = new[] { "unit", "units" };
        marine["Resource"] = "minerals";
        configs["realtime"] = new Dictionary<string, object>
        {
            { "sf_connection", new Dictionary<string, object> { { "ip", "localhost" }, { "zone", zone } } },
        };
        Config.get.LoadFromJSON(JsonWriter.Serialize(root));
    }

    static SquadBuilderMapObject SquadBuilding()
    {
        var squad = new SquadBuilderMapObject { Code = SquadCode, State = 2, ObjectId = 30 };
        squad.Properties = LibProcessor.GetConfigItemByCode(SquadCode);
        return squad;
    }

    /// <summary>The actions of the command queued for the game server, oldest first.</summary>
    static List<Dictionary<string, object>> Queued(string cmd)
    {
        var queue = (IList)typeof(SyncQueue).GetField("_actionsQueue", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(SyncQueue.get);
        return queue.Cast<Request>().SelectMany(r => r.Data.actions).Where(a => (string)a["cmd"] == cmd).ToList();
    }

    // Another squad member on a client of the test's own, logged in under the name and in the squad room.
    Sfs2X.SmartFox Player(string name, List<string> heard) => ChatClients.Join(clients, zone, name, "squad_" + SquadId, heard);

    bool StepUntil(Func<bool> done, int frames = 30) => ChatClients.StepUntil(clients, done, frames);

    void JoinSquadChat()
    {
        SmartFoxManager.get.ConnectToSFOrChangeSquadRoom(SquadId);
        Assert.True(StepUntil(() => SmartFoxManager.get.isSquadChatAvailable()));
    }

    /// <summary>
    /// An answer of the chat server's squad extension (which the in-process server does not run) reaching our
    /// client, as the server would send it.
    /// </summary>
    static void ExtensionAnswers(string cmd, SFSObject data)
    {
        var client = typeof(SmartFoxManager).GetField("smartFox", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(SmartFoxManager.get);
        Func<Sfs2X.SmartFox, BaseEvent> answer = c => new SFSEvent(SFSEvent.EXTENSION_RESPONSE, new Hashtable { { "cmd", cmd }, { "params", data } });
        typeof(Sfs2X.SmartFox).GetMethod("Deliver", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(client, new object[] { answer });
        Host.Step(0.1f);
    }

    static SFSObject DonateRequest(string uid, int sfTimestamp, int limitLeft)
    {
        SFSObject data = new SFSObject();
        data.PutUtfString("uid", uid);
        data.PutUtfString("name", uid);
        data.PutInt("sf_timestamp", sfTimestamp);
        data.PutInt("limit", 10);
        data.PutInt("limit_left", limitLeft);
        data.PutInt("user_limit", 4);
        data.PutUtfString("msg", "need marines");
        return data;
    }

    static SyncData.SquadMember Member(string uid, SquadMemberRole role)
    {
        return new SyncData.SquadMember { uid = uid, name = uid, type = (int)role };
    }

    /// <summary>
    /// The GUI as App.Start makes it and a builder view holding the command centre and the squad building; with
    /// our squad, its data on the model as a response puts it.
    /// </summary>
    BuilderMapView Builder(params SyncData.SquadMember[] ourMembers)
    {
        // as App.StartApp makes them
        SmartFoxManager.Create();
        ResourcesManager.Create();
        var init = GUIBehaviour.Create().InitializeForms();
        while (init.MoveNext()) { }
        var view = new GameObject("MapView").AddComponent<BuilderMapView>();
        typeof(MapView).GetField("_commandCenter", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(view, new CommandCenterBuilderMapObject { Code = 40101, ObjectId = 1 });
        typeof(MapView).GetField("_squad", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(view, SquadBuilding());
        ((Dictionary<string, object>)LibModel.get.world["user"])["squad"] = new Dictionary<string, object> { { "built", 1 } };
        if (ourMembers.Length > 0)
        {
            LibModel.get.squadId = SquadId;
            LibModel.get.OurSquadBasicInfo = new SyncData.SquadBasicInfo { id = SquadId, name = "Owls" };
            LibModel.get.OurSquadInfo = new SyncData.SquadInfo { id = SquadId, name = "Owls", members_count = ourMembers.Length, members = ourMembers };
        }
        return view;
    }

    static IEnumerable<T> Items<T>(PureScrollList list)
    {
        return list.ItemsData == null ? Enumerable.Empty<T>() : list.ItemsData.Cast<T>();
    }

    T Open<T>(ToolBase opened) where T : PureForm
    {
        tool = opened;
        tool.SetupTool();
        return GUIBehaviour.get.FindForm<T>();
    }

    #region Donations

    [Fact]
    public void The_squad_building_posts_a_donation_request_only_while_the_squad_chat_is_up()
    {
        SquadBuilderMapObject squad = SquadBuilding();

        Assert.Contains("server is not available", squad.SendDonateRequest("help"));
        LibProcessor.get.ProcessRequests(true);
        Assert.Empty(Queued("send_request"));

        JoinSquadChat();
        Assert.Equal(GlobalConstants.FormSelectedObjectConstants.DonateRequestSent, squad.SendDonateRequest("help"));
        LibProcessor.get.ProcessRequests(true);

        Dictionary<string, object> sent = Assert.Single(Queued("send_request"));
        Assert.Equal("help", sent["message"]);
        Assert.Equal(600, sent["req_timeout"]);
        // The request went to the chat server through SmartFoxManager: it took the first message id.
        SmartFoxManager.get.SendChatMessageToSquad("hi");
        Assert.Equal(1, SmartFoxManager.get.SquadMessages().Single().id);
    }

    [Fact]
    public void A_members_donation_request_arrives_as_a_request_message_newer_ones_replace_it_and_a_delete_removes_it()
    {
        JoinSquadChat();
        var requests = new List<SyncData.ChatMessage>();
        var deleted = new List<string>();
        Action<SyncData.ChatMessage> onRequest = requests.Add;
        Action<string> onDeleted = deleted.Add;
        SmartFoxManager.onDonateRequest += onRequest;
        SmartFoxManager.onDonateRequestDeleted += onDeleted;
        try
        {
            ExtensionAnswers("squad_donate_request_message", DonateRequest(Friend, 100, 6));
            SyncData.ChatMessage request = SmartFoxManager.get.SquadMessages().Single();
            Assert.Same(request, requests.Single());
            Assert.Equal(ChatMessageMode.DonateMessage, request.type);
            Assert.Equal(6, request.min_limit_left);
            Assert.True(request.CanDonate());

            // one from the past leaves the stored request as it was
            ExtensionAnswers("squad_donate_request_message", DonateRequest(Friend, 50, 1));
            Assert.Same(request, SmartFoxManager.get.SquadMessages().Single());

            ExtensionAnswers("squad_donate_request_message", DonateRequest(Friend, 200, 2));
            Assert.Equal(2, SmartFoxManager.get.SquadMessages().Single().min_limit_left);

            SFSObject delete = new SFSObject();
            delete.PutUtfString("uid", Friend);
            ExtensionAnswers("squad_request_deleted", delete);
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
        var form = Open<FormSquadControl>(new SquadTool(Builder(Member("me01", SquadMemberRole.recruit), Member(Friend, SquadMemberRole.recruit)), SquadBuilding()));
        Assert.True(StepUntil(() => SmartFoxManager.get.isSquadChatAvailable()));
        ExtensionAnswers("squad_donate_request_message", DonateRequest(Friend, 100, 6));
        SyncData.ChatMessage request = Items<SyncData.ChatMessage>(form.ChatScrollList).Single();
        Assert.Equal(ChatMessageMode.DonateMessage, request.type);

        // our marines in the world
        LibModel.get.world["army"] = new Dictionary<string, object> { { "10101", new Dictionary<string, object> { { "count", 3 } } } };
        // the request's row in the chat
        Assert.True(StepUntil(() => form.ChatScrollList.GetUsedElementItems().Any(r => r.ScrollItemData == request)));
        GuiTests.Click(GuiTests.Button(form.ChatScrollList.GetUsedElementItems().Single(r => r.ScrollItemData == request), "ChatDonate"));
        FormDonateUnits donate = GUIBehaviour.get.FindForm<FormDonateUnits>();
        Assert.True(donate.Widget.Active);
        Assert.Equal(new[] { 10101 }, donate.UnitsInfo.Select(u => u.Code));

        DonateUnitsItemWidget marine = donate.GetComponentsInChildren<DonateUnitsItemWidget>(true).Single(w => w.ClassId == 10100);
        GuiTests.Click(marine.OrderButton);
        Assert.Equal(1, DonateData.GetUnitsCountForUid(Friend));
        Assert.Equal(4, request.MinLimitLeftWithAllRequests());
        Assert.Equal(3, request.CurrentUserDonateLimitLeft());

        // the builder's send job: one queued donation goes to the chat server
        DonateData.SendActionToSF();
        Assert.False(DonateData.HasDonateActions());
        Assert.Equal(1, DonateData.GetUnitsCountForUid(Friend));
    }

    #endregion

    #region Squad tool and forms

    [Fact]
    public void The_squad_tool_shows_our_squad_marks_members_in_the_squad_room_online_and_chats_there()
    {
        var form = Open<FormSquadControl>(new SquadTool(Builder(Member("me01", SquadMemberRole.commander), Member(Friend, SquadMemberRole.recruit)), SquadBuilding()));
        Assert.True(StepUntil(() => SmartFoxManager.get.isSquadChatAvailable() && form.Widget.Active));
        Assert.Equal("Owls", form.SquadNameText.Text);

        var heard = new List<string>();
        Sfs2X.SmartFox friend = Player(Friend, heard);
        Assert.True(StepUntil(() => Items<SyncData.SquadMember>(form.MembersScrollList).Any(m => m.uid == Friend && m.online)));

        form.ChatMessageLbl.Text = "hello";
        GuiTests.Click(GuiTests.Button(form, "Send"));
        SFSObject data = new SFSObject();
        data.PutInt("id", 1);
        data.PutUtfString("uid", Friend);
        data.PutInt("timestamp", 100);
        friend.Send(new PublicMessageRequest("hi", data, friend.JoinedRooms[0]));
        Assert.True(StepUntil(() => heard.Contains("hello") && Items<SyncData.ChatMessage>(form.ChatScrollList).Count() == 2));
        Assert.Equal(new[] { "hi", "hello" }, Items<SyncData.ChatMessage>(form.ChatScrollList).Select(m => m.message));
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
        var form = Open<FormSquadControl>(new SquadTool(Builder(Member("me01", ours), Member(Friend, theirs)), SquadBuilding()));
        Assert.True(StepUntil(() => form.Widget.Active));
        form.UpdateScrollMembersData(LibModel.get.OurSquadInfo.members);
        form.UpdateScrollSquadMembers();
        Assert.Equal(theirs == SquadMemberRole.apprentice && ours != SquadMemberRole.recruit, form.ApplicantsButtonsGroup.Active);

        // the friend's row of the members list
        Func<PureScrollItem> row = () => form.MembersScrollList.GetUsedElementItems().SingleOrDefault(r => r.ScrollItemData is SyncData.SquadMember m && m.uid == Friend);
        Assert.True(StepUntil(() => row() != null));
        GuiTests.Click(GuiTests.Button(row(), "MemberItemMenu"));

        Assert.True(form.SelectedItemMenu.Active);
        Assert.Equal(titles.Split(' '), form.SelectedItemMenu.Buttons.Where(b => b.Active).Select(b => b.Content.ContentString));
        if (titles.Contains("KickFromSquad"))
        {
            GuiTests.Click(form.SelectedItemMenu.Buttons.Single(b => b.Active && b.Content.ContentString == "KickFromSquad"));
            FormMessageBoxYesNo box = GUIBehaviour.get.FindForm<FormMessageBoxYesNo>();
            Assert.True(box.Widget.Active);
            GuiTests.Click(GuiTests.Button(box, "ButtonYesClicked"));
            LibProcessor.get.ProcessRequests(true);
            Assert.Equal(Friend, Assert.Single(Queued("squad_kick"))["uid"]);
        }
    }

    [Fact]
    public void Without_a_squad_the_tool_offers_squads_to_join_and_a_search_shows_what_the_server_found()
    {
        var form = Open<FormSearchJoinCreateSquad>(new SquadTool(Builder(), SquadBuilding()));
        Assert.True(form.Widget.Active);
        LibProcessor.get.ProcessRequests(true);
        Assert.Single(Queued("squad_find_to_join"));
        LibModel.get.SquadSearchResultsRandom = new[] { new SyncData.SquadInfo { id = 9 } };
        Assert.True(StepUntil(() => Items<SyncData.SquadInfo>(form.FindToJoinScroll).Count() == 1));

        form.SearchLbl.Text = " owl ";
        GuiTests.Click(GuiTests.Button(form, "Search"));
        LibProcessor.get.ProcessRequests(true);
        Assert.Equal("owl", Assert.Single(Queued("squad_search"))["name_search"]);
        Assert.Equal("SearchSquadSearchSheetMessagePanelSearching", form.MessagePanelSearchSquadText.Text);

        LibModel.get.SquadSearchResults = new SyncData.SquadInfo[0];
        Assert.True(StepUntil(() => form.MessagePanelSearchSquadText.Text == "SearchSquadSearchSheetMessagePanelSquadsNotFound"));
        Assert.True(form.MessagePanelSearchSquadText.Active);
        Assert.True(form.SearchResultsScroll.Active);
    }

    [Theory]
    [InlineData(0, "SquadInfoJoinButton", true)]
    [InlineData(1, "SquadJoinRequestButton", true)]
    [InlineData(2, "SquadJoinRequestButton", false)]
    public void Squad_info_shows_how_an_open_a_by_request_or_a_closed_squad_is_joined(int type, string joinText, bool canJoin)
    {
        var squad = new SyncData.SquadInfo { id = 9, name = "Hawks", type = type, members_count = 1, members = new[] { Member(Friend, SquadMemberRole.commander) } };
        var form = Open<FormSquadInfo>(new SquadInfoTool(Builder(), squad, 9, FormSquadInfo.Mode.View, FormSquadInfo.ContentType.Members));

        Assert.True(form.Widget.Active);
        Assert.Equal("Hawks", form.SquadNameText.Text);
        Assert.Equal(joinText, form.JoinButtonTextSprite.Text);
        Assert.Equal(canJoin, form.JoinButton.Enabled);
        Assert.Equal(Friend, ((SyncData.SquadMember)form.MembersScroll.ItemsData.Single()).uid);
    }

    [Fact]
    public void Joining_a_squad_by_request_sends_the_request_and_disables_the_join_button()
    {
        var squad = new SyncData.SquadInfo { id = 9, name = "Hawks", type = 1, members_count = 1 };
        var form = Open<FormSquadInfo>(new SquadInfoTool(Builder(), squad, 9, FormSquadInfo.Mode.View, FormSquadInfo.ContentType.Members));
        GuiTests.Click(GuiTests.Button(form, "Join"));
        FormMessageBoxYesNo box = GUIBehaviour.get.FindForm<FormMessageBoxYesNo>();
        Assert.True(box.Widget.Active);
        GuiTests.Click(GuiTests.Button(box, "ButtonYesClicked"));
        LibProcessor.get.ProcessRequests(true);

        Assert.Equal(9, Assert.Single(Queued("squad_send_request"))["squad_id"]);
        Assert.False(form.JoinButton.Enabled);
    }

    [Fact]
    public void A_friends_menu_invites_them_to_our_squad_once()
    {
        GlobalConstants.SelectedItemMenuConstants.InviteToSquad = "InviteToSquad";
        InviteToSquadHelper.Clear();
        SocialAPI.get.friends.Add(new SocialAPI.Friend { uid = Friend });
        var form = Open<FormFriends>(new FriendsTool(Builder(Member("me01", SquadMemberRole.commander))));
        // the friend's row of the friends list
        Assert.True(StepUntil(() => form.Scroll.GetUsedElementItems().Count == 1));
        PureButton menu = GuiTests.Button(form.Scroll.GetUsedElementItems().Single(), "Friend1MenuClicked");

        for (int i = 0; i < 2; i++)
        {
            GuiTests.Click(menu);
            Assert.Equal(new[] { "Visit", "InviteToSquad" }, form.SelectedItemMenu.Buttons.Where(b => b.Active).Select(b => b.Content.ContentString));
            GuiTests.Click(form.SelectedItemMenu.Buttons[1]);
            LibProcessor.get.ProcessRequests(true);
        }
        Assert.Equal(Friend, Assert.Single(Queued("squad_invite_friend"))["friend_uid"]);
    }

    #endregion

    #region Squad data from the server

    [Fact]
    public void A_response_puts_our_squad_its_members_role_and_the_search_results_on_the_model_and_a_world_without_squad_clears_them()
    {
        App app = BattleScene.Start();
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
        Assert.Equal((int)SquadMemberRole.sergeant, model.OurSquadBasicInfo.role);
        Assert.Equal(9, model.SquadSearchResults.Single().id);
        Assert.Equal(LoadingStateEnum.LOADED, model.SquadsSearchLoadingState);

        app.FillModel(BattleScene.Battle(BattleScene.World(100, 0), null), AppState.Battle);
        Assert.Equal(0, model.squadId);
        Assert.Null(model.OurSquadBasicInfo);
        Assert.Null(model.OurSquadInfo);
        Assert.Null(model.SquadSearchResults);
        Assert.Equal(LoadingStateEnum.EMPTY, model.SquadsSearchLoadingState);
    }

    #endregion
}
