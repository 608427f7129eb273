/*
 * Holds the client's game model as a singleton: several three-level dictionaries (world, opponent,
 * our_world, visit_world) whose int leaves are addressed by three string keys, plus squad, attack,
 * replay, session and inbox state. Get, Set and RemoveKey act on the active world, or in DryMode
 * on a separate dry world layered over it. The first write to each key records its earlier value
 * in a log. Commit diffs that log against current values, queues the result and clears the log;
 * NotifyAboutAllChanges later hands queued diffs to ModelChangedCallback. GetChangesForServer
 * serializes the same diff, and Rollback writes the logged values back.
 */
using System;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;
using System.Linq;

using UnityEngine;
using Random = UnityEngine.Random;

using ShopItemName      = System.String;

public class LibModel : ClassSingleton <LibModel>
{
	
	#region Properties and Fields
    
    /// <summary>
    /// When this key is in the enabled-categories or enabled-items map, CategoryEnabled and
    /// ItemEnabled return false for every code, whatever else the map lists.
    /// </summary>
    private const string ALL_DISABLED_KEY = "None";
	
	public bool FullLog = true;
    
    public const      int INFINITE_CUT_SCENE = 9999;
	
	// Model container data
	private Dictionary <string, object> _world          = new Dictionary <string, object>();
	private Dictionary <string, object> _opponent       = new Dictionary <string, object>();
	/// <summary>
	/// Left null until assigned, unlike the other containers; OurWorldLoaded tests for that, and
	/// TutorialCompleted falls back to world while it is null.
	/// </summary>
	private Dictionary <string, object> _our_world;
	private Dictionary <string, int> _battle_trophies   = new Dictionary <string, int>();
	private Dictionary <string, object> _visit_world    = new Dictionary <string, object>();
	/// <summary>
	/// Holds only values written while DryMode is on; DryGet reads it first and falls back to
	/// world, and DryCommit with clear empties it.
	/// </summary>
	private Dictionary <string, object> _dryWorld       = new Dictionary <string, object>();
	
	/// <summary>
	/// Keyed by "p1,p2,p3"; each entry keeps the value a key had before its first change since the
	/// last Commit or Rollback, which is what the diff methods compare against.
	/// </summary>
	private TLog _log    = new TLog();
	/// <summary>
	/// Same role as _log for dry-mode writes, compared through DryGet and cleared only by
	/// DryCommit(true).
	/// </summary>
	private TLog _dryLog = new TLog();
	
    public  SyncData.SquadInfo[] SquadSearchResults
    {
        get { return _squadSearchResults; }
        set
        {
            // Assigning null leaves the loading state as it was; ResetSquadsSearchResults sets
            // EMPTY explicitly after clearing.
            _squadSearchResults = value;

            if (_squadSearchResults != null)
            {
                fxLog.Debug (this, "SquadSearchResults has been loaded");
                SquadsSearchLoadingState = LoadingStateEnum.LOADED;
            }
        }
    }

    private SyncData.SquadInfo[] _squadSearchResults;
    public LoadingStateEnum SquadsSearchLoadingState;

    public SyncData.SquadInfo[] SquadSearchResultsRandom
    {
        get { return _squadSearchResultsRandom; }
        set
        {
            // As with SquadSearchResults, only a non-null value changes the loading state;
            // ResetSquadsFindToJoinResults sets EMPTY itself.
            _squadSearchResultsRandom = value;

            if (_squadSearchResultsRandom != null)
            {
                fxLog.Debug (this, "SquadSearchResultsRandom has been loaded");
                SquadsSearchRandomLoadingState = LoadingStateEnum.LOADED;
            }
        }
    }

    private SyncData.SquadInfo[] _squadSearchResultsRandom;
    public LoadingStateEnum SquadsSearchRandomLoadingState;

    public SyncData.SquadBasicInfo OurSquadBasicInfo
    {
        get { return m_ourSquadBasicInfo; }
        
        set
        {
            m_ourSquadBasicInfo = value;
            // Runs on every assignment, null included, so clearing the info also refreshes the
            // badge effect on the current map view.
            CC_SquadBadgeEffect.ResetCcSquadBadgeEffect(App.Instance.GetCurrentMapView());
        }
    }
    
    private SyncData.SquadBasicInfo m_ourSquadBasicInfo;

    //------------------------------------------

    public Dictionary <string, SyncData.SquadInfo> Squads;

    //------------------------------------------

    public SyncData.SquadInfo OurSquadInfo
    {
        get { return _ourSquadInfo; }

        set
        {
            _ourSquadInfo = value;

            if (_ourSquadInfo != null)
            {
                fxLog.Debug (this, "Our squad info has been loaded");
                OurSquadInfoLoadingState = LoadingStateEnum.LOADED;

                if (OurSquadBasicInfo != null)
                {
                    // Copies the badge and derives the user's role into OurSquadBasicInfo, but
                    // only when basic info has already been set; otherwise the detailed info is
                    // stored without touching it.
                    OurSquadBasicInfo.badge = _ourSquadInfo.badge;                

                    if (_ourSquadInfo == null || _ourSquadInfo.members == null || _ourSquadInfo.members.Length == 0)
                    {
                        // An empty or missing member list gives the general role.
                        OurSquadBasicInfo.role = (int) SquadRole.genereal;                        
                    }
                    else
                    {
                        // Sorts the assigned array in place, so anyone holding the same array sees
                        // the sorted order afterwards.
                        SquadTool.SortSquadMembers(_ourSquadInfo.members);

                        // Find yourself
                        SyncData.SquadMember meMember = Array.Find (_ourSquadInfo.members, m => m.uid == UserInfo.Instance.uniqueIdentifier);
                    
                        // Not finding the current user's uid among the members also gives the
                        // general role; otherwise the member's type is used as the role value.
                        if (meMember == null)
                        {
                            OurSquadBasicInfo.role = (int) SquadRole.genereal;                            
                        }
                        else
                        {
                            OurSquadBasicInfo.role = meMember.type;                            
                        }
                    }
                }
            }

            CC_SquadBadgeEffect.ResetCcSquadBadgeEffect(App.Instance.GetCurrentMapView());
        }
    }

    /// <summary>
    /// A squadId of 0 reads as not in a squad.
    /// </summary>
    public bool IsInSquad { get { return squadId != default(int); }}
    
    private SyncData.SquadInfo _ourSquadInfo;
    public LoadingStateEnum OurSquadInfoLoadingState;
    public int squadId;

    //------------------------------------------

    public bool SkippingTutorial;

    public int  ReplayId;
    public int  HasReplay;
    public int  ReplayLength;
    public int  ReplayAIVersion;
    public int  RevengeId;
    public int  RevengeDay;

    public bool TestBattle;
    public bool DemoBattle;
    
    public Dictionary <string, SyncData.DeployAction[]> DeployedUnits;
    public bool StreamingDefence;

    public Dictionary <string, Waypoint> CameraWaypoints;    

    //------------------------------------------

    public SyncData.Attack[] Attacks
    {
        get { return _attacks; }

        set
        {
            _attacks = value;

            // As with the other loaded-data setters, null leaves AttacksLoadingState unchanged, so
            // ResetAttacks sets EMPTY itself.
            if( _attacks != null)
            {
                fxLog.Debug(this, "Attacks has been loaded");
                AttacksLoadingState = LoadingStateEnum.LOADED;
            }
        }
    }

    public SyncData.Attack[] AttacksByUs
    {
        get { return _attacksByUs; }

        set
        {
            _attacksByUs = value;

            if( _attacksByUs != null)
            {
                fxLog.Debug(this, "Attacks by Us have been loaded");
                AttacksByUsLoadingState = LoadingStateEnum.LOADED;
                // Sets attacks_by_us on every element of the assigned array, writing into the
                // entries themselves.
                for (var i = 0; i < _attacksByUs.Length; i++)
                {
                    _attacksByUs[i].attacks_by_us = true;
                }
            }
        }
    }

    private SyncData.Attack[] _attacks;
    private SyncData.Attack[] _attacksByUs;
    public FixedSizedQueue<string> LastOppenentsIDs;

    public LoadingStateEnum AttacksLoadingState;
    public LoadingStateEnum AttacksByUsLoadingState;
    public long DownloadTime;

    public void ReadNumberOfSavedOppenentsID()
    {
        // Reads numberOfOppenentsID from the "other"/"scan" config map, defaulting to 3, and uses
        // it as the queue limit; LastOppenentsIDs stays null until this runs.
        var number_of_saved_ids = Convert.ToInt32(MonoSingleton <Config>.Instance.Value <Dictionary <string, object>>("other", "scan").GetValueOrDefault("numberOfOppenentsID", 3));
        LastOppenentsIDs = new FixedSizedQueue <string>() { Limit = number_of_saved_ids };
    }

    //------------------------------------------
	// P31 Model Access
	//------------------------------------------

	public Dictionary <string, object> world
	{
		get { return _world; }
		set { _world = value; }
	}	
	
	public Dictionary <string, object> opponent
	{
		get { return _opponent; }
		set { _opponent = value; }
	}

    public Dictionary <string, object> our_world
    {
        get { return _our_world; }
        set { _our_world = value; }
    }
	
	public Dictionary <string, int> battle_trophies
	{
		get { return _battle_trophies; }
		set { _battle_trophies = value; }
	}

	public void SetBattleTrophies(Dictionary <string, object> data)
	{
		// Without a "battle_trophies" entry the existing map is kept.
		if( data == null || !data.ContainsKey("battle_trophies") ) return;

		var battle_trophies_tmp = new Dictionary<string, int>();

		var unhandled_battle_trophies   = data["battle_trophies"] as Dictionary <string, object>;
		
		foreach (var battle_tropthy_kv in unhandled_battle_trophies)
			battle_trophies_tmp.Add (battle_tropthy_kv.Key, (int) battle_tropthy_kv.Value);
		
		// The whole map is swapped in one assignment, so keys absent from the new data disappear.
		battle_trophies = battle_trophies_tmp;
	
	}

    public Dictionary <string, object> visit_world
	{
		get { return _visit_world; }
		set { _visit_world = value; }
	}

    public Dictionary <string, object> GetOpponentClone ()
    {
        // Deserializes the stored response text again, so the result is a fresh dictionary that
        // can be changed without affecting opponent; ResponseTextWithOpponent must be set
        // beforehand.
        return JsonReader.Deserialize <SyncData> (ClassSingleton <LibModel>.Instance.ResponseTextWithOpponent).opponent;
    }

	//------------------------------------------
	// Used for debug purposes.
	//------------------------------------------

	private bool _logGets;
	
	public bool LogGets
	{
		get
		{
			return _logGets;
		}
		
		set
		{
			// Every assignment, even of the same value, empties the collected keys.
			_logGets = value;
			UniqueGets.Clear();
		}
	}
	
	//------------------------------------------
    // Session management routine
    //------------------------------------------

    public string OpponentUid;
	public bool OpponentIsBot;
    public int OpponentWorldId;
    public int OpponentWorldIdFromLastResponseWithOpponent;
    public double OpponentWorldCreatedAt;

    /// <summary>
    /// Session id assigned by ResetSessionIdToNewSession.
    /// </summary>
    public static readonly string NEW_SESSION_ID = "new_session";
    public static readonly string BATTLE_SESSION_ID = "battle";
    public string ResponseTextWithOpponent;
	
	//------------------------------------------
	
	public CallbackChanges ModelChangedCallback;
	
	//------------------------------------------
	// Dry run mode state that allows model commands
	// not really change values but write changes to the
	// separate temporary log-model
	//------------------------------------------

	public bool DryMode;
	
	//------------------------------------------

	public string SessionId;						// Session to be used with cs-server serverside pack
	public string SessionToken;

    public string SFLoginPassword;

	public string LastPaymentTransactionId;

    public string ReplayIdent;
    public string ReplayAttackerUid;
    public string ReplayDefenderUid;
    public int    ReplayMinerals;
    public int    ReplayUranium;
    public int    ReplayGoldOre;
    public int ReplayEarnedMinerals;
    public int ReplayEarnedUranium;
    public int ReplayEarnedGoldOre;
    public CrystalType ReplayEarnedCrystal;

    public int    ReplayEarnedStars;
    public Dictionary <string, int> ReplayLostUnits;
    public int    ReplayDay;
    public int    ReplayFixedCollect;
    public string ReplayAttackerName;
    public int    ReplayDamagePercent;
    public int    ReplayAttackerEarnedFame;
    public int    ReplayDefenderEarnedFame;
    public int ReplayAttackerFameBeforeBattle;
    public int ReplayDefenderFameBeforeBattle;
    public int ReplayAttackerLevel;
    public int ReplayDefenderLevel;
    public int ReplayAttackerCCLevel;

    public Dictionary<string,object> ReplayAttackerStats;
    //--------------------------------
    public string ReplayDefenderName;
    public string ReplayAttackerSquadName;
    public string ReplayDefenderSquadName;

    public SyncData.Badge ReplayAttackerSquadBadge;
    public SyncData.Badge ReplayDefenderSquadBadge;

	#endregion

	#region Constructors

	public LibModel()
	{
	}
	
	#endregion

	#region Methods

    //***************** QUICK SESSION RESET************************//

    public void ResetSessionIdToNewSession()
    {
        // Clears invites, both attack lists, our squad info and the random squad search, then
        // switches to the new-session id with the device identifier as token, and sends the login
        // statistic last.
        InviteToSquadHelper.Clear();
        ResetAttacks();
        ResetOurSquadInfo();
        ResetSquadsFindToJoinResults();
        SessionId = NEW_SESSION_ID;
        SessionToken = SystemInfo.deviceUniqueIdentifier;
        StatUtils.Instance.sendLogin();
    }

    //--------------------

    public void ResetSquadsInfo()
    {
        Squads = null;
    }

    public void ResetOurSquadInfo()
    {
        // Both setters below refresh the badge effect, so clearing runs that refresh twice.
        OurSquadBasicInfo = null;
        ResetOurSquadDetailedInfo();
    }

    public void ResetOurSquadDetailedInfo()
    {
        // The state is set to EMPTY before nulling because the setter changes state only for
        // non-null values.
        OurSquadInfoLoadingState = LoadingStateEnum.EMPTY;
        OurSquadInfo = null;
    }

    //--------------------

    public void ResetAttacks()
    {
        // Same order as ResetOurSquadDetailedInfo: state first, then null, which the setter
        // ignores for state purposes.
        AttacksLoadingState = LoadingStateEnum.EMPTY;
        Attacks = null;
        ResetByUsAttacks();
    }

    public void ResetSquadsSearchResults()
    {
        SquadSearchResults = null;
        SquadsSearchLoadingState = LoadingStateEnum.EMPTY;
    }

    public void ResetSquadsFindToJoinResults()
    {
        SquadSearchResultsRandom = null;
        SquadsSearchRandomLoadingState = LoadingStateEnum.EMPTY;
    }

    //--------------------

    public void ResetByUsAttacks()
    {
        AttacksByUsLoadingState = LoadingStateEnum.EMPTY;
        AttacksByUs = null;
    }
    
    //***************** QUICK SESSION RESET END ********************//

    public void ExecuteOnWorld (Dictionary <string, object> useWorld, Action method)
    {
        // Swaps world for the duration of the callback and restores it afterwards, so Get and Set
        // inside the callback act on useWorld; in DryMode, Get still checks the dry world first.
        var tmpWorld = world;
        world = useWorld;
        
        if (method != null) method();

        world = tmpWorld;
    }

	public int Get (string p1, string p2, string p3)
	{
		// In DryMode reads go through the dry overlay; otherwise the active world is read, and
		// missing keys or non-int leaves come back as 0, so 0 and absent look the same.
		if (DryMode)
		    return DryGet (p1, p2, p3);

        var found = false;
	    
        return GetFromWorld(p1, p2, p3, world, ref found);
	}

    public bool OurWorldLoaded()
    {
        return our_world != null;
    }


    /// <summary>
    /// Reads our_world directly, ignoring DryMode and any world swap by ExecuteOnWorld; the two
    /// methods below do the same for opponent and visit_world.
    /// </summary>
    public int GetFromOurWorldNoDry(string p1, string p2, string p3)
    {
        var found = false;

        return GetFromWorld(p1, p2, p3, our_world, ref found);
    }

    public int GetFromOpponentWorldNoDry(string p1, string p2, string p3)
    {
        var found = false;

        return GetFromWorld(p1, p2, p3, opponent, ref found);
    }

    public int GetFromVisitWorldNoDry(string p1, string p2, string p3)
    {
        var found = false;

        return GetFromWorld(p1, p2, p3, visit_world, ref found);
    }

    private int DryGet (string p1, string p2, string p3)
    {
        var found = false;

        // A dry entry wins even when it holds 0, because DrySet stores zeros instead of deleting,
        // so a dry zero masks a non-zero world value.
        var result = GetFromWorld(p1, p2, p3, _dryWorld, ref found);

        if (!found)
        {
            // Example: dry world lacks user/gold/value and world has 5, so the second lookup
            // returns 5.
            result = GetFromWorld(p1, p2, p3, world, ref found);
        }

        return result;
    }

    private int GetFromWorld(string p1, string p2, string p3, Dictionary<string, object> fromWorld, ref bool found)
    {
        // A null world logs an error and returns 0 without touching found.
        if (fromWorld == null)
        {
            fxLog.Error(this, string.Format("World in null! While trying to get {0}/{1}/{2}", p1, p2, p3));
            return 0;
        }

        // With LogGets on, each distinct "p1/p2/p3" key read is added once to UniqueGets.
        if (LogGets)
        {
            var key = string.Join("/", new [] { p1, p2, p3 });
            
            if (!UniqueGets.Contains (key))
                UniqueGets.Add (key);
        }

        found = false;
        
        var map1 = fromWorld.GetValueOrDefault <string, object>(p1) as Dictionary <string, object>;

        if (map1 == null) return 0;

        var map2 = map1.GetValueOrDefault <string, object>(p2) as Dictionary <string, object>;

        if (map2 == null) return 0;

        var key1 = map2.GetValueOrDefault <string, object>(p3);

        // found becomes true for any non-null leaf, yet a leaf that is not a boxed int still
        // yields 0.
        if (key1 != null)
        {
            var res = key1 as int?;
            found = true;
            return res.HasValue ? res.Value : 0;
        }

        return 0;
    }

	public void RemoveKey (string p1, string p2, string p3, bool make_changes)
	{
		// A dry remove only deletes from the dry world, so DryGet afterwards falls through to the
		// world value of the same key.
		if (DryMode)
		    DryRemoveKey (p1, p2, p3, make_changes);
		else
		    RemoveKeyFromWorld (p1, p2, p3, world, false, make_changes);
	}

    private void DryRemoveKey (string p1, string p2, string p3, bool make_changes)
    {
        RemoveKeyFromWorld (p1, p2, p3, _dryWorld, true, make_changes);
    }

    private void RemoveKeyFromWorld (string p1, string p2, string p3, Dictionary<string, object> world, bool dry, bool make_changes)
    {
        // Depth is chosen by which leading keys are non-empty: all three remove one leaf, p1 and
        // p2 remove a map, p1 alone removes the whole subtree; with p2 empty, the p1 branch runs
        // even when p3 is set, and an empty p1 does nothing.
        if (!string.IsNullOrEmpty (p1) && !string.IsNullOrEmpty (p2) && !string.IsNullOrEmpty (p3)) 
        {
            var map1 = world.GetValueOrDefault <string, object>(p1) as Dictionary <string, object>;

            if (map1 == null) return;
        
            var map2 = map1.GetValueOrDefault <string, object>(p2) as Dictionary <string, object>;

            if (map2 == null) return;
    
            var key3 = map2.GetValueOrDefault <string, object>(p3);

            if (key3 != null)
            {
                // Logs the value being removed before it goes so the diff later reports this key
                // as changed to 0; the leaf must be a boxed int here.
                if (make_changes) 
                    SaveInitialValue (p1, p2, p3, (int) key3, dry);

                // The && chain prunes upward: the p2 map is removed only once it is empty, and p1
                // only once that leaves its map empty.
                if (map2.Remove (p3) && map2.Count == 0 && map1.Remove (p2) && map1.Count == 0)
                    world.Remove (p1);
            }
        }
        else if (!string.IsNullOrEmpty (p1) && !string.IsNullOrEmpty (p2))
        {
            var map1 = world.GetValueOrDefault <string, object>(p1) as Dictionary <string, object>;

            if (map1 == null) return;
            
            var map2 = map1.GetValueOrDefault <string, object>(p2) as Dictionary <string, object>;

            if (map2 != null)
            {
                foreach (var kv in map2)
                {
                    // Values are parsed from their text here, so any numeric type stored at this
                    // depth is accepted for logging.
                    if (make_changes) SaveInitialValue(p1, p2, kv.Key, int.Parse(kv.Value.ToString()), dry);
                }
            }

            if (map1.Remove (p2) && map1.Count == 0)
                world.Remove (p1);
        }
        else if (!string.IsNullOrEmpty (p1))
        {
            var map1 = world.GetValueOrDefault <string, object>(p1) as Dictionary <string, object>;

            if (map1 == null) return;
            
            foreach (var kv in map1)
            {
                var map2 = kv.Value as Dictionary <string, object>;

                if (map2 != null)
                {
                    foreach (var kv2 in map2)
                    {
                        if (make_changes) SaveInitialValue (p1, kv.Key, kv2.Key, int.Parse(kv2.Value.ToString()), dry);
                    }
                }
            }
            
            // Every leaf under p1 is logged before the subtree goes, so each one appears in the
            // diff as 0.
            world.Remove (p1);
        }
    }

    public void Set (string p1, string p2, string p3, int v)
	{
		// Writes go to the dry world in DryMode, leaving world untouched until the dry state is
		// discarded.
		if (DryMode)
		    DrySet (p1, p2, p3, v);
		else
		    SetToWorld (p1, p2, p3, v, world);
	}
	
	private void DrySet (string p1, string p2, string p3, int v)
	{
	    SetToWorld (p1, p2, p3, v, _dryWorld, true);
	}

    private void SetToWorld (string p1, string p2, string p3, int v, Dictionary <string, object> toWorld, bool dry = false)
	{
		// All three keys are required; a missing one logs an error and nothing is written or
		// logged.
		if (string.IsNullOrEmpty (p1) || string.IsNullOrEmpty (p2) || string.IsNullOrEmpty (p3)) 
		{
            fxLog.Error (this, string.Format("Undefined key! {0}/{1}/{2}", p1, p2, p3));
			return;
		}
        
        // Logged before any change so the recorded original is the value still in place.
        SaveInitialValue (p1, p2, p3, v, dry);
        
        object key;
        Dictionary <string, object> map1;
        Dictionary <string, object> map2;

        if (!toWorld.TryGetValue (p1, out key)) 
        {
            // Writing 0 to a path that does not exist in a real world changes nothing, so no empty
            // maps are created.
            if (v == 0 && !dry) return;
           
            toWorld [p1] = new Dictionary <string, object> ();
            map1 = toWorld [p1] as Dictionary <string, object>;
        }
        else map1 = key as Dictionary <string, object>;
            
        if (!map1.TryGetValue (p2, out key)) 
        {
            if (v == 0 && !dry) return;
            
            map1[p2] = new Dictionary <string, object> ();
            map2 = map1[p2] as Dictionary <string, object>;
        }
        else map2 = key as Dictionary <string, object>;

        // In a real world 0 means delete and prunes emptied parents; example: user/gold={value:5}
        // set to 0 removes value, then gold, then user if that was its only key.
        if (v == 0 && !dry)
        {
            if (map2.Remove (p3) && map2.Count == 0 && map1.Remove (p2) && map1.Count == 0)
                toWorld.Remove (p1);
        }
        else
        {
            // In the dry world 0 is stored as a real entry so it can mask the world value during
            // DryGet.
            map2 [p3] = v;
        }
	}

    private void SaveInitialValue (string p1, string p2, string p3, int v, bool dry)
    {
        // Joined with commas and split on commas by the diff methods, so keys must not contain
        // commas to round-trip.
        var key = string.Join(",", new[] { p1, p2, p3 });
            
        if (!dry)
        {
            // Only the first change per key is kept; setting 5 to 7 and then to 9 leaves an
            // original of 5, so the diff reports one change from 5 to 9.
            if (!_log.ContainsKey(key))
                _log.Add (key, new LogValue (p1, p2, p3, Get (p1, p2, p3), v));
        }
        else
        {
            if (!_dryLog.ContainsKey(key))
                _dryLog.Add (key, new LogValue (p1, p2, p3, DryGet (p1, p2, p3), v));        
        }
    }

    public string GetChangesForServer()
	{
		// Uses the dry log in DryMode; Get reads through the dry overlay then too, so both sides
		// of the comparison come from the same view.
		return GetChangesForServerForLog (DryMode ? _dryLog : _log);
	}

    private string GetChangesForServerForLog(TLog log)
    {
        var changesClientList   = new List <LogValue> ();

        foreach (var kv in log)
        {
            var keyValues = kv.Key.Split(new[] { ',' });
            var values = kv.Value;

            // Keys that were changed and then restored to their original value drop out here.
            if (Get(keyValues[0], keyValues[1], keyValues[2]) != values.v0)
                changesClientList.Add (values);
        }

        if (changesClientList.Count == 0)
            return string.Empty;

        var changesClientTmpList = new List <string> ();

        foreach (var value in changesClientList)
        {
            // Emits the current value, not the logged new value; example: user/gold/value moved
            // from 5 to 9 gives "user/gold/value=9", and a removed key gives "=0".
            changesClientTmpList.Add (string.Format ("{0}/{1}/{2}={3}", value.p1, value.p2, value.p3, Get (value.p1, value.p2, value.p3)));
        }
        
        // Ordinal sorting makes the output independent of log order.
        changesClientTmpList.Sort (StringComparer.Ordinal);
        
        // In testing mode a trailing "~" is appended to the joined list.
        if (TESTING_FOR_CHANGES)
            return string.Join (",", changesClientTmpList.ToArray ()) + "~";
        
        return string.Join (",", changesClientTmpList.ToArray ());
    }

	public Changes GetChangesForView()
	{
		// Always reads the real log, whichever mode is active.
		return GetChangesForLog (_log);
	}

    private Changes GetChangesForLog (TLog log, bool dry = false)
    {
        var changes = new Changes ();

        foreach (var kv in log)
        {
            var keyV = kv.Key.Split(new[] { ',' });
            var values = kv.Value;
            var current = dry ? DryGet(keyV[0], keyV[1], keyV[2]) : Get(keyV[0], keyV[1], keyV[2]);

            if (current != values.v0)                
                changes.Add(new ChangeValue(keyV[0], keyV[1], keyV[2], current, values.v0));
        }

        return changes;
    }

	public Changes Commit(bool clear = true)
	{
		// In dry mode the clear flag is passed on; in normal mode it is ignored and the log is
		// always cleared.
		if (DryMode) return DryCommit (clear);
		
		var changes = GetChangesForLog(_log);
        // Listeners are not told yet; the diff waits in the queue until NotifyAboutAllChanges
        // runs.
        _changesToApply.Enqueue(changes);
		_log.Clear();
        
		return changes;
	}

    public void NotifyAboutAllChanges()
    {
        // Drains in commit order; when notification is switched off or no callback is set,
        // dequeued diffs are dropped, not kept.
        while (_changesToApply.Count > 0)
        {
            OnModelChanged(_changesToApply.Dequeue());
        }
    }

    private void OnModelChanged (Changes changes)
    {
        if (RaiseModelChangedEvent && ModelChangedCallback != null) 
            ModelChangedCallback(changes);
    }

    public bool RaiseModelChangedEvent = true;
    
 	public Changes DryCommit (bool clear)
	{
		// The dry diff is returned but not queued, so dry runs never reach ModelChangedCallback.
		var changes = GetChangesForLog (_dryLog, true);
		
	    // Clearing wipes both the dry log and the dry world so the next dry run starts from world;
	    // with clear false, dry writes keep accumulating.
	    if (clear) 
        {
            _dryLog.Clear();
            _dryWorld.Clear();
        }

		return changes;
	}

    public void Rollback()
	{		
		foreach (var kv in _log) 
		{
            var keyV = kv.Key.Split(new[] { ',' });
		    var values = kv.Value;

            if (Get(keyV[0], keyV[1], keyV[2]) != values.v0)
				Set (keyV[0], keyV[1], keyV[2], values.v0);
		}
		
		// After the loop the log is emptied, so a later Commit reports nothing for the rolled-back
		// keys.
		_log.Clear ();
	}
	
	public void ClearLogTEST()
	{
		_log.Clear ();
	}
    
    //------------------------------------------
    // Shop information
    //------------------------------------------
    
    public bool CategoryEnabled (string shopCategory)
    {
        // Indexes world["user"] directly, so world must contain a "user" entry.
        var usermap = world["user"] as Dictionary <string, object>;
        var enabledCategories = usermap.GetValueOrDefault("shop_categories_enabled");

        // No map, or a value that is not a map, means every category is enabled.
        if (enabledCategories == null)
            return true;

        var specific = enabledCategories as Dictionary <string, object>;

        if (specific == null) return true;

        if (specific.ContainsKey(ALL_DISABLED_KEY)) return false;
        
        // Otherwise only listed categories count: a map holding just "units" enables "units" and
        // disables "buildings".
        return specific.ContainsKey(shopCategory);
    }
    
    public bool ItemEnabled (ShopItemName itemCode)
    {
        var usermap = world["user"] as Dictionary <string, object>;
        var enabledItems = usermap.GetValueOrDefault("shop_items_enabled");

        if (enabledItems == null)
            return true;

        var specific = enabledItems as Dictionary <string, object>;

        if (specific == null) return true;

        // Same rules as CategoryEnabled, applied to shop_items_enabled.
        if (specific.ContainsKey(ALL_DISABLED_KEY)) return false;
        
        return specific.ContainsKey(itemCode);
    }
    
    //------------------------------------------
    // Campaign
    //------------------------------------------
    
    public bool CampaignEnabled ()
    {
        // A missing flag reads as 0, so the campaign is enabled by default.
        return Get("user", "disable_campaign", "value") == 0;
    }

	//------------------------------------------
	// AppModel custom getters / setters
	// depending on the array depth
	//------------------------------------------

    public bool TutorialCompleted()
    {
        // Streaming defence reports the tutorial as done without reading any world.
        if (StreamingDefence) return true;

        var tutorialCompleted = true;

        // Reads our_world when loaded and the active world otherwise; a missing flag reads as 0,
        // which gives false.
        ExecuteOnWorld(our_world ?? world, () =>
            {
                tutorialCompleted = (Get("user", "tutor", "completed") != 0);
            });

        return tutorialCompleted;
    }

    public int GetSendClearOnComplete()
    {
        return Get("user", "replay", "send_clear_on_complete");
    }

    public int ShouldExecuteQuest()
    {
        return Get("user", "execute_quest_on_start", "quest_id");
    }

    public bool ShouldResetCamera()
    {
        return Get("user", "camera", "reset") == 1;
    }

    public int ShowCutScene()
    {
        return Get("user", "show_cut_scene", "value");
    }

    public bool CutSceneInBuilder()
    {
        return Get("user", "show_cut_scene", "not_builder") == 0;
    }
    
    public bool ShouldExecuteQuestOnStart()
    {
        return Get("user", "execute_quest_on_start", "dont_exec_on_quest_start") == 0;
    }

	public Dictionary<string, object> GetAllowedAction()
	{
	    // Returns the raw allowed_action map, or null when world, "user" or the map is absent.
	    if (world == null) return null;

		var userInfo = world.GetValueOrDefault("user") as Dictionary <string, object>;

        return userInfo == null ? null : userInfo.GetValueOrDefault("allowed_action") as Dictionary<string, object>; 
	}

    public bool ShowBlurScreenForExecuteQuestOnStart()
    {
        return Get("user", "execute_quest_on_start", "show_blur_screen") == 1;
    }

	public bool CameraLock()
	{
		return Get("user", "camera", "lock") == 1;
	}

    public bool DoNotLockGUI()
    {
        return Get("user", "camera", "do_not_lock_gui") == 1;
    }

    public bool CameraCutSceneControl()
    {
        return Get("user", "camera", "cut_scene_control") == 1;
    }

	public bool FlyOnStart()
	{
		return Get("user", "camera", "fly") == 1;
	}
	
	public void UpdateActualLimit()
	{
		// Sends the remaining donation space, the squad donate limit minus the current army
		// housing space, only when the squad chat is available.
		if (SmartFoxManager.isInstantinated && SmartFoxManager.Instance.isSquadChatAvailable())
			SmartFoxManager.Instance.SendActualLimitLeft (SquadBuilderMapObject.SquadDonateLimit() - SquadBuilderMapObject.SquadCurrentArmyHousingSpace());
	}

	private Int2 _buildPos;

	public Int2 GetBuildPosition()
	{
		// No build command gives null.
		if (Get ("user", "allowed_action", "cmd_build") == 0)
			return null;
		
		var x = Get("user", "allowed_action", "x");
		var y = Get("user", "allowed_action", "y");
		
		// A position of (0,0) is treated as no position.
		if (x == 0 && y == 0) return null;
		// The first position found is cached and returned from then on, even if allowed_action
		// later holds different coordinates.
		if (_buildPos == null)
			_buildPos = new Int2 (x, y);
		
		return _buildPos;
	}

    public SyncData.Badge GetAttakerSquadBadge()
    {
        SyncData.Badge atackerBadge = null;
        if (App.isInstantinated)
        {
            // Replays use the stored attacker badge and battles use our squad's badge; any other
            // state, or a missing badge, falls back to the default badge.
            switch (App.Instance.AppState)
            {
                case AppState.Replay:
                    atackerBadge = ReplayAttackerSquadBadge;
                    break;
                case AppState.Battle:
                    if (OurSquadBasicInfo != null) atackerBadge = OurSquadBasicInfo.badge;
                    break;
            }
        }

        if (atackerBadge == null)
        {
            atackerBadge = SyncData.Badge.GetDefaultBage();
        }
        return atackerBadge;
    }

    public SyncData.Badge GetDefenderSquadBadge()
    {
        SyncData.Badge defenderBadge = null;
        if (App.isInstantinated && UserInfo.isInstantinated)
        {
            // Replays use the stored defender badge and battles use the visited user's squad
            // badge; otherwise the default badge is returned.
            switch (App.Instance.AppState)
            {
                case AppState.Replay:
                    defenderBadge = ReplayDefenderSquadBadge;
                    break;
                case AppState.Battle:
                    if (UserInfo.isInstantinated) defenderBadge = UserInfo.Instance.visitSquadBadge;
                    break;
            }
        }

        if (defenderBadge == null)
        {
            defenderBadge = SyncData.Badge.GetDefaultBage();
        }
        return defenderBadge;
    }

    #endregion

    #region Inbox Messages

    public List<SyncData.InboxMessage> InboxActions
    {
        // Returns the live list, so sorting or editing it through this property changes the stored
        // messages.
        get { return _inboxActions; }
    }

    public void ClearInboxMessages()
    {
        _inboxActions.Clear();
    }

    private void OnInboxMessageAdded()
    {
        if (InboxMessageAdded != null)
            InboxMessageAdded();
    }

    /// <summary>
    /// Invoked once after each message that AddInboxMessage actually adds.
    /// </summary>
    public Callback InboxMessageAdded;
    private List <SyncData.InboxMessage> _inboxActions = new List <SyncData.InboxMessage>();

    public void AddInboxMessage(Dictionary <string, object> item)
    {
        var inboxAction = new SyncData.InboxMessage();

        // Messages are deduplicated by action_id before parsing; the id must be a boxed int.
        if (item.ContainsKey("action_id"))
        {
            int action_id = (int) item["action_id"];
            if (_inboxActions.Find(a => a.action_id == action_id) != null)
            {
                return;
            }
            inboxAction.action_id = action_id;
        }

        inboxAction.action = item;

        var map = item.GetValueOrDefault("inbox_params") as Dictionary <string, object>;

        if (map != null)
        {            
            // The button colour defaults to Green when the map has no entry.
            EnumUtils.TryParse(map.GetValueOrDefault("button_color", ColorsValues.Green), out inboxAction.button_color);

            inboxAction.button_text = map.GetValueOrDefault("button_text", string.Empty) .ToString();
            inboxAction.image_id = map.GetValueOrDefault("image_id", string.Empty).ToString();
            inboxAction.show_button = bool.Parse(map.GetValueOrDefault("show_button", false).ToString());

            inboxAction.text = map.GetValueOrDefault("text", string.Empty).ToString();
            
            inboxAction.text_params = map.GetValueOrDefault("text_params") as string[];

            inboxAction.title = map.GetValueOrDefault("title", string.Empty).ToString();

            inboxAction.title_params = map.GetValueOrDefault("title_params") as string[];
            // These direct casts need the stored values to be a string and booleans respectively;
            // missing entries take the given defaults.
            inboxAction.sender_uid            = (string)map.GetValueOrDefault("sender_uid");
            inboxAction.empty_timer_strings   = (bool)map.GetValueOrDefault("empty_timer_strings", false);
            inboxAction.questId = map.GetValueOrDefault("questId", string.Empty).ToString();
            inboxAction.google_quest = (bool) map.GetValueOrDefault("google_quest", false);

            EnumUtils.TryParse(map.GetValueOrDefault("type", SyncData.InboxMessage.Type.DefaultMessage), out inboxAction.type);
        }
        DateTime applyAt;
        // An unparsable or missing delay time leaves applied_at at its default; a parsed one is
        // stored as UTC file time so SortInboxActions can compare it.
        if (DateTime.TryParse(item.GetValueOrDefault("__delayed_apply_at", string.Empty).ToString(),
            out applyAt))
        {
            inboxAction.applied_at = applyAt.ToFileTimeUtc();
        }
        // A second deduplication by questId runs after parsing; messages with no questId skip it.
        if (!string.IsNullOrEmpty(inboxAction.questId) && _inboxActions.Find(a => a.questId == inboxAction.questId) != null)
        {
            return;
        }
        _inboxActions.Add(inboxAction);
        OnInboxMessageAdded();
    }

    public List <int> ProcessedDelayedActions = new List<int>();

    public string ExecuteInboxMessage (SyncData.InboxMessage msg)
    {
        var res = string.Empty;
        if (msg == null)
            return res;

        // Messages without an action_id share id 0, so once one of them is processed, the next is
        // not executed but is still marked and removed.
        var action_id = int.Parse(msg.action.GetValueOrDefault("action_id", 0).ToString());
        var dont_remove = (bool)msg.action.GetValueOrDefault("dont_remove", false);
        // An action runs unless its id was already processed; dont_remove actions run every time
        // and stay in the list.
        if (!ProcessedDelayedActions.Contains(action_id) || dont_remove)
        {
            ProcessedDelayedActions.Remove(action_id);
            res = App.Instance.ExecuteDelayedAction(msg.action);
        }
        // An empty result marks the id as processed and removes the message; a non-empty result
        // leaves both untouched and is returned to the caller.
        if (string.IsNullOrEmpty(res) && !dont_remove)
        {
            ProcessedDelayedActions.Add(action_id);
            _inboxActions.Remove(msg);
        }
        return res;
    }

    internal void SortInboxActions()
    {
        if (InboxActions.Count > 0)
        {
            // Sorts by applied_at descending, so the most recently applied messages come first.
            InboxActions.Sort((l, r) => r.applied_at.CompareTo(l.applied_at));
        }
    }

    #endregion

    /// <summary>
    /// Filled by Commit and drained by NotifyAboutAllChanges.
    /// </summary>
    private Queue<Changes> _changesToApply= new Queue<Changes>(); 
    
    /// <summary>
    /// Collected while LogGets is on, one entry per distinct key read, and emptied each time
    /// LogGets is assigned.
    /// </summary>
    public List<string> UniqueGets = new List<string>();

    public string BattleLog = string.Empty;

    /// <summary>
    /// Static, so it affects every GetChangesForServer call by appending "~".
    /// </summary>
    public static bool TESTING_FOR_CHANGES;

    public bool IsQuestActive(string id)
    {
        // Reads our_world only, ignoring DryMode and any swapped world.
        return GetFromOurWorldNoDry("quests", id, "status") == 1;
    }

    public int GetBuildingsCount(string classId)
    {
        return GetFromOurWorldNoDry("user", "buildings", classId);
    }

    public int GetUnitCodeByClass(int unitClass)
    {
        // With no stored upgrade the code defaults to the class plus one; for example class 40100
        // gives 40101.
        int unitCode = GetFromOurWorldNoDry("user", "upgrades", unitClass.ToString());

        if (unitCode == 0)
        {
            unitCode = unitClass + 1;
        }
        return unitCode;
    }

    public int GetUnitCodeByClassFromWorld(int unitClass, bool opponentWorld)
    {
        int unitCode = 0;

        // Reads the opponent's stored upgrade instead of ours; a null opponent logs an error,
        // reads 0 and falls back to class plus one.
        if (opponentWorld)
        {
             unitCode = GetFromOpponentWorldNoDry("user", "upgrades", unitClass.ToString());
        }
        else
        {
             unitCode = GetFromOurWorldNoDry("user", "upgrades", unitClass.ToString());
        }

        if (unitCode == 0)
        {
            unitCode = unitClass + 1;
        }
        return unitCode;
    }

    public int GetCommandCenterLevel()
    {
        // Returns 0 until the config singleton exists and has loaded.
        if (!Config.isInstantinated || !Config.Instance.ConfigLoaded)
            return 0;

        // The command-center level is taken from the config item matching the stored upgrade code,
        // or the base code when none is stored.
        // It is 0 before config loads or when there is no match.
        var commandCenterUpgrade = ClassSingleton <LibModel>.Instance.GetUnitCodeByClass(40100);
        var configItemByCode = LibProcessor.GetConfigItemByCode(commandCenterUpgrade);
        if (configItemByCode == null) return 0;

        // The level entry is unboxed as int, defaulting to 0 when missing.
        return (int)configItemByCode.GetValueOrDefault("level", 0);
    }
}
