/*
 * Builds a pack of scripted game tests and the check callbacks they run. Each builder returns a
 * TestBase holding an ordered TestAction array: lay out blocks, military and resource objects,
 * spawn units, build paths, then call one callback from this class. Each callback reads its
 * arguments from an object array in the order the action lists them. It returns a TestResult whose
 * first argument is the completed flag and whose second is the observed value, which is checked
 * against the expected value and comparer named in the action. The unit-stepping callbacks keep
 * progress between calls in _firstCall and in lists owned by the action, while the AI callbacks
 * drive the shared AI instance until every unit or every tower is gone.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

using UnityEngine;

/// <summary>
/// The builders only assemble data. The actual checks run later, when each TestAction's callback
/// delegate is invoked, so those callbacks see _tester.Units and _tester.MapObjects as they are at
/// that moment, not as they were at registration.
/// </summary>
public class AITestsPack : TestsPackBase
{
    /// <summary>
    /// Progress flags keyed by a string made of the callback name, sometimes followed by unit code
    /// and player index. A missing key or a true value means the next call starts a fresh run and
    /// clears the caller's attacked and targets lists. False means a run is under way and those
    /// lists keep growing. Callbacks set the flag back to true when they report completion, so
    /// running the same test again starts from empty lists.
    /// </summary>
    private Dictionary<string, bool> _firstCall = new Dictionary<string, bool>();

    /// <summary>
    /// The tester is stored by the base class and reached here as _tester. Every layout helper,
    /// every comparer, and the Units and MapObjects maps the callbacks inspect come from that one
    /// object.
    /// </summary>
    public AITestsPack(Tester tester) : base(tester)
    {
    }

    /// <summary>
    /// Each Tests.Add call runs its builder at once. So every TestAction array, every expected list
    /// and the AI.GetInstance() reference are created here during registration, and only the
    /// callbacks are left to run later. The dictionary key is a separate string from the display
    /// title passed to TestBase.
    /// </summary>
    public override System.Collections.IEnumerator InitTestsRoutine()
    {
        // These three length tests use the same two block rectangles and spawn three units at the
        // origin. They differ in which wall sides are laid and in the military object's size, and
        // the expected lengths follow those changes.
        Tests.Add("ShortestPathLength1", ShortestPathLength1());
        Tests.Add("ShortestPathLength2", ShortestPathLength2());
        Tests.Add("ShortestPathLength3", ShortestPathLength3());

        // ShortestPathValues repeats the ShortestPathLength1 layout exactly but checks every point
        // of the path, not just how many there are.
        Tests.Add("ShortestPathValues", ShortestPathValues());

        Tests.Add("FavouriteTarget", FavouriteTarget());

        ////UnitPath new tests


        Tests.Add("CanBuildPathThroughWalls", CanBuildPathThroughWalls());
        // The UnitPath tests below drive one unit at a time through MoveGetTargetOnStop or
        // MoveToTargetAndDestroyIt. Each call advances the unit by one step, and the result is
        // incomplete until a stop condition holds.
        Tests.Add("CanTargetWalls", CanTargetWalls());
        Tests.Add("CanAttackTarget", CanAttackTarget());
        Tests.Add("CanAttackWalls", CanAttackWalls());
        Tests.Add("CanAttackWallsAndDestroyFinalTarget", CanAttackWallsAndDestroyFinalTarget());
        Tests.Add("CanAttackTargetThroughWalls", CanAttackTargetThroughWalls());
        Tests.Add("CanAttackTargetThroughWallsRebuildPath", CanAttackTargetThroughWallsRebuildPath());
        Tests.Add("CanDestroyAllTargetsWallsRebuildPath", CanDestroyAllTargetsWallsRebuildPath());
        Tests.Add("ShortestPathDoubleWallMelee", ShortestPathDoubleWallMelee());
        Tests.Add("ShortestPathDoubleWallRange", ShortestPathDoubleWallRange());
        Tests.Add("ShortestPathDoubleWallMelee2", ShortestPathDoubleWallMelee2());

        ////AI new tests
        Tests.Add("AITowers", AITowers());
        
        // StressTest1 spawns 125 units and steps all of them together through
        // MoveAllUnitsToTargetAndDestroyIt.
        Tests.Add("StressTest1", StressTest1());

        
        // The remaining tests hand control to the AI and use RunAITest3, RunAITest4, RunAITest5,
        // RunAITest1 and TurretShouldAttackIfPointIsInRange as their final step.
        Tests.Add("Devastator splash attack", DevastatorSplashAttack());
        Tests.Add("Turret should not attack closer than minimal range", TurretShouldNotAttackCloserThanMinRange());
        Tests.Add("Turret splash attack", TurretSplashAttack());
        Tests.Add("Walls pathfinding", WallsPathFinding());
        Tests.Add("Turret should attack unit if its final point is reachable", TurretShouldAttack());
        // Speed goes back to 1 after registration. The AI callbacks raise it to 4 on every call
        // and drop it back to 1 on the call that reports completion.
        MonoSingleton<App>.get.Speed = 1;
        // The flag is set before the routine's only yield, so every test is already in Tests by
        // the time Initialized reads true.
        Initialized = true;
        yield return null;
    }

    /// <summary>
    /// Layout: blocks (4,4)-(10,15) and (15,15)-(18,19) with all four sides walled, a size-1
    /// military object at (20,20), and three units at (0,0). After BuildAllPaths, each unit's path
    /// length is checked with ListLengthComparer.
    /// </summary>
    private TestBase ShortestPathLength1()
    {
        // These expected counts match the point lists in ShortestPathValues. The marine list and
        // the thor list each hold 26 points, and the ghost list holds 24.
        int marlength = 26;
        int ghlength = 24;
        int thorlength = 26;
        // Each GetPath action passes a literal unit key and player index 0, which become list[0]
        // and list[1]. The key has to match the code the unit was created under in the Create Unit
        // actions above; otherwise GetPath finds nothing and returns a null path.
        TestBase test = new TestBase("Shortest Path Length #1",
                                       new TestAction[]{  new TestAction("block#1", 0.0f, 0.0f, _tester.AddBlockTestFormat, null, null, new Int2(4, 4), new Int2(10, 15), Side.Right | Side.Left | Side.Top | Side.Bottom),
                                                          new TestAction("block#2", 0.0f, 0.0f, _tester.AddBlockTestFormat, null, null, new Int2(15, 15), new Int2(18, 19), Side.Right | Side.Left | Side.Top | Side.Bottom),
                                                          new TestAction("military#1", 0.0f, 0.0f, _tester.AddMilitarySize1TestFormat, null, null, new Int2(20, 20)),
                                                          new TestAction("Create Unit Marine", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(0,0), 101),
                                                          new TestAction("Create Unit Ghost", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(0, 0), 701),
                                                          new TestAction("Create Unit Thor", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(0, 0), 401),
                                                          new TestAction("buildpaths", 0.0f, 0.0f, _tester.BuildAllPaths, null, null, false),
                                                          new TestAction("Marine Shortest Path", 0.0f, 0.0f, GetPath, marlength, _tester.ListLengthComparer, 101,0), 
                                                          new TestAction("Ghost Shortest Path", 0.0f, 0.0f, GetPath, ghlength, _tester.ListLengthComparer, 701,0),
                                                          new TestAction("Thor shortest path", 0.0f, 0.0f, GetPath, thorlength, _tester.ListLengthComparer, 401,0),
                                                        }
                                      );
        // The TestBase is returned without running anything; its actions execute when the runner
        // reaches this test.
        return test;
    }

    /// <summary>
    /// Same units and expected lengths as #1, but block#1 has no Top wall and block#2 has no Bottom
    /// wall. The expected lengths stay at 26, 24 and 26.
    /// </summary>
    private TestBase ShortestPathLength2()
    {
        // The expected lengths are unchanged from ShortestPathLength1 even though two wall sides
        // are missing.
        int marlength = 26;
        int ghlength = 24;
        int thorlength = 26;
        // Only the Side flags differ from the #1 layout. Everything else, including the military
        // object at (20,20), is the same.
        TestBase test = new TestBase("Shortest Path Length #2",
                                       new TestAction[]{  new TestAction("block#1", 0.0f, 0.0f, _tester.AddBlockTestFormat, null, null, new Int2(4, 4), new Int2(10, 15), Side.Right | Side.Left | Side.Bottom),
                                                          new TestAction("block#2", 0.0f, 0.0f, _tester.AddBlockTestFormat, null, null, new Int2(15, 15), new Int2(18, 19), Side.Right | Side.Left | Side.Top),
                                                          new TestAction("military#1", 0.0f, 0.0f, _tester.AddMilitarySize1TestFormat, null, null, new Int2(20, 20)),
                                                          new TestAction("Create Unit Marine", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(0,0), 101),
                                                          new TestAction("Create Unit Ghost", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(0, 0), 701),
                                                          new TestAction("Create Unit Thor", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(0, 0), 401),
                                                          new TestAction("buildpaths", 0.0f, 0.0f, _tester.BuildAllPaths, null, null, false),
                                                          new TestAction("Marine Shortest Path", 0.0f, 0.0f, GetPath, marlength, _tester.ListLengthComparer, 101,0), 
                                                          new TestAction("Ghost Shortest Path", 0.0f, 0.0f, GetPath, ghlength, _tester.ListLengthComparer, 701,0),
                                                          new TestAction("Thor shortest path", 0.0f, 0.0f, GetPath, thorlength, _tester.ListLengthComparer, 401,0),
                                                        }
                                      );
        return test;
    }


    /// <summary>
    /// Same partial walls as #2, but the military object is created with AddMilitarySize3TestFormat
    /// at (20,20).
    /// </summary>
    private TestBase ShortestPathLength3()
    {
        // Each expected length is one less than in #1 and #2: 26 becomes 25 and 24 becomes 23,
        // after the switch to the size-3 military object.
        int marlength = 25;
        int ghlength = 23;
        int thorlength = 25;
        // Units are created here with UnitCodes constants, but the GetPath actions look them up
        // with the literals 101, 701 and 401. Both sides must resolve to the same Units key for
        // the lookups to succeed.
        TestBase test = new TestBase("Shortest Path Length #3",
                                       new TestAction[]{  new TestAction("block#1", 0.0f, 0.0f, _tester.AddBlockTestFormat, null, null, new Int2(4, 4), new Int2(10, 15), Side.Right | Side.Left | Side.Bottom),
                                                          new TestAction("block#2", 0.0f, 0.0f, _tester.AddBlockTestFormat, null, null, new Int2(15, 15), new Int2(18, 19), Side.Right | Side.Left | Side.Top),
                                                          new TestAction("military#1", 0.0f, 0.0f, _tester.AddMilitarySize3TestFormat, null, null, new Int2(20, 20)),
                                                          new TestAction("Create Unit Marine", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(0,0), UnitCodes.Marine),
                                                          new TestAction("Create Unit Ghost", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(0, 0), UnitCodes.Ghost),
                                                          new TestAction("Create Unit Thor", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(0, 0), UnitCodes.Thor),
                                                          new TestAction("buildpaths", 0.0f, 0.0f, _tester.BuildAllPaths, null, null, false),
                                                          new TestAction("Marine Shortest Path", 0.0f, 0.0f, GetPath, marlength, _tester.ListLengthComparer, 101,0), 
                                                          new TestAction("Ghost Shortest Path", 0.0f, 0.0f, GetPath, ghlength, _tester.ListLengthComparer, 701,0),
                                                          new TestAction("Thor shortest path", 0.0f, 0.0f, GetPath, thorlength, _tester.ListLengthComparer, 401,0),
                                                        }
                                      );
        return test;
    }



    #region check shortest path

    /// <summary>
    /// The three lists double as the expected values for ListValuesComparer and as overlay data
    /// that ShowPathValues draws on screen.
    /// </summary>
    private TestBase ShortestPathValues()
    {
        // Route: diagonal from (1,1) to (3,3), along y=3 to (10,3), diagonal to (19,12), then
        // straight along x=19 to (19,19). That gives 3+7+9+7 = 26 points, and the last point sits
        // one cell diagonally from the military object at (20,20).
        var marplaniii = new List<Int2>() {
                                                                    new Int2(1, 1),
                                                                    new Int2(2, 2), 
                                                                    new Int2(3, 3),
                                                                    new Int2(4, 3),
                                                                    new Int2(5, 3),
                                                                    new Int2(6, 3),
                                                                    new Int2(7, 3),
                                                                    new Int2(8, 3),
                                                                    new Int2(9, 3),
                                                                    new Int2(10, 3),
                                                                    new Int2(11, 4),
                                                                    new Int2(12, 5),
                                                                    new Int2(13, 6),
                                                                    new Int2(14, 7),
                                                                    new Int2(15, 8),
                                                                    new Int2(16, 9), 
                                                                    new Int2(17, 10),
                                                                    new Int2(18, 11),
                                                                    new Int2(19, 12),
                                                                    new Int2(19, 13), 
                                                                    new Int2(19, 14),
                                                                    new Int2(19, 15),
                                                                    new Int2(19, 16),
                                                                    new Int2(19, 17),
                                                                    new Int2(19, 18), 
                                                                    new Int2(19, 19),
                                                             };

        // The ghost list follows the same route as the marine list but stops at (19,17), two cells
        // short along x=19. That gives 3+7+9+5 = 24 points, matching ghlength.
        var ghostplani = new List<Int2>() {
                                                                    new Int2(1, 1), 
                                                                    new Int2(2, 2), 
                                                                    new Int2(3, 3),
                                                                    new Int2(4, 3),
                                                                    new Int2(5, 3),
                                                                    new Int2(6, 3),
                                                                    new Int2(7, 3),
                                                                    new Int2(8, 3),
                                                                    new Int2(9, 3),
                                                                    new Int2(10, 3),
                                                                    new Int2(11, 4),
                                                                    new Int2(12, 5),
                                                                    new Int2(13, 6),
                                                                    new Int2(14, 7),
                                                                    new Int2(15, 8),
                                                                    new Int2(16, 9),
                                                                    new Int2(17, 10),
                                                                    new Int2(18, 11),
                                                                    new Int2(19, 12), 
                                                                    new Int2(19, 13),
                                                                    new Int2(19, 14),
                                                                    new Int2(19, 15),
                                                                    new Int2(19, 16),
                                                                    new Int2(19, 17),
                                                        };

        // The thor list is identical to the marine list point for point: 26 points ending at
        // (19,19).
        var thorpala = new List<Int2>() {
                                                                    new Int2(1, 1),
                                                                    new Int2(2, 2),
                                                                    new Int2(3, 3),
                                                                    new Int2(4, 3),
                                                                    new Int2(5, 3),
                                                                    new Int2(6, 3),
                                                                    new Int2(7, 3),
                                                                    new Int2(8, 3),
                                                                    new Int2(9, 3),
                                                                    new Int2(10, 3),
                                                                    new Int2(11, 4),
                                                                    new Int2(12, 5),
                                                                    new Int2(13, 6),
                                                                    new Int2(14, 7),
                                                                    new Int2(15, 8),
                                                                    new Int2(16, 9),
                                                                    new Int2(17, 10),
                                                                    new Int2(18, 11),
                                                                    new Int2(19, 12),
                                                                    new Int2(19, 13), 
                                                                    new Int2(19, 14),
                                                                    new Int2(19, 15),
                                                                    new Int2(19, 16),
                                                                    new Int2(19, 17),
                                                                    new Int2(19, 18),
                                                                    new Int2(19, 19),
                                                        };
        // The three lists are passed twice: once inside the GetPath actions as expected values,
        // and once as trailing TestBase arguments after ShowPathValues, so the same lists are
        // drawn.
        TestBase test = new TestBase("Shortest Path Values",
                                       new TestAction[]{  new TestAction("block#1", 0.0f, 0.0f, _tester.AddBlockTestFormat, null, null, new Int2(4, 4), new Int2(10, 15), Side.Right | Side.Left | Side.Top | Side.Bottom),
                                                          new TestAction("block#2", 0.0f, 0.0f, _tester.AddBlockTestFormat, null, null, new Int2(15, 15), new Int2(18, 19), Side.Right | Side.Left | Side.Top | Side.Bottom),
                                                          new TestAction("military#1", 0.0f, 0.0f, _tester.AddMilitarySize1TestFormat, null, null, new Int2(20, 20)),
                                                          new TestAction("Create Unit Marine", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(0,0), UnitCodes.Marine),
                                                          new TestAction("Create Unit Ghost", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(0, 0), UnitCodes.Ghost),
                                                          new TestAction("Create Unit Thor", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(0, 0), UnitCodes.Thor),
                                                          new TestAction("buildpaths", 0.0f, 0.0f, _tester.BuildAllPaths, null, null, false),
                                                          new TestAction("Marine Shortest Path Values", 0.0f, 0.0f, GetPath, marplaniii, _tester.ListValuesComparer, 101,0), 
                                                          new TestAction("Ghost Shortest Path Values", 0.0f, 0.0f, GetPath, ghostplani, _tester.ListValuesComparer, 701,0), 
                                                          new TestAction("Thor shortest path Values", 0.0f, 0.0f, GetPath, thorpala, _tester.ListValuesComparer, 401,0), 
                                                        },
                                      ShowPathValues, marplaniii, ghostplani, thorpala
                                      );
        return test;
    }

    /// <summary>
    /// Draws every point of each path as an "X" label through immediate-mode GUI, so it only has an
    /// effect when called during an OnGUI pass. Grid cell (x, y) maps to a 20x20-pixel rect at
    /// (x*20, y*20); for example, (19,12) is drawn at (380, 240).
    /// </summary>
    private void ShowPathValues(params object[] list)
    {
        // The current GUI.color is saved here and restored after the loop, so the tint used for
        // the marks does not carry over into GUI drawn after this call.
        Color pervColor = GUI.color;
        for (int i = 0; i < list.Length; i++)
        {
            // Each argument is cast to List<Int2>. A null entry skips drawing for that slot, and
            // the other lists are still drawn.
            List<Int2> path = (List<Int2>)list[i];
            if (path != null)
            {
                // The tint is set once per non-null list, and every label in that list uses it.
                GUI.color = new Color(255, 0, 0, 0.35f);
                for (int x = 0; x < path.Count; x++)
                {
                    // The label's origin is the cell index times 20 pixels on both axes, so
                    // adjacent path points produce adjacent, non-overlapping 20-pixel boxes.
                    GUI.Label(new Rect(path[x].x * 20, path[x].y * 20, 20f, 20f), "X");
                }
            }

        }
        // Restoring the saved color here covers the case where the loop changed GUI.color.
        GUI.color = pervColor;
    }

    #endregion

    #region check favourite target

    /// <summary>
    /// Two targets: military at (24,26) and resource at (26,24), with the same two walled blocks as
    /// ShortestPathLength1. GetPathFinalPoint returns only the last point of each unit's path, and
    /// that point is compared with the Int2 given as the expected value.
    /// </summary>
    private TestBase FavouriteTarget()
    {
        // The marine's expected end (23,25) is one cell diagonally from the military object at
        // (24,26). The devastator's (25,23) is one cell diagonally from the resource at (26,24).
        // The ghost's expected end is (23,21).
        TestBase test = new TestBase("Favourite Target",
                                      new TestAction[]{  new TestAction("block#1", 0.0f, 0.0f, _tester.AddBlockTestFormat, null, null, new Int2(4, 4), new Int2(10, 15), Side.Right | Side.Left | Side.Top | Side.Bottom),
                                                         new TestAction("block#2", 0.0f, 0.0f, _tester.AddBlockTestFormat, null, null, new Int2(15, 15), new Int2(18, 19), Side.Right | Side.Left | Side.Top | Side.Bottom),
                                                         new TestAction("military#1", 0.0f, 0.0f, _tester.AddMilitarySize1TestFormat, null, null, new Int2(24, 26)),
                                                         new TestAction("resource#1", 0.0f, 0.0f, _tester.AddResourceSize1TestFormat, null, null, new Int2(26, 24)),
                                                         new TestAction("Create Unit Marine", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(0,0), UnitCodes.Marine),
                                                         new TestAction("Create Unit Ghost", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(0, 0), UnitCodes.Ghost),
                                                         new TestAction("Create Unit Devastator", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(0, 0), UnitCodes.Devastator),
                                                         new TestAction("buildpaths", 0.0f, 0.0f, _tester.BuildAllPaths, null, null, false),
                                                         new TestAction("Marine builds path to favourite target", 0.0f, 0.0f, GetPathFinalPoint, new Int2(23, 25), null, 101,0), 
                                                         new TestAction("Devastator builds path  to favourite target", 0.0f, 0.0f, GetPathFinalPoint, new Int2(25, 23), null, 901,0),
                                                         new TestAction("Ghost builds path to favourite target", 0.0f, 0.0f, GetPathFinalPoint, new Int2(23, 21), null, 701,0),
                                                        }
                                      );
        return test;
    }

    #endregion


    #region new UnitPath tests

    /// <summary>
    /// Block (10,10)-(20,20) is closed on all four sides, and both targets are placed inside it.
    /// The path has to end inside the enclosure even though no opening exists.
    /// </summary>
    private TestBase CanBuildPathThroughWalls()
    {
        // The expected endpoints (11,17) and (17,11) lie inside the box, each one cell diagonally
        // from the military object at (12,18) or the resource at (18,12).
        TestBase test = new TestBase("Can Build Path Through Walls",
                                       new TestAction[]{  new TestAction("block#1", 0.0f, 0.0f, _tester.AddBlockTestFormat, null, null, new Int2(10, 10), new Int2(20, 20), Side.Right | Side.Left | Side.Top | Side.Bottom),
                                                          new TestAction("military#1", 0.0f, 0.0f, _tester.AddMilitarySize1TestFormat, null, null, new Int2(12, 18)),
                                                          new TestAction("resource#1", 0.0f, 0.0f, _tester.AddResourceSize1TestFormat, null, null, new Int2(18, 12)),
                                                          new TestAction("Create Unit Marine", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(0,0), UnitCodes.Marine),
                                                          new TestAction("Create Unit Devastator", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(0, 0), UnitCodes.Devastator),
                                                          new TestAction("buildpaths", 0.0f, 0.0f, _tester.BuildAllPaths, null, null, false),
                                                          new TestAction("Marine builds path through walls", 0.0f, 0.0f, GetPathFinalPoint, new Int2(11, 17), null, 101,0), 
                                                          new TestAction("Devastator builds path through walls", 0.0f, 0.0f, GetPathFinalPoint, new Int2(17, 11), null, 901,0),
                                                        }
                                      );
        return test;
    }

    /// <summary>
    /// Same closed-box layout as CanBuildPathThroughWalls, but the check is the type of target each
    /// unit picks once it can no longer move.
    /// </summary>
    private TestBase CanTargetWalls()
    {
        // MoveGetTargetOnStop returns incomplete while the unit can still move. On the call where
        // CanMoveBattle is false, it returns the target type, which must equal MapObjectType.Wall.
        TestBase test = new TestBase("Can Target Walls",
                                       new TestAction[]{  new TestAction("block#1", 0.0f, 0.0f, _tester.AddBlockTestFormat, null, null, new Int2(10, 10), new Int2(20, 20), Side.Right | Side.Left | Side.Top | Side.Bottom),
                                                          new TestAction("military#1", 0.0f, 0.0f, _tester.AddMilitarySize1TestFormat, null, null, new Int2(12, 18)),
                                                          new TestAction("resource#1", 0.0f, 0.0f, _tester.AddResourceSize1TestFormat, null, null, new Int2(18, 12)),
                                                          new TestAction("Create Unit Marine", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(0,0), UnitCodes.Marine),
                                                          new TestAction("Create Unit Devastator", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(0, 0), UnitCodes.Devastator),
                                                          new TestAction("buildpaths", 0.0f, 0.0f, _tester.BuildAllPaths, null, null, false),
                                                          new TestAction("Marine is targeting wall", 0.0f, 0.0f, MoveGetTargetOnStop, MapObjectType.Wall, null, 101,0), 
                                                          new TestAction("Devastator is targeting wall", 0.0f, 0.0f,  MoveGetTargetOnStop, MapObjectType.Wall, null, 901,0),
                                                        }
                                      );
        return test;
    }

    /// <summary>
    /// Block#1 omits the Left side, and the resource is at (17,12) rather than (18,12). The last
    /// argument, true, makes MoveToTargetAndDestroyIt finish as soon as the first target is
    /// destroyed.
    /// </summary>
    private TestBase CanAttackTarget()
    {
        // Because the run stops at the first destroyed target, each expected list holds exactly
        // one type: Military for the marine, Resource for the devastator and the ghost.
        TestBase test = new TestBase("Can Attack Target",
                                       new TestAction[]{  new TestAction("block#1", 0.0f, 0.0f, _tester.AddBlockTestFormat, null, null, new Int2(10, 10), new Int2(20, 20), Side.Right | Side.Top | Side.Bottom),
                                                          new TestAction("military#1", 0.0f, 0.0f, _tester.AddMilitarySize1TestFormat, null, null, new Int2(12, 18)),
                                                          new TestAction("resource#1", 0.0f, 0.0f, _tester.AddResourceSize1TestFormat, null, null, new Int2(17, 12)),
                                                          new TestAction("Create Unit Marine", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(0,0), UnitCodes.Marine),
                                                          new TestAction("Create Unit Devastator", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(0, 0), UnitCodes.Devastator),
                                                          new TestAction("Create Unit Ghost", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(0, 0), UnitCodes.Ghost),
                                                          new TestAction("buildpaths", 0.0f, 0.0f, _tester.BuildAllPaths, null, null, false),
                                                          new TestAction("Marine is attacking target", 0.0f, 0.0f, MoveToTargetAndDestroyIt, 
                                                                            new List<MapObjectType>(){MapObjectType.Military}, _tester.ListValuesComparer, 101,0, new List<MapObjectType>(), new List<MapObject>(), true), 
                                                          new TestAction("Devastator is attacking target", 0.0f, 0.0f,  MoveToTargetAndDestroyIt,
                                                                         new List<MapObjectType>() { MapObjectType.Resource }, _tester.ListValuesComparer, 901, 0, new List<MapObjectType>(), new List<MapObject>(), true),
                                                          new TestAction("Ghost is attacking target", 0.0f, 0.0f,  MoveToTargetAndDestroyIt,
                                                                         new List<MapObjectType>() { MapObjectType.Resource }, _tester.ListValuesComparer, 701, 0, new List<MapObjectType>(), new List<MapObject>(), true),
                                                        }, _tester.ShowObjectsHP, false
                                      );
        return test;
    }

    /// <summary>
    /// Fully closed box with true as the last argument. The first target each unit engages and
    /// destroys must be a wall.
    /// </summary>
    private TestBase CanAttackWalls()
    {
        // Each unit's attacked list must come out as a single Wall entry when the first destroyed
        // target ends the run.
        TestBase test = new TestBase("Can Attack Walls",
                                       new TestAction[]{  new TestAction("block#1", 0.0f, 0.0f, _tester.AddBlockTestFormat, null, null, new Int2(10, 10), new Int2(20, 20), Side.Right | Side.Left | Side.Top | Side.Bottom),
                                                          new TestAction("military#1", 0.0f, 0.0f, _tester.AddMilitarySize1TestFormat, null, null, new Int2(12, 18)),
                                                          new TestAction("resource#1", 0.0f, 0.0f, _tester.AddResourceSize1TestFormat, null, null, new Int2(18, 12)),
                                                          new TestAction("Create Unit Marine", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(0,0), UnitCodes.Marine),
                                                          new TestAction("Create Unit Devastator", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(0, 0), UnitCodes.Devastator),
                                                          new TestAction("buildpaths", 0.0f, 0.0f, _tester.BuildAllPaths, null, null, false),
                                                          new TestAction("Marine is attacking wall", 0.0f, 0.0f, MoveToTargetAndDestroyIt,
                                                                            new List<MapObjectType>(){MapObjectType.Wall}, _tester.ListValuesComparer, 101,0, new List<MapObjectType>(), new List<MapObject>(), true), 
                                                          new TestAction("Devastator is attacking wall", 0.0f, 0.0f,  MoveToTargetAndDestroyIt,
                                                                         new List<MapObjectType>() { MapObjectType.Wall }, _tester.ListValuesComparer, 901, 0, new List<MapObjectType>(), new List<MapObject>(), true),
                                                        }, _tester.ShowObjectsHP, true
                                      );
        return test;
    }

    /// <summary>
    /// With false as the last argument, destroying a target returns incomplete instead of
    /// finishing. The unit keeps going, so the attacked list can hold a wall followed by the target
    /// behind it.
    /// </summary>
    private TestBase CanAttackWallsAndDestroyFinalTarget()
    {
        // Expected order: Wall then Military for the marine, Wall then Resource for the
        // devastator. The list records each distinct object once, in the order it was first
        // engaged.
        TestBase test = new TestBase("Can Attack Walls And Destroy Final Target",
                                       new TestAction[]{  new TestAction("block#1", 0.0f, 0.0f, _tester.AddBlockTestFormat, null, null, new Int2(10, 10), new Int2(20, 20), Side.Right | Side.Left | Side.Top | Side.Bottom),
                                                          new TestAction("military#1", 0.0f, 0.0f, _tester.AddMilitarySize1TestFormat, null, null, new Int2(12, 18)),
                                                          new TestAction("resource#1", 0.0f, 0.0f, _tester.AddResourceSize1TestFormat, null, null, new Int2(18, 12)),
                                                          new TestAction("Create Unit Marine", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(0,0), UnitCodes.Marine),
                                                          new TestAction("Create Unit Devastator", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(0, 0), UnitCodes.Devastator),
                                                          new TestAction("buildpaths", 0.0f, 0.0f, _tester.BuildAllPaths, null, null, false),
                                                          new TestAction("Marine is moving to target and attacking", 0.0f, 0.0f, MoveToTargetAndDestroyIt, 
                                                                            new List<MapObjectType>(){MapObjectType.Wall, MapObjectType.Military}, _tester.ListValuesComparer, 101,0, new List<MapObjectType>(), new List<MapObject>(), false), 
                                                          new TestAction("Devastator is moving to target and attacking", 0.0f, 0.0f,  MoveToTargetAndDestroyIt,
                                                                         new List<MapObjectType>() {MapObjectType.Wall, MapObjectType.Resource }, _tester.ListValuesComparer, 901, 0, new List<MapObjectType>(), new List<MapObject>(), false),
                                                        }, _tester.ShowObjectsHP, true
                                      );
        return test;
    }

    /// <summary>
    /// One ghost against three objects inside a closed box, with true as the last argument. The
    /// first engaged target must be the Resource, not a Wall, although every side of the box is
    /// walled.
    /// </summary>
    private TestBase CanAttackTargetThroughWalls()
    {
        // Military#1 at (12,13), the resource at (13,11) and military#2 at (13,15) all lie inside
        // block (10,10)-(30,30)'s smaller sibling (10,10)-(20,20).
        TestBase test = new TestBase("Can Attack Target Through Walls",
                                       new TestAction[]{  new TestAction("block#1", 0.0f, 0.0f, _tester.AddBlockTestFormat, null, null, new Int2(10, 10), new Int2(20, 20), Side.Right | Side.Left | Side.Top | Side.Bottom),
                                                          new TestAction("military#1", 0.0f, 0.0f, _tester.AddMilitarySize1TestFormat, null, null, new Int2(12, 13)),
                                                          new TestAction("resource#1", 0.0f, 0.0f, _tester.AddResourceSize1TestFormat, null, null, new Int2(13, 11)),
                                                          new TestAction("military#2", 0.0f, 0.0f, _tester.AddMilitarySize1TestFormat, null, null, new Int2(13, 15)),
                                                          new TestAction("Create Unit Ghost", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(0, 0), UnitCodes.Ghost),
                                                          new TestAction("buildpaths", 0.0f, 0.0f, _tester.BuildAllPaths, null, null, false),
                                                          new TestAction("Ghost is moving to target and attacking (RANGE ATTACK)", 0.0f, 0.0f,  MoveToTargetAndDestroyIt,
                                                                         new List<MapObjectType>() { MapObjectType.Resource }, _tester.ListValuesComparer, 701, 0, new List<MapObjectType>(), new List<MapObject>(), true),
                                                        }, _tester.ShowObjectsHP, false
                                      );
        return test;
    }

    /// <summary>
    /// Larger box (10,10)-(30,30), BuildAllPaths given true, and a run that continues until no
    /// target is left. The display title and the method name describe this test differently.
    /// </summary>
    private TestBase CanAttackTargetThroughWallsRebuildPath()
    {
        // Expected engagement order: Resource, Wall, Military, Military. Military appears twice
        // because the targets list removes duplicates by object, not by type, and two separate
        // military objects are placed.
        TestBase test = new TestBase("Can Destroy All Targets Walls REBUILD PATH RANGE",
                                       new TestAction[]{  new TestAction("block#1", 0.0f, 0.0f, _tester.AddBlockTestFormat, null, null, new Int2(10, 10), new Int2(30, 30), Side.Right | Side.Left | Side.Top | Side.Bottom),
                                                          new TestAction("military#1", 0.0f, 0.0f, _tester.AddMilitarySize1TestFormat, null, null, new Int2(20, 20)),
                                                          new TestAction("resource#1", 0.0f, 0.0f, _tester.AddResourceSize1TestFormat, null, null, new Int2(13, 11)),
                                                          new TestAction("military#2", 0.0f, 0.0f, _tester.AddMilitarySize1TestFormat, null, null, new Int2(13, 15)),
                                                          new TestAction("Create Unit Ghost", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(0, 0), UnitCodes.Ghost),
                                                          new TestAction("buildpaths", 0.0f, 0.0f, _tester.BuildAllPaths, null, null, true),
                                                          new TestAction("Ghost is moving to target and attacking (RANGE ATTACK)", 0.0f, 0.0f,  MoveToTargetAndDestroyIt,
                                                                         new List<MapObjectType>() { MapObjectType.Resource, MapObjectType.Wall, MapObjectType.Military, MapObjectType.Military }, _tester.ListValuesComparer, 701, 0, new List<MapObjectType>(), new List<MapObject>(), false),
                                                        }
                                      );
        return test;
    }

    /// <summary>
    /// Melee counterpart of the previous test: one marine, box (10,10)-(20,20), three targets,
    /// running until all are gone.
    /// </summary>
    private TestBase CanDestroyAllTargetsWallsRebuildPath()
    {
        // Expected order for the marine: Wall, Military, Military, Resource. Two entries have the
        // same type because they are two different objects.
        TestBase test = new TestBase("Can Destroy All Targets Walls REBUILD PATH MELEE",
                                       new TestAction[]{  new TestAction("block#1", 0.0f, 0.0f, _tester.AddBlockTestFormat, null, null, new Int2(10, 10), new Int2(20, 20), Side.Right | Side.Left | Side.Top | Side.Bottom),
                                                          new TestAction("military#1", 0.0f, 0.0f, _tester.AddMilitarySize1TestFormat, null, null, new Int2(11, 13)),
                                                          new TestAction("resource#1", 0.0f, 0.0f, _tester.AddResourceSize1TestFormat, null, null, new Int2(13, 11)),
                                                          new TestAction("military#2", 0.0f, 0.0f, _tester.AddMilitarySize1TestFormat, null, null, new Int2(13, 15)),
                                                          new TestAction("Create Unit Marine", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(0, 0), UnitCodes.Marine),
                                                          new TestAction("buildpaths", 0.0f, 0.0f, _tester.BuildAllPaths, null, null, true),
                                                          new TestAction("Marine is moving to target and attacking (MELEE ATTACK)", 0.0f, 0.0f,  MoveToTargetAndDestroyIt,
                                                                         new List<MapObjectType>() { MapObjectType.Wall, MapObjectType.Military, MapObjectType.Military, MapObjectType.Resource }, _tester.ListValuesComparer, 101, 0, new List<MapObjectType>(), new List<MapObject>(), false),
                                                        },
                                      _tester.ShowObjectsHP, true
                                      );
        return test;
    }

    /// <summary>
    /// Block#1 (9,9)-(21,21) has no Right side, and block#2 (10,10)-(20,20) inside it is fully
    /// closed. Only the inner box fully blocks the marine.
    /// </summary>
    private TestBase ShortestPathDoubleWallMelee()
    {
        // Expected sequence: a single Wall entry before the three targets, which matches one
        // closed ring between the marine and the targets.
        TestBase test = new TestBase("Can Build Shortest Path with DOUBLE WALLS",
                                       new TestAction[]{  new TestAction("block#1", 0.0f, 0.0f, _tester.AddBlockTestFormat, null, null, new Int2(9, 9), new Int2(21, 21),  Side.Left | Side.Top | Side.Bottom),
                                                          new TestAction("block#2", 0.0f, 0.0f, _tester.AddBlockTestFormat, null, null, new Int2(10, 10), new Int2(20, 20), Side.Right | Side.Left | Side.Top | Side.Bottom),
                                                          new TestAction("military#1", 0.0f, 0.0f, _tester.AddMilitarySize1TestFormat, null, null, new Int2(11, 13)),
                                                          new TestAction("resource#1", 0.0f, 0.0f, _tester.AddResourceSize1TestFormat, null, null, new Int2(13, 11)),
                                                          new TestAction("military#2", 0.0f, 0.0f, _tester.AddMilitarySize1TestFormat, null, null, new Int2(13, 15)),
                                                          new TestAction("Create Unit Marine", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(0, 0), UnitCodes.Marine),
                                                          new TestAction("buildpaths", 0.0f, 0.0f, _tester.BuildAllPaths, null, null, true),
                                                          new TestAction("Marine is moving to target and attacking (MELEE ATTACK)", 0.0f, 0.0f,  MoveToTargetAndDestroyIt,
                                                                         new List<MapObjectType>() { MapObjectType.Wall, MapObjectType.Military, MapObjectType.Military, MapObjectType.Resource}, _tester.ListValuesComparer, 101, 0, new List<MapObjectType>(), new List<MapObject>(), false),
                                                        },
                                      _tester.ShowObjectsHP, true
                                      );
        return test;
    }

    /// <summary>
    /// Two overlapping boxes: (10,10)-(30,30) without its Right side, and (9,9)-(29,29) fully
    /// closed. The ghost starts at the origin, outside both.
    /// </summary>
    private TestBase ShortestPathDoubleWallRange()
    {
        // Expected order: Resource, Wall, Military, Wall, Military. Walls appear between targets,
        // so paths are rebuilt after each destruction (BuildPaths in MoveToTargetAndDestroyIt) and
        // the route changes as targets disappear.
        TestBase test = new TestBase("Can Build Shortest Path with DOUBLE WALLS RANGE",
                                       new TestAction[]{  new TestAction("block#1", 0.0f, 0.0f, _tester.AddBlockTestFormat, null, null, new Int2(10, 10), new Int2(30, 30), Side.Left | Side.Top | Side.Bottom),
                                                          new TestAction("block#2", 0.0f, 0.0f, _tester.AddBlockTestFormat, null, null, new Int2(9, 9), new Int2(29, 29), Side.Right | Side.Left | Side.Top | Side.Bottom),
                                                          new TestAction("military#1", 0.0f, 0.0f, _tester.AddMilitarySize1TestFormat, null, null, new Int2(20, 20)),
                                                          new TestAction("resource#1", 0.0f, 0.0f, _tester.AddResourceSize1TestFormat, null, null, new Int2(13, 11)),
                                                          new TestAction("military#2", 0.0f, 0.0f, _tester.AddMilitarySize1TestFormat, null, null, new Int2(12, 12)),
                                                          new TestAction("Create Unit Ghost", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(0, 0), UnitCodes.Ghost),
                                                          new TestAction("buildpaths", 0.0f, 0.0f, _tester.BuildAllPaths, null, null, true),
                                                          new TestAction("Ghost is moving to target and attacking (RANGE ATTACK)", 0.0f, 0.0f,  MoveToTargetAndDestroyIt,
                                                                         new List<MapObjectType>() { MapObjectType.Resource, MapObjectType.Wall, MapObjectType.Military, MapObjectType.Wall, MapObjectType.Military}, _tester.ListValuesComparer, 701, 0, new List<MapObjectType>(), new List<MapObject>(), false),
                                                        },
                                      _tester.ShowObjectsHP, true
                                      );
        return test;
    }

    /// <summary>
    /// Outer box (2,2)-(21,21) and inner box (3,3)-(10,10) are both fully closed. All three targets
    /// sit inside the inner box, and the marine starts at (0,0), outside both.
    /// </summary>
    private TestBase ShortestPathDoubleWallMelee2()
    {
        // Expected order: Wall, Wall, Military, Military, Resource. That is one wall per enclosing
        // ring before any target.
        TestBase test = new TestBase("Can Build Shortest Path with DOUBLE WALLS MELEE #2",
                                       new TestAction[]{  new TestAction("block#1", 0.0f, 0.0f, _tester.AddBlockTestFormat, null, null, new Int2(2, 2), new Int2(21, 21),  Side.Right | Side.Left | Side.Top | Side.Bottom),
                                                          new TestAction("block#2", 0.0f, 0.0f, _tester.AddBlockTestFormat, null, null, new Int2(3, 3), new Int2(10, 10), Side.Right | Side.Left | Side.Top | Side.Bottom),
                                                          new TestAction("military#1", 0.0f, 0.0f, _tester.AddMilitarySize1TestFormat, null, null, new Int2(4, 4)),
                                                          new TestAction("resource#1", 0.0f, 0.0f, _tester.AddResourceSize1TestFormat, null, null, new Int2(4, 8)),
                                                          new TestAction("military#2", 0.0f, 0.0f, _tester.AddMilitarySize1TestFormat, null, null, new Int2(6, 8)),
                                                          new TestAction("Create Unit Marine", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(0, 0), UnitCodes.Marine),
                                                          new TestAction("buildpaths", 0.0f, 0.0f, _tester.BuildAllPaths, null, null, true),
                                                          new TestAction("Marine is moving to target and attacking (MELEE ATTACK)", 0.0f, 0.0f,  MoveToTargetAndDestroyIt,
                                                                         new List<MapObjectType>() { MapObjectType.Wall, MapObjectType.Wall, MapObjectType.Military, MapObjectType.Military, MapObjectType.Resource}, _tester.ListValuesComparer, 101, 0, new List<MapObjectType>(), new List<MapObject>(), false),
                                                        },
                                      _tester.ShowObjectsHP, true
                                      );
        return test;
    }

    /// <summary>
    /// Two nested closed blocks form a vertical strip x=16-21, y=0-31. It separates military#1 at
    /// (1,3) from military#2 at (28,15).
    /// </summary>
    private TestBase AITowers()
    {
        // Eight marines are created. Two are at (1,30) on the left of the strip and six are along
        // y=30 on the right. The second creation action is the only one with 4.0f in its first
        // float slot.
        TestBase test = new TestBase("AI STATE MACHINE TEST #1",
                                       new TestAction[]{  new TestAction("block#1", 0.0f, 0.0f, _tester.AddBlockTestFormat, null, null, new Int2(16,0), new Int2(21, 31), Side.Right | Side.Left | Side.Top | Side.Bottom),
                                                          new TestAction("block#1", 0.0f, 0.0f, _tester.AddBlockTestFormat, null, null, new Int2(17,1), new Int2(20, 30), Side.Right | Side.Left | Side.Top | Side.Bottom),
                                                          new TestAction("military#1", 0.0f, 0.0f, _tester.AddMilitarySize1TestFormat, null, null, new Int2(1, 3)),
                                                          new TestAction("military#2", 0.0f, 0.0f, _tester.AddMilitarySize1TestFormat, null, null, new Int2(28,15)),
                                                          new TestAction("Create Unit Marine (range:1)", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(1, 30), UnitCodes.Marine, true),
                                                          new TestAction("Create Unit Marine (range:1)", 4.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(1, 30), UnitCodes.Marine, true),
                                                          new TestAction("Create Unit Marine (range:1)", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(22,30), UnitCodes.Marine, true),
                                                          new TestAction("Create Unit Marine (range:1)", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(24,30), UnitCodes.Marine, true),
                                                          new TestAction("Create Unit Marine (range:1)", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(25,30), UnitCodes.Marine, true),
                                                          new TestAction("Create Unit Marine (range:1)", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(26,30), UnitCodes.Marine, true),
                                                          new TestAction("Create Unit Marine (range:1)", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(27,30), UnitCodes.Marine, true),
                                                          new TestAction("Create Unit Marine (range:1)", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(30,30), UnitCodes.Marine, true),

                                                          new TestAction("buildpaths", 0.0f, 0.0f, _tester.BuildAllPaths, null, null, true),
                                                          new TestAction("Marines and Turrets are controlled by AI", 0.0f, 0.0f,  RunAITest1, 1, null, AI.GetInstance()),
                                                        },
                                      _tester.ShowObjectsHP, false
                                      );
        return test;
    }

    /// <summary>
    /// Four blocks with mixed sides, ten military and eight resource objects, and 25 units of each
    /// of four codes placed at five positions, 125 units in total.
    /// </summary>
    private TestBase StressTest1()
    {
        // The final action passes null for both the expected value and the comparer, so only its
        // completed flag decides the outcome. The two lists it passes are shared by every unit
        // stepped inside the call.
        TestBase test = new TestBase("STRESS TEST #1",
                                       new TestAction[]{  new TestAction("block#1", 0.0f, 0.0f, _tester.AddBlockTestFormat, null, null, new Int2(2, 2), new Int2(21, 21),  Side.Left | Side.Top | Side.Bottom),
                                                          new TestAction("block#2", 0.0f, 0.0f, _tester.AddBlockTestFormat, null, null, new Int2(3, 3), new Int2(10, 10), Side.Right | Side.Left | Side.Top | Side.Bottom),
                                                          new TestAction("block#3", 0.0f, 0.0f, _tester.AddBlockTestFormat, null, null, new Int2(3, 3), new Int2(15, 15), Side.Right | Side.Bottom),
                                                          new TestAction("block#3", 0.0f, 0.0f, _tester.AddBlockTestFormat, null, null, new Int2(18, 3), new Int2(25, 20), Side.Right | Side.Left | Side.Top | Side.Bottom),
                                                          new TestAction("military#1", 0.0f, 0.0f, _tester.AddMilitarySize1TestFormat, null, null, new Int2(4, 4)),
                                                          new TestAction("military#2", 0.0f, 0.0f, _tester.AddMilitarySize1TestFormat, null, null, new Int2(6, 8)),
                                                          new TestAction("military#3", 0.0f, 0.0f, _tester.AddMilitarySize1TestFormat, null, null, new Int2(9, 9)),
                                                          new TestAction("military#4", 0.0f, 0.0f, _tester.AddMilitarySize1TestFormat, null, null, new Int2(14, 14)),
                                                          new TestAction("military#5", 0.0f, 0.0f, _tester.AddMilitarySize1TestFormat, null, null, new Int2(7, 14)),
                                                          new TestAction("military#6", 0.0f, 0.0f, _tester.AddMilitarySize1TestFormat, null, null, new Int2(16, 16)),
                                                          new TestAction("military#7", 0.0f, 0.0f, _tester.AddMilitarySize1TestFormat, null, null, new Int2(10, 14)),
                                                          new TestAction("military#8", 0.0f, 0.0f, _tester.AddMilitarySize1TestFormat, null, null, new Int2(19, 19)),
                                                          new TestAction("military#9", 0.0f, 0.0f, _tester.AddMilitarySize1TestFormat, null, null, new Int2(10, 12)),
                                                          new TestAction("military#10", 0.0f, 0.0f, _tester.AddMilitarySize1TestFormat, null, null, new Int2(12, 14)),
                                                          new TestAction("resource#1", 0.0f, 0.0f, _tester.AddResourceSize1TestFormat, null, null, new Int2(4, 8)),
                                                          new TestAction("resource#2", 0.0f, 0.0f, _tester.AddResourceSize1TestFormat, null, null, new Int2(14, 8)),
                                                          new TestAction("resource#3", 0.0f, 0.0f, _tester.AddResourceSize1TestFormat, null, null, new Int2(4, 18)),
                                                          new TestAction("resource#4", 0.0f, 0.0f, _tester.AddResourceSize1TestFormat, null, null, new Int2(11, 11)),
                                                          new TestAction("resource#5", 0.0f, 0.0f, _tester.AddResourceSize1TestFormat, null, null, new Int2(5, 6)),
                                                          new TestAction("resource#6", 0.0f, 0.0f, _tester.AddResourceSize1TestFormat, null, null, new Int2(11, 8)),
                                                          new TestAction("resource#7", 0.0f, 0.0f, _tester.AddResourceSize1TestFormat, null, null, new Int2(13, 8)),
                                                          new TestAction("resource#8", 0.0f, 0.0f, _tester.AddResourceSize1TestFormat, null, null, new Int2(5, 17)),
                                                          new TestAction("Create Unit 25 Marines (range:1)", 0.0f, 0.0f, _tester.AddUnitsTestFormat, null, null, new Int2(0, 0), UnitCodes.Marine, 25),
                                                          new TestAction("Create Unit 25 Ghosts (range:7.5)", 0.0f, 0.0f, _tester.AddUnitsTestFormat, null, null, new Int2(30, 30), UnitCodes.Ghost, 25),
                                                          new TestAction("Create Unit 25 Thors (range:2.5)", 0.0f, 0.0f, _tester.AddUnitsTestFormat, null, null, new Int2(30, 1), UnitCodes.Thor, 25),
                                                          new TestAction("Create Unit 25 Devastators (range:2)", 0.0f, 0.0f, _tester.AddUnitsTestFormat, null, null, new Int2(1, 30), UnitCodes.Devastator, 25),
                                                          new TestAction("Create Unit 25 Marines (range:1)", 0.0f, 0.0f, _tester.AddUnitsTestFormat, null, null, new Int2(30, 20), UnitCodes.Marine, 25),
                                                          new TestAction("buildpaths", 0.0f, 0.0f, _tester.BuildAllPaths, null, null, true),
                                                          new TestAction("All units are moving to target and attacking", 0.0f, 0.0f,  MoveAllUnitsToTargetAndDestroyIt, null, null, new List<MapObjectType>(), new List<MapObject>(), false),
                                                        }
                                      );
        return test;
    }

    /// <summary>
    /// Keeps a unit code in _tester.Objects[0], selected with four mutually exclusive toggles. If
    /// Objects is empty, Marine is inserted first so index 0 always exists before it is read.
    /// </summary>
    private void ShowInteractiveGUI(params object[] list)
    {
        if (_tester.Objects.Count == 0)
            _tester.Objects.Add(UnitCodes.Marine);
        float btnWith = 80f;
        // The group is 320 by 80 pixels (four 80-pixel buttons) with its top-left at x=20 and
        // y=Screen.height-230, so it sits near the bottom-left corner.
        Rect box = new Rect(20.0f, Screen.height - 150 - btnWith, btnWith * 4, btnWith);
        GUI.BeginGroup(box);
        // Each toggle shows as on when Objects[0] holds its code, and it writes its code whenever
        // it returns true. Toggles are drawn left to right, so the last one to return true wins.
        // For example, with Marine selected and Thor clicked, the Marine toggle rewrites Marine,
        // then Thor overwrites it. Clicking the already-selected toggle makes it return false and
        // changes nothing, so one code always stays selected.
        if (GUI.Toggle(new Rect(0, 0, btnWith, btnWith), ((int)_tester.Objects[0] == 101), "Marine"))
        {
            _tester.Objects[0] = UnitCodes.Marine;
        }
        // By the time this toggle is drawn, Objects[0] may already have been rewritten by the
        // Marine toggle above. Its on/off state reflects the updated value, not the value the
        // frame started with.
        if (GUI.Toggle(new Rect(btnWith, 0, btnWith, btnWith), ((int)_tester.Objects[0] == 701), "Ghost"))
        {
            _tester.Objects[0] = UnitCodes.Ghost;
        }
        if (GUI.Toggle(new Rect(btnWith * 2, 0, btnWith, btnWith), ((int)_tester.Objects[0] == 401), "Thor"))
        {
            _tester.Objects[0] = UnitCodes.Thor;
        }
        if (GUI.Toggle(new Rect(btnWith * 3, 0, btnWith, btnWith), ((int)_tester.Objects[0] == 901), "Devastator"))
        {
            _tester.Objects[0] = UnitCodes.Devastator;
        }
        GUI.EndGroup();
    }


    /// <summary>
    /// Open map with no walls: one tower at (15,15) and a marine at (8,8). RunAITest4 forces every
    /// tower's MinAttackRange to 160 on each call, and the test expects true, meaning no tower
    /// remains.
    /// </summary>
    private TestBase TurretShouldNotAttackCloserThanMinRange()
    {
        // The expected value true is compared with the towerCount == 0 flag that RunAITest4
        // returns as its value.
        TestBase test = new TestBase("Turret should not attack closer than minimal range TEST",
                                       new TestAction[]{  new TestAction("military#1", 0.0f, 0.0f, _tester.AddMilitarySize1TestFormat, null, null, new Int2(15, 15)),
                                                          new TestAction("Create Unit Marine", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(8, 8), UnitCodes.Marine),
                                                          new TestAction("buildpaths", 0.0f, 0.0f, _tester.BuildAllPaths, null, null, true),
                                                          new TestAction("Marine is destroying tower", 0.0f, 0.0f,  RunAITest4, true, null, AI.GetInstance()),
                                                        }, _tester.ShowObjectsHP, false
                                      );
        return test;
    }

    /// <summary>
    /// A devastator starts at (15,21), just past the top edge of the closed box (10,10)-(20,20).
    /// The tower at (11,19) is inside the box. RunAITest3 reports how many WallMapObject instances
    /// are still standing when the run ends.
    /// </summary>
    private TestBase DevastatorSplashAttack()
    {
        // The expected wall count at completion is 28.
        int finalLength = 28;
        // RunAITest3 receives AI.GetInstance() as list[0] and 901 as list[1]. Its completion
        // depends only on the unit and tower counts.
        TestBase test = new TestBase("Devastator should not destroy wall TEST",
                                       new TestAction[]{  new TestAction("block#1", 0.0f, 0.0f, _tester.AddBlockTestFormat, null, null, new Int2(10, 10), new Int2(20, 20), Side.Right | Side.Left | Side.Top | Side.Bottom),
                                                          new TestAction("military#1", 0.0f, 0.0f, _tester.AddMilitarySize1TestFormat, null, null, new Int2(11, 19)),
                                                          new TestAction("Create Unit Devastator (range:2)", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(15, 21), UnitCodes.Devastator, true),
                                                          new TestAction("buildpaths", 0.0f, 0.0f, _tester.BuildAllPaths, null, null, true),
                                                          new TestAction("Devastator and Turret are controlled by AI", 0.0f, 0.0f,  RunAITest3, finalLength, null, AI.GetInstance(), 901),
                                                        },
                                      _tester.ShowObjectsHP, false
                                      );
        return test;
    }

    /// <summary>
    /// Ten marines are stacked on (1,1) outside a closed box with a tower at (15,15) inside.
    /// RunAITest5 sets the towers' SplashRadius to 120 on every call and returns the number of
    /// units left.
    /// </summary>
    private TestBase TurretSplashAttack()
    {
        // Expected value 0: the test expects the run to end with no units left in _tester.Units.
        int finalLength = 0;
        TestBase test = new TestBase("Turret splash attack TEST",
                                       new TestAction[]{  new TestAction("block#1", 0.0f, 0.0f, _tester.AddBlockTestFormat, null, null, new Int2(10, 10), new Int2(20, 20), Side.Right | Side.Left | Side.Top | Side.Bottom),
                                                          new TestAction("military#1", 0.0f, 0.0f, _tester.AddMilitarySize1TestFormat, null, null, new Int2(15, 15)),
                                                          new TestAction("Create Unit Marine", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(1, 1), UnitCodes.Marine, true),
                                                          new TestAction("Create Unit Marine", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(1, 1), UnitCodes.Marine, true),
                                                          new TestAction("Create Unit Marine", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(1, 1), UnitCodes.Marine, true),
                                                          new TestAction("Create Unit Marine", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(1, 1), UnitCodes.Marine, true),
                                                          new TestAction("Create Unit Marine", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(1, 1), UnitCodes.Marine, true),
                                                          new TestAction("Create Unit Marine", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(1, 1), UnitCodes.Marine, true),
                                                          new TestAction("Create Unit Marine", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(1, 1), UnitCodes.Marine, true),
                                                          new TestAction("Create Unit Marine", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(1, 1), UnitCodes.Marine, true),
                                                          new TestAction("Create Unit Marine", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(1, 1), UnitCodes.Marine, true),
                                                          new TestAction("Create Unit Marine", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(1, 1), UnitCodes.Marine, true),
                                                          new TestAction("buildpaths", 0.0f, 0.0f, _tester.BuildAllPaths, null, null, true),
                                                          new TestAction("Turret splash Run AI", 0.0f, 0.0f,  RunAITest5, finalLength, null, AI.GetInstance()),
                                                        },
                                      _tester.ShowObjectsHP, false
                                      );
        return test;
    }

    /// <summary>
    /// Two blocks, each walled only on its Bottom side, with a size-2 military object at (13,13)
    /// and a resource at (16,13). Five marines start below them: one at (10,17) and four stacked on
    /// (14,18).
    /// </summary>
    private TestBase WallsPathFinding()
    {
        // finalState is passed to BuildAllPaths as an extra byte argument after the bool. Only
        // this builder passes that argument.
        byte finalState = 3;
        TestBase test = new TestBase("Walls PathFinding TEST",
                                       new TestAction[]{  new TestAction("block#1", 0.0f, 0.0f, _tester.AddBlockTestFormat, null, null, new Int2(10, 10), new Int2(15, 15), Side.Bottom),
                                                          new TestAction("block#2", 0.0f, 0.0f, _tester.AddBlockTestFormat, null, null, new Int2(17, 10), new Int2(20, 15), Side.Bottom),
                                                          new TestAction("military#1", 0.0f, 0.0f, _tester.AddMilitarySize2TestFormat, null, null, new Int2(13, 13)),
                                                          new TestAction("resource#1", 0.0f, 0.0f, _tester.AddResourceSize1TestFormat, null, null, new Int2(16, 13)),
                                                          new TestAction("Create Unit Marine2 (range:1)", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(10, 17), UnitCodes.Marine, true),
                                                          new TestAction("Create Unit Marine (range:1)", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(14, 18), UnitCodes.Marine, true),
                                                          new TestAction("Create Unit Marine (range:1)", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(14, 18), UnitCodes.Marine, true),
                                                          new TestAction("Create Unit Marine (range:1)", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(14, 18), UnitCodes.Marine, true),
                                                          new TestAction("Create Unit Marine (range:1)", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(14, 18), UnitCodes.Marine, true),
                                                          new TestAction("buildpaths", 0.0f, 0.0f, _tester.BuildAllPaths, null, null, true, finalState),
                                                          new TestAction("Marines are controlled by AI", 0.0f, 0.0f,  RunAITest1, 1, null, AI.GetInstance()),

                                                        },
                                      _tester.ShowObjectsHP, false
                                      );
        return test;
    }

    /// <summary>
    /// No walls: military at (16,13), resource at (13,13), and a devastator at (1,1). The callback
    /// overrides tower AttackRange and the unit's AttackDistance and HP before each AI step.
    /// </summary>
    private TestBase TurretShouldAttack()
    {
        // Expected value 2 is compared with the total number of entries in _tester.MapObjects that
        // TurretShouldAttackIfPointIsInRange returns.
        TestBase test = new TestBase("Turret range test TEST",
                                       new TestAction[]{  new TestAction("military#1", 0.0f, 0.0f, _tester.AddMilitarySize1TestFormat, null, null, new Int2(16, 13)),
                                                          new TestAction("resource#1", 0.0f, 0.0f, _tester.AddResourceSize1TestFormat, null, null, new Int2(13, 13)),
                                                          new TestAction("Create Unit Devastator", 0.0f, 0.0f, _tester.AddUnitTestFormat, null, null, new Int2(1, 1), UnitCodes.Devastator, true),
                                                          new TestAction("buildpaths", 0.0f, 0.0f, _tester.BuildAllPaths, null, null, true),
                                                          new TestAction("Marines are controlled by AI", 0.0f, 0.0f,  TurretShouldAttackIfPointIsInRange, 2, null, AI.GetInstance()),

                                                        },
                                      _tester.ShowObjectsHP, false
                                      );
        return test;
    }

    #region shortest path length tests
    /// <summary>
    /// Deploys the unit, asks it for a fresh path, and returns only the path's last point. It reads
    /// Path[Count - 1] directly, so GetNewPath has to leave at least one point in Path. When the
    /// unit key or player index is not found, it returns completed with a null value.
    /// </summary>
    private TestResult GetPathFinalPoint(params object[] list)
    {
        // list[0] is the Units key and list[1] is the index into that key's list. Player index 0
        // selects the first unit created under that code.
        int m = (int)list[0];
        int playerId = (int)list[1];
        // Both checks are needed: ContainsKey guards the dictionary lookup, and Count > playerId
        // guards the list index.
        if (_tester.Units.ContainsKey(m) && _tester.Units[m].Count > playerId)
        {
            ((_tester.Units[m][playerId]) as Unit).IsDeployed = true;
            ((_tester.Units[m][playerId]) as Unit).GetNewPath();
            List<Int2> path = ((_tester.Units[m][playerId]) as Unit).Path;
            // The result is marked completed on the first call, because the path is built
            // synchronously by GetNewPath.
            return new TestResult(true, path[path.Count - 1]);
        }
        // A missing unit still reports completed, so the action ends; its null value is then
        // compared with the expected point.
        return new TestResult(true, null);
    }

    /// <summary>
    /// Advances one unit by one step per call. While CanMoveBattle is true, the unit moves to its
    /// next point and the result is incomplete. When it can no longer move, SearchForTarget runs,
    /// and the target's type, or null if none was found, is returned as completed.
    /// </summary>
    private TestResult MoveGetTargetOnStop(params object[] list)
    {
        int m = (int)list[0];
        int playerId = (int)list[1];
        if (_tester.Units.ContainsKey(m) && _tester.Units[m].Count > playerId)
        {
            Unit unit = ((_tester.Units[m][playerId]) as Unit);
            // Deployment and path building happen lazily here, so the first call prepares the unit
            // and later calls reuse its path until NeedNewPath reports otherwise.
            if (!unit.IsDeployed)
                unit.IsDeployed = true;
            if (unit.NeedNewPath)
                unit.GetNewPath();

            // CanMoveBattle is queried once. Its value decides whether this call moves the unit
            // and whether the result is complete.
            bool moveToNextPoint = unit.CanMoveBattle();
            object result = null;
            if (moveToNextPoint)
            {
                unit.MoveToNextPoint(MonoSingleton<SyncQueue>.get.serverTime);
            }
            else
            {
                // A target is searched for only after the unit has stopped. The value returned is
                // therefore the target chosen from the stopping point.
                unit.SearchForTarget();
                if (unit.Target != null)
                    result = unit.Target.GetObjectType();
            }
            // completed is the negation of moveToNextPoint. A call that moved the unit always
            // returns incomplete with a null value.
            return new TestResult(!moveToNextPoint, result);
        }
        return new TestResult(true, null);
    }

    /// <summary>
    /// Steps one unit through move, acquire, attack and rebuild per call, and records each distinct
    /// target it engages. Arguments: list[0] unit key, list[1] player index, list[2] attacked
    /// types, list[3] targets, list[4] whether to stop at the first destroyed target. The two lists
    /// come from the action and persist between calls, and the returned attacked list is the value
    /// compared with the expected type list.
    /// </summary>
    private TestResult MoveToTargetAndDestroyIt(params object[] list)
    {
        int m = (int)list[0];
        int playerId = (int)list[1];
        // For unit key 101 and player 0, the key is "MoveToTargetAndDestroyIt1010", which gives
        // each unit/player pair its own progress flag.
        string unitKey = "MoveToTargetAndDestroyIt" + m.ToString() + playerId.ToString();
        List<MapObjectType> attacked = (List<MapObjectType>)list[2];
        List<MapObject> targets = (List<MapObject>)list[3];
        // On the first call of a run (no key yet, or the flag left true by a finished run), both
        // lists are emptied. This keeps a rerun from starting with the previous run's entries.
        if (!_firstCall.ContainsKey(unitKey) || _firstCall[unitKey])
        {
            targets.Clear();
            attacked.Clear();
            _firstCall[unitKey] = false;
        }
        // When this flag is true, the whole run ends as soon as any target is destroyed. When it
        // is false, only the current step ends and the unit moves on to the next target.
        bool returnFalseIfTargetDestroyed = (bool)list[4];
        if (_tester.Units.ContainsKey(m) && _tester.Units[m].Count > playerId)
        {
            Unit unit = ((_tester.Units[m][playerId]) as Unit);
            if (!unit.IsDeployed)
                unit.IsDeployed = true;
            // Captured before paths are rebuilt. If the previous call's attack destroyed the
            // target, this is where the stop-on-first-kill mode notices it.
            bool isTargetDestroyed = unit.Target != null ? unit.Target.IsDestroyed : false;

            // The path map for this unit code is rebuilt on every call, before any new path is
            // requested. Walls or targets destroyed since the last call are therefore already gone
            // from the map the unit routes on.
            UnitPath up = UnitPath.GetPathMap(m);
            up.BuildPaths();

            // A new path is requested only when the unit reports NeedNewPath, so a unit mid-route
            // keeps following its current path.
            if (unit.NeedNewPath)
                unit.GetNewPath();
            // In stop-on-first-kill mode, a target already destroyed ends the run here with
            // whatever was recorded. The flag is set back to true so the next run resets the
            // lists.
            if (returnFalseIfTargetDestroyed && isTargetDestroyed)
            {
                _firstCall[unitKey] = true;
                return new TestResult(true, attacked);
            }

            // Movement and attacking are exclusive within one call. A unit that can still move
            // only moves, and one that cannot searches for a target and then attacks.
            bool moveToNextPoint = unit.CanMoveBattle();
            if (moveToNextPoint)
            {
                unit.MoveToNextPoint(MonoSingleton<SyncQueue>.get.serverTime);
            }
            else
            {
                unit.SearchForTarget();
            }
            // Closed is only a placeholder. It is replaced by the real target type whenever the
            // unit has stopped and holds a target.
            MapObjectType result = MapObjectType.Closed;
            if (!moveToNextPoint && unit.Target != null)
            {
                result = unit.Target.GetObjectType();
                // Duplicates are removed by object reference, not by type. Two military objects
                // therefore add two Military entries, while repeated attacks on the same wall add
                // one.
                if (!targets.Exists((MapObject obj) => { return unit.Target == obj; }))
                {
                    targets.Add(unit.Target);
                    attacked.Add(result);
                }
                // The attack happens in the same call that first records the target, so a target
                // is listed in attacked before any damage is dealt to it.
                unit.Attack(MonoSingleton<SyncQueue>.get.serverTime);
                // A target counts as destroyed if the unit has dropped it (Target is null) or if
                // it reports IsDestroyed after this attack.
                isTargetDestroyed = unit.Target == null || unit.Target.IsDestroyed;
                if (isTargetDestroyed)
                {
                    // Paths are rebuilt right after a kill so the unit's next path request, on a
                    // later call, routes through the freed cell.
                    up.BuildPaths();
                }
                // Stop-on-first-kill mode ends the run and re-arms the flag. In the other mode a
                // kill only returns incomplete and the run continues.
                if (returnFalseIfTargetDestroyed && isTargetDestroyed)
                {
                    _firstCall[unitKey] = true;
                    return new TestResult(true, attacked);
                }
                else if (isTargetDestroyed)
                {
                    // Returns incomplete with the flag left false, so the lists keep their entries
                    // and the next call carries on toward the next target.
                    return new TestResult(false, attacked);
                }

            }
            // Counts only Military and Resource objects in the tester's map. Walls never affect
            // this count, so a run can end while walls still stand.
            int aliveTargetCount = 0;
            foreach (MapObject obj in _tester.MapObjects.Values)
            {
                if (obj.GetObjectType() == MapObjectType.Military || obj.GetObjectType() == MapObjectType.Resource)
                    aliveTargetCount++;
            }

            // The run completes when the unit has stopped with no target, or when no military or
            // resource object is left. For example, after the last resource falls,
            // aliveTargetCount is 0 and the call completes even if the unit could still move.
            bool result1 = (!moveToNextPoint && unit.Target == null) || aliveTargetCount == 0;
            // Storing result1 as the flag means that on completion the next call starts a new run
            // with empty lists, and otherwise the run continues.
            _firstCall[unitKey] = result1;
            return new TestResult(result1, attacked);

        }
        // A unit that cannot be found reports completed with a null value, and its flag is
        // re-armed.
        _firstCall[unitKey] = true;
        return new TestResult(true, null);
    }

    /// <summary>
    /// Steps every unit in _tester.Units once per call through MoveToTargetAndDestroyIt. All units
    /// share one attacked list and one targets list, so each object is recorded once across the
    /// whole army. The call completes only when every unit's step reports completed.
    /// </summary>
    private TestResult MoveAllUnitsToTargetAndDestroyIt(params object[] list)
    {
        string unitKey = "MoveAllUnitsToTargetAndDestroyIt";
        List<MapObjectType> attacked = (List<MapObjectType>)list[0];
        List<MapObject> targets = (List<MapObject>)list[1];
        // The shared lists are cleared only at the start of a run of this callback, which is
        // tracked under its own key separate from the per-unit keys.
        if (!_firstCall.ContainsKey(unitKey) || _firstCall[unitKey])
        {
            targets.Clear();
            attacked.Clear();
            _firstCall[unitKey] = false;
        }
        bool returnFalseIfTargetDestroyed = (bool)list[2];

        // Starts true so that an empty Units map completes immediately.
        bool result = true;
        foreach (int unitm in _tester.Units.Keys)
        {
            for (int playerId = 0; playerId < _tester.Units[unitm].Count; playerId++)
            {
                // The call is placed before && result on purpose. This way every unit is still
                // stepped after an earlier one has reported incomplete; with the operands swapped,
                // stepping would stop at the first incomplete unit.
                result = (MoveToTargetAndDestroyIt(unitm, playerId, attacked, targets, returnFalseIfTargetDestroyed).completed && result);
            }
        }
        // The stored flag equals the combined result. Once all units finish, the next call clears
        // the shared lists and starts a new run.
        _firstCall[unitKey] = result;
        return new TestResult(result, null);
    }

    /// <summary>
    /// Called repeatedly by the runner. Each call sets speed to 4, sets the AI's targets,
    /// switches the app to Battle if needed and runs the AI. It
    /// completes when either all units or all towers are gone, and returns the number of towers
    /// left.
    /// </summary>
    private TestResult RunAITest1(params object[] list)
    {
        // Speed is raised on every call, not only the first, because the completing call sets it
        // back to 1.
        MonoSingleton<App>.get.Speed = 4;
        AI ai = (AI)list[0];
        ai.SetTargets();
        if (MonoSingleton<App>.get.AppState != AppState.Battle)
        {
            MonoSingleton<App>.get.AppState = AppState.Battle;
        }
        // long.MaxValue is passed on each call as the argument to ai.Run.
        ai.Run(long.MaxValue);

        int unitsCount = 0;
        foreach (int unitm in _tester.Units.Keys)
        {
            foreach (MapObject obj in _tester.Units[unitm])
            {
                // After the AI step, any unit still not deployed is put into DeployWaitingState at
                // its current position. LastActionAt and AI.LastPerformedActionTime are stamped
                // with the current server time.
                if (!(obj as Unit).IsDeployed)
                {
                    // A new DeployWaitingState is created on each call for a unit that stays
                    // undeployed, and its start time is the server time of that call.
                    obj.SetState(new DeployWaitingState(obj, MonoSingleton<SyncQueue>.get.serverTime, obj.Position));
                    (obj as Unit).LastActionAt = MonoSingleton<SyncQueue>.get.serverTime;
                    AI.LastPerformedActionTime = MonoSingleton<SyncQueue>.get.serverTime;
                }
                unitsCount++;
            }
        }
        // Towers are counted as AttackerBattleMapObject instances in MapObjects. Other object
        // kinds, such as walls or resources, do not count.
        int towerCount = 0;
        foreach (MapObject obj in _tester.MapObjects.Values)
        {
            if (obj is AttackerBattleMapObject)
                towerCount++;
        }
        // unitsCount counts every entry in the Units lists whatever its state, so it reaches 0
        // only when those lists are empty.
        if (unitsCount == 0 || towerCount == 0)
        {
            MonoSingleton<App>.get.Speed = 1;
        }
        // The value is the number of towers left at the moment the run completes. AITowers and
        // WallsPathFinding both expect 1.
        return new TestResult(unitsCount == 0 || towerCount == 0, towerCount);
    }

    /// <summary>
    /// Same AI loop and stop condition as RunAITest1. The value returned is the number of
    /// WallMapObject instances, so DevastatorSplashAttack checks how many walls survive rather than
    /// how many towers.
    /// </summary>
    private TestResult RunAITest3(params object[] list)
    {
        MonoSingleton<App>.get.Speed = 4;
        AI ai = (AI)list[0];
        ai.SetTargets();
        if (MonoSingleton<App>.get.AppState != AppState.Battle)
        {
            MonoSingleton<App>.get.AppState = AppState.Battle;
        }
        ai.Run(long.MaxValue);

        int unitsCount = 0;
        foreach (int unitm in _tester.Units.Keys)
        {
            foreach (MapObject obj in _tester.Units[unitm])
            {
                if (!(obj as Unit).IsDeployed)
                {
                    obj.SetState(new DeployWaitingState(obj, MonoSingleton<SyncQueue>.get.serverTime, obj.Position));
                    (obj as Unit).LastActionAt = MonoSingleton<SyncQueue>.get.serverTime;
                    AI.LastPerformedActionTime = MonoSingleton<SyncQueue>.get.serverTime;
                }
                unitsCount++;
            }
        }
        int towerCount = 0;
        // Walls and towers are counted in one pass over MapObjects. An object that matched both
        // type checks would be counted in both totals.
        int wallsCount = 0;
        foreach (MapObject obj in _tester.MapObjects.Values)
        {
            if (obj is AttackerBattleMapObject)
                towerCount++;
            if (obj is WallMapObject)
                wallsCount++;
        }
        if (unitsCount == 0 || towerCount == 0)
        {
            MonoSingleton<App>.get.Speed = 1;
        }
        // Completion still depends only on units and towers. The wall count is just the value
        // reported, 28 being the expected one.
        return new TestResult(unitsCount == 0 || towerCount == 0, wallsCount);
    }


    /// <summary>
    /// Same loop as RunAITest1, but every tower's MinAttackRange is set to 160 after SetTargets
    /// and before Run, so the override is what the AI fights with. It returns true once
    /// no tower is left.
    /// </summary>
    private TestResult RunAITest4(params object[] list)
    {
        // The override has to come after SetTargets and before Run within each call. Doing it on
        // every call keeps the AI fighting with that value throughout.
        MonoSingleton<App>.get.Speed = 4;
        AI ai = (AI)list[0];
        ai.SetTargets();
        if (MonoSingleton<App>.get.AppState != AppState.Battle)
        {
            MonoSingleton<App>.get.AppState = AppState.Battle;
        }
        // Writes 160 into every tower's Properties under "MinAttackRange" each call, overwriting
        // whatever value the tower had.
        foreach (MapObject obj in _tester.MapObjects.Values)
        {
            if (obj is AttackerBattleMapObject)
            {
                (obj as AttackerBattleMapObject).Properties["MinAttackRange"] = 160;
            }
        }
        ai.Run(long.MaxValue);

        int unitsCount = 0;
        foreach (int unitm in _tester.Units.Keys)
        {
            foreach (MapObject obj in _tester.Units[unitm])
            {
                if (!(obj as Unit).IsDeployed)
                {
                    obj.SetState(new DeployWaitingState(obj, MonoSingleton<SyncQueue>.get.serverTime, obj.Position));
                    (obj as Unit).LastActionAt = MonoSingleton<SyncQueue>.get.serverTime;
                    AI.LastPerformedActionTime = MonoSingleton<SyncQueue>.get.serverTime;
                }
                unitsCount++;
            }
        }
        int towerCount = 0;
        foreach (MapObject obj in _tester.MapObjects.Values)
        {
            if (obj is AttackerBattleMapObject)
                towerCount++;
        }
        if (unitsCount == 0 || towerCount == 0)
        {
            MonoSingleton<App>.get.Speed = 1;
        }
        // The value is a bool (towerCount == 0), not a count. It is compared with the true
        // expected by TurretShouldNotAttackCloserThanMinRange.
        return new TestResult(unitsCount == 0 || towerCount == 0, towerCount == 0);
    }

    /// <summary>
    /// Same AI loop as RunAITest1, but before each step every tower's SplashRadius is set to 120.
    /// The value returned is the number of units left, which TurretSplashAttack expects to be 0.
    /// </summary>
    private TestResult RunAITest5(params object[] list)
    {
        MonoSingleton<App>.get.Speed = 4;
        AI ai = (AI)list[0];
        ai.SetTargets();
        if (MonoSingleton<App>.get.AppState != AppState.Battle)
        {
            MonoSingleton<App>.get.AppState = AppState.Battle;
        }
        // Like the MinAttackRange override in RunAITest4, this runs after SetTargets and before
        // Run on every call, so the AI step always sees radius 120.
        foreach (MapObject obj in _tester.MapObjects.Values)
        {
            if (obj is AttackerBattleMapObject)
            {
                (obj as AttackerBattleMapObject).Properties["SplashRadius"] = 120;
            }
        }
        ai.Run(long.MaxValue);

        int unitsCount = 0;
        foreach (int unitm in _tester.Units.Keys)
        {
            foreach (MapObject obj in _tester.Units[unitm])
            {
                if (!(obj as Unit).IsDeployed)
                {
                    obj.SetState(new DeployWaitingState(obj, MonoSingleton<SyncQueue>.get.serverTime, obj.Position));
                    (obj as Unit).LastActionAt = MonoSingleton<SyncQueue>.get.serverTime;
                    AI.LastPerformedActionTime = MonoSingleton<SyncQueue>.get.serverTime;
                }
                unitsCount++;
            }
        }
        int towerCount = 0;
        foreach (MapObject obj in _tester.MapObjects.Values)
        {
            if (obj is AttackerBattleMapObject)
                towerCount++;
        }
        if (unitsCount == 0 || towerCount == 0)
        {
            MonoSingleton<App>.get.Speed = 1;
        }
        // unitsCount is the value reported. A run that ends because the towers fell first returns
        // the number of surviving units instead of 0.
        return new TestResult(unitsCount == 0 || towerCount == 0, unitsCount);
    }

    /// <summary>
    /// Before each AI step, sets every tower's AttackRange to 200 and resets every unit's
    /// UnitIndex, AttackDistance and HP. It completes when no unit is left or MapObjects is empty,
    /// and returns MapObjects' total count, which TurretShouldAttack expects to be 2.
    /// </summary>
    private TestResult TurretShouldAttackIfPointIsInRange(params object[] list)
    {
        MonoSingleton<App>.get.Speed = 4;
        AI ai = (AI)list[0];
        ai.SetTargets();
        if (MonoSingleton<App>.get.AppState != AppState.Battle)
        {
            MonoSingleton<App>.get.AppState = AppState.Battle;
        }
        // The AttackRange override is written on every call, so the towers keep range 200 during
        // every AI step.
        foreach (MapObject obj in _tester.MapObjects.Values)
        {
            if (obj is AttackerBattleMapObject)
            {
                (obj as AttackerBattleMapObject).Properties["AttackRange"] = 200;
            }
        }
        // i starts at 1 and is incremented before use, so the first unit visited gets UnitIndex 2,
        // the next 3, and so on across all unit codes.
        int i = 1;
        foreach (int unitm in _tester.Units.Keys)
        {
            foreach (MapObject obj in _tester.Units[unitm])
            {
                i++;
                (obj as Unit).UnitIndex = i;
                // AttackDistance is forced to 3 on every unit before each AI step, overwriting the
                // unit's own value.
                obj.Properties["AttackDistance"] = 3;
                // HP is reset to 1 before every AI step, so the units enter each step at 1 HP.
                obj.HP = 1;
            }
        }
        ai.Run(long.MaxValue);

        int unitsCount = 0;
        foreach (int unitm in _tester.Units.Keys)
        {
            foreach (MapObject obj in _tester.Units[unitm])
            {
                if (!(obj as Unit).IsDeployed)
                {
                    obj.SetState(new DeployWaitingState(obj, MonoSingleton<SyncQueue>.get.serverTime, obj.Position));
                    (obj as Unit).LastActionAt = MonoSingleton<SyncQueue>.get.serverTime;
                    AI.LastPerformedActionTime = MonoSingleton<SyncQueue>.get.serverTime;
                }
                unitsCount++;
            }
        }
        // Counts every entry in MapObjects, not only AttackerBattleMapObject instances as the
        // other AI callbacks do. In this layout that includes the resource as well as the tower.
        int towerCount = _tester.MapObjects.Values.Count;
        if (unitsCount == 0 || towerCount == 0)
        {
            MonoSingleton<App>.get.Speed = 1;
        }
        // The returned count is the total number of map objects. The expected 2 corresponds to the
        // military and resource objects placed by TurretShouldAttack.
        return new TestResult(unitsCount == 0 || towerCount == 0, towerCount);
    }


    /// <summary>
    /// Deploys the unit, builds its path, logs every point, and returns the whole Path list as the
    /// value. A missing unit returns completed with a null path.
    /// </summary>
    private TestResult GetPath(params object[] list)
    {
        int m = (int)list[0];
        int playerId = (int)list[1];
        if (_tester.Units.ContainsKey(m) && _tester.Units[m].Count > playerId)
        {
            ((_tester.Units[m][playerId]) as Unit).IsDeployed = true;
            ((_tester.Units[m][playerId]) as Unit).GetNewPath();
            // Points are concatenated with no separator, using each Int2's own string form, and
            // written as one debug line.
            StringBuilder sb = new StringBuilder();
            foreach (Int2 v in ((_tester.Units[m][playerId]) as Unit).Path)
                sb.Append(v);
            // The log goes out before the result is returned, so the path appears in the debug
            // output even if the later comparison fails.
            fxLog.Debug(this, sb.ToString());
            // The returned value is the unit's Path list itself. ListLengthComparer and
            // ListValuesComparer both receive this list as the observed value.
            return new TestResult(true, ((_tester.Units[m][playerId]) as Unit).Path);
        }
        // Without a matching unit the value is null. The length or values comparison then runs
        // against null instead of a path.
        return new TestResult(true, null);
    }
    #endregion
    #endregion

}
