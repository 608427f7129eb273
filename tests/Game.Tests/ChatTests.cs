using System;
using System.Collections.Generic;
using Sfs2X.Entities.Data;
using Sfs2X.Requests;
using UnityEngine;
using Xunit;

/// <summary>
/// The squad chat: SmartFoxManager connects with the config's realtime settings, logs in, joins the squad room and
/// exchanges public messages with another player through the in-process chat server.
/// </summary>
public class ChatTests : IDisposable
{
    // a zone of this test's own: the chat server lives for the whole process
    readonly string zone = "Zone" + Guid.NewGuid().ToString("N");
    readonly List<Sfs2X.SmartFox> clients = new List<Sfs2X.SmartFox>();
    // as App does once the chat login is done
    readonly Action joinSquad = () => SmartFoxManager.get.ConnectToSquad(7);

    public ChatTests()
    {
        TestCipher.Start();
        Config.get.LoadFromJSON("{\"configs\":{\"realtime\":{\"sf_connection\":{\"ip\":\"localhost\",\"port\":9933,\"http_port\":8080,\"zone\":\"" + zone + "\"}}}}");
        UserInfo.get.uniqueIdentifier = "me0001";
        UserInfo.get.userName = "Me";
        LibModel.get.SFLoginPassword = "pass";
        SmartFoxManager.onLoggedIn += joinSquad;
    }

    public void Dispose()
    {
        SmartFoxManager.onLoggedIn -= joinSquad;
        TestCipher.End();
        clients.ForEach(c => c.Disconnect());
    }

    // Another player on a client of the test's own, logged in under the name and in the squad room.
    Sfs2X.SmartFox Player(string name, List<string> heard) => ChatClients.Join(clients, zone, name, "squad_7", heard);

    bool StepUntil(Func<bool> done, int frames = 30) => ChatClients.StepUntil(clients, done, frames);

    [Fact]
    public void ConnectsLogsInJoinsTheSquadRoomAndChats()
    {
        List<string> friendHeard = new List<string>();
        Sfs2X.SmartFox friend = Player("friend01", friendHeard);
        SmartFoxManager.get.ConnectToSFOrChangeSquadRoom(7);
        Assert.True(StepUntil(() => SmartFoxManager.get.isSquadChatAvailable() && friend.JoinedRooms.Count == 1));

        SmartFoxManager.get.SendChatMessageToSquad("hello");
        SFSObject data = new SFSObject();
        data.PutInt("id", 1);
        data.PutUtfString("uid", "friend01");
        data.PutInt("timestamp", 100);
        friend.Send(new PublicMessageRequest("hi", data, friend.JoinedRooms[0]));
        Assert.True(StepUntil(() => SmartFoxManager.get.SquadMessages().Count == 2 && friendHeard.Count == 2, 10));

        Assert.Equal(new[] { "hello", "hi" }, SmartFoxManager.get.SquadMessages().ConvertAll(m => m.message));
        Assert.Equal("me0001", SmartFoxManager.get.SquadMessages()[0].sender_uid);
        Assert.Equal(new List<string> { "hello", "hi" }, friendHeard);
        Assert.Equal(2, SmartFoxManager.get.SquadRoomUsers().Count);
    }

    [Fact]
    public void ALoginFromAnotherDeviceEndsTheSessionWithoutReconnecting()
    {
        new GameObject("App").AddComponent<App>().enabled = false;
        SmartFoxManager.get.ConnectToSFOrChangeSquadRoom(7);
        Assert.True(StepUntil(() => SmartFoxManager.get.isSquadChatAvailable()));

        Sfs2X.SmartFox otherDevice = Player("me0001", new List<string>());
        Assert.True(StepUntil(() => otherDevice.JoinedRooms.Count == 1));

        // ten seconds on: a reconnect would have logged in again and kicked the other device out
        StepUntil(() => false, 300);
        Assert.False(SmartFoxManager.get.isSquadChatAvailable());
        Assert.True(otherDevice.IsConnected);
    }
}
