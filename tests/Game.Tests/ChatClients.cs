using System;
using System.Collections.Generic;
using Sfs2X.Core;
using Sfs2X.Requests;
using Sfs2X.Util;

/// <summary>
/// Other players of a chat test, each on a client of the test's own in the test's zone of the in-process chat server.
/// </summary>
public static class ChatClients
{
    /// <summary>A player logged in under the name and in the room; the public messages it hears go to heard.</summary>
    public static Sfs2X.SmartFox Join(List<Sfs2X.SmartFox> clients, string zone, string name, string room, List<string> heard)
    {
        Sfs2X.SmartFox client = new Sfs2X.SmartFox();
        client.AddEventListener(SFSEvent.CONNECTION, e => client.Send(new LoginRequest(name, "", zone, null)));
        client.AddEventListener(SFSEvent.LOGIN, e => client.Send(new JoinRoomRequest(room, null, -1)));
        client.AddEventListener(SFSEvent.PUBLIC_MESSAGE, e => heard.Add((string)e.Params["message"]));
        client.Connect(new ConfigData { Host = "localhost", Zone = zone });
        clients.Add(client);
        return client;
    }

    /// <summary>TestHost.StepUntil with the clients taking their events every frame.</summary>
    public static bool StepUntil(List<Sfs2X.SmartFox> clients, Func<bool> done, int frames = 30)
    {
        return TestHost.StepUntil(() => { clients.ForEach(c => c.ProcessEvents()); return done(); }, frames);
    }
}
