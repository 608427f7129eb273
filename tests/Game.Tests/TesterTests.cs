using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The in-game test runner: a Tester set in the scene with a pack's class name runs the pack's tests in order, each
/// on a fresh map, polls every action until it reports completed, checks its value and logs what passed and failed.
/// The game's own packs expect the original configs and stale AI calls (AI.Init with null collections), so the pack
/// here is a small one over the Tester's own map helpers.
/// </summary>
public class TesterTests
{
    [Fact]
    public void RunnerPollsActionsUntilCompletedChecksTheirValuesAndLogsTheOutcome()
    {
        BattleScene.Start();
        List<string> log = new List<string>();
        Application.RegisterLogCallback((message, stack, type) => log.Add(message));
        ProbePack.Polls = 0;
        ProbePack.ObjectsAtSecondTest = -1;

        GameObject go = new GameObject("Tester");
        go.SetActive(false);
        go.AddComponent<Tester>().TestsPackName = typeof(ProbePack).Name;
        go.SetActive(true);
        Assert.True(TestHost.StepUntil(() => log.Any(l => l.Contains("Tests pack ProbePack finished")), 200, 0.1f));

        string all = string.Join("\n", log);
        Assert.Contains("PASSED Map / turret", all);           // no expected value: no check
        Assert.Equal(3, ProbePack.Polls);                       // polled every frame until completed
        Assert.Contains("PASSED Map / slow", all);              // compared with Equals
        Assert.Contains("PASSED Map / objects", all);           // compared with the action's comparer
        Assert.Contains("Test PASSED: Map", all);
        Assert.Equal(0, ProbePack.ObjectsAtSecondTest);         // the next test starts on a fresh map
        Assert.Contains("FAILED Broken / wrong: expected 2, got 1", all);
        Assert.Contains("FAILED Broken / throws: System.InvalidOperationException: boom", all);
        Assert.Contains("FAILED Broken / never: not completed in 0.5 s", all);
        Assert.Contains("FAILED Broken / no result: the action reported no result", all);
        Assert.Contains("Test FAILED: Broken", all);
        Assert.Contains("Tests pack ProbePack finished: 1 passed, 1 failed", all);
    }

    /// <summary>
    /// The game's BattleResultsCompareTestsPack over a recorded battle (test data standing in for the Resources file
    /// Tests/battle/battleDefeat): the results the battle view estimates from an intermediate dry run and the damage
    /// match those of the real battle action.
    /// </summary>
    [Fact]
    public void ResultsComparePackPassesOnARecordedBattle()
    {
        BattleScene.Start();
        Host.ResourcesFolder = System.IO.Path.Combine(TestHost.RepoRoot, "tests", "Game.Tests", "Data", "Resources");
        List<string> log = new List<string>();
        Application.RegisterLogCallback((message, stack, type) => log.Add(message));

        new GameObject("Tester").AddComponent<Tester>().TestsPackName = "BattleResultsCompareTestsPack";
        Assert.True(TestHost.StepUntil(() => log.Any(l => l.Contains("finished")), 50, 0.1f));

        string all = string.Join("\n", log);
        Assert.Contains("PASSED Battle Result Compare Test / battle_0", all);
        Assert.Contains("Tests pack BattleResultsCompareTestsPack finished: 1 passed, 0 failed", all);
        // The real run took the loot, half the opponent's minerals, into the attacker's world.
        Assert.Equal(1100, LibModel.instance.Get("user", "resources", "minerals"));
    }

    [Fact]
    public void UnknownPackIsReported()
    {
        BattleScene.Start();
        List<string> log = new List<string>();
        Application.RegisterLogCallback((message, stack, type) => log.Add(message));
        new GameObject("Tester").AddComponent<Tester>().TestsPackName = "NoSuchPack";
        Host.Step(0.1f);
        Assert.Contains(log, l => l.Contains("Unknown tests pack: NoSuchPack"));
    }
}

public class ProbePack : TestsPackBase
{
    public static int Polls;
    public static int ObjectsAtSecondTest;

    public ProbePack(Tester tester) : base(tester)
    {
    }

    public override IEnumerator InitTestsRoutine()
    {
        Tests.Add("Map", new TestBase("Map", new[]
        {
            new TestAction("turret", 0, 0, _tester.AddMilitarySize1TestFormat, null, null, new Int2(10, 10)),
            new TestAction("marine", 0, 0, _tester.AddUnitTestFormat, null, null, new Int2(0, 0), BattleScene.Marine),
            new TestAction("slow", 0, 0, Slow, 3),
            new TestAction("objects", 0, 0, args => new TestResult(true, _tester.MapObjects.Values.ToList()), 1, _tester.ListLengthComparer),
        }));
        Tests.Add("Broken", new TestBase("Broken", new[]
        {
            new TestAction("wrong", 0, 0, args => { ObjectsAtSecondTest = _tester.MapObjects.Count; return new TestResult(true, 1); }, 2),
            new TestAction("throws", 0, 0, args => { throw new InvalidOperationException("boom"); }),
            new TestAction("never", 0, 0.5f, args => new TestResult(false, null)),
            new TestAction("no result", 0, 0, args => null),
        }));
        Initialized = true;
        yield return null;
    }

    TestResult Slow(params object[] args)
    {
        Polls++;
        return new TestResult(Polls == 3, Polls);
    }
}
