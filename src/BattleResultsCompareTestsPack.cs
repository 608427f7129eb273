/*
 * Reads recorded battles from a JSON resource and makes one test action per battle, each of which
 * replays that battle against shared singleton game state and compares two ways of computing its
 * outcome. BattleSimulation loads the attacker, opponent and trophies into LibModel, then runs
 * three stages in order: a dry BattleAction with an empty damage map, a point-by-point replay of
 * the recorded per-building damage into IntermediateBattleResults, and a normal BattleAction with
 * the full damage map. BattleTestResult pairs the intermediate and normal figures, and a battle
 * passes only if all six match. DeployedUnitTest keeps a static queue of deployed units ordered by
 * deploy time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;

public class BattleResultsCompareTestsPack : TestsPackBase
{
	public BattleResultsCompareTestsPack(Tester tester) : base(tester)
	{
	}

	public override IEnumerator InitTestsRoutine()
	{
		// The whole pack is a single test, and its actions are the recorded battles.
		Tests.Add("Battle Result Compare Test", TestBattles());

		Initialized = true;
		yield return null;
	}


	TestBase TestBattles()
	{
		List<TestAction> actions = ReadBattlesInfoAndGenerateTestActions();

		TestBase testBase = new TestBase("Battle Result Compare Test", actions.ToArray(), null, new object[0]);

		return testBase;
	}

	public List<TestAction> ReadBattlesInfoAndGenerateTestActions()
	{
		List<TestAction> result = new List<TestAction>();

		// The asset's text, not a path, goes to the JSON reader, which fills BattlesTest.Battles.
		string path = Resources.Load("Tests/battle/battleDefeat").ToString();
		BattlesTest path2 = (BattlesTest)JsonReader.Deserialize(path, 0, typeof(BattlesTest));

		TestAction specTest;
		int i = 0;
		foreach (BattleTest b in path2.Battles)
		{
			// Actions are named battle_0, battle_1 and so on in file order, and each carries its
			// BattleTest as the only argument, which BattleAction reads back from list[0].
			specTest = new TestAction("battle_" + i, 0, 0, BattleAction, true, null, new []{ b });
			result.Add(specTest);
			i++;
		}

		return result;
	}

	TestResult BattleAction(params object[] list)
	{
		BattleTest battleTest = (BattleTest) list[0];
		// The static log is shared across battles, so it is emptied here to keep LogInfo entries
		// from an earlier battle out of this one.
		BattleTestResult.Log.Clear();
		
		string testResult = string.Empty;
		bool battleTestResult = false;
		bool test = BattleSimulation(ref testResult, battleTest, ref battleTestResult);
		// On any stage failure or value mismatch, battleTestResult stays false and testResult
		// holds either the error text or the serialized comparison, which is logged as a warning.
		if (battleTestResult)
			fxLog.Debug(this, "Battle result: \n"+ testResult + "\n\n");
		else
			fxLog.Warn(this, "Test error: \n" + testResult + "\n\n");
		return new TestResult(true, battleTestResult);
	}

	/// <summary>
	/// Each stage returns false at the first failure and leaves its error text in result, and every
	/// exception, including a missing key or a bad parse, is turned into text here. The dry run has
	/// to come first because the intermediate replay needs the parameters and resources it
	/// produces.
	/// </summary>
	bool BattleSimulation(ref string result, BattleTest battleTest, ref bool battleTestResult)
	{
		try
		{
			battleTestResult = false;
			result = string.Empty;
			// Load lib model data
			ClassSingleton<LibModel>.Get.opponent = battleTest.Opponent;
			ClassSingleton<LibModel>.Get.world = battleTest.Attaker;
			// Trophy values are converted to ints, and conversion stops at the first null value.
			ClassSingleton<LibModel>.Get.battle_trophies = ConverDictionaryToStringKeyIntValue(battleTest.BattleTrophies);
			
			Dictionary<string, object> battleResultSource = battleTest.BattleResult;

			// All of opponent_uid, opponent_world_id and opponent_world_created_at must be
			// present; a missing key throws and ends up in the catch below.
			string opponentUid = battleResultSource["opponent_uid"].ToString();
			int opponentWorldId = int.Parse(battleResultSource["opponent_world_id"].ToString());
			double opponentWorldCreatedAt = double.Parse(battleResultSource["opponent_world_created_at"].ToString());
			bool PVP = battleTest.PVP;
			// LastScanMission is -1 for PVP battles and 0 otherwise.
			ClassSingleton<LibProcessor>.Get.LastScanMission = (battleTest.PVP) ? -1 : 0;

			IntermediateBattleResults intermediateBattleResults = null;
			if (!RunBattleFirstTimeInDryModeWithEmptyDamageDoneAndGetIntermediateBattleResults(opponentUid, opponentWorldId, opponentWorldCreatedAt, ref intermediateBattleResults, ref result ))
			{
				return false;
			}

			// Parse and setup resultDoneDamage map
			Dictionary<string, int> battleDamageDone = ConverDictionaryToStringKeyIntValue((Dictionary<string, object>)battleResultSource["damage_done"]);
			// The replay applies the recorded damage to the data gathered by the dry run, so it
			// must run before the normal run, which reuses the same damage map.
			if (!SimulateBattleInIntermediateMode(battleDamageDone, intermediateBattleResults, ref result))
			{
				return false;
			}

			BattleAction action = null;
			if (!RunBattleInNormalModeWithFinalDamageDone(opponentUid, opponentWorldId, opponentWorldCreatedAt, battleDamageDone, ref action, ref result))
			{
				return false;
			}
			
			// Each figure is paired with its counterpart, so for example an intermediate
			// minerals_earned of 120 against an action MineralsEarned of 120 sets
			// MineralsEarnedEquals to true.
			BattleTestResult btrs = new BattleTestResult(opponentUid, opponentWorldId, intermediateBattleResults.minerals_available, intermediateBattleResults.minerals_earned , intermediateBattleResults.uranium_available, intermediateBattleResults.uranium_earned ,intermediateBattleResults.stars, intermediateBattleResults.damage_percent
				, action.MineralsAvailable, action.MineralsEarned, action.UraniumAvailable, action.UraniumEarned, action.Stars, action.DamagePercent);
			result = JsonWriter.Serialize(btrs);
			battleTestResult = btrs.SuccessResult();
		}
		catch (Exception ex)
		{
			result = "Unknown error: " + ex.ToString();
			return false;
		}
		return true;
	}

	/// <summary>
	/// Executes a BattleAction with an empty damage map. If no error comes back, it reads minerals,
	/// uranium and gold_ore from the attacker's user resources in LibModel, counting a missing key
	/// as 0, and seeds IntermediateBattleResults with those values and the action's Parameters.
	/// </summary>
	bool RunBattleFirstTimeInDryModeWithEmptyDamageDoneAndGetIntermediateBattleResults(string opponentUid, int opponentWorldId, double opponentWorldCreatedAt, ref IntermediateBattleResults intermediateBattleResults, ref string result)
	{
		// FIRST RUN BATTLE IN DRY MODE TO GET PARAMETERS
		BattleAction action1 = new BattleAction(
			opponentUid, opponentWorldId, opponentWorldCreatedAt, new Dictionary<string, int>(), null, null, null, null, null, null, -1, null, true,
			MonoSingleton<SyncQueue>.Get.serverTimeSec,
			null, null, true, 0L, false, null, false, 0, true, 0);

		string error = action1.Execute(true, false, true, true);
		// CHECK RESULTS OF EXECUTING
		Dictionary<string, object> res = (Dictionary<string, object>)((Dictionary<string, object>)ClassSingleton<LibModel>.Get.world["user"])["resources"];
		// The resources are read before the error check, so a world without user or resources
		// throws even when Execute reported an error.
		if (string.IsNullOrEmpty(error))
		{
			int intermediateMinerals = 0;
			int intermediateUranium = 0;
			int intermediateGold_ore = 0;
			if (res.ContainsKey("minerals"))
				intermediateMinerals = int.Parse(res["minerals"].ToString());
			if (res.ContainsKey("uranium"))
				intermediateUranium = int.Parse(res["uranium"].ToString());
			if (res.ContainsKey("gold_ore"))
				intermediateGold_ore = int.Parse(res["gold_ore"].ToString());
			
			intermediateBattleResults = new IntermediateBattleResults(action1.Parameters, intermediateMinerals, intermediateUranium, intermediateGold_ore);
			intermediateBattleResults.intermediate_bt_run_parameters = action1.Parameters;
		}
		else
		{
			result = error;
			return false;
		}
		return true;
	}

	/// <summary>
	/// Each damage_done key must name an object in the opponent's map, otherwise the method fails.
	/// Its maximum HP comes from the config entry for the object's code, and
	/// UpdateResourcesForBuildingForDamage is called once per damage point with the HP remaining.
	/// For example, Hitpoints 500 and damage 3 give calls with 499, 498 and 497, and damage 0 gives
	/// no calls. The key must also parse as an int.
	/// </summary>
	bool SimulateBattleInIntermediateMode(Dictionary<string, int> battleDamageDone, IntermediateBattleResults intermediateBattleResults, ref string result)
	{
		Dictionary<string, object> buildingMap = (Dictionary<string, object>)ClassSingleton<LibModel>.Get.opponent["map"];
		Config cfg = MonoSingleton<Config>.Get;

		int killedBuildingCode = -1;
		int buildingMaximumHp;
		int buildingResHp = -1;
		Dictionary<string, object> item;
		foreach (KeyValuePair<string, int> kvp in battleDamageDone)
		{
			item = (Dictionary<string, object>)DictionaryUtils.GetValueOrDefault(buildingMap, kvp.Key, null);
			if (item == null)
			{
				result = "Not found map object by key at opponents world with. Key: " + kvp.Key;
				return false;
			}
			killedBuildingCode = int.Parse(item["code"].ToString());
			Dictionary<string, object> objInfo = LibProcessor.GetConfigItemByCode(killedBuildingCode);
			buildingMaximumHp = int.Parse(objInfo["Hitpoints"].ToString());
			
			// The hp before each shot is unknown, so the damage is simulated in a loop
			buildingResHp = buildingMaximumHp - kvp.Value;
			
			// Update the building's resources for every point of damage done to the building with the key from the response
			int damageInLoopTotal = 0;
			int damagePerLoop = 1;
			for (int i = 0; i < kvp.Value; i++)
			{
				damageInLoopTotal += damagePerLoop;
				intermediateBattleResults.UpdateResourcesForBuildingForDamage(int.Parse(kvp.Key), buildingMaximumHp - damageInLoopTotal);
			}
		}
		
		return true;
	}

	/// <summary>
	/// Executes the BattleAction with the full recorded damage map and then processes pending
	/// LibProcessor requests, whether or not Execute reported an error.
	/// </summary>
	bool RunBattleInNormalModeWithFinalDamageDone(string opponentUid, int opponentWorldId, double opponentWorldCreatedAt, Dictionary<string, int> battleDamageDone, ref BattleAction action, ref string result)
	{
		// SECOND RUN BATTLE WITH DAMAGE MAP
		action = new BattleAction(
			opponentUid, opponentWorldId, opponentWorldCreatedAt, battleDamageDone, null, null, null, null, null, null, -1, null, false,
			MonoSingleton<SyncQueue>.Get.serverTimeSec,
			null, null, false, 0L, false, null, false, 0, true, 0);
		
		string error = action.Execute(false, false, true, true);
		ClassSingleton<LibProcessor>.Get.ProcessRequests(false);
		if (!string.IsNullOrEmpty(error))
		{
			result = "Battle Action Error: " + error;
			return false;
		}
		return true;
	}


	/// <summary>
	/// Values are parsed as ints from their text, so a non-integer value throws. Iteration ends at
	/// the first null value, so later entries in enumeration order are not copied.
	/// </summary>
	public static Dictionary<string, int> ConverDictionaryToStringKeyIntValue(Dictionary<string, object> dic)
	{
		Dictionary<string, int> result = new Dictionary<string, int>();

		foreach (var kvp in dic)
		{
			if (kvp.Value == null)
				break;
			result.Add(kvp.Key, int.Parse(kvp.Value.ToString()));
		}
		return result;
	}
}

/// <summary>
/// Holds the intermediate and normal figures for one battle side by side, and the constructor
/// computes the six equality flags that SuccessResult checks.
/// </summary>
public class BattleTestResult
{
	public string OpponentUid;
	public int OpponentWorldId;
	public bool MineralsAvailableEquals = false;
	public bool MineralsEarnedEquals = false;
	public bool UraniumAvailableEquals = false;
	public bool UraniumEarnedEquals = false;
	public bool StarsEquals = false;
	public bool DamageEquals = false;

	public int MineralsAvailable_Intermediate;
	public int MineralsAvailable;
	public int MineralsEarned_Intermediate;
	public int MineralsEarned;

	public int UraniumAvailable_Intermediate;
	public int UraniumAvailable;
	public int UraniumEarned_Intermediate;
	public int UraniumEarned;
	public int Stars_Intermediate;
	public int Stars;
	public int DamagePercents_Intermediate;
	public int DamagePercents;

	/// <summary>
	/// LogInfo creates its entries through this constructor, which leaves every equality flag
	/// false.
	/// </summary>
	BattleTestResult()
	{

	}

	public BattleTestResult( string OpponentUid, int OpponentWorldId, 
		int MineralsAvailable_Intermediate, int MineralsEarned_Intermediate, int UraniumAvailable_Intermediate, int UraniumEarned_Intermediate, int Stars_Intermediate , int DamagePercents_Intermediate
		, int MineralsAvailable, int MineralsEarned, int UraniumAvailable, int UraniumEarned, int Stars, int DamagePercents)
	{
		this.OpponentUid = OpponentUid;
		this.OpponentWorldId = OpponentWorldId;

		this.MineralsAvailable_Intermediate = MineralsAvailable_Intermediate;
		this.MineralsEarned_Intermediate = MineralsEarned_Intermediate;
		this.UraniumAvailable_Intermediate = UraniumAvailable_Intermediate;
		this.UraniumEarned_Intermediate = UraniumEarned_Intermediate;
		this.Stars_Intermediate = Stars_Intermediate;
		this.DamagePercents_Intermediate = DamagePercents_Intermediate;

		this.MineralsAvailable = MineralsAvailable;
		this.MineralsEarned = MineralsEarned;
		this.UraniumAvailable = UraniumAvailable;
		this.UraniumEarned = UraniumEarned;
		this.Stars = Stars;
		this.DamagePercents = DamagePercents;

		this.MineralsAvailableEquals = (this.MineralsAvailable_Intermediate == MineralsAvailable);
		this.MineralsEarnedEquals = (this.MineralsEarned_Intermediate == MineralsEarned);
		this.UraniumAvailableEquals = (this.UraniumAvailable_Intermediate == UraniumAvailable);
		this.UraniumEarnedEquals = (this.UraniumEarned_Intermediate == UraniumEarned);
		this.StarsEquals = (this.Stars_Intermediate == Stars);
		this.DamageEquals = (this.DamagePercents_Intermediate == DamagePercents);
	
	}

	/// <summary>
	/// Keyed by object id and shared statically; BattleAction clears it before each battle.
	/// </summary>
	public static Dictionary<int, BattleTestResult> Log = new Dictionary<int, BattleTestResult>();

	public override string ToString()
	{
		// Reports only whether the earned resources match, not the other four comparisons.
		return  AreEarnedResourcesEquals.ToString();
	}

	/// <summary>
	/// Creates an entry the first time an id is seen. Only a positive amount overwrites a stored
	/// value, so 0 or a negative amount keeps the earlier figure, and normalMode chooses whether
	/// the normal or the intermediate side is written.
	/// </summary>
	public static void LogInfo(int objId, int mineralsEarned, int uraniumEarned, bool normalMode)
	{
		BattleTestResult btr;
		if (Log.ContainsKey(objId))
		{
			btr = Log[objId];
		}
		else
		{
			btr = new BattleTestResult();
			Log.Add(objId, btr);
		}


		if (normalMode)
		{
			if(mineralsEarned > 0)
			btr.MineralsEarned = mineralsEarned;
			if (uraniumEarned > 0)
			btr.UraniumEarned = uraniumEarned;
		}
		else
		{
			if(mineralsEarned > 0)
			btr.MineralsEarned_Intermediate = mineralsEarned;
			if (uraniumEarned > 0)
			btr.UraniumEarned_Intermediate = uraniumEarned;
		}
	}

	public bool AreEarnedResourcesEquals
	{
		get
		{
			// Compares earned minerals and uranium only, with available resources, stars and
			// damage left out.
			return (this.MineralsEarned == MineralsEarned_Intermediate && this.UraniumEarned == UraniumEarned_Intermediate);
		}
	}

	/// <summary>
	/// A battle passes only if all six paired values match.
	/// </summary>
	public bool SuccessResult()
	{
		if(!MineralsAvailableEquals)
			return false;
		if(!MineralsEarnedEquals)
			return false;
		if(!UraniumAvailableEquals)
			return false;
		if(!UraniumEarnedEquals)
			return false;
		if(!StarsEquals)
			return false;
		if(!DamageEquals)
			return false;
		return true;
	}
}

/// <summary>
/// One recorded battle as deserialized from JSON. BattleResult must hold opponent_uid,
/// opponent_world_id, opponent_world_created_at and damage_done for BattleSimulation to get past
/// its setup.
/// </summary>
public class BattleTest
{
	public bool PVP;
	public Dictionary<string, object> Attaker;
	public Dictionary<string, object> Opponent;
	public Dictionary<string, object> BattleTrophies;
	public Dictionary<string, object> BattleResult;

	public BattleTest()
	{
	}

	/// <summary>
	/// A null input gives an empty dictionary rather than throwing.
	/// </summary>
	public static Dictionary<string, object> ConverDictionaryToStringKeyObjectValue(Dictionary<string, int> dic)
	{
		Dictionary<string, object> result = new Dictionary<string, object>();

		if (dic == null)
			return result;

		foreach (var kvp in dic)
		{
			result.Add(kvp.Key, kvp.Value);
		}
		return result;
	}
}

/// <summary>
/// Root object of the JSON resource that ReadBattlesInfoAndGenerateTestActions deserializes.
/// </summary>
public class BattlesTest
{
	public BattleTest[] Battles;
	
	public BattlesTest()
	{
	}
}


public class DeployedUnitTest
{
	public int ClassId;
	public int X;
	public int Y;

	public DeployedUnitTest(int classId, int x, int y)
	{
		this.ClassId = classId;
		this.X = x;
		this.Y = y;
	}

	/// <summary>
	/// Keyed by deploy time and kept in ascending order, which GetUnitsWithDeployTimeLessOrEqualTo
	/// relies on to stop early.
	/// </summary>
	public static SortedDictionary<long,DeployedUnitTest> DeployedUnits = new SortedDictionary<long, DeployedUnitTest>();
		
	/// <summary>
	/// The previous queue is cleared first. The method returns false without adding anything when
	/// deployed_units is absent.
	/// </summary>
	public static bool SetDeployedUnits(Dictionary<string, object> BattleResult)
	{
		DeployedUnits.Clear();
		
		if (BattleResult.ContainsKey("deployed_units") == false)
			return false;

		Dictionary<string, object> dus = (Dictionary<string, object>) BattleResult["deployed_units"];
		int classId = -1;
		long at = -1;
		int x = -1,
			y = -1;
		foreach (var kvp in dus)
		{
			// The key's last digit is replaced by 0 to form the class id, so a key of 10103 gives
			// 10100.
			classId = int.Parse(System.Text.RegularExpressions.Regex.Replace(kvp.Key, @"\d$", "0"));
			Dictionary<string, object>[] deployedUnits = (Dictionary<string, object>[])kvp.Value;
			foreach (Dictionary<string, object> du in deployedUnits)
			{
				at = long.Parse(du["at"].ToString());
				x = int.Parse(du["x"].ToString());
				y = int.Parse(du["y"].ToString());
				// Deploy times are dictionary keys, so two units deployed at the same time make
				// Add throw.
				DeployedUnits.Add(at, new DeployedUnitTest(classId, x, y));
			}
		}

		return true;
	}

	/// <summary>
	/// Because the keys are sorted, the scan stops at the first time later than the limit. For
	/// times 100, 250 and 400 and a limit of 250, it returns the first two and leaves 400 queued.
	/// Removal happens after the scan because changing the dictionary would invalidate the
	/// enumerator.
	/// </summary>
	public static List<KeyValuePair<long, DeployedUnitTest>> GetUnitsWithDeployTimeLessOrEqualTo(long time)
	{
		SortedDictionary<long, DeployedUnitTest>.Enumerator iterator = DeployedUnits.GetEnumerator();
		List<KeyValuePair<long, DeployedUnitTest>> res = new List<KeyValuePair<long, DeployedUnitTest>>();
		while (iterator.MoveNext())
		{
			if (iterator.Current.Key <= time)
			{
				res.Add(iterator.Current);
			}
			else break;
		}
		foreach (KeyValuePair<long,DeployedUnitTest> keyValuePair in res)
		{
			DeployedUnits.Remove(keyValuePair.Key);
		}
		return res;
	}
}
