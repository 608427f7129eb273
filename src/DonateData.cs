/*
 * Tracks unit donations to squad members in two static lists. EnqueueAction adds a request with a
 * new action id. SendActionToSF moves at most one request per call to the sent list after handing
 * it to SmartFoxManager. ConfirmDonate removes a sent entry matched by recipient and action id.
 * The count and space queries add up entries from both lists, so a donation counts from the moment
 * it is queued until it is confirmed or the queues are reset.
 */
using System.Collections.Generic;

public class DonateData
{
    /// <summary>
    /// Requests not yet sent, oldest first. Sent entries move to the second list until they are
    /// confirmed.
    /// </summary>
    private static List<DonateData> RequestedDonateActions = new List<DonateData>();
    private static List<DonateData> SentDonateActions = new List<DonateData>();

    public string RecipientUid;
    public int UnitCode;
    public int ActionId;

    public static void EnqueueAction(string recipientUid, int unitCode)
    {
        RequestedDonateActions.Add(new DonateData()
        {
            ActionId = ActionBase.GetActionId(),
            RecipientUid = recipientUid,
            UnitCode = unitCode
        });
    }

    public static void SendActionToSF()
    {
        if (RequestedDonateActions.Count == 0)
            return;

        // When squad chat is unavailable, the request stays at the head of the queue for a later
        // call.
        if (MonoSingleton<SmartFoxManager>.isInstantinated && MonoSingleton<SmartFoxManager>.get.isSquadChatAvailable())
        {
            // First in, first out. Remove finds this same object, because DonateData does not
            // override Equals.
            DonateData donateData = RequestedDonateActions[0];
            RequestedDonateActions.Remove(donateData);

            Dictionary<string, object> unitCfg = LibProcessor.GetConfigUnitByCode(donateData.UnitCode);
            // The housing space comes from the unit config and is 0 when the key is absent.
            MonoSingleton<SmartFoxManager>.get.SendUnitDonated(donateData.RecipientUid, donateData.ActionId, donateData.UnitCode.ToString(), (int)DictionaryUtils.GetValueOrDefault(unitCfg, "HousingSpace", 0), donateData.ActionId);
            SentDonateActions.Add(donateData);
        }
    }

    public static void ConfirmDonate(string recipientUid, int actionId)
    {
        // Confirmations with no match are ignored, and only the first matching entry is removed.
        var dData = SentDonateActions.Find(m => m.RecipientUid == recipientUid && m.ActionId == actionId);
        if (dData != null)
            SentDonateActions.Remove(dData);
    }

    public static int GetRequestedUnitsCountForUidAndId(string recipientUid)
    {
        // Counts only queued requests for this recipient. Sent entries are left out.
        return FilterListByUidAndMessageId(RequestedDonateActions, recipientUid).Count;
    }

    /// <summary>
    /// Requested donate units.
    /// </summary>
    public static int GetUnitsCountForUid(string recipientUid)
    {
        return GetRequestedUnitsCountForUidAndId(recipientUid) + FilterListByUidAndMessageId(SentDonateActions, recipientUid).Count;
    }

    /// <param name="code">Unit code.</param>
    /// <returns>count of queued and sent donated units with the given code.</returns>
    public static int GetUnitsCountForCode(int code)
    {
        // Counts across all recipients.
        var rCnt = RequestedDonateActions.FindAll((u => { return u.UnitCode == code; } )).Count;
        var sDCnt = SentDonateActions.FindAll((u => { return u.UnitCode == code; } )).Count;

        return (rCnt + sDCnt);
    }

    // Space units limit in Squad Widow for particular friend
    public static int GetUnitsLimitForUid(string recipientUid)
    {
        // FindAll returns a new list, so AddRange does not change RequestedDonateActions.
        List<DonateData> totalList = FilterListByUidAndMessageId(RequestedDonateActions, recipientUid);
        totalList.AddRange(FilterListByUidAndMessageId(SentDonateActions, recipientUid));

        int totalSizeOfUnits = 0;

        // Adds the housing space of every pending and sent unit. For example, units of space 5, 5
        // and 10 give 20.
        for (int k = 0; k < totalList.Count; ++k)
        {
            Dictionary<string, object> unitCfg = LibProcessor.GetConfigUnitByCode(totalList[k].UnitCode);
            totalSizeOfUnits += (int)DictionaryUtils.GetValueOrDefault(unitCfg, "HousingSpace", 0);
        }

        return totalSizeOfUnits;
    }

    private static List<DonateData> FilterListByUidAndMessageId(List<DonateData> list, string recipientUid)
    {
        return list.FindAll(m => m.RecipientUid == recipientUid);
    }

    public static bool HasDonateActions()
    {
        return RequestedDonateActions.Count > 0;
    }

    public static void ResetSentQueue()
    {
        SentDonateActions.Clear();
    }

    public static void ResetDonateQueue()
    {
        RequestedDonateActions.Clear();
        ResetSentQueue();
    }
}
