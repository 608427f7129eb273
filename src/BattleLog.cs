/*
 * Keeps one shared log per battle. Battle start and end markers, unit actions and building actions
 * are stored as LogEntry objects, keyed by battle, by unit or by building. Unit and building
 * entries are also appended to a text log as key:entry; pairs. Unit and building times are stored
 * relative to the start time set by the last S battle entry, so an S entry should come first;
 * otherwise they are offset from 0 or from an older start. Clear blocks unit, building and squad
 * entries until the next S entry reopens the log. When Feature.IsItStage is true, each battle
 * entry checks the text log against a replay's stored log.
 */
using System;
using System.Collections.Generic;
using System.Text;

public class BattleLogBuilder {
    /// <summary>
    /// The one key for every battle-level entry, so BattleLog holds at most one list.
    /// </summary>
    private const string BATTLE_KEY = "battle";
    /// <summary>
    /// Text log separators: a unit key 5i2 attacking target 7 at relative time 1200 is written as
    /// 5i2:1200/A/7;
    /// </summary>
    private const char ID_SEPARATOR = ':';
    private const char LOGS_SEPARATOR = ';';

    /// <summary>
    /// Created lazily by Instance; every caller shares the same dictionaries and text log.
    /// </summary>
    private static BattleLogBuilder _log;
    public Dictionary<string, List<LogEntry>> BattleLog = new Dictionary<string, List<LogEntry>>();
    public Dictionary<string, List<LogEntry>> UnitsLog = new Dictionary<string, List<LogEntry>>();
    public Dictionary<string, List<LogEntry>> BuildingsLog = new Dictionary<string, List<LogEntry>>();
    public StringBuilder LOG = new StringBuilder();

    private long _battleStartedTime = 0;
    private long _battleEndTime = 0;

    public int UnitsDeployed = 0;
    public int DefendersDeployed = 0;
    public int IgnoreDeployUnitsDeployed = 0;

    /// <summary>
    /// Holds only the latest Sq deploy; it is kept out of UnitsLog and the text log.
    /// </summary>
    public LogEntry SquadDeploy = null;

    /// <summary>
    /// Set on the first replay mismatch so the message is shown only once, until Clear.
    /// </summary>
    private bool _errorWas = false;
    private bool _appendBattleEvents = false;

    /// <summary>
    /// True after Clear; unit, building and squad adds return early until an S battle entry resets
    /// it.
    /// </summary>
    private bool _logEnded = false;

    private BattleLogBuilder() {}

    public static BattleLogBuilder Instance() {
        if (_log == null) {
            _log = new BattleLogBuilder();
        }
        return _log;
    }

    public long BattleStartedTime {
        get { return _battleStartedTime; }
    }

    public long BattleEndTime {
        // Falls back to the start time while no E entry has been recorded, so start 1000 with no
        // end gives 1000.
        get { return _battleEndTime == 0 ? _battleStartedTime : _battleEndTime; }
    }

    /// <summary>
    /// Battle entries keep the absolute timestamp, unlike unit and building entries.
    /// </summary>
    public void AddBattleEntry(long timeStamp, BattleLogAction action) {
        if (!BattleLog.ContainsKey(BATTLE_KEY)) {
            BattleLog.Add(BATTLE_KEY, new List<LogEntry>());
        }
        LogEntryBattle entry = new LogEntryBattle(timeStamp, action);
        BattleLog[BATTLE_KEY].Add(entry);

        // S only reopens the log and moves the start time; old entries and text remain until
        // Clear.
        if (action == BattleLogAction.S) {
            _logEnded = false;
            _battleStartedTime = timeStamp;
        } else if (action == BattleLogAction.E)
            _battleEndTime = timeStamp;

        if (!Feature.IsItStage()) {
            return;
        }

        CompareLogs();
    }

    public void AddEntryUnit(int unitCode, int unitNumber, long timeStamp, UnitLogAction action, bool hero, object param = null, bool squad = false, SyncData.Badge badge = null, int period = 0, 
        int heroId = 0, int targetId = 0, bool ignore = false, int perkUnitCode = 0) {
        if (_logEnded) {
            return;
        }

        // Unit code 12 and number 3 give the key 12i3, shared by all of that unit's entries.
        string key = unitCode + "i" + unitNumber;
        if (!UnitsLog.ContainsKey(key)) {
            UnitsLog.Add(key, new List<LogEntry>());
        }
        LogEntryUnit entry;

        // For A the param must be the int target id; for D, M and De it must be an Int2 with the
        // coordinates.
        if (action == UnitLogAction.A) {
            entry = new LogEntryUnitAttack(timeStamp - _battleStartedTime, action, (int)param);
            UnitsLog[key].Add(entry);
        } else if (action == UnitLogAction.D || action == UnitLogAction.M || action == UnitLogAction.De) {
            // Only D counts toward UnitsDeployed; M and De do not.
            if (action == UnitLogAction.D)
                UnitsDeployed++;

            Int2 coords = param as Int2;
            entry = new LogEntryUnitMoveDeploy(timeStamp - _battleStartedTime, action, 
                coords.x, coords.y, squad, hero, heroId, targetId, ignore, perkUnitCode);
            UnitsLog[key].Add(entry);
        } else {
            entry = new LogEntryUnit(timeStamp - _battleStartedTime, action);
            UnitsLog[key].Add(entry);
        }

        log_it(key, entry);
    }

    public void AddEntrySquadDeploy(int unitCode, int unitNumber, long timeStamp, UnitLogAction action, object param = null, SyncData.Badge badge = null, int period = 0) {
        if (_logEnded) {
            return;
        }

        string key = unitCode + "i" + unitNumber;

        if (action == UnitLogAction.Sq) {
            Int2 coords = param as Int2;
            // A newer Sq deploy replaces the earlier one.
            SquadDeploy = new LogEntrySquadDeploy(timeStamp - _battleStartedTime, action, period, badge, coords.x, coords.y, key);
        }
    }

    public void AddEntryBuilding(int objectId, long timeStamp, BuildingLogAction action, object param = null) {
        if (_logEnded) {
            return;
        }

        string key = objectId.ToString();

        if (!BuildingsLog.ContainsKey(key)) {
            BuildingsLog.Add(key, new List<LogEntry>());
        }

        LogEntryBuilding entry;

        if (action == BuildingLogAction.A) {
            // The param is turned into text with ToString and stored as the target index.
            entry = new LogEntryBuildingAttack(timeStamp - _battleStartedTime, action, param.ToString());
            BuildingsLog[key].Add(entry);
        } else {
            entry = new LogEntryBuilding(timeStamp - _battleStartedTime, action);
            BuildingsLog[key].Add(entry);
        }
        log_it(key, entry);
    }

    /// <summary>
    /// Adds to the text log only while LastScanMission is -1, and only on stage or when
    /// SendFullBattleLog is set.
    /// </summary>
    private void log_it(string key, LogEntry entry) {
        if (ClassSingleton<LibProcessor>.Instance.LastScanMission != -1) {
            return;
        }
        if (!Feature.IsItStage() && !DeviceFeatures.SendFullBattleLog) {
            return;
        }

        LOG.Append(key);
        LOG.Append(ID_SEPARATOR);
        LOG.Append(entry.ToString());
        LOG.Append(LOGS_SEPARATOR);
    }

    /// <summary>
    /// In replay mode, checks that the text log so far occurs somewhere in LibModel's stored
    /// BattleLog.
    /// </summary>
    private void CompareLogs() {
        if (!BattleMapView.CompareReplayInTheEnd) {
            return;
        }

        if (_errorWas) {
            return;
        }

        if (App.isInstantinated && (App.Instance.AppState == AppState.Replay) && ClassSingleton<LibModel>.isInstantinated && !string.IsNullOrEmpty(ClassSingleton<LibModel>.Instance.BattleLog)) {
            var currentBattleLog = LOG.ToString();
            // Contains matches any substring, so a stored log a:1/D/1.1;b:2/A/3; accepts the
            // current text a:1/D/1.1; but rejects b:2/A/4;.
            if (!ClassSingleton<LibModel>.Instance.BattleLog.Contains(currentBattleLog)) {
                _errorWas = true;
				
                if (App.isInstantinated && (App.Instance.BattleMapView != null) && (App.Instance.BattleMapView.ActiveTool) != null) {
                    App.Instance.BattleMapView.ActiveTool.ShowMessage("BATTLE LOG MISMATCH", MessageDetailsType.Critical);
                }
            }
        }
    }

    public override string ToString() {
        return LOG.ToString();
    }

    public bool IsEmpty {
        // Looks only at the dictionaries, not at the text log or SquadDeploy.
        get { return (BattleLog.Count == 0 && BuildingsLog.Count == 0 && UnitsLog.Count == 0); }
    }

    public void Clear() {
        // Closes the log, so later unit and building calls are ignored until the next S entry.
        _logEnded = true;
        _battleStartedTime = 0;
        _battleEndTime = 0;
        LOG.Length = 0;
        _errorWas = false;
        UnitsDeployed = 0;
        DefendersDeployed = 0;
        IgnoreDeployUnitsDeployed = 0;
        BattleLog.Clear();
        BuildingsLog.Clear();
        UnitsLog.Clear();
        SquadDeploy = null;
    }
}

public abstract class LogEntry {
    /// <summary>
    /// Absolute for battle entries, relative to the battle start for unit and building entries.
    /// </summary>
    public long TimeStamp;

    public LogEntry(long time) {
        TimeStamp = time;
    }
}

public class LogEntryBattle : LogEntry {
    public BattleLogAction Action;

    public LogEntryBattle(long time, BattleLogAction action) : base(time) {
        Action = action;
    }

    public override string ToString() {
        // A start at 1000 is written as 1000/S.
        return (TimeStamp.ToString() + '/' + Action.ToString());
    }
}

public class LogEntryBuilding : LogEntry {
    public BuildingLogAction Action;

    public LogEntryBuilding(long time, BuildingLogAction action) : base(time) {
        Action = action;
    }

    public override string ToString() {
        return (TimeStamp.ToString() + '/' + Action.ToString());
    }
}

public class LogEntryBuildingAttack : LogEntryBuilding {
    public string TargetIndex;

    public LogEntryBuildingAttack(long time, BuildingLogAction action, string target) : base(time, action) {
        TargetIndex = target;
    }

    public override string ToString() {
        return (TimeStamp.ToString() + '/' + Action.ToString() + '/' + TargetIndex);
    }
}

public class LogEntryUnit : LogEntry {
    public UnitLogAction Action;

    public LogEntryUnit(long time, UnitLogAction action) : base(time) {
        Action = action;
    }

    public override string ToString() {
        return (TimeStamp.ToString() + '/' + Action.ToString());
    }
}

public class LogEntrySquadDeploy : LogEntryUnit {
    public int Period;
    public int X;
    public int Y;
    public SyncData.Badge Badge;
    public string Key;

    public LogEntrySquadDeploy(long time, UnitLogAction action, int period, SyncData.Badge badge, int x, int y, string key) : base(time, action) {
        Period = period;
        Badge = badge;
        X = x;
        Y = y;
        Key = key;
    }

    /// <summary>
    /// Only time, action and period are written; coordinates, badge and key stay out of the text.
    /// </summary>
    public override string ToString() {
        return (TimeStamp.ToString() + '/' + Action.ToString() + '/' + Period.ToString());
    }
}

public class LogEntryUnitAttack : LogEntryUnit {
    public int TargetId;

    public LogEntryUnitAttack(long time, UnitLogAction action, int target) : base(time, action) {
        TargetId = target;
    }

    public override string ToString() {
        return (TimeStamp.ToString() + '/' + Action.ToString() + '/' + TargetId.ToString());
    }
}

public class LogEntryUnitMoveDeploy : LogEntryUnit {
    public int X;
    public int Y;
    public bool Squad;
    public bool Hero;
    public int HeroId;
    public int TargetId;
    public bool Ignore;
    public int PerkUnitCode;

    public LogEntryUnitMoveDeploy(long time, UnitLogAction action, int x, int y, bool squad, bool hero, int heroId, int targetId, bool ignore, int perkUnitCode) : base(time, action) {
        X = x;
        Y = y;
        Squad = squad;
        Hero = hero;
        HeroId = heroId;
        TargetId = targetId;
        Ignore = ignore;
        PerkUnitCode = perkUnitCode;
    }

    /// <summary>
    /// A move at 500 to 3,4 as a hero squad with hero id 7 gives 500/M/3.4 sq: 1 h: 1h_id: 7; zero
    /// ids, false flags and perk codes of 0 or below are left out.
    /// </summary>
    public override string ToString() {
        StringBuilder builder = new StringBuilder();
        builder.Append(TimeStamp.ToString());
        builder.Append('/');
        builder.Append(Action.ToString());
        builder.Append('/');
        builder.Append(X.ToString());
        builder.Append('.');
        builder.Append(Y.ToString());
        if (Squad) {
            builder.Append(" sq: 1");
        }
        if (Hero) {
            builder.Append(" h: 1");
        }
        if (HeroId != 0) {
            builder.Append("h_id: ");
            builder.Append(HeroId);
        }
        if (TargetId != 0) {
            builder.Append("t_id: ");
            builder.Append(TargetId);
        }
        if (Ignore) {
            builder.Append(" ign: 1");
        }
        if (PerkUnitCode > 0) {
            builder.Append(" puc: ");
            builder.Append(PerkUnitCode);
        }
        return builder.ToString();
    }
}
