/*
 * Works out which chat room, squad or global, an incoming SmartFox event came from, and binds that
 * room and its message list so callers get the queue that matches the event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sfs2X.Core;
using Sfs2X.Entities.Data;
using UnityEngine;
using static SyncData;
using Sfs2X.Entities;

public class CurrentContextForEvent 
{
    public SFSRoom sourceRoom;
    public List<ChatMessage> current_messages_queue;
    public bool is_error;

    public CurrentContextForEvent(BaseEvent evt, SFSRoom squad_room, SFSRoom global_room, List<ChatMessage> squad_messages, List<ChatMessage> global_messages)
    {
        // -1 means not found yet. Each lookup runs only while the id is still -1, so a direct
        // sourceRoom int wins over the room object's Id, which in turn wins over sourceRoom inside
        // the nested params object.
        int sourceRoomId = -1;

        if (sourceRoomId == -1 && evt.Params.Contains("sourceRoom"))
        {
            sourceRoomId = (int)evt.Params["sourceRoom"];
        }
        if (sourceRoomId == -1 && evt.Params.Contains("room"))
        {
            sourceRoomId = (evt.Params["room"] as SFSRoom).Id;
        }
        if (sourceRoomId == -1 && evt.Params.Contains("params") && (evt.Params["params"] as SFSObject).ContainsKey("sourceRoom"))
        {
            sourceRoomId = (evt.Params["params"] as SFSObject).GetInt("sourceRoom");
        }

        if (sourceRoomId == -1)
        {
            // On either error path sourceRoom and current_messages_queue stay null, so callers
            // must check is_error before using them.
            is_error = true;
            return;
        }

        is_error = false;

        if (squad_room != null && squad_room.Id == sourceRoomId)
        {
            sourceRoom = squad_room;
            current_messages_queue = squad_messages;
        } 
        else if (global_room != null && global_room.Id == sourceRoomId)
        {
            sourceRoom = global_room;
            current_messages_queue = global_messages;
        } 
        else
        {
            fxLog.Warn(this, "Unknown room id for history!: " + sourceRoomId);
            is_error = true;
        }
    }
}
