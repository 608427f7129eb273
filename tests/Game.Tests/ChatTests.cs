using System;
using System.Collections.Generic;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using Sfs2X.Util;
using UnityEngine;
using Xunit;

/// <summary>
/// The squad chat: SmartFoxManager connects with the config's realtime settings, logs in, joins the squad room and
/// exchanges public messages with another player through the in-process chat server.
/// </summary>
public class ChatTests
{
    [Fact]
    public void ConnectsLogsInJoinsTheSquadRoomAndChats()
    {
        TestHost.NewScene();
        // a zone of this test's own: the chat server lives for the whole process
        string zone = "Zone" + Guid.NewGuid().ToString("N");
        Config.get.LoadFromJSON("{\"configs\":{\"realtime\":{\"sf_connection\":{\"ip\":\"localhost\",\"port\":9933,\"http_port\":8080,\"zone\":\"" + zone + "\"}}}}");
        UserInfo.get.uniqueIdentifier = "me0001";
        UserInfo.get.userName = "Me";
        LibModel.get.SFLoginPassword = "pass";

        // the other player, on a client of the test's own
        Sfs2X.SmartFox friend = new Sfs2X.SmartFox();
        List<string> friendHeard = new List<string>();
        friend.AddEventListener(SFSEvent.CONNECTION, e => friend.Send(new LoginRequest("friend01", "", zone, null)));
        friend.AddEventListener(SFSEvent.LOGIN, e => friend.Send(new JoinRoomRequest("squad_7", null, -1)));
        friend.AddEventListener(SFSEvent.PUBLIC_MESSAGE, e => friendHeard.Add((string)e.Params["message"]));
        friend.Connect(new ConfigData { Host = "localhost", Zone = zone });

        // as App does once the chat login is done
        Action joinSquad = () => SmartFoxManager.get.ConnectToSquad(7);
        SmartFoxManager.onLoggedIn += joinSquad;
        try
        {
            SmartFoxManager.get.ConnectToSFOrChangeSquadRoom(7);
            Assert.True(TestHost.StepUntil(() => { friend.ProcessEvents(); return SmartFoxManager.get.isSquadChatAvailable() && friend.JoinedRooms.Count == 1; }));

            SmartFoxManager.get.SendChatMessageToSquad("hello");
            SFSObject data = new SFSObject();
            data.PutInt("id", 1);
            data.PutUtfString("uid", "friend01");
            data.PutInt("timestamp", 100);
            friend.Send(new PublicMessageRequest("hi", data, friend.JoinedRooms[0]));
            Assert.True(TestHost.StepUntil(() => { friend.ProcessEvents(); return SmartFoxManager.get.SquadMessages().Count == 2 && friendHeard.Count == 2; }, 10));

            Assert.Equal(new[] { "hello", "hi" }, SmartFoxManager.get.SquadMessages().ConvertAll(m => m.message));
            Assert.Equal("me0001", SmartFoxManager.get.SquadMessages()[0].sender_uid);
            Assert.Equal(new List<string> { "hello", "hi" }, friendHeard);
            Assert.Equal(2, SmartFoxManager.get.SquadRoomUsers().Count);
        }
        finally
        {
            SmartFoxManager.onLoggedIn -= joinSquad;
            friend.Disconnect();
        }
    }
}
