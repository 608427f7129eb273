/*
 * Declares the delegate signatures and small value structs that other code passes around; nothing
 * here runs on its own. The delegates fix callback shapes, from plain notifications to ones
 * carrying map objects, widgets, chat messages or server results. The structs bundle a map object
 * or coordinate with numbers.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public delegate bool BoolCallbackShop(ShopItemDetails item);
public delegate void Callback();
public delegate void CallbackAB(AsteroidBubble item);
public delegate void CallbackAvailableTechnology(AvailableTechnologyWidget data);
public delegate void CallbackB(bool value);
/// <summary>
/// Takes the same arguments as CallbackStrDict but returns a bool to the caller.
/// </summary>
public delegate bool CallbackBoolStrDict(string className, Dictionary<string, object> params_);
public delegate void CallbackCM(SyncData.ChatMessage message);
public delegate void CallbackChanges(Changes changes);
public delegate void CallbackChatMsg(SyncData.ChatMessage msg);
public delegate void CallbackDCS(DynamicClippingSetup setup);
public delegate void CallbackDUW(DeployUnitWidget item);
/// <summary>
/// Receives the widget's state both before and after the click, so a handler can tell which
/// transition happened.
/// </summary>
public delegate void CallbackDUWStated(DeployUnitWidget item, DeployWidgetState stateBeforeClick, DeployWidgetState stateAfterClick);
public delegate void CallbackEditObjectData(EditObjectData obj);
public delegate void CallbackFXFLabelWidget(PureGUI.PureFXFLabelWidget value);
public delegate void CallbackForm(PureGUI.PureForm form);
public delegate void CallbackHeroControlWidget(HeroControlWidget widget);
public delegate void CallbackHT(Hashtable result);
public delegate void CallbackI(int value);
public delegate void CallbackInboxMessage(SyncData.InboxMessage message);
public delegate void CallbackL(long value);
public delegate void CallbackMapObject(MapObject obj);
public delegate void CallbackMapObjectBool(MapObject obj, bool in_bool);
public delegate void CallbackMapObjectInt2(MapObject obj, Int2 pos);
public delegate void CallbackMapObjectLong(MapObject obj, long value);
public delegate void CallbackMapObjectSetup(MapObject obj, Info setup);
/// <summary>
/// Gets the method name, its parameters and the whole command dictionary as three separate
/// arguments.
/// </summary>
public delegate void CallbackModifiers(string method, Dictionary<string, object> params_, Dictionary<string, object> cmd);
public delegate void CallbackObject(object obj);
public delegate void CallbackObjectInt(object obj, int val);
public delegate void CallbackObjectIntLong(object obj, int val, long lVal);
public delegate void CallbackPath(List<Int2> path, Int2 mapPosition);
public delegate void CallbackPW(PureGUI.PureWidget item);
public delegate HeroControlData CallbackRequestHeroActualData(int classId);
public delegate void CallbackResourceDownload(ResourceDownloadHandle handle);
public delegate bool CallbackRetBool(string val);
public delegate void CallbackS(string value);
/// <summary>
/// The first string is named error and comes ahead of the result table.
/// </summary>
public delegate void CallbackS_HT(string error, Hashtable result);
public delegate void CallbackSB(string sVal, bool bVal);
public delegate void CallbackSquad(SyncData.SquadInfo squad);
public delegate void CallbackSS(string val1, string val2);
public delegate void CallbackSSS(string val1, string val2, string val3);
public delegate void CallbackStatueData(StatueItemData data);
public delegate void CallbackStrDict(string className, Dictionary<string, object> params_);
/// <summary>
/// Returns an IEnumerator rather than void, so a handler can be stepped through over several
/// frames, as Unity coroutines are, together with the queue status it was given.
/// </summary>
public delegate System.Collections.IEnumerator CallbackSync(SyncData data, QueueStatus status);
public delegate void CallbackTS(PureGUI.PureSprite value);
public delegate void CallbackUnitDetail(UnitDetails obj);
public delegate void CallbackUnitDetailChatMessage(DonateUnitsItemWidget widget, UnitDetails obj, SyncData.ChatMessage message);
public delegate void CostUpdateDelegate(ShopItemDetails item);
public delegate string CustomStringControl(string val, PureGUI.PureFXFLabelWidget textTarget);
/// <summary>
/// Being a struct, each copy carries its own fields, and a default instance has At equal to zero.
/// </summary>
public struct AtCoordPair
{
    public long At;
    public Int2 Coord;
}
/// <summary>
/// A default instance has a null Object and a zero Weight.
/// </summary>
public struct CoordWeightMapObj
{
    public Int2 Coord;
    public MapObject Object;
    public int Weight;
}
public struct ObjectActionTimePair
{
    public MapObject Obj;
    public long At;
    public int Id;
    public bool DoNotCallInBattle;
}
