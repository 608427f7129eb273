/*
 * Registers one test for each frame-rate cap (5 to 100, plus uncapped) for each of two unit types.
 * Each test places a military object and a unit, builds paths, then runs the AI at that cap and
 * checks the battle log for fixed intervals between actions. Unit and attacker speeds are scaled
 * once before the first AI run, and BattleLogAnalyzer restores the frame rate, re-arms the scaling
 * flag and clears the log so the next test starts fresh.
 */
using System.Collections;
using UnityEngine;

public class FPSIndependencyTestsPack : TestsPackBase
{
	/// <summary>
	/// Keeps ApplyMultiplier to a single run per test, since RunAI may be called repeatedly;
	/// BattleLogAnalyzer resets it.
	/// </summary>
	private bool _multiplierApplied = false;
	/// <summary>
	/// Attack speeds are divided and move speeds multiplied by this value, so attack speed 1000
	/// becomes 100 and move speed 30 becomes 300.
	/// </summary>
	private int _speedMultiplier = 10;

	public FPSIndependencyTestsPack(Tester tester) : base(tester)
	{
	}

	public override IEnumerator InitTestsRoutine()
	{
		Tests.Add("FPS 5 Mariner", FPSUnlimitedTest(5,UnitCodes.Marine));
		Tests.Add("FPS 10 Mariner", FPSUnlimitedTest(10,UnitCodes.Marine));
		Tests.Add("FPS 15 Mariner", FPSUnlimitedTest(15,UnitCodes.Marine));
		Tests.Add("FPS 25 Mariner", FPSUnlimitedTest(25,UnitCodes.Marine));
		Tests.Add("FPS 50 Mariner", FPSUnlimitedTest(50,UnitCodes.Marine));
		Tests.Add("FPS 100 Mariner", FPSUnlimitedTest(100,UnitCodes.Marine));
		Tests.Add("FPS Unlimited Mariner", FPSUnlimitedTest(int.MaxValue,UnitCodes.Marine));
		
		Tests.Add("FPS 5 Ghost", FPSUnlimitedTest(5,UnitCodes.Ghost));
		Tests.Add("FPS 10 Ghost", FPSUnlimitedTest(10,UnitCodes.Ghost));
		Tests.Add("FPS 15 Ghost", FPSUnlimitedTest(15,UnitCodes.Ghost));
		Tests.Add("FPS 25 Ghost", FPSUnlimitedTest(25,UnitCodes.Ghost));
		Tests.Add("FPS 50 Ghost", FPSUnlimitedTest(50,UnitCodes.Ghost));
		Tests.Add("FPS 100 Ghost", FPSUnlimitedTest(100,UnitCodes.Ghost));
		Tests.Add("FPS Unlimited Ghost", FPSUnlimitedTest(int.MaxValue,UnitCodes.Ghost));
		Initialized = true;
		yield return null;
	}

	TestBase FPSUnlimitedTest(int targetFps, UnitCodes unitType)
	{
		string fpsPostfix = targetFps.ToString();
		// int.MaxValue is labelled "Unlimited " in place of the number.
		if (targetFps == int.MaxValue)
		{
			fpsPostfix = "Unlimited ";
		}
		fpsPostfix += unitType.ToString();
		// BattleLogAnalyzer casts its expected argument to a unit code, which matches the unitType
		// passed alongside it here.
		TestBase fpsUnlimitedTest = new TestBase("FPS "+fpsPostfix, new[]
		                                               { 
			new TestAction("military#1", 0, 0, _tester.AddMilitarySize1TestFormat,null,null, new object[]{new Int2(20, 20)}),
			new TestAction("Create Unit", 0, 0, _tester.AddUnitTestFormat,null,null, new object[] { new Int2(0, 0), (int)unitType}),
			new TestAction("buildpaths", 0, 0, _tester.BuildAllPaths, null, null, new object[]{true}),
			new TestAction("Unit and Turret are controlled by AI", 0, 0, RunAI, unitType, BattleLogAnalyzer, new object[]{AI.GetInstance(), targetFps})
		
		}, _tester.ShowObjectsHP, new object[] { true });
		return fpsUnlimitedTest;
	}

	/// <summary>
	/// The log is split into entries on ';', and entries containing "battle" or empty entries are
	/// skipped. The text after ':' is split on ',' into actions, and each action is split on '/'
	/// with a timestamp first. Consecutive M actions must be exactly 1000 / (MoveSpeed / 100)
	/// apart, so MoveSpeed 200 gives 500. A actions must be apart by the turret's or the unit's
	/// configured attack speed.
	/// </summary>
	bool BattleLogAnalyzer(object actual, object expected)
	{
		// Resets the shared state for the next test before analysing.
		Application.targetFrameRate = int.MaxValue;
		_multiplierApplied = false;
		string battleLogString= BattleLogBuilder.Instance().ToString();
		BattleLogBuilder.Instance().Clear();
		string[] entries = battleLogString.Split(new []{';'});

		int moveSpeed = (int)LibProcessor.GetConfigUnitByCode((int) expected)["MoveSpeed"];
		float moveSpeedInMillisecond = (moveSpeed / 100f);
		long unitMoveActionTimeInterval = (long) (1000 /moveSpeedInMillisecond);
		int unitAttackSpeed = (int)LibProcessor.GetConfigUnitByCode((int) expected)["AttackSpeed"];

		int turretAttackSpeed = (int)LibProcessor.GetConfigItemByCode(10101)["AttackSpeed"];

		foreach (string entry in entries)
		{
			if (entry.Contains("battle")) 
				continue;
			if(string.IsNullOrEmpty(entry))
				continue;
			// Every entry left at this point must contain ':', or indexing [1] throws.
			string tickActions = entry.Split(new[]{':'})[1];
			string[] words= tickActions.Split(new[]{','});
			// Timestamps reset for each entry, so intervals are only compared within one entry.
			long interval = 0;
			long unitMoveActionTime = 0;
			long turretAttackActionTime = 0;
			foreach (string word in words)
			{
				string[] unitAction = word.Split('/');
				foreach (string part in unitAction)
				{
					if (part == "M") // Move action is just "M"; its time is the first element of the list
					{
						// A zero timestamp means no earlier action of this kind has been seen in
						// the entry yet.
						if (unitMoveActionTime != 0)
						{
							interval = (long.Parse(unitAction[0]) - unitMoveActionTime);
							if (interval != unitMoveActionTimeInterval)
							{
								return false;
							}
						}

						unitMoveActionTime = long.Parse(unitAction[0]);
					}
					else if (part == "A" && !entry.Contains("i"))
					{
						if (turretAttackActionTime != 0)
						{
							interval = (long.Parse(unitAction[0]) - turretAttackActionTime);
							if (interval != turretAttackSpeed)
							{
								return false;
							}
						}
						turretAttackActionTime = long.Parse(unitAction[0]);
					}
					else if (part == "A")
					{
						if (turretAttackActionTime != 0)
						{
							interval = (long.Parse(unitAction[0]) - turretAttackActionTime);
							if (interval != unitAttackSpeed)
							{
								return false;
							}
						}
						turretAttackActionTime = long.Parse(unitAction[0]);
					}
				}
			}
		}
		return true;
	}


	TestResult RunAI(params object[] list)
	{
		MonoSingleton<App>.Get.Speed = 1;
		if (!_multiplierApplied)
			ApplyMultiplier();

		// The frame-rate cap is only assigned when it differs from the current one.
		int targetFps = (int)list[1];
		if (Application.targetFrameRate != targetFps)
		{
			Application.targetFrameRate = targetFps;
		}
		// The start entry is added only when the log is empty, so repeated calls don't duplicate
		// it.
		if (BattleLogBuilder.Instance().BattleLog.Count == 0)
			BattleLogBuilder.Instance().AddBattleEntry(MonoSingleton<SyncQueue>.Get.serverTime, BattleLogAction.S);
		
		if(MonoSingleton<App>.Get.AppState != AppState.Battle)
			MonoSingleton<App>.Get.AppState = AppState.Battle;

		
		AI aSolver = (AI) list[0];
		aSolver.SetTargets();
		int unitCounter = 0;
		foreach (int classId in _tester.Units.Keys)
		{
			foreach (MapObject mapObject in _tester.Units[classId])
			{
				// Units not yet deployed are queued to deploy at the current server time at their
				// own position.
				if (!(mapObject as Unit).IsDeployed)
				{
					mapObject.SetState(new DeployWaitingState(mapObject, MonoSingleton<SyncQueue>.Get.serverTime, mapObject.Position));
				}
				unitCounter++;
			}
		}
		
		int attackerCount = 0;
		foreach (MapObject mapObject in _tester.MapObjects.Values)
		{
			if (mapObject is AttackerBattleMapObject)
			{
				attackerCount++;
			}
		}
		// Both counts are taken before Run, so the result reflects the units and attackers that
		// were present when the AI started.
		aSolver.Run(long.MaxValue);
		return new TestResult(unitCounter == 0 || attackerCount == 0, 0);
	}

	/// <summary>
	/// Integer division truncates, so an attack speed of 15 becomes 1 at a multiplier of 10. Each
	/// object calls its reset methods after its properties are changed.
	/// </summary>
	void ApplyMultiplier()
	{
		foreach (MapObject mapObject in _tester.MapObjects.Values)
		{
			if (mapObject is AttackerBattleMapObject)
			{
				int attackSpeed = (mapObject as AttackerBattleMapObject).AttackSpeed;

				(mapObject as AttackerBattleMapObject).Properties["AttackSpeed"] = attackSpeed / _speedMultiplier;
				
				(mapObject as AttackerBattleMapObject).ResetAttackSpeed();

			}
		}
		
		foreach (int classId in _tester.Units.Keys)
		{
			foreach (MapObject mapObject in _tester.Units[classId])
			{
				int moveSpeed = (mapObject as Unit).MoveSpeed;
				int attackSpeed = (mapObject as Unit).AttackSpeed;
				(mapObject as Unit).Properties["AttackSpeed"] = attackSpeed/_speedMultiplier;
				(mapObject as Unit).Properties["MoveSpeed"] = moveSpeed*_speedMultiplier;
				(mapObject as Unit).ResetAttackSpeed();
				(mapObject as Unit).ResetMoveSpeed();

			}
		}
		// Set only after every attacker and unit has been scaled.
		_multiplierApplied = true;
	}
}
