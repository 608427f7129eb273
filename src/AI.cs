/*
 * Schedules and runs timed actions for battle map objects. EnqueueAction pushes an action into a
 * priority queue ordered by ObjectActionTimePairComparer and marks its object as planned. Run pops
 * each action that is due by the server time, or by an earlier limit, and calls the object's
 * Update with that time. Init loads the unit, squad, defender, hero and building collections, and
 * SetTargets hands them by reference to every building and unit, so all of them share the same
 * live collections. One instance is kept until Reset clears it.
 */
using System.Collections.Generic;

public class AI
{
    private const long MAX_TIME_DISTANCE = 2000L;
    private static AI _instance;
    private SortedDictionary<int, List<MapObject>> _units;
    private SortedDictionary<int, List<MapObject>> _squadUnits;
    private SortedDictionary<int, List<MapObject>> _defenders;
    private SortedDictionary<int, MapObject> _buildings;
    private List<MapObject> _attackerHeroes;
    private List<MapObject> _defenderHeroes;
    public static long LastPerformedActionTime;
    private PriorityQueueB<ObjectActionTimePair> _actionsQueue;
    private ObjectActionTimePairComparer _comparer = new ObjectActionTimePairComparer();

    public static bool DoNotCut = true;

    private AI()
    {
        _actionsQueue = new PriorityQueueB<ObjectActionTimePair>(_comparer);
    }

    private AI(SortedDictionary<int, List<MapObject>> units, SortedDictionary<int, MapObject> buildings, SortedDictionary<int, List<MapObject>> squadUnits, SortedDictionary<int, List<MapObject>> defenders, List<MapObject> attackerHeroes, List<MapObject> defenderHeroes)
        : this()
    {
        Init(units, buildings, squadUnits, defenders, attackerHeroes, defenderHeroes);
    }

    public static AI GetInstance()
    {
        if (_instance == null)
        {
            _instance = new AI();
        }
        return _instance;
    }

    /// <summary>
    /// The arguments are used only when this call creates the instance. Otherwise they are ignored,
    /// and Init must be called to load new collections.
    /// </summary>
    public static AI GetInstance(SortedDictionary<int, List<MapObject>> units, SortedDictionary<int, MapObject> buildings, SortedDictionary<int, List<MapObject>> squadUnits, SortedDictionary<int, List<MapObject>> defenders, List<MapObject> attackerHeroes, List<MapObject> defenderHeroes)
    {
        if (_instance == null)
        {
            _instance = new AI(units, buildings, squadUnits, defenders, attackerHeroes, defenderHeroes);
        }
        return _instance;
    }

    public static void Reset()
    {
        _instance = null;
        LastPerformedActionTime = 0L;
    }

    public void EnqueueAction(ObjectActionTimePair action)
    {
        _actionsQueue.Push(action);
        action.Obj.ActionPlanned = true;
    }

    public void Init(SortedDictionary<int, List<MapObject>> units, SortedDictionary<int, MapObject> buildings, SortedDictionary<int, List<MapObject>> squadUnits, SortedDictionary<int, List<MapObject>> defenders, List<MapObject> attackerHeroes, List<MapObject> defenderHeroes)
    {
        // Clearing first drops actions that were queued for the previously loaded objects.
        _actionsQueue.Clear();
        _units = units;
        _buildings = buildings;
        _squadUnits = squadUnits;
        _defenders = defenders;
        _attackerHeroes = attackerHeroes;
        _defenderHeroes = defenderHeroes;
    }

    /// <summary>
    /// Each building gets the defender groups, and buildings that can attack also get the
    /// attacker-side unit and hero collections. Then every unit and hero in all five groups
    /// receives all six collections through SetTargetForOneUnit.
    /// </summary>
    public void SetTargets()
    {
        foreach (MapObject building in _buildings.Values)
        {
            AttackerBattleMapObject attacker = building as AttackerBattleMapObject;
            if (attacker != null)
            {
                attacker.UnitsTargets = _units;
                attacker.SquadUnitsTargets = _squadUnits;
                attacker.AttackerHeroes = _attackerHeroes;
            }
            building.SetDefenders(_defenders);
        }
        SetTargetsForUnits(_units);
        SetTargetsForUnits(_squadUnits);
        SetTargetsForUnits(_defenders);
        SetTargetsForUnitsLIST(_attackerHeroes);
        SetTargetsForUnitsLIST(_defenderHeroes);
    }

    private void SetTargetsForUnits(SortedDictionary<int, List<MapObject>> units)
    {
        foreach (int key in units.Keys)
        {
            SetTargetsForUnitsLIST(units[key]);
        }
    }

    private void SetTargetsForUnitsLIST(List<MapObject> units)
    {
        foreach (MapObject unit in units)
        {
            SetTargetForOneUnit(unit);
        }
    }

    /// <summary>
    /// Each unit passed here must be an AttackerBattleMapObject, because every line dereferences
    /// the result of the as cast.
    /// </summary>
    public void SetTargetForOneUnit(MapObject unit)
    {
        (unit as AttackerBattleMapObject).UnitsTargets = _units;
        (unit as AttackerBattleMapObject).SquadUnitsTargets = _squadUnits;
        (unit as AttackerBattleMapObject).DefendersUnitsTargets = _defenders;
        (unit as AttackerBattleMapObject).BuildingsTargets = _buildings;
        (unit as AttackerBattleMapObject).AttackerHeroes = _attackerHeroes;
        (unit as AttackerBattleMapObject).DefenderHeroes = _defenderHeroes;
    }

    /// <summary>
    /// Delays queued actions by add, but only for objects in BuilderSceneStoppedState or
    /// TurretIdleState, and keeps the object's NextAction.At equal to the new queued time. Pairs
    /// with no object or no NextAction, and objects in any other state, keep their time.
    /// </summary>
    public void AddTimeToAllActions(long @add)
    {
        for (int i = 0; i < _actionsQueue.Count; i++)
        {
            ObjectActionTimePair pair = _actionsQueue[i];
            if (pair.Obj == null || pair.Obj.NextAction == null)
            {
                continue;
            }
            if (pair.Obj.ObjState is BuilderSceneStoppedState || pair.Obj.ObjState is TurretIdleState)
            {
                pair.At += @add;
                if (pair.Obj != null && pair.Obj.NextAction != null)
                {
                    pair.Obj.NextAction.At = pair.At;
                }
                _actionsQueue[i] = pair;
            }
        }
    }

    public void ClearQueue()
    {
        _actionsQueue.Clear();
    }

    public void Run(long limitTime = long.MaxValue)
    {
        if (_actionsQueue.Count == 0)
        {
            return;
        }
        // An action is due if its time is at or before both the limit and the server time. For
        // example, with queued times 100, 200 and 300, server time 250 and no limit, the loop runs
        // the first two and leaves 300 queued.
        long until = System.Math.Min(limitTime, MonoSingleton<SyncQueue>.@get.serverTime);
        ObjectActionTimePair pair = _actionsQueue.Peek();
        while (pair.At <= until)
        {
            // Peek is read again after each pop, so an action enqueued during Update that is
            // already due also runs within this same call.
            pair = _actionsQueue.Pop();
            // An action flagged DoNotCallInBattle is popped but skipped once the battle map view
            // exists and its battle has begun; in every other case it runs.
            if (!pair.DoNotCallInBattle
                || MonoSingleton<App>.@get.BattleMapView == null
                || !MonoSingleton<App>.@get.BattleMapView.BattleBegan)
            {
                // The flag is cleared before Update, so an action enqueued from inside Update
                // leaves the object marked as planned.
                pair.Obj.ActionPlanned = false;
                pair.Obj.Update(pair.At, true);
                LastPerformedActionTime = pair.At;
            }
            if (_actionsQueue.Count == 0)
            {
                break;
            }
            pair = _actionsQueue.Peek();
        }
    }
}
