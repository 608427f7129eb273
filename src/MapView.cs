/*
 * Holds the live state of a base map: every map object, unit, drone, hero and wall, indexed by id,
 * by type, by grid cell and by role, plus the grid used for pathing and the unavailable-cell
 * overlay mesh. InitializeBase is a coroutine that builds it in frame-sliced steps: map objects,
 * the pathing grid, walls, defenders, units, then the mesh. In builder state, model Changes arrive
 * through ApplyChanges, which gathers "map" changes per object id and then adds, upgrades, moves
 * or removes objects. Those paths keep the registries, MapObjectsByPosition, _map and
 * _unavailableCells in step. Destruction goes through MapObjectDestroyedHandler and
 * UnitDestroyedHandler, and DestroyPrefabsAndObjects tears everything down and unsubscribes.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using PureGUI;

public partial class MapView : MonoBehaviour
{
	#region wars
	protected long _sceneLoadedTime = 0;
	/// <summary>
	/// Seconds of real time that HeroAppearingRoutine waits before it adds a defender hero whose
	/// code has just changed from zero.
	/// </summary>
	private const float HERO_APPEAR_DELAY = 1f;
	private const int MAX_STAGES = 10;
	/// <summary>
	/// Seconds of server time between reshuffles, in RenderModels, of which freezable objects are
	/// allowed to animate while the performance budget is below the object count.
	/// </summary>
	private const long INTERVAL_FOR_OBJ = 7;
	/// <summary>
	/// Minimum real-time gap, in seconds, between two returned units being cleared by
	/// ReturningUnitsRoutine, so their effects and sounds are spread out.
	/// </summary>
	private const float _period = 0.1f;
	/// <summary>
	/// When FreezeRoutine runs with frame skipping, it yields one frame after every 10 units or
	/// objects it freezes.
	/// </summary>
	private const int FREEZE_SKIP_FRAMES = 10;
	/// <summary>
	/// Seconds of Time.time after SetHighlightClassAndAction at which Highlight gives up and resets
	/// the beginners' highlight.
	/// </summary>
	private const float HIGHLIGHT_INTERVAL = 60f;
	/// <summary>
	/// ApplyChanges calls JimCall on a resource increase only when the user level is at most this
	/// value and no spice change came earlier in the same batch.
	/// </summary>
	public const int MAX_LEVEL_CHECK_TO_CALL_JIM = 4;
	/// <summary>
	/// SetHighlightClassAndAction resets the highlight instead of setting it once the user level
	/// exceeds this value.
	/// </summary>
	public const int MAX_LEVEL_BEGINNERS_HELP = 999;

	/// <summary>
	/// Pathing grid of MapSize by MapSize cells, indexed by world coordinate minus MapOffset; each
	/// cell holds Walkable, Closed or the blocking object's type. It is recreated in InitializeBase
	/// and handed to UnitPath.AddPathMap.
	/// </summary>
	protected MapObjectType[,] _map;
	/// <summary>
	/// AIRun does nothing while this is null.
	/// </summary>
	protected AI ai;
	public Callback ViewInitialized;
	public bool Initialized = false;
	public Callback ResourcesChanged;
	public Callback StatsChanged;
	public Callback ResearchCompleted;
	public bool SquadDeployed = false;
	/// <summary>
	/// Cache for InReplayTutorial: filled on the first call and not recomputed afterwards.
	/// </summary>
	private bool? _replayTutorial = null;
	private MapObject _previewObject;
	/// <summary>
	/// Coroutine job that InitializeBase waits on while map objects are created; StopAllInitJobs
	/// kills it.
	/// </summary>
	private Job _objectCreationJob = null;
	#endregion

	/// <summary>
	/// The grid covers world coordinates from MapOffset up to MapOffset + MapSize, exclusive; with
	/// these defaults that is -43 through 20, and a world coordinate maps to array index coordinate
	/// - MapOffset.
	/// </summary>
	public static int MapSize = 64;
	public static int MapOffset = -43;
	/// <summary>
	/// Extra cells beyond the buildable area that deploy checks and path maps accept; with the
	/// defaults the deploy range is -22 up to 21, exclusive.
	/// </summary>
	public static int BorderForDeploy = 2;
	/// <summary>
	/// With the defaults the buildable area spans world coordinates from -43 + 23 = -20 up to 64 -
	/// 43 - 2 = 19, exclusive, so -20 through 18 on both axes.
	/// </summary>
	public static int LeftOuterBorder = 23; // внешняя и внутренняя левая пограничная зона для корабля
	public static int RightOuterBorder = 2; // внешняя правая пограничная зона
	/// <summary>
	/// Created lazily by CreateDestroyedGrid and reused for every wreck rotation.
	/// </summary>
	private System.Random _rnd;
	/// <summary>
	/// Highest object id known to the view; InitLastMapId recomputes it from the registries, and
	/// GetBuildingId may raise it.
	/// </summary>
	private int _objectId = 1;
	/// <summary>
	/// Set by SetStopAllCoroutines; it makes FinishAnimationAndLastActionRoutine leave its wait
	/// loop and go straight to cleanup.
	/// </summary>
	private bool _stopCoroutineNow = false;
	private MapObject _commandCenter = null;
	private MapObject _techLab = null;
	private MapObject _laboratory = null;
	protected MapObject _squad = null;
	protected Asteroid _ourAsteroid = null;
	private ShipBuilderMapObject _ship = null;
	/// <summary>
	/// Running count of units created through AddUnit; each new unit takes it as UnitIndex, and
	/// spawn and rally positions use it as a spread index.
	/// </summary>
	private int _totalUnits = 0;
	/// <summary>
	/// Job that shows new defender heroes one after another; StartHeroAppearingJob chains more
	/// routines onto it while it runs.
	/// </summary>
	private Job _heroAppearingJob = null;

	/// <summary>
	/// Static flag that ShowGPConnect clears before it tries to show the connection form.
	/// </summary>
	public static bool CheckGPConnection = false;

	#region Map Objects
	/// <summary>
	/// Every non-asteroid map object keyed by ObjectId, sorted by id; asteroids go to Asteroids
	/// instead.
	/// </summary>
	public SortedDictionary<int, MapObject> MapObjects = new SortedDictionary<int, MapObject>();
	/// <summary>
	/// Per-type lists plus a list under MapObjectType.Any. AddMapObject leaves out bombs, military
	/// bases, decor, statues, obstacles, research factories, some class ids and idle sentries in
	/// battle; walls get their own type list but are kept out of Any.
	/// </summary>
	public Dictionary<MapObjectType, List<MapObject>> MapObjectsByType = new Dictionary<MapObjectType, List<MapObject>>();
	/// <summary>
	/// Occupancy by grid cell, indexed [x - MapOffset, y - MapOffset]; every cell of an object's
	/// footprint points to that object. RebuildMapObjectAdded fills it and RebuildMapObjectRemoved
	/// clears it; wall neighbours, placement searches and unit wall events all read it.
	/// </summary>
	public MapObject[,] MapObjectsByPosition = new MapObject[MapSize, MapSize];
	/// <summary>
	/// Footprint cells that fall outside the grid, keyed by world coordinate, so
	/// FindObjectForPosition can still resolve them.
	/// </summary>
	public Dictionary<Int2, MapObject> MapObjectsByCoordsOutsideMap = new Dictionary<Int2, MapObject>();
	/// <summary>
	/// Regular army units keyed by unit code; squad units, defenders and heroes are kept in their
	/// own collections.
	/// </summary>
	public SortedDictionary<int, List<MapObject>> Units = new SortedDictionary<int, List<MapObject>>();
	/// <summary>
	/// Units of the battle squad_army section, keyed by unit code; HasSquadArmy and FreezeRoutine
	/// read it.
	/// </summary>
	public SortedDictionary<int, List<MapObject>> SquadUnits = new SortedDictionary<int, List<MapObject>>();
	/// <summary>
	/// Units spawned by the ShowAllUnits cheat, keyed by code, so that turning it off can destroy
	/// their GameObjects.
	/// </summary>
	private Dictionary<int, List<MapObject>> TestUnits = new Dictionary<int, List<MapObject>>();
	/// <summary>
	/// Defender units in battle keyed by unit code; AddUnit files units here when defendersArmy is
	/// set and hero is not.
	/// </summary>
	public SortedDictionary<int, List<MapObject>> DefendersSquadUnits = new SortedDictionary<int, List<MapObject>>();
	/// <summary>
	/// Destroyed objects whose GameObject is kept until their death animation or last action ends;
	/// teardown drains this list.
	/// </summary>
	protected List<MapObject> _destroyingObjects = new List<MapObject>();
	/// <summary>
	/// World cell where ShowAllUnits starts laying out its test grid and where the camera is
	/// pointed.
	/// </summary>
	private Int2 _testPosition = new Int2(-30, -30);
	/// <summary>
	/// Margin, in cells, added on every side of an object's footprint when cells are marked
	/// unavailable for deploying.
	/// </summary>
	private int _deployDistance = 3;
	/// <summary>
	/// World cell mapped to the ids of objects whose footprint plus margin covers it; a cell counts
	/// as unavailable while its list is non-empty, and an emptied list is kept as a key.
	/// </summary>
	protected Dictionary<Int2, List<int>> _unavailableCells = new Dictionary<Int2, List<int>>();
	/// <summary>
	/// World cell mapped to the first vertex index FillCellsInfo assigned it, used to find the
	/// matching CellInfo when cells change state.
	/// </summary>
	private Dictionary<Int2, int> _meshCellIndices = new Dictionary<Int2, int>();
	/// <summary>
	/// Yaw angles, in degrees, one of which is picked at random for each wreck so that wrecks of
	/// the same kind do not all face the same way.
	/// </summary>
	private int[] _destroyedRandomRotations = new int[] {0, 90, 180, 270};
	/// <summary>
	/// Pooled wreck GameObjects keyed by "ClassId.assetVersion"; teardown splits the key back on
	/// the dot to return each instance to the pool.
	/// </summary>
	private Dictionary<string, List<GameObject>> _destroyedGrids = new Dictionary<string, List<GameObject>>();
	/// <summary>
	/// Pairs of a resource type and the object consuming it; bot drones receive this list by
	/// reference in CreateAndInstantiateDrone, so they see later changes.
	/// </summary>
	private List<ResourceObjectPair> _resourceConsumingObjects = new List<ResourceObjectPair>();

	public MapObject CommandCenter
	{
		get
		{
			return _commandCenter;
		}
	}
	public MapObject TechLab
	{
		get
		{
			return _techLab;
		}
	}
	public MapObject Laboratory
	{
		get
		{
			return _laboratory;
		}
	}
	public MapObject Squad
	{
		get
		{
			return _squad;
		}
	}
	public Asteroid OurAsteroid
	{
		get
		{
			return _ourAsteroid;
		}
	}
	public ShipBuilderMapObject Ship
	{
		get
		{
			return _ship;
		}
	}

	#endregion

	/// <summary>
	/// Returns without playing while sounds are disabled, so callers can play sounds without
	/// checking settings first.
	/// </summary>
	public static void PlaySound2D(string soundName)
	{
		if (!MasterAudioConstants.SoundsEnabled())
		{
			return;
		}
		MasterAudio.PlaySound(soundName, 1f, null, 0f, null, false, false);
	}

	#region Main log
	public long SceneLoadedTime
	{
		get
		{
			return _sceneLoadedTime;
		}
	}
	/// <summary>
	/// Reading goes through GetBuildingId and may raise the stored id; writing assigns it directly
	/// with no check.
	/// </summary>
	public int LastObjectId
	{
		get
		{
			return GetBuildingId();
		}
		set
		{
			_objectId = value;
		}
	}
	/// <summary>
	/// Returns the last used object id. While the model holds an allowed "build" action, that
	/// action's object_id minus one acts as a floor: object_id 57 with _objectId 40 raises
	/// _objectId to 56, and with _objectId 60 it stays 60.
	/// </summary>
	public int GetBuildingId() {
		Dictionary<string, object> allowedAction = ClassSingleton<LibModel>.get.GetAllowedAction();
		if (allowedAction != null && ClassSingleton<LibProcessor>.get.CheckActionName("build"))
		{
			int objId = (int) DictionaryUtils.GetValueOrDefault(allowedAction, "object_id", 0) - 1;
			if (_objectId < objId) {
				_objectId = objId;
			}
		}

		return _objectId;
	}
	public bool HasSquadArmy()
	{
		// Counts unit codes, not units, so a code whose list has been emptied by removals still
		// counts.
		return SquadUnits != null && SquadUnits.Count > 0;
	}
	public bool CanDeploySquad()
	{
		return SquadDeployed == false && HasSquadArmy();
	}
	public ToolBase ActiveTool {get; protected set;}

	/// <summary>
	/// Runs once loading finishes: it activates and unlocks the camera, enables sounds, removes the
	/// preloader, sets Initialized, runs AfterViewInited, flushes queued requests and only then
	/// fires ViewInitialized and subscribes the touch handler.
	/// </summary>
	protected virtual void OnViewInitialized()
	{
		fxLog.Debug(this, string.Format("View {0} initialized!", this));

		App.LOADING_COMPLETE_TIME = Time.realtimeSinceStartup;

		MonoSingleton<GameCamera>.get.gameObject.SetActive(true);

		MasterAudioConstants.EnableSounds();
		
		MonoSingleton<GameCamera>.get.UnlockCamera();
		
		MonoSingleton<App>.get.DisablePreloaderAndBlur();
		MonoSingleton<App>.get.StatsAppActivated();
		
		// Set before AfterViewInited and the callback so that both already see a ready view.
		Initialized = true;

		AfterViewInited();

		// Processes queued model requests and notifies at once, before listeners of
		// ViewInitialized run.
		SendActions(true);
		if (ViewInitialized != null) {
			ViewInitialized();
		}
		// Paired with the unsubscription in DestroyPrefabsAndObjects.
		MonoSingleton<GameCamera>.get.dragControl.OnAnyTouchCallback += TouchHandler;
	}
	
	/// <summary>
	/// Each singleton is touched only if it already exists: the last-touch time is reset to now and
	/// the missing dialog of the sync queue is reset.
	/// </summary>
	protected virtual void AfterViewInited()
	{
		if (MonoSingleton<TouchControl>.isInstantinated)
		{
			MonoSingleton<TouchControl>.get.LastTouchTime = Time.realtimeSinceStartup;
		}

		if (MonoSingleton<SyncQueue>.isInstantinated)
		{
			MonoSingleton<SyncQueue>.get.ResetMissingDialog();
		}

	}

	private void OnResourcesChanged()
	{
		if (ResourcesChanged != null) {
			ResourcesChanged();
		}
	}

	private void OnStatsChanged()
	{
		if (StatsChanged != null) {
			StatsChanged();
		}
	}

	private void OnResearchComplete(MapObject laboratory)
	{
		// The laboratory hint is refreshed before listeners of ResearchCompleted run, so they see
		// the new hint state.
		RefreshLaboratoryHint();
		if (ResearchCompleted != null)
		{
			ResearchCompleted();
		}
	}

	/// <summary>
	/// True only in Replay app state while the tutorial is unfinished; the value is cached on the
	/// first call for the life of the view.
	/// </summary>
	protected bool InReplayTutorial()
	{
		if (_replayTutorial == null)
		{
			_replayTutorial = !ClassSingleton<LibModel>.get.TutorialCompleted() &&
			                 MonoSingleton<App>.get.AppState == AppState.Replay;
		}

		return (bool) _replayTutorial;
	}

	/// <summary>
	/// Rebuilds the unavailable cells from scratch and then builds the whole border mesh once.
	/// Deleted objects, bombs, decor, statues, obstacles, military bases and the listed class ids
	/// are left out, so none of them blocks deploying.
	/// </summary>
	private void FillUnavailableCells()
	{
		_unavailableCells.Clear();
		foreach (MapObject mapObject in MapObjects.Values)
		{
			if (mapObject.Deleted)
			{
				continue;
			}

			MapObjectType type = mapObject.GetObjectType();
			if (type == MapObjectType.Bomb || type == MapObjectType.Decor || type == MapObjectType.Statue ||
			    type == MapObjectType.Obstacle || type == MapObjectType.MilitaryBase || mapObject.ClassId == 50100 || mapObject.ClassId == 50200 || mapObject.ClassId == 90100 || mapObject.ClassId == 90200 || mapObject.ClassId == 10600)
			{
				continue;
			}

			// updateMesh is false here because the full mesh rebuild below replaces all the
			// per-object mesh updates.
			FillUnavailableCellsForObject(mapObject.ObjectId, mapObject.Width, mapObject.Height, mapObject.Position, false, false);
		}
		BuildFullMeshForUnavailableCells();
	}

	/// <summary>
	/// Moves, adds or removes one object's unavailable cells. The type exclusions work only when
	/// the caller passes a type, since it defaults to Any; the class id check reads obj, so obj
	/// must not be null.
	/// </summary>
	public void UpdateUnavalableCells(MapObject obj, int objId, int width, int height, Int2 currentPosition, Int2 previousPosition = null, bool remove = false, bool resetMeshTimer = true, MapObjectType type = MapObjectType.Any)
	{
		if (type == MapObjectType.Bomb || type == MapObjectType.Decor || type == MapObjectType.Statue ||
			type == MapObjectType.Obstacle || type == MapObjectType.MilitaryBase || obj.ClassId == 10600)
		{
			return;
		}

		// Restarting the mesh timer makes ShowMeshOfUnavailableCells fade the overlay in again.
		if (resetMeshTimer)
		{
			ResetMeshTimer();
		}

		// The old area is cleared before the new one is filled, so cells in both areas end up
		// holding the object id once more.
		if(previousPosition != null)
		{
			FillUnavailableCellsForObject(objId, width, height, previousPosition, true);
		}
		FillUnavailableCellsForObject(objId, width, height, currentPosition, remove);
	}

	public MapObject PreviewObject
	{
		get
		{
			return _previewObject;
		}
	}

	/// <summary>
	/// Handles the Android back button only in Builder, BaseEditor and Visit states. An open
	/// problem-report or try-again form and the active social form each swallow the press.
	/// Otherwise it closes a popup, removes the active tool's child, lets the tool handle back
	/// itself, or pushes an exit prompt.
	/// </summary>
	private void AndroidBackButtonPressedHandler()
	{
		if (MonoSingleton<App>.get.AppState != AppState.Builder && MonoSingleton<App>.get.AppState != AppState.BaseEditor && MonoSingleton<App>.get.AppState != AppState.Visit)
		{
			return;
		}

		if (MonoSingleton<SyncQueue>.isInstantinated && MonoSingleton<SyncQueue>.get.IsFormProblemReportOrTryAgainOpened())
		{
			return;
		}

		// prevent chat panel to close
		if (MonoSingleton<SocialConnectionHelper>.get.FormIsActive())
		{
			return;
		}

		// Tools take part only after the tutorial is complete and only when the active tool does
		// not ask to ignore the button.
		bool toolsExists = ActiveTool != null && !ActiveTool.CheckIgnoreAndroidBackButton() && ClassSingleton<LibModel>.get.TutorialCompleted();
		bool childToolToRemoveOnBackButtonExists = toolsExists && ActiveTool.ChildTool != null;
		// An open popup wins over any tool action, so a single press closes only the popup.
		if (TryToCloseInfoPopupIfExists(childToolToRemoveOnBackButtonExists))
		{
			return;
		}

		if (childToolToRemoveOnBackButtonExists)
		{
			ActiveTool.RemoveChildTool(false);
		}
		else if (toolsExists)
		{
			if (ActiveTool.SupportOwnBackHandler)
			{
				ActiveTool.BackHandler();
			}
			else
			{
				// Tools without their own back handling get an exit prompt pushed as their child
				// tool.
				var exitTool = new ExitTool(this);
				exitTool.SetupTool();
				ActiveTool.AddChildTool(exitTool);
			}
		}
	}

	/// <summary>
	/// Returns false while an info popup tool is the active child, leaving it to be removed as a
	/// child tool. Otherwise it closes the current popup unless that popup ignores back, and
	/// returns true only when it closed one.
	/// </summary>
	private bool TryToCloseInfoPopupIfExists(bool childToolToRemoveOnBackButtonExists)
	{
		if (ActiveTool != null && ActiveTool.ChildTool != null && ActiveTool.ChildTool is PopupInfoTool)
		{
			return false;
		}

		if (PopupManager.IsAnyPopupActive() && !PopupManager.CurrentPopup.IgnoreBackButton())
		{
			PopupManager.CurrentPopup.ClosePopup();
			return true;
		}

		return false;
	}

	/// <summary>
	/// Creates a building from config with object id 0 and shows it selected. It is not put into
	/// any registry; RenderModels draws it until EndPreview releases it.
	/// </summary>
	public void BeginPreview(Dictionary<string, object> config)
	{
		_previewObject = MapObject.CreateBuilding(config, 0);
		if (_previewObject == null)
		{
			return;
		}
		_previewObject.InstantiateMapObject(true);
		// Bombs are enabled explicitly so the preview shows them.
		if (_previewObject.GetObjectType() == MapObjectType.Bomb)
		{
			_previewObject.EnableObject();
		}
		_previewObject.Selected = true;
	}

	/// <summary>
	/// Lowers the preview model to y = 0 before clearing and releasing it, then drops the
	/// reference; calling it with no preview only sets the field to null.
	/// </summary>
	public void EndPreview()
	{
		if (_previewObject != null && _previewObject.GameObject != null)
		{
			if (_previewObject.ObjectTransform != null)
			{
				var pos = _previewObject.ObjectTransform.position;
				pos.y = 0;
				_previewObject.ObjectTransform.position = pos;
			}
			_previewObject.Clear();
			_previewObject.ReleaseGameObject(true);
		}
		_previewObject = null;
	}

	/// <summary>
	/// Marks or unmarks the cells covered by the footprint plus _deployDistance on each side,
	/// skipping cells outside the buildable area. It collects cells that go from empty to busy, or
	/// end up empty, so that only those parts of the border mesh are rebuilt.
	/// </summary>
	private void FillUnavailableCellsForObject(int objId, int width, int height, Int2 position, bool remove = false,
		bool updateMesh = true)
	{
		// For the non-negative sizes used here these equal % 2 and / 2. Width 3 gives half 1 and
		// odd 1, so x offsets run from -4 through 4: 9 cells, which is 3 plus 3 on each side.
		// Width 2 runs -4 through 3: 8 cells.
		int wNumAdded = width & 0x1;
		int hNumAdded = height & 0x1;
		int wHalf = width >> 1;
		int hHalf = height >> 1;

		List<Int2> freedCells = null;
		List<Int2> busyCells = null;
		for (int i = -wHalf - _deployDistance; i < wHalf + wNumAdded + _deployDistance; i++)
		{
			for (int j = -hHalf - _deployDistance; j < hHalf + hNumAdded + _deployDistance; j++)
			{
				int xCoord = position.x + i;
				int yCoord = position.y + j;
				Int2 testedCell = new Int2(xCoord, yCoord);
				// Cells outside the buildable area are never marked, so deploy checks treat them
				// as free.
				if (!IsInBuildableArea(testedCell))
				{
					continue;
				}
				// An emptied list stays in the dictionary, and a cell whose list was already empty
				// is also reported as freed.
				if (remove)
				{
					if (!_unavailableCells.ContainsKey(testedCell))
					{
						continue;
					}
					if (_unavailableCells[testedCell].Contains(objId))
					{
						_unavailableCells[testedCell].Remove(objId);
					}

					if (_unavailableCells[testedCell].Count == 0)
					{
						if(freedCells == null)
							freedCells = new List<Int2>();
						freedCells.Add(testedCell);
					}
				}
				else
				{
					if (!_unavailableCells.ContainsKey(testedCell))
					{
						_unavailableCells.Add(testedCell, new List<int>());
					}

                    // The cell is reported busy only on the transition from no ids to one; adding
                    // a second object's id to it leaves the mesh alone.
                    if (_unavailableCells[testedCell].Count == 0)
                    {
                        if (busyCells == null)
                            busyCells = new List<Int2>();
                        busyCells.Add(testedCell);
                    }

					// Adding the same id twice changes nothing, so repeated calls for one object
					// leave it counted once.
					if (!_unavailableCells[testedCell].Contains(objId))
					{
						_unavailableCells[testedCell].Add(objId);
					}
				}
			}
		}

		// The overlay mesh is updated only while the view's GameObject is active; the cell data
		// changes either way, and the next full rebuild picks it up.
		if (updateMesh && gameObject.activeSelf)
		{
			if (remove && freedCells != null)
			{
				RemoveVerticesFromMeshForUnavailableCells(freedCells);
			}
			else if (!remove && busyCells != null)
			{
				AddVerticesFromMeshForUnavailableCells(busyCells);
			}
		}
	}

	public static bool IsInBuildableArea(Int2 pos)
	{
		return IsInBuildableArea(pos.x, pos.y);
	}

	/// <summary>
	/// With the defaults this accepts -20 &lt;= x &lt; 19 and the same for y.
	/// </summary>
	public static bool IsInBuildableArea(int x, int y)
	{
		return x >= MapOffset + LeftOuterBorder
		       && x < MapSize + MapOffset - RightOuterBorder
		       && y >= MapOffset + LeftOuterBorder
		       && y < MapSize + MapOffset - RightOuterBorder;
	}

	/// <summary>
	/// Accepts the whole grid, -43 &lt;= x &lt; 21 with the defaults, including the outer border
	/// zones.
	/// </summary>
	public static bool IsInWalkableArea(int x, int y)
	{
		return x >= MapOffset
		       && x < MapSize + MapOffset
		       && y >= MapOffset
		       && y < MapSize + MapOffset;
	}

	public virtual void StartReplayManually()
	{
		return;
	}

	/// <summary>
	/// Clamps position in place, so the caller's Int2 changes, into the deploy range (-22 up to 21
	/// exclusive with the defaults). It returns false when any object's footprint margin covers the
	/// cell, and then flashes the overlay mesh unless resetMesh is false or a replay tutorial is
	/// running.
	/// </summary>
	protected bool CheckPositionDeployAvailability(Int2 position, bool resetMesh = true)
	{
		int lowBorder = MapOffset + LeftOuterBorder - BorderForDeploy;
		int highBorder = MapSize + MapOffset - RightOuterBorder + BorderForDeploy;
		SetPositionWithinBorders(position, lowBorder, highBorder);

		if (_unavailableCells.ContainsKey(position) && _unavailableCells[position].Count > 0)
		{
			if (resetMesh && !InReplayTutorial())
			{
				ResetMeshTimer();
			}
			return false;
		}

		return true;
	}

	/// <summary>
	/// Clamps each axis into [lowBorder, highBorder - 1] by changing the given Int2; with
	/// highBorder 19, x 25 becomes 18 and x -30 with lowBorder -20 becomes -20.
	/// </summary>
	private static void SetPositionWithinBorders(Int2 position, int lowBorder, int highBorder)
	{
		if (position.x < lowBorder)
		{
			position.x = lowBorder;
		}

		if (position.x >= highBorder)
		{
			position.x = highBorder - 1;
		}

		if (position.y < lowBorder)
		{
			position.y = lowBorder;
		}

		if (position.y >= highBorder)
		{
			position.y = highBorder - 1;
		}
	}

	public virtual void StopAllInitJobs()
	{
		JobHelper.kill_job(_objectCreationJob);
	}

	/// <summary>
	/// Builds the view over several frames. Map objects must exist before ids, the grid, walls and
	/// factory links are set up, and the grid must be filled before AdjustRowOfWalls, which finds
	/// neighbours through MapObjectsByPosition. Defenders come before model subscriptions and
	/// regular units, and the unavailable mesh comes after everything is placed.
	/// </summary>
	protected IEnumerator InitializeBase(Dictionary<string, object> mapObjectsWorld, Dictionary<string, object> unitsWorld)
	{
		ClassSingleton<LibProcessor>.get.UpdateFilterAction();
		MonoSingleton<PerformanceMonitor>.get.LoadLastPerformanceStatus();

		// A fresh grid each time; BuildFullMap fills it a few frames later.
		_map = new MapObjectType[MapSize, MapSize];

		AllUnits.UpdateAllUnits();

		float started_at = Time.realtimeSinceStartup;
		// The nested job creates the objects while this coroutine polls it once per frame until it
		// finishes.
		_objectCreationJob =  new Job(CreateMapObjects(mapObjectsWorld));
		while (_objectCreationJob.running)
		{
			yield return null;
		}
        
		// Time spent creating view objects, kept in a global for loading statistics.
		App.INSTANTIATE_VIEW_OBJECTS_TIME = Time.realtimeSinceStartup - started_at;

		// Factories are linked to their research centers, bases and units labs only after all
		// objects exist, because the links are looked up by id among the created objects.
		SetResearchCenterAndMilitaryBaseToFactories();
		UpdateFactoriesLights();

		// Recomputes the highest object id from the objects just created.
		InitLastMapId();

		// need for smooth loading
		yield return null;

		BuildFullMap();
		yield return null;

		// Walls choose their tower or segment models from neighbours in MapObjectsByPosition,
		// which BuildFullMap has just filled.
		AdjustRowOfWalls(Walls);
		yield return null;

		// Defender units and heroes are placed before the builder subscriptions and before the
		// regular army is created.
		CreateDefendersUnits(mapObjectsWorld);

		// Model, cheat and modifier callbacks are wired only in Builder state; other states never
		// receive live changes through ApplyChanges.
		if (MonoSingleton<App>.get.AppState == AppState.Builder)
		{
			ClassSingleton<LibModel>.get.ModelChangedCallback += GetChangesFromModelAndApply;
			MonoSingleton<App>.get.AllUnitsCallback += ShowAllUnits;
			ClassSingleton<LibModifiers>.get.Callback += OnModifiersCallback;
		}

		// Paired with the unsubscription in DestroyPrefabsAndObjects.
		MonoSingleton<App>.get.AndroidBackButtonPressed += AndroidBackButtonPressedHandler;

		CreateUnits(unitsWorld);
		yield return null;

		// Military base visibility is refreshed only outside battle and replay.
		if (!MonoSingleton<App>.get.BattleOrReplay())
		{
			UpdateMilitaryBasesVisibility();
		}
		yield return null;

		// Runs only after every object has a position, since it rebuilds the unavailable cells
		// from all of them at once.
		FillUnavailableMesh();
		yield return null;

		// Storage and collector fill levels are shown only in Builder and Visit states, with a
		// frame between the two updates.
		if (MonoSingleton<App>.get.BuilderOrVisit())
		{
			UpdateStoragesPrefabs();
			yield return null;
			UpdateCollectorsPrefabs();
		}

		RefreshDroneBaysBuffs(false, null);

		// Subscribed last, so bot counts start changing only after the base is fully built.
		MonoSingleton<PerformanceMonitor>.get.StatusChanged += PerformanceStatusChangedHandler;
	}

	protected virtual void UpdateUpgradeBubbles()
	{}

	protected virtual void UpdateAsteroidBubbles() {}

	/// <summary>
	/// Outside battle, resizes Bots to GetBotsCount when the performance status changes. Surplus
	/// bots are taken from the end of the list and frozen, cleared and released; missing bots are
	/// created and placed.
	/// </summary>
	private void PerformanceStatusChangedHandler()
	{
		if (MonoSingleton<App>.get.BattleOrReplay())
		{
			return;
		}

		int botsCount = GetBotsCount();

		if (Bots.Count > botsCount)
		{
			// Surplus bots are collected first and removed afterwards, so the loop indexes a list
			// that does not shrink under it.
			List<MapObject> deletedBots = new List<MapObject>();
			for (int i = botsCount; i < Bots.Count; i++)
			{
				Bots[i].SetState(new FreezeState(Bots[i]), false);
				Bots[i].Clear();
				Bots[i].ReleaseGameObject();
				deletedBots.Add(Bots[i]);
			}

			foreach (MapObject bot in deletedBots)
			{
				Bots.Remove(bot);
			}
		}
		else if (botsCount > Bots.Count)
		{
			// CreateDrone appends to Bots, but the loop bounds were fixed when it began, so
			// exactly botsCount - Bots.Count bots are added.
			for (int i = Bots.Count; i < botsCount; i++)
			{
				CreateAndInstantiateDrone(null, true);
			}
		}
	}

	/// <summary>
	/// Does nothing when the view has no MeshFilter, so views without an overlay skip the cell
	/// bookkeeping too.
	/// </summary>
	public void FillUnavailableMesh()
	{
		MeshFilter mf = GetComponent<MeshFilter>();
		if (mf == null)
			return;

		FillUnavailableCells();
	}

	private void UpdateMilitaryBasesVisibility()
	{
		// Every entry must be a MilitaryBaseBuilderMapObject here, since the cast result is used
		// without a null check.
		for (var i = 0; i < _militaryBases.Count; i++)
		{
			(_militaryBases[i] as MilitaryBaseBuilderMapObject).VisibilityChangedHanler(false);
		}
	}

	/// <summary>
	/// Takes the largest ObjectId over MapObjects and Asteroids, starting from 0, so an empty map
	/// yields 0.
	/// </summary>
	public void InitLastMapId()
	{
		_objectId = 0;
		foreach (KeyValuePair<int, MapObject> mapObject in MapObjects)
		{
			_objectId = Mathf.Max(_objectId, mapObject.Value.ObjectId);
		}

		foreach (MapObject asteroid in Asteroids)
		{
			_objectId = Mathf.Max(_objectId, asteroid.ObjectId);
		}
	}

	/// <summary>
	/// Unsubscribes every handler AddUnit attached and moves a destroyed hero to the destroyed list
	/// once. It removes the unit from the one registry its flags select, checked in the order
	/// squad, defender, regular. The GameObject is then released at once, or kept while an
	/// animation or last action is still running.
	/// </summary>
	protected virtual void UnitDestroyedHandler(MapObject obj, long time)
	{
		Unit unit = obj as Unit;
		// The handler is subscribed only by AddUnit, so obj is taken to be a Unit here.
		unit.Destroyed -= UnitDestroyedHandler;
		unit.Moved -= UnitMovedHandler;
		unit.UnitUnhide -= UnitUnhideHandler;
		unit.UnitHide -= UnitHideHandler;
		unit.Attacked -= UnitAttackedHandler;
		unit.Attacked -= DefenderAttackedHandler;
		unit.Retreated -= UnitRetreatedHandler;
		unit.LeavingCurrentPosition -= UnitWentAway;
		unit.MovingToPosition -= UnitGoingIn;
	    DefenderHeroes.Remove(obj);
		AttackerHeroes.Remove(obj);
		// The Contains checks keep a hero from being recorded twice if the event fires again.
		if (unit.DefenderHero && !_destroyedDefenderHeroes.Contains(unit))
		{
			_destroyedDefenderHeroes.Add(unit);
		}
		if (unit.AttackerHero && !_destroyedAndRetreatedAttackerHeroes.Contains(unit))
		{
			_destroyedAndRetreatedAttackerHeroes.Add(unit);
		}
		var perk = unit as Perk;
		if (perk != null)
		{
			perk.PerkDeployed -= PerkDeployedHandler;
		}

		
		// The unit's path-change handler is detached from the shared path map for its code, if one
		// exists.
		UnitPath path = UnitPath.GetPathMap(unit.Code);
		if (path != null)
		{
			path.PathChanged -= unit.PathChangedHandler;
		}

		// Squad membership is checked first, so a squad unit is never looked up in the defender or
		// regular registries.
		if (unit.SquadUnit)
		{
			if (SquadUnits.ContainsKey(unit.Code))
			{
				SquadUnits[unit.Code].Remove(unit);
			}
		}
		else if (unit.IsDefender())
		{
			unit.Attacked -= DefenderAttackedHandler;
			if (DefendersSquadUnits.ContainsKey(unit.Code))
			{
				DefendersSquadUnits[unit.Code].Remove(unit);
			}
		}
		else if (Units.ContainsKey(unit.Code))
		{
			Units[unit.Code].Remove(unit);
		}

		if (unit.GameObject != null)
		{
			// With nothing left to play, the unit is cleaned up and released immediately.
			if (!unit.IsAnimationPlaying() && !unit.FinishLastAction)
			{
				unit.ClearDestroy();
				unit.Clear();
				unit.ReleaseGameObject();
			}
			else
			{
				// Otherwise cleanup is deferred: the coroutine keeps rendering the unit until it
				// settles, and teardown drains _destroyingObjects if it never does.
				_destroyingObjects.Add(unit);
				StartCoroutine(FinishAnimationAndLastActionRoutine(unit));
			}
		}
		else
		{
			// A unit that was never instantiated only needs its destroyed state cleared.
			unit.ClearDestroy();
		}
	}
	/// <summary>
	/// Releases the unit through ClearUnit first, then takes it out of the hero list and the squad
	/// or regular registry; defender registries are not touched here.
	/// </summary>
	protected virtual void UnitRetreatedHandler(MapObject obj)
	{
		ClearUnit(obj);
		Unit unit = obj as Unit;
		AttackerHeroes.Remove(obj);
		// Retreated attacker heroes share the list of destroyed ones, once each.
		if (unit.AttackerHero && !_destroyedAndRetreatedAttackerHeroes.Contains(unit))
		{
			_destroyedAndRetreatedAttackerHeroes.Add(unit);
		}
		if (unit.SquadUnit)
		{
			if (SquadUnits.ContainsKey(unit.Code))
			{
				SquadUnits[unit.Code].Remove(unit);
			}
		}
		else if (Units.ContainsKey(unit.Code))
		{
			Units[unit.Code].Remove(unit);
		}
	}
    
	protected virtual void UnitMovedHandler(MapObject obj)
	{
	}

	protected virtual void UnitUnhideHandler(MapObject obj, long time)
	{
	}

	protected virtual void UnitHideHandler(MapObject obj, long time)
	{
	}

	/// <summary>
	/// A wall whose destination height changes has its models and its registration with the wall
	/// renderer refreshed, along with its neighbours.
	/// </summary>
	protected virtual void MapObjectDestinationYChangedHandler(MapObject obj)
	{
		if (obj.GetObjectType() == MapObjectType.Wall)
		{
			AdjustWall(obj, false);
		}
	}
	
	public virtual void TouchHandler()
	{
	}

	/// <summary>
	/// Removes a destroyed map object from every registry and role reference and frees its grid
	/// cells. The path map for code 100000 is marked dirty so paths are recomputed. Outside battle
	/// the GameObject is released at once; in battle it may stay while its destruction animation
	/// finishes.
	/// </summary>
	protected virtual void MapObjectDestroyedHandler(MapObject obj, long time)
	{
		UnitPath.GetPathMap(100000).Dirty = true;
		obj.KillTimer();
		obj.UnregisterBoost(false);
		obj.Destroyed -= MapObjectDestroyedHandler;
		obj.DestinationYChanged -= MapObjectDestinationYChangedHandler;
		
		// Removal from every list is unconditional; List.Remove on an absent item is a no-op, so
		// no type check is needed.
		MapObjects.Remove(obj.ObjectId);
		Collectors.Remove(obj);
		DronesTargets.Remove(obj);
		HeroTargets.Remove(obj);
		Freezables.Remove(obj);
		Walls.Remove(obj);
		Bombs.Remove(obj);
		Factories.Remove(obj);
		Turrets.Remove(obj);
		DroneBays.Remove(obj);
		Heroplaces.Remove(obj);
		Statues.Remove(obj);
		MineralStorages.Remove(obj);
		UraniumStorages.Remove(obj);
		RemoveResourceConsumingObj(obj);
		_militaryBases.Remove(obj);
		if (_commandCenter == obj)
		{
			_commandCenter = null;
		}
		if (_techLab == obj)
		{
			_techLab = null;
		}
		if (_laboratory == obj)
		{
			_laboratory = null;
		}
		if (_squad == obj)
		{
			_squad = null;
		}

		MapObjectType type = obj.GetObjectType();
		// Mirrors the exclusions AddMapObject applies before filing an object by type, so only
		// objects that were filed are looked for.
		if (type != MapObjectType.Bomb
		    && type != MapObjectType.MilitaryBase
		    && type != MapObjectType.Decor
		    && type != MapObjectType.Statue
		    && type != MapObjectType.Obstacle
		    && type != MapObjectType.FactoryResearch
            && obj.ClassId != 50100
		    && obj.ClassId != 50200)
		{
			if (MapObjectsByType.ContainsKey(type))
			{
				MapObjectsByType[type].Remove(obj);
				// Walls were filed under their own type but not under Any, so Any is left alone
				// for them.
				if (type != MapObjectType.Wall)
				{
					MapObjectsByType[MapObjectType.Any].Remove(obj);
				}
			}
		}

		obj.Clear();

		// Wrecks are spawned only in battle or replay.
		var battle = MonoSingleton<App>.get.BattleOrReplay();
		if (battle)
		{
			CreateDestroyedGrid(obj);
		}
		if (obj.GameObject != null)
		{
			obj.UpdateSubscriptionToLODEvents(true);
			// && binds tighter than ||, so this reads (not animating and no last action) or not in
			// battle: outside battle the object is always released at once.
			if (!obj.IsAnimationPlaying() && !obj.FinishLastAction || !battle)
			{
				obj.ClearDestroy();
				obj.ReleaseGameObject();
			}
			else
			{
				// Some objects give up their GameObject early while still waiting in
				// _destroyingObjects for the coroutine to finish.
				if (obj.ReleaseEvenBeforeFinishLastAction())
				{
					obj.ReleaseGameObject();
				}
				
				_destroyingObjects.Add(obj);
				StartCoroutine(FinishAnimationAndLastActionRoutine(obj));
			}
		}
		else
		{
			obj.ClearDestroy();
		}

		// destroyed = true clears every footprint cell whatever it now points to, and resets those
		// cells in _map to Walkable.
		RebuildMapObjectRemoved(obj, true);

		// Walls are adjusted after the grid is cleared, so neighbouring walls no longer see this
		// one and switch their models.
		if (type == MapObjectType.Wall)
		{
			AdjustWall(obj, false);
			obj.MoveYCompletedCallback -= UpdateWallRegistration;
		}
	}

	/// <summary>
	/// Adds a pair only when the object has none yet, so an object is listed once by this path.
	/// </summary>
	private void AddResourceConsumingObj(ResourceType res, MapObject obj)
	{
		if (_resourceConsumingObjects.Find(o => o.Obj == obj) != null)
		{
			return;
		}
		_resourceConsumingObjects.Add(new ResourceObjectPair(res, obj));
	}

	private void RemoveResourceConsumingObj(MapObject obj)
	{
		_resourceConsumingObjects.RemoveAll(o => o.Obj == obj);
	}

	/// <summary>
	/// Spawns a pooled wreck at the object's footprint centre with a random quarter-turn rotation.
	/// It first asks the pool for a wreck of the object's class and asset version, then, for
	/// non-bombs, for a generic one named by size such as "3x3".
	/// </summary>
	private void CreateDestroyedGrid(MapObject obj)
	{
		Quaternion rotation = Quaternion.identity;
		if (_rnd == null)
		{
			_rnd = new System.Random();
		}
		// Next(0, 4) returns 0 to 3, so each of the four angles is equally likely.
		int randomIndex = _rnd.Next(0, _destroyedRandomRotations.Length);
		rotation = Quaternion.AngleAxis(_destroyedRandomRotations[randomIndex], Vector3.up);
		// For ClassId 700 and asset version "2" the key is "700.2"; teardown splits it on the dot
		// to get the class and version back.
		string key = obj.ClassId + "." + DictionaryUtils.GetValueOrDefault(obj.Properties, "asset_verion", "1");
		if (!_destroyedGrids.ContainsKey(key))
		{
			_destroyedGrids.Add(key, new List<GameObject>());
		}
		var position = MapObject.GetFixedPosition(obj.Position, obj.Width, obj.Height);

		string version = DictionaryUtils.GetValueOrDefault(obj.Properties, "asset_verion", "1").ToString();

		GameObject gObj = ObjectsPool.instance.request_obj_instance(obj.ClassId.ToString(), version, position, rotation, ObjectPrefabType.Destroyed);
		if (gObj == null && obj.GetObjectType() != MapObjectType.Bomb)
		{
			string className = string.Format("{0}x{1}", obj.Width.ToString(), obj.Height.ToString());
			gObj = ObjectsPool.instance.request_obj_instance(className, version, position, rotation, ObjectPrefabType.Destroyed);
		}

		// A null instance is stored too; teardown skips nulls when it returns wrecks to the pool.
		_destroyedGrids[key].Add(gObj);
	}

	/// <summary>
	/// Keeps rendering the object each frame while it animates or finishes its last action, or
	/// until SetStopAllCoroutines is called. It then cleans the object up unless the feature that
	/// leaves unit bodies is on, in which case the object stays in _destroyingObjects until
	/// teardown.
	/// </summary>
	private IEnumerator FinishAnimationAndLastActionRoutine(MapObject mapObject)
	{
		while (!_stopCoroutineNow && (mapObject.IsAnimationPlaying() || mapObject.FinishLastAction))
		{
			mapObject.RenderModel();
			yield return null;
		}

		if (!Feature.LeaveUnitsBodies())
		{
			ClearDestroyingObject(mapObject);
		}
	}

	/// <summary>
	/// Units are also cleared; other objects were already cleared by MapObjectDestroyedHandler.
	/// </summary>
	private void ClearDestroyingObject(MapObject mapObject)
	{
		mapObject.ClearDestroy();
		mapObject.ReleaseGameObject(false);
		_destroyingObjects.Remove(mapObject);
		if (mapObject is Unit)
		{
			mapObject.Clear();
		}
	}

	protected void SetStopAllCoroutines()
	{
		_stopCoroutineNow = true;
	}

	/// <summary>
	/// Creates a drone or bot and places it. Bots get the storage and consumer lists by reference,
	/// so they keep seeing later additions. The drone works on the given target, or on a random one
	/// from DronesTargets when none is given.
	/// </summary>
	private void CreateAndInstantiateDrone(MapObject droneTarget, bool bot)
	{
		Drone drone = CreateDrone(bot);
		if (bot)
		{
			drone.UraniumStorages = UraniumStorages;
			drone.MineralStorages = MineralStorages;
			drone.GoldOreStorages = GoldOreStorages;
			drone.ResourceConsumingObjects = _resourceConsumingObjects;
		}
		if (droneTarget != null)
		{
			drone.SetObject(droneTarget);
		}
		else
		{
			drone.SetRandomObject();
		}
		InstantiateDrone(drone);
		drone.RotateDrone();
	}

	/// <summary>
	/// One bot per command center level, capped by the performance limit: level 3 with MaxBots 5
	/// gives 3, level 8 gives 5; with no command center the limit alone applies.
	/// </summary>
	private int GetBotsCount()
	{
		int maxBots = MonoSingleton<PerformanceMonitor>.get.MaxBots;
		if (CommandCenter != null)
		{
			return Mathf.Min((int) DictionaryUtils.GetValueOrDefault(CommandCenter.Properties, "level", 0), maxBots);
		}

		return maxBots;
	}

	/// <summary>
	/// Spawns the drone at its rally point and starts it in a working or stopped state depending on
	/// Busy.
	/// </summary>
	private void InstantiateDrone(Drone drone)
	{
		var deployPoint = drone.GetRallyPosition();
		drone.InstantiateUnit(deployPoint, true);
		drone.Position = deployPoint;
		if (!drone.Busy)
		{
			drone.SetState(new BuilderSceneStoppedState(drone), false);
		}
		else
		{
			drone.SetState(new DroneIsInWorkingState(drone), false);
		}
	}

	/// <summary>
	/// Unit code 15 makes a bot and 1 a builder drone. UnitIndex is the list size before the add,
	/// so indices start at 0 within each list. The drone shares DronesTargets and the command
	/// center and reports wall crossings through UnitWentAway and UnitGoingIn.
	/// </summary>
	protected Drone CreateDrone(bool bot)
	{
		int code = bot ? 15 : 1;
		Drone drone = (Drone) MapObject.CreateUnit(code, string.Empty);
		List<MapObject> list = bot ? Bots : Drones;
		drone.UnitIndex = list.Count;
		drone.MapObjects = DronesTargets;
		drone.Bot = bot;
		drone.CommandCenter = CommandCenter;
		list.Add(drone);
		drone.LeavingCurrentPosition += UnitWentAway;
		drone.MovingToPosition += UnitGoingIn;
		return drone;
	}

	#endregion

	#region Drones
	private List<MapObject> _dronesTargets = new List<MapObject>();
	private List<MapObject> _heroTargets = new List<MapObject>();
	private List<MapObject> _freezables = new List<MapObject>();
	private List<MapObject> _walls = new List<MapObject>();
	private List<MapObject> _heroplaces = new List<MapObject>();
	private List<MapObject> _statues = new List<MapObject>();
	private List<MapObject> _bombs = new List<MapObject>();
	private List<MapObject> _factories = new List<MapObject>();
	private List<MapObject> _turrets = new List<MapObject>();
	private List<MapObject> _droneBays = new List<MapObject>();

	/// <summary>
	/// Builder drones; BusyDrone, FreeDrone and MoveDrone assign and release their work.
	/// </summary>
	public List<MapObject> Drones = new List<MapObject>();
	/// <summary>
	/// Roaming bots, whose number follows GetBotsCount.
	/// </summary>
	public List<MapObject> Bots = new List<MapObject>();

	/// <summary>
	/// Objects of class 51100, collected by AddMapObject and searched by the research-center
	/// finders.
	/// </summary>
	public List<MapObject> ResearchCenters = new List<MapObject>();

	/// <summary>
	/// Asteroids are kept here and not in MapObjects, but InitLastMapId still counts their ids.
	/// </summary>
	public List<MapObject> Asteroids = new List<MapObject>();

	public List<MapObject> DronesTargets
	{
		get
		{
			return _dronesTargets;
		}
	}

	public List<MapObject> HeroTargets
	{
		get
		{
			return _heroTargets;
		}
	}

	public List<MapObject> Freezables
	{
		get
		{
			return _freezables;
		}
	}

	public List<MapObject> Walls
	{
		get
		{
			return _walls;
		}
	}

	public List<MapObject> Heroplaces
	{
		get
		{
			return _heroplaces;
		}
	}

	public List<MapObject> Statues
	{
		get
		{
			return _statues;
		}
	}

	public List<MapObject> Bombs
	{
		get
		{
			return _bombs;
		}
	}

	public List<MapObject> Factories
	{
		get
		{
			return _factories;
		}
	}

	public List<MapObject> Turrets
	{
		get
		{
			return _turrets;
		}
	}

	public List<MapObject> DroneBays
	{
		get
		{
			return _droneBays;
		}
	}

	/// <summary>
	/// Recomputes every drone bay's buff over the buildable area, except the bay passed in, after
	/// clearing all repair plates. It does nothing while the buff feature is off.
	/// </summary>
	public void RefreshDroneBaysBuffs(bool resetAllObjects = false, MapObject in_exceptDroneBay = null)
	{
		if (!Feature.DroneBayBuff())
		{
			return;
		}

		SubsystemMgrBase<SelectRepairPlateRenderMgr>.instance.ClearAll();

		int low = GetLowBorder();
		int high = GetHighBorder();
		for (int i = 0; i < DroneBays.Count; ++i)
		{
			if (DroneBays[i] == in_exceptDroneBay)
			{
				continue;
			}
			// Each bay reads occupancy from MapObjectsByPosition within [low, high); with the
			// defaults that is -20 up to 19.
			DroneBays[i].RefreshBuff(MapObjectsByPosition, low, high, MapOffset);
		}
	}

	public static int GetLowBorder()
	{
		// -43 + 23 = -20 with the defaults.
		var low = MapOffset + MapView.LeftOuterBorder;
		return low;
	}

	public static int GetHighBorder()
	{
		// 64 - 43 - 2 = 19 with the defaults; the bound is exclusive.
		var high = MapSize + MapOffset - RightOuterBorder;
		return high;
	}

	#endregion

	/// <summary>
	/// Creates a building from model data and files it into every registry its type, class and
	/// class tags call for. It subscribes to destruction and height changes, optionally
	/// instantiates it, and sets its state. Returns null when the object cannot be created or is
	/// filtered out for the current app state.
	/// </summary>
	public MapObject AddMapObject(Dictionary<string, object> objData, int objId, bool shouldInstantiate)
	{
		MapObject mapObj = MapObject.CreateBuilding(objData, objId);
		if (mapObj == null)
		{
			return null;
		}

		MapObjectType type = mapObj.GetObjectType();

		bool battle = MonoSingleton<App>.get.BattleOrReplay();
		if (battle)
		{
			// In battle or replay these two classes are dropped before anything is registered.
			if (mapObj.ClassId == 90200 || mapObj.ClassId == 90100)
			{
				return null;
			}
		}

		// A sentry cannon with State 2 is dropped in Visit.
		if (mapObj is SentryCannon && mapObj.State == 2 && MonoSingleton<App>.get.AppState == AppState.Visit)
		{
			return null;
		}

		if (type == MapObjectType.Bomb)
		{
			// Bombs are dropped in Visit, and outside Builder they are also dropped when State is
			// 4 or 1; in Builder every bomb is kept.
			if (MonoSingleton<App>.get.AppState == AppState.Visit ||
			    MonoSingleton<App>.get.AppState != AppState.Builder && (mapObj.State == 4 || mapObj.State == 1))
			{
				return null;
			}
		}

		bool isAsteroid = false;

		// The player's own asteroid is recognised by the "player_asteroid" class tag and exposed
		// through OurAsteroid.
		if (mapObj is Asteroid)
		{
			Asteroids.Add(mapObj);
			if (Array.IndexOf(mapObj.Classes, "player_asteroid") != -1)
			{
				_ourAsteroid = mapObj as Asteroid;
			}
			isAsteroid = true;
		}
		else
		{
			MapObjects.Add(mapObj.ObjectId, mapObj);
		}

		// The first matching role wins; an object fills at most one of collector, command center,
		// tech lab, laboratory, ship, storage or drone bay.
		if (mapObj is MineBattleMapObject || mapObj is MineBuilderMapObject)
		{
			Collectors.Add(mapObj);
		}
		else if (mapObj is CommandCenterBattleMapObject || mapObj is CommandCenterBuilderMapObject ||
		         mapObj is PirateCommandCenter)
		{
			_commandCenter = mapObj;
		}
		else if (mapObj is TechLabBuilderMapObject)
		{
			_techLab = mapObj;
		}
		else if (mapObj is LaboratoryBuilderMapObject)
		{
			_laboratory = mapObj;
		}
		else if (mapObj is ShipBuilderMapObject)
		{
			_ship = mapObj as ShipBuilderMapObject;
		}
		else if (mapObj is StorageBuilderMapObject || mapObj is StorageBattleMapObject)
		{
			// Storages are sorted by their "Resource" property compared with the resource name;
			// one with any other value lands in no storage list.
			if (DictionaryUtils.GetValueOrDefault(mapObj.Properties, "Resource", string.Empty).ToString() ==
			    ResourceType.minerals.ToString())
			{
				MineralStorages.Add(mapObj);
			}
			else if (DictionaryUtils.GetValueOrDefault(mapObj.Properties, "Resource", string.Empty).ToString() ==
			         ResourceType.uranium.ToString())
			{
				UraniumStorages.Add(mapObj);
			}
			else if (DictionaryUtils.GetValueOrDefault(mapObj.Properties, "Resource", string.Empty).ToString() ==
			         ResourceType.gold_ore.ToString())
			{
				GoldOreStorages.Add(mapObj);
			}
		}
		else if (mapObj is DronBayBuilderMapObject || mapObj is DronBayBattleMapObject)
		{
			DroneBays.Add(mapObj);
		}

		// The squad is recognised by its class tag. This chain is separate from the role chain
		// above, so an object can hold a role there and be a heroplace, statue or research center
		// here.
		bool isSquad = Array.IndexOf(mapObj.Classes, "squad") != -1;
		if (isSquad)
		{
			_squad = mapObj;
		}
		else if (type == MapObjectType.Heroplace)
		{
			Heroplaces.Add(mapObj);
		}
		else if (type == MapObjectType.Statue)
		{
			Statues.Add(mapObj);
		}
		else if (mapObj.ClassId == 51100)
		{
			ResearchCenters.Add(mapObj);
		}

		// Walls and asteroids are neither freezable nor targets; walls go to their own list and
		// re-register with the wall renderer when a height move ends.
		if (type != MapObjectType.Wall && !isAsteroid)
		{
			// Freezables are the objects RenderModels may freeze or animate, and the objects
			// RenderModels draws outside the separate lists.
			if (type != MapObjectType.Bomb && type != MapObjectType.MilitaryBase && !isSquad && type != MapObjectType.Heroplace)
			{
				Freezables.Add(mapObj);
			}

			// Builder drones can work on anything except bombs, obstacles, decor, statues and the
			// listed classes.
			if (type != MapObjectType.Bomb &&
			    type != MapObjectType.Obstacle &&
			    type != MapObjectType.Decor &&
			    type != MapObjectType.Statue &&
			    mapObj.ClassId != 51100 &&
			    mapObj.ClassId != 50100 &&
			    mapObj.ClassId != 50200 &&
			    mapObj.ClassId != 90100 &&
			    mapObj.ClassId != 90200)
			{
				DronesTargets.Add(mapObj);
			}

			// Hero targets use the drone target rules and also leave out class 60100 and
			// heroplaces.
			if (type != MapObjectType.Bomb &&
			    type != MapObjectType.Obstacle &&
			    type != MapObjectType.Decor &&
			    type != MapObjectType.Statue &&
			    mapObj.ClassId != 51100 &&
			    mapObj.ClassId != 50100 &&
			    mapObj.ClassId != 50200 &&
			    mapObj.ClassId != 90100 &&
			    mapObj.ClassId != 90200 &&
			    mapObj.ClassId != 60100 &&
			    type != MapObjectType.Heroplace)
			{
				HeroTargets.Add(mapObj);
			}
		}
		else if (!isAsteroid)
		{
			Walls.Add(mapObj);
			mapObj.MoveYCompletedCallback += UpdateWallRegistration;
		}

		if (type == MapObjectType.Bomb)
		{
			Bombs.Add(mapObj);
		}

		if (type == MapObjectType.Military)
		{
			Turrets.Add(mapObj);
		}

		// A military base goes to _militaryBases; otherwise class 50200 goes to _unitsLabs.
		if (type == MapObjectType.MilitaryBase)
		{
			_militaryBases.Add(mapObj);
		}
		else if (mapObj.ClassId == 50200)
		{
			_unitsLabs.Add(mapObj);
		}

		// Sentries that are idle in battle stay out of the by-type lists.
		bool idleSentryInBattle = mapObj is SentryCannon && MonoSingleton<App>.get.BattleOrReplay() && mapObj.RealStateIsNormal();
		// The by-type list includes walls; the Any list below has the same rules but leaves walls
		// out.
		bool isToAddIntoMapOjectsByType = !isAsteroid && type != MapObjectType.Bomb && type != MapObjectType.MilitaryBase && type != MapObjectType.Decor && type != MapObjectType.Statue && type != MapObjectType.Obstacle && type != MapObjectType.FactoryResearch && mapObj.ClassId != 50100 && mapObj.ClassId != 50200 && mapObj.ClassId != 90100 && mapObj.ClassId != 90200 && !idleSentryInBattle;
		if (isToAddIntoMapOjectsByType)
		{
			AddToMapOjectsByType(mapObj, type);
		}
		bool isToAddIntoMapOjectsByTypeAny = !isAsteroid && type != MapObjectType.Wall && type != MapObjectType.Bomb && type != MapObjectType.Obstacle && type != MapObjectType.Decor && type != MapObjectType.Statue && type != MapObjectType.MilitaryBase && type != MapObjectType.FactoryResearch && mapObj.ClassId != 50100 && mapObj.ClassId != 50200 && mapObj.ClassId != 90100 && mapObj.ClassId != 90200 && !idleSentryInBattle;
		if (isToAddIntoMapOjectsByTypeAny)
		{
			AddToMapOjectsByType(mapObj, MapObjectType.Any);
		}

		// Paired with the unsubscriptions in MapObjectDestroyedHandler and
		// FreezeAndDestroyMapObject.
		mapObj.Destroyed += MapObjectDestroyedHandler;
		mapObj.DestinationYChanged += MapObjectDestinationYChangedHandler;

		if (shouldInstantiate)
		{
			// A factory's research center is found through the model's "research_id" for this
			// object and counts as in progress while its model state is 1.
			string researchId = ClassSingleton<LibModel>.get.Get("map", mapObj.ObjectId.ToString(), "research_id").ToString();
			bool researchCenterInProgress = mapObj is FactoryBuilderMapObject && ClassSingleton<LibModel>.get.Get("map", researchId, "state") == 1;
			// The argument is true while the object is being built, or while it is a factory whose
			// research center is in progress.
			mapObj.InstantiateMapObject(mapObj.GetObjStateBasedOnState(false) is BuildingProcessState || researchCenterInProgress);
		}
		// The state is applied after instantiation, and also when instantiation is skipped, so
		// model and view agree either way.
		mapObj.SetObjStateBasedOnState();
		AddIfObjConsumeResource(mapObj);

		// A factory joins Factories unless it is under initial construction; an upgrade in
		// progress (level above 1) still counts.
		if (mapObj is FactoryBuilderMapObject)
		{
			if (!(mapObj.ObjState is BuildingProcessState) || (int) mapObj.Properties["level"] > 1)
			{
				Factories.Add(mapObj);
			}
		}
		return mapObj;
	}

	/// <summary>
	/// A non-default consuming resource appends a pair for the object; default(ResourceType) means
	/// it consumes nothing, and any existing pairs for it are dropped.
	/// </summary>
	private void AddIfObjConsumeResource(MapObject obj)
	{
		ResourceType res = obj.GetConsumingResource();
		if (res != default(ResourceType))
		{
			_resourceConsumingObjects.Add(new ResourceObjectPair(res, obj));
		}
		else
		{
			RemoveResourceConsumingObj(obj);
		}
	}

	/// <summary>
	/// Creates the list for a type on first use, then appends.
	/// </summary>
	protected void AddToMapOjectsByType(MapObject newMapObj, MapObjectType type)
	{
		if (!MapObjectsByType.ContainsKey(type))
		{
			MapObjectsByType.Add(type, new List<MapObject>());
		}
		MapObjectsByType[type].Add(newMapObj);
	}

	#region Heroes

	#region Units And Defenders

	/// <summary>
	/// Defender heroes are added by AddUnit and removed in UnitDestroyedHandler; destroyed ones
	/// move to _destroyedDefenderHeroes.
	/// </summary>
	public List<MapObject> _defenderHeroes = new List<MapObject>();
	protected List<MapObject> _destroyedDefenderHeroes = new List<MapObject>();
	public List<MapObject> _attackerHeroes = new List<MapObject>();
	protected List<MapObject> _destroyedAndRetreatedAttackerHeroes = new List<MapObject>();
	public List<MapObject> DefenderHeroes { get { return _defenderHeroes; } }
	public List<MapObject> AttackerHeroes { get { return _attackerHeroes; } }

	/// <summary>
	/// Creates the regular army from the "army" section in every state; in battle or replay it also
	/// creates the squad army and the attacker heroes. A null world does nothing.
	/// </summary>
	protected void CreateUnits(Dictionary<string, object> world)
	{
		if (world == null)
		{
			return;
		}

		var army = DictionaryUtils.GetValueOrDefault(world, "army", null) as Dictionary<string, object>;
		if (army != null)
		{
			AddUnitsFromSection(army, false);
		}

		if (MonoSingleton<App>.get.BattleOrReplay())
		{
			var squadArmy = DictionaryUtils.GetValueOrDefault(world, "squad_army", null) as Dictionary<string, object>;
			if (squadArmy != null)
			{
				AddUnitsFromSection(squadArmy, true);
			}
			AddHeroes(world, false);
		}
	}

	/// <summary>
	/// Keys that are not integers are skipped. For an entry "101" with count 3, AddUnit runs three
	/// times with code 101 and setState true, and the squadArmy flag decides which registry
	/// receives the units.
	/// </summary>
	private void AddUnitsFromSection(Dictionary<string, object> section, bool squadArmy)
	{
		foreach (KeyValuePair<string, object> dic in section)
		{
			int unitCode;
			if (!int.TryParse(dic.Key, out unitCode))
			{
				continue;
			}
			var count = (int) ((Dictionary<string, object>) dic.Value)["count"];
			for (int i = 0; i < count; i++)
			{
				AddUnit(unitCode, false, false, null, true, squadArmy);
			}
		}
	}

	/// <summary>
	/// In battle or replay, the squad_army section is also read here as defenders, each unit added
	/// with defendersArmy set. Defender heroes are then added in every state.
	/// </summary>
	private void CreateDefendersUnits(Dictionary<string, object> world)
	{
		if (world == null)
		{
			return;
		}

		bool battle = MonoSingleton<App>.get.BattleOrReplay();

		if (battle)
		{
			var squadArmy = DictionaryUtils.GetValueOrDefault(world, "squad_army", null) as Dictionary<string, object>;
			if (squadArmy != null)
			{
				foreach (KeyValuePair<string, object> dic in squadArmy)
				{
					int unitCode;
					if (!int.TryParse(dic.Key, out unitCode))
					{
						continue;
					}
					var count = (int) ((Dictionary<string, object>) dic.Value)["count"];
					for (int i = 0; i < count; i++)
					{
						AddUnit(unitCode, false, false, null, true, false, true);
					}
				}
			}
		}

		AddHeroes(world, true);
	}

	/// <summary>
	/// Adds every hero in the "heroes" section. In battle or replay, a hero whose heroplace has
	/// model state 4 or 3 in the given world is skipped; the state defaults to 2 when the lambda
	/// does not change it.
	/// </summary>
	private void AddHeroes(Dictionary<string, object> world, bool defender)
	{
		var heroes = DictionaryUtils.GetValueOrDefault(world, "heroes", null) as Dictionary<string, object>;
		if (heroes != null)
		{
			foreach (KeyValuePair<string, object> dic in heroes)
			{
				if (MonoSingleton<App>.get.BattleOrReplay())
				{
					int heroPlaceId = (int) DictionaryUtils.GetValueOrDefault(dic.Value as Dictionary<string, object>, "heroplace_id", 0);
					int state = 2;
					// ExecuteOnWorld runs the lambda with the given world as the model's context,
					// so Get reads that world's map rather than the current one.
					ClassSingleton<LibModel>.get.ExecuteOnWorld(world, () =>
					{
						state = ClassSingleton<LibModel>.get.Get("map", heroPlaceId.ToString(), "state");
					});
					if (state == 4 || state == 3)
					{
                        continue;
					}
				}

				AddHero(dic.Value as Dictionary<string, object>, defender, dic.Key);
			}
		}
	}

	/// <summary>
	/// Returns null for code 0, for a defender with no heroplace, and in battle for a defender
	/// whose heroplace is not defending. heroId must parse as an int, because it becomes the unit's
	/// ObjectId.
	/// </summary>
	protected MapObject AddHero(Dictionary<string, object> heroData, bool defender, string heroId)
	{
		int code = (int) DictionaryUtils.GetValueOrDefault(heroData, "code", 0);
		if (code == 0)
		{
			return null;
		}
		int heroPlaceId = (int) DictionaryUtils.GetValueOrDefault(heroData, "heroplace_id", 0);
		if (defender && heroPlaceId == 0)
		{
			return null;
		}
		if (defender && MonoSingleton<App>.get.BattleOrReplay())
		{
			// The heroplace must exist in MapObjects and be a HeroplaceBattleMapObject, since the
			// result is used without a check.
			var heroplace = MapObjects[heroPlaceId] as HeroplaceBattleMapObject;
			if (!heroplace.IsDefendState())
			{
				return null;
			}
		}
		// hero = true and setState = false; AddUnit does not place heroes, so placement happens
		// below.
		MapObject unitMapObj = AddUnit(code, true, false, null, false, false, defender, null, true);
		unitMapObj.ObjectId = int.Parse(heroId);

		Unit unit = unitMapObj as Unit;
		// Defender heroes stand at their heroplace entrance. In battle they are linked to it as
		// defenders; in builder or visit they are linked both ways and roam over HeroTargets.
		if (defender)
		{
			unit.DefenderHero = true;
			var heroplace = MapObjects[heroPlaceId];
			Int2 heroPlacePos = heroplace.GetEntrancePoint();
			unit.InstantiateUnit(heroPlacePos, true);
			unit.Position = heroPlacePos;
			unit.UnitIndex = 0;
			unit.UpdateHitpointsBubble(false);
			unit.RandomRotate();
			if (MonoSingleton<App>.get.BattleOrReplay())
			{
				(unitMapObj as HeroDefender).Heroplace = heroplace;
				(unitMapObj as HeroDefender).SetDeployedUnitCode();
			}
			else if (MonoSingleton<App>.get.BuilderOrVisit())
			{
				(unitMapObj as Hero).Heroplace = heroplace;
				(heroplace as HeroplaceBuilderMapObject).LinkedHero = unitMapObj;
				(unitMapObj as Hero).HeroObjectsForRoaming = HeroTargets;
				(heroplace as HeroplaceBuilderMapObject).SetHeroState();
				// The heroplace is told that its state changed so it refreshes after the link.
				heroplace.OnStateChanged();
			}
		}
		else
		{
			// Attacker heroes are only flagged and given a deployed code; they are placed later on
			// deployment.
			unit.AttackerHero = true;
			(unitMapObj as Hero).SetDeployedUnitCode();
		}
		return unitMapObj;
	}

	#endregion

	#region Units
	/// <summary>
	/// Creates a unit of the right defender or hero type and subscribes its events. It files the
	/// unit in one registry by the priority squad, hero, defender, regular, and registers a path
	/// map in battle. In builder or visit, non-hero units are also placed at a factory or rally
	/// point. Returns null when the unit cannot be created.
	/// </summary>
	public MapObject AddUnit(int unitCode, bool hero, bool heroPerk, Int2 factoryPos = null, bool setState = true, bool squadArmy = false, bool defendersArmy = false, MapObject militaryBase = null, bool defendersSquad = true)
	{
		Unit unit = null;
		if (hero)
		{
			unit = MapObject.CreateUnit(unitCode, GetHeroType(defendersArmy))as Unit;
		}
		else if (heroPerk)
		{
			unit = MapObject.CreateUnit(unitCode, string.Empty) as Unit;
		}
		else
		{
			unit = MapObject.CreateUnit(unitCode, defendersArmy? GetDefenderType(unitCode) : string.Empty)as Unit;
		}

		if (unit == null)
		{
			return null;
		}

		// The counter starts at 0, so the first unit gets UnitIndex 1.
		++_totalUnits;
		unit.UnitIndex = _totalUnits;
		unit.IsDeployed = false;

		unit.Destroyed += UnitDestroyedHandler;
		unit.Moved += UnitMovedHandler;
		unit.UnitUnhide += UnitUnhideHandler;
		unit.UnitHide += UnitHideHandler;
		unit.Attacked += UnitAttackedHandler;
		unit.Retreated += UnitRetreatedHandler;
		unit.LeavingCurrentPosition += UnitWentAway;
		unit.MovingToPosition += UnitGoingIn;

		if (squadArmy)
		{
			if (!SquadUnits.ContainsKey(unitCode))
			{
				SquadUnits.Add(unitCode, new List<MapObject>());
			}
			SquadUnits[unitCode].Add(unit);
			unit.SquadUnit = true;
		}
		else if (hero)
		{
			if (defendersArmy)
			{
				// Only in battle or replay do defenders report attacks through
				// DefenderAttackedHandler.
				if (MonoSingleton<App>.get.BattleOrReplay())
				{
					unit.Attacked += DefenderAttackedHandler;
				}
				DefenderHeroes.Add(unit);
			}
			else
			{
				AttackerHeroes.Add(unit);
			}
		}
		else if (defendersArmy)
		{
			if (MonoSingleton<App>.get.BattleOrReplay())
			{
				unit.Attacked += DefenderAttackedHandler;
			}
			if (!DefendersSquadUnits.ContainsKey(unitCode))
			{
				DefendersSquadUnits.Add(unitCode, new List<MapObject>());
			}
			DefendersSquadUnits[unitCode].Add(unit);
			// defendersSquad decides whether the defender counts as a squad defender or as a plain
			// defender unit; the two flags are always opposite.
			unit.DefenderSquadUnit = defendersSquad;
			unit.DefenderUnit = !defendersSquad;
		}
		else
		{
			if (!Units.ContainsKey(unitCode))
			{
				Units.Add(unitCode, new List<MapObject>());
			}
			Units[unitCode].Add(unit);
		}

		AddPathMap(hero, unit);

		// Only builder and visit place units here; in battle units appear when deployed.
		if (MonoSingleton<App>.get.BuilderOrVisit() && !hero)
		{
			unit.UnitMilitaryBase = militaryBase;
			// first version of units is instantiated at the start
			if (unit.UnitMilitaryBase == null)
			{
				// A unit created at start with no base given takes one from the saved factory
				// assignment or the leftmost linked base.
				unit.UnitMilitaryBase = GetMilitaryBaseOnStart(unit);
			}
			// Units without a factory position are start units and join their base at once;
			// factory-made units join their base when they arrive.
			if (factoryPos == null)
			{
				unit.UpdateMilitaryBaseWhenArrived = true;
				unit.AddToMilitaryBase();
			}

			// The rally point falls back to a spot left of the research center, spread by the
			// running unit count.
			Int2 rallyPoint = unit.GetRallyPosition() ?? GetShipRallyPosition(_totalUnits); 
			// The second argument is true whenever a spawn position is known.
			unit.InstantiateUnit(factoryPos ?? rallyPoint, factoryPos != null || rallyPoint != null);
			unit.Position = factoryPos ?? rallyPoint;
			unit.UnitIndex = _totalUnits;
			unit.UpdatePositionOffset(true);
			unit.RandomRotate();
			if (setState)
			{
				unit.SetState(new BuilderSceneStoppedState(unit), false);
			}
		}
		return unit;
	}

	/// <summary>
	/// Registers a path map for the unit's code only in battle or replay and only for units that
	/// need paths. The map covers the deploy range, -22 up to 21 with the defaults, and notifies
	/// the unit when paths change.
	/// </summary>
	private void AddPathMap(bool hero, Unit unit)
	{
		int lowBorder = MapOffset + LeftOuterBorder - BorderForDeploy;
		int highBorder = MapSize + MapOffset - RightOuterBorder + BorderForDeploy;

		if (unit.NeedPath && MonoSingleton<App>.get.BattleOrReplay())
		{
			UnitPath.AddPathMap(unit.Code,
				_map,
				MapObjects,
				MapObjectsByPosition,
				MapObjectsByType,
				MapOffset,
				lowBorder,
				highBorder,
				hero);

			UnitPath.GetPathMap(unit.Code).PathChanged += unit.PathChangedHandler;
		}
	}

	/// <summary>
	/// Only defender heroes in battle or replay get a specific type name; otherwise the empty
	/// string leaves the type choice to CreateUnit.
	/// </summary>
	private string GetHeroType(bool defendersArmy)
	{
		if (defendersArmy && MonoSingleton<App>.get.BattleOrReplay())
		{
			return typeof (HeroDefender).Name;
		}

		return string.Empty;
	}

	/// <summary>
	/// Maps a unit's class_id from config to the name of a defender type. No config or no class_id
	/// gives the empty string; any class_id not listed gives UnitTargeted.
	/// </summary>
	private static string GetDefenderType(int code)
	{
		Dictionary<string, object> properties;
		properties = LibProcessor.GetConfigAllUnitsByCode(code);
		if (properties == null)
		{
			return string.Empty;
		}
		int classId = (int) DictionaryUtils.GetValueOrDefault(properties, "class_id", -1);
		if (classId == -1)
		{
			return string.Empty;
		}
		// healer
		if (classId == 800)
		{
			return typeof (HealerDefender).Name;
		}
		// dragonfly
		if (classId == 1100)
		{
			return typeof (DragonflyDefender).Name;
		}
		// maverick
		if (classId == 1150)
		{
			return typeof (MaverickDefender).Name;
		}
		// berserk
		if (classId == 1200)
		{
			return typeof (BerserkDefender).Name;
		}
		// hercules
		if (classId == 1300)
		{
			return typeof (HerculesDefender).Name;
		}
		if (classId == 1400)
		{
			return typeof (SeeresDefender).Name;
		}

		return typeof(UnitTargeted).Name;
	}

	protected virtual void UnitAttackedHandler(object obj, int val, long time)
	{}

	protected virtual void DefenderAttackedHandler(object obj, int val, long lVal)
	{}


	/// <summary>
	/// Rally point just right of the command center: x plus half the width rounded up, so width 5
	/// adds 3 and width 4 adds 2.
	/// </summary>
	private Int2 GetCommandCenterRallyPosition()
	{
		if (CommandCenter != null)
		{
			Int2 rallyPosition = new Int2(CommandCenter.Position);
			rallyPosition.x += CommandCenter.Width/2 + CommandCenter.Width%2;
			return rallyPosition;
		}
		return null;
	}

	/// <summary>
	/// The same offset, applied to the research center with the smallest x; null when there is
	/// none.
	/// </summary>
	private Int2 GetResearchCenterRallyPosition()
	{
		var center = FindResearchCenterWithMinX(false);
		if (center != null)
		{
			Int2 rallyPosition = new Int2(center.Position);
			rallyPosition.x += center.Width/2 + center.Width%2;
			return rallyPosition;
		}
		return null;
	}

	#endregion

	#region Units Buildings

	private List<MapObject> _unitsLabs = new List<MapObject>();
	/// <summary>
	/// Factory id mapped to unit code and remaining count; filled once from the world's
	/// "factory_units" and used up by GetMilitaryBaseOnStart as start units are assigned.
	/// </summary>
	private Dictionary<int, Dictionary<int, int>> _factoryUnits = new Dictionary<int, Dictionary<int, int>>();
	private List<MapObject> _militaryBases = new List<MapObject>();
	public List<MapObject> UnitsLabs { get { return _unitsLabs; } }
	public List<MapObject> MilitaryBases { get { return _militaryBases; } }

	/// <summary>
	/// Picks a base for a unit created at start. The saved factory_units counts are parsed once,
	/// then the first factory with a remaining count for the unit's ClassId loses one and its base
	/// is returned. When none remains, the leftmost base linked to a factory is used. With two
	/// units left at factory 12, the third unit of that class falls back.
	/// </summary>
	private MapObject GetMilitaryBaseOnStart(MapObject unit)
	{
		if (_militaryBases.Count == 0)
		{
			return null;
		}
		// Visit reads the visited player's world; every other state reads the player's own.
		Dictionary<string, object> world = MonoSingleton<App>.get.AppState == AppState.Visit ? ClassSingleton<LibModel>.get.visit_world : ClassSingleton<LibModel>.get.our_world;
		if (_factoryUnits.Count == 0 && world.ContainsKey("factory_units"))
		{
			Dictionary<string, object> factoryUnits = world["factory_units"] as Dictionary<string, object>;
			foreach (string key in factoryUnits.Keys)
			{
				Dictionary<string, object> valueOfFactoryUnits = factoryUnits[key] as Dictionary<string, object>;
				foreach (KeyValuePair<string, object> valuePair in valueOfFactoryUnits)
				{
					int unitCode;
					if (int.TryParse(valuePair.Key, out unitCode))
					{
						int factoryId = Int32.Parse(key);
						if (!_factoryUnits.ContainsKey(factoryId))
						{
							_factoryUnits[factoryId] = new Dictionary<int, int> {{unitCode, 0}};
						}
						if (!_factoryUnits[factoryId].ContainsKey(unitCode))
						{
							_factoryUnits[factoryId][unitCode] = 0;
						}
						// The zero written just above is replaced by the parsed count.
						_factoryUnits[factoryId][unitCode] = Int32.Parse(valuePair.Value.ToString());
					}
				}
			}
		}
		foreach (KeyValuePair<int, Dictionary<int, int>> pair in _factoryUnits)
		{
			if (pair.Value.ContainsKey(unit.ClassId) && pair.Value[unit.ClassId] > 0)
			{
				var dic = pair.Value;
				dic[unit.ClassId] = dic[unit.ClassId] - 1;
				return FindMilitaryBaseForFactoryId(pair.Key);
			}
		}

		return FindMilitaryBaseWithMinX();
	}
	#endregion
	#endregion

	#region SelectPath

	/// <summary>
	/// Builds paths for every regular and squad unit code that has a path map; codes without one
	/// are skipped.
	/// </summary>
	public void BuildAllPaths()
	{
		foreach (int key in Units.Keys)
		{
			UnitPath path = UnitPath.GetPathMap(key);
			if (path != null)
			{
				path.BuildPaths();
			}
		}

		foreach (int key in SquadUnits.Keys)
		{
			UnitPath path = UnitPath.GetPathMap(key);
			if (path != null)
			{
				path.BuildPaths();
			}
		}
	}

	#endregion

	#region Changes
	protected void GetChangesFromModelAndApply(Changes changes)
	{
		ApplyChanges(changes);
	}

	/// <summary>
	/// Refreshes every resource, limit, stat and crystal count in UserInfo from the model in one
	/// go.
	/// </summary>
	protected void OnModifiersCallback()
	{
		// we need this since there is no information about changes from server
		MonoSingleton<UserInfo>.get.minerals = ClassSingleton<LibModel>.get.Get("user", "resources", ResourceType.minerals.ToString());
		MonoSingleton<UserInfo>.get.energy = ClassSingleton<LibModel>.get.Get("user", "resources", ResourceType.energy.ToString());
		MonoSingleton<UserInfo>.get.uranium = ClassSingleton<LibModel>.get.Get("user", "resources", ResourceType.uranium.ToString());
		MonoSingleton<UserInfo>.get.gold_ore = ClassSingleton<LibModel>.get.Get("user", "resources", ResourceType.gold_ore.ToString());
		MonoSingleton<UserInfo>.get.spice = ClassSingleton<LibModel>.get.Get("user", "resources", ResourceType.spice.ToString());
		MonoSingleton<UserInfo>.get.uraniumLimit = ClassSingleton<LibModel>.get.Get("user", "limits", ResourceType.uranium.ToString());
		MonoSingleton<UserInfo>.get.goldOreLimit = ClassSingleton<LibModel>.get.Get("user", "limits", ResourceType.gold_ore.ToString());
		MonoSingleton<UserInfo>.get.mineralsLimit = ClassSingleton<LibModel>.get.Get("user", "limits", ResourceType.minerals.ToString());
		MonoSingleton<UserInfo>.get.buildersLimit = ClassSingleton<LibModel>.get.Get("user", "limits", "builders");
		MonoSingleton<UserInfo>.get.builders = ClassSingleton<LibModel>.get.Get("user", "resources","builders");
		MonoSingleton<UserInfo>.get.experience = ClassSingleton<LibModel>.get.Get("user", "stats", "exp");
		MonoSingleton<UserInfo>.get.level = ClassSingleton<LibModel>.get.Get("user", "stats", "level");
		MonoSingleton<UserInfo>.get.fame = ClassSingleton<LibModel>.get.Get("user", "stats", "fame");
		MonoSingleton<UserInfo>.get.win_attacks = ClassSingleton<LibModel>.get.Get("user", "stats", "win_attacks");
		MonoSingleton<UserInfo>.get.entity_fr = ClassSingleton<LibModel>.get.Get("user", "resources", CrystalType.entity_fr.ToString());
		MonoSingleton<UserInfo>.get.entity_sh = ClassSingleton<LibModel>.get.Get("user", "resources", CrystalType.entity_sh.ToString());
		MonoSingleton<UserInfo>.get.entity_cr = ClassSingleton<LibModel>.get.Get("user", "resources", CrystalType.entity_cr.ToString());
		MonoSingleton<UserInfo>.get.impulse_fr = ClassSingleton<LibModel>.get.Get("user", "resources", CrystalType.impulse_fr.ToString());
		MonoSingleton<UserInfo>.get.impulse_sh = ClassSingleton<LibModel>.get.Get("user", "resources", CrystalType.impulse_sh.ToString());
		MonoSingleton<UserInfo>.get.impulse_cr = ClassSingleton<LibModel>.get.Get("user", "resources", CrystalType.impulse_cr.ToString());
		MonoSingleton<UserInfo>.get.spirit_fr = ClassSingleton<LibModel>.get.Get("user", "resources", CrystalType.spirit_fr.ToString());
		MonoSingleton<UserInfo>.get.spirit_sh = ClassSingleton<LibModel>.get.Get("user", "resources", CrystalType.spirit_sh.ToString());
		MonoSingleton<UserInfo>.get.spirit_cr = ClassSingleton<LibModel>.get.Get("user", "resources", CrystalType.spirit_cr.ToString());
		MonoSingleton<UserInfo>.get.shadow_fr = ClassSingleton<LibModel>.get.Get("user", "resources", CrystalType.shadow_fr.ToString());
		MonoSingleton<UserInfo>.get.shadow_sh = ClassSingleton<LibModel>.get.Get("user", "resources", CrystalType.shadow_sh.ToString());
		MonoSingleton<UserInfo>.get.shadow_cr = ClassSingleton<LibModel>.get.Get("user", "resources", CrystalType.shadow_cr.ToString());
		MonoSingleton<UserInfo>.get.statue_booster = ClassSingleton<LibModel>.get.Get("user", "resources", CrystalType.statue_booster.ToString());
	}

	/// <summary>
	/// Applies one batch of model changes. A first pass handles hero, buff, user and army changes
	/// at once and gathers "map" changes into objData by object id. A second pass creates new
	/// objects or applies code, state, position, "at" and "stopped" changes to existing ones.
	/// Building starts, drone work, factory links and UI refreshes collected along the way run once
	/// at the end.
	/// </summary>
	protected void ApplyChanges(Changes changes)
	{
		Dictionary<int, Dictionary<string, object>> objData = new Dictionary<int, Dictionary<string, object>>();
		bool factoryUnitsChanged = false;
		bool upgradesChanged = false;
		bool researchComplete = false;
		bool spiceChanged = false;
		bool resourcesDecreased = false;
		bool sleepRobot = false;
		bool setBusyDrones = false;
		bool unitsLabAdded = false;
		bool setWorkState = false;
		// Starts true; only a "limit_seen_for_cc" change in the batch suppresses the highlight
		// reset after the first pass.
		bool shopCountersUpdateNeeded = true;
		bool addRemoveBuildingForNewSquadSlot = false;
		// Hash sets keep an object from being started twice when several of its changes ask for
		// the same action.
		HashSet<MapObject> objectSetForBuildingAction = new HashSet<MapObject>();
		HashSet<MapObject> objectSetForWorkStateAction = new HashSet<MapObject>();
		MapObject factory = null;
		int spiceAdded = 0;
		// Each "map" change overwrites this with its object id, and a "factory_units" change can
		// overwrite it too; later branches use it both as the source building for army changes and
		// as a laboratory id.
		int laboratoryId = -1;
		// Object id of the last hero whose code changed from 0; that hero is shown through the
		// appearing job after the loop.
		string heroDefender = string.Empty;
		foreach (ChangeValue change in changes)
		{
			if (change.Class == "heroes")
			{
				if (change.Name == "code")
				{
					// An old code of 0 means the hero is new.
					if (change.OldValue == 0)
					{
						heroDefender = change.Object;
					}
					else
					{
						// Existing defender heroes are matched by their old code; a change for a
						// hero not on the map is ignored.
						MapObject hero = DefenderHeroes.Find(h => h.Code == change.OldValue);
						if (hero == null)
						{
							continue;
						}

						UpdateHero(hero, change);
					}
				}
			}
			else if (change.Class == "buffs")
			{
				RefreshBuffs();
			}
			else if (change.Class == "map")
			{
				// Map changes are only gathered here; their effects are applied in the second
				// pass.
				laboratoryId = AddMapChangesToObjectData(objData, change);
			}
			else if (change.Class == "user")
			{
				// Both listener callbacks fire once for every user change in the batch.
				OnResourcesChanged();
				OnStatsChanged();

				if (change.Object == "resources")
				{
					UpdateUpgradeBubbles();
					RefreshLaboratoryHint();
					addRemoveBuildingForNewSquadSlot = true;

					if (change.Name == ResourceType.spice.ToString())
					{
						spiceChanged = true;
						spiceAdded = change.Value - change.OldValue;
					}

					// A decrease arms the resource sound. An increase at low levels prompts the
					// builder tool's hint, unless a spice change came earlier in the batch.
					if (change.Value < change.OldValue)
					{
						resourcesDecreased = true;
					}
					else if (!spiceChanged && MonoSingleton<UserInfo>.get.level <= MAX_LEVEL_CHECK_TO_CALL_JIM)
					{
						MainBuilderTool jimTool = ActiveTool as MainBuilderTool;
						if (jimTool != null)
						{
							jimTool.JimCall();
						}
					}

					if (change.Name == ResourceType.minerals.ToString() || change.Name == ResourceType.uranium.ToString() || change.Name == ResourceType.gold_ore.ToString())
					{
						UpdateStoragesPrefabs();
					}
				}

				if (change.Object == "limit_seen_for_cc")
				{
					MainBuilderTool mainBuilderTool = ActiveTool as MainBuilderTool;
					if (mainBuilderTool != null)
					{
						mainBuilderTool.UpdateShopCategoriesSeen();
					}
					shopCountersUpdateNeeded = false;
				}
				// A builders limit change adds one builder drone.
				if (change.Object == "limits" && change.Name == "builders")
				{
					CreateAndInstantiateDrone(null, false);
				}
				if (change.Object == "tutor" && change.Name == "completed" && change.Value == 1)
				{
					UpdatesOnTutorialComplete();
				}
				if (change.Object == "units")
				{
					addRemoveBuildingForNewSquadSlot = true;
					UpdateFactoriesLights();
				}
			}
			else if (change.Class == "army")
			{
				UpdateFactoriesLights();
				// For a unit count change, the batch is searched for a "factory_units" change to
				// learn which building produced or consumed the units.
				if (change.Name == "count")
				{
					foreach (ChangeValue changeValue in changes)
					{
						if (changeValue.Class != "factory_units")
						{
							continue;
						}
						laboratoryId = int.Parse(changeValue.Object);
						break;
					}

					// Without such a change, laboratoryId keeps the value any earlier map change
					// set, so the tutorial branch runs only while it is still -1.
					if(laboratoryId == -1)
					{
						InstantiateTutorialUnits(laboratoryId, change);
					}
					else if (MapObjects[laboratoryId] is FactoryBuilderMapObject &&
						(MapObjects[laboratoryId] as FactoryBuilderMapObject).ProductionType == "units")
					{
						// The indexers below need laboratoryId to be a key in MapObjects.
						UpdatesForUnitsChanges(laboratoryId, change);
					}
					else if (MapObjects[laboratoryId] is FactoryBuilderMapObject && (MapObjects[laboratoryId] as FactoryBuilderMapObject).ProductionType == "perks")
					{
						// Perks are not placed on the map; only the ready sound plays when their
						// count grows.
						int changesCount = change.Value - change.OldValue;
						if (changesCount > 0)
						{
							PlaySound2D("perks.ready");
						}
					}
					else if (MapObjects[laboratoryId] is LaboratoryBuilderMapObject)
					{
						// A laboratory raises a count when research upgrades a unit; decreases and
						// unchanged counts are skipped.
						var changesCount = change.Value - change.OldValue;
						if (changesCount <= 0)
						{
							continue;
						}

						// Moves existing units to the upgraded code; research completion is then
						// signalled at most once per batch.
						int newCode = UpdateUnitsAfterUpgrade(changes, change);
						if (!researchComplete)
						{
							AllUnits.UpdateUnit(newCode);
							OnResearchComplete(MapObjects[laboratoryId]);
							researchComplete = true;
						}
					}
				}
			}

			if (change.Object == "upgrades")
			{
				upgradesChanged = true;
			}

			// Research completion is also detected after any change, once an "upgrades" change has
			// been seen and the current laboratoryId names a laboratory.
			if (!researchComplete && laboratoryId != -1 && upgradesChanged
			    && MapObjects.ContainsKey(laboratoryId) && MapObjects[laboratoryId] is LaboratoryBuilderMapObject)
			{
				researchComplete = true;
				AllUnits.UpdateAllUnits();
				OnResearchComplete(MapObjects[laboratoryId]);
			}
		}

		// Shop counters and highlights are reset after the first pass unless a limit-seen change
		// asked otherwise.
		if (shopCountersUpdateNeeded)
		{
			ResetHighlightClassAndAction();
		}
		// The resource sound stays quiet only when laboratoryId names an object that asks to
		// ignore it.
		if (resourcesDecreased)
		{
			if (!MapObjects.ContainsKey(laboratoryId) || !MapObjects[laboratoryId].IgnoreResChangedSound())
			{
				PlaySound2D("gui.change_resources");
			}
		}

		// Second pass: each object id is applied once, with all its gathered fields.
		foreach (KeyValuePair<int, Dictionary<string, object>> dic in objData)
		{
			MapObject mapObject;
			if (!MapObjects.ContainsKey(dic.Key))
			{
				// Objects new to the view are created without instantiating, since whether to show
				// a construction site depends on need_builder below.
				mapObject = AddMapObject(dic.Value, dic.Key, false);
				if (mapObject == null)
				{
					continue;
				}
				MapObjectType objType = mapObject.GetObjectType();
				if (mapObject is FactoryBuilderMapObject)
				{
					MonoSingleton<TargetWatcher>.get.SetTarget(mapObject.Position.ToVector3_XZ(), true, !ClassSingleton<LibModel>.get.TutorialCompleted());
					setBusyDrones = true;
				}
				else if (mapObject is ShipBuilderMapObject)
				{
					(mapObject as ShipBuilderMapObject).ResetCanBeActivated();
					addRemoveBuildingForNewSquadSlot = true;
				}
				else if (mapObject is MilitaryBaseBuilderMapObject)
				{
					setBusyDrones = true;
				}
				else if (mapObject is UnitsLabBuilderMapObject)
				{
					MonoSingleton<TargetWatcher>.get.SetTarget(mapObject.Position.ToVector3_XZ(), true, !ClassSingleton<LibModel>.get.TutorialCompleted());
					unitsLabAdded = true;
				}
				else if (mapObject is Statue)
				{
					AllStatues.Reset();
				}

				// Buildings that need a builder start either straight in their work state or as a
				// construction site that waits for the drone. Either way a drone is assigned,
				// except for the ship. Walls and heroplaces skip this and are shown finished.
				var need_builder = (int)DictionaryUtils.GetValueOrDefault(mapObject.Properties, "need_builder", 0);
				if (need_builder != 0 && objType != MapObjectType.Wall && objType != MapObjectType.Heroplace)
				{
					if (mapObject.ShouldSkipDeployingBuildsite())
					{
						mapObject.InstantiateMapObject(false);
						mapObject.SetObjStateBasedOnState();
						objectSetForWorkStateAction.Add(mapObject);
					}
					else
					{
						sleepRobot = true;
						objectSetForBuildingAction.Add(mapObject);
					}
					if (!(mapObject is ShipBuilderMapObject))
					{
						BusyDrone(mapObject);
					}
				}
				else
				{
					mapObject.InstantiateMapObject(false);
					mapObject.SetObjStateBasedOnState();
				}
				// Registers the new object in the grid, unavailable cells, path maps, walls and
				// drone bay buffs.
				UpdateAfterNewBuilding(mapObject);
			}
			else
			{
				// For a known object, only fields whose values differ are acted on, except x, y
				// and "stopped", which always count.
				MainChangesFlags changesFlags = GetChangesFlags(objData, dic.Key);
				if (changesFlags.CodeChanged)
				{
					MapObject target = MapObjects[dic.Key];
					int previousCode = target.Code;
					target.Code = (int)objData[dic.Key]["code"];
					// Code 0 means the object was removed. break ends the objData loop, so entries
					// after this one in the batch are not applied.
					if (target.Code == 0)
					{
						UpdatesForRemovingObject(spiceChanged,
							spiceAdded,
							objData,
							dic.Key,
							previousCode);
						break;
					}
					else
					{
						// Keeps sleepRobot true once any object needs a builder.
						sleepRobot = UpdateObjectAfterCodeChange(objectSetForBuildingAction, dic.Key, changesFlags) || sleepRobot;
					}
				}

				if (changesFlags.StateChanged)
				{
					MapObjects[dic.Key].State = (int)objData[dic.Key]["state"];
					// The state is stored first so the bubble and the state objects below see the
					// new value.
					MapObjects[dic.Key].SetUpgradeBubble();
					var actualState = MapObjects[dic.Key].ObjState;
					var toSetState = MapObjects[dic.Key].GetObjStateBasedOnState(false);
					var type = MapObjects[dic.Key].GetObjectType();
					var dropResourcesOnBreak = false;
					if (type == MapObjectType.Obstacle)
					{
						// Obstacles only start or stop a clearing drone.
						UpdateObstacleAfterStateChanged(dic.Key, actualState, toSetState);
					}
					else if (MapObjects[dic.Key].IsHeroplace())
					{
						// A heroplace that enters its working process takes a drone if it needs
						// one; leaving the working process frees the drone.
						if (toSetState is WorkingProcessState)
						{
							var need_builder = (int)DictionaryUtils.GetValueOrDefault(MapObjects[dic.Key].Properties, "need_builder", 0);
							if (need_builder != 0)
							{
								BusyDrone(MapObjects[dic.Key]);
								sleepRobot = true;
								setWorkState = true;
								objectSetForBuildingAction.Add(MapObjects[dic.Key]);
							}
							MapObjects[dic.Key].UnregisterBoost(true);
						}
						else if (actualState is WorkingProcessState)
						{
							RemoveFromConsumingObjectsAndFreeDrone(dic.Key);
							dropResourcesOnBreak = true;
						}
					}
					else
					{
						// A cancelled build removes the object, frees its drone and gives the shop
						// slot back; break then ends the objData loop for this batch.
						if (toSetState is BuildingCancelState)
						{
							objectSetForBuildingAction.Add(MapObjects[dic.Key]);
							MapObjects[dic.Key].SetObjStateBasedOnState();
							UpdateRemoveObject(MapObjects[dic.Key]);
							RemoveFromConsumingObjectsAndFreeDrone(dic.Key);
							if (ActiveTool is MainBuilderTool)
							{
								(ActiveTool as MainBuilderTool).IncrementShopCounter();
							}
							break;
						}
						else if (actualState is BuildingProcessState)
						{
							// Leaving the building process means an upgrade finished: the drone is
							// freed, the object is re-instantiated, and a military base also
							// refreshes its bubbles and unit coordinates and finds its factory.
							factoryUnitsChanged = true;
							RemoveFromConsumingObjectsAndFreeDrone(dic.Key);
							factory = UpdateObjAfterUpgrade(objectSetForBuildingAction, laboratoryId, dic.Key);
							objectSetForBuildingAction.Add(MapObjects[dic.Key]);
							if (MapObjects[dic.Key].GetObjectType() == MapObjectType.MilitaryBase)
							{
								UpdateMilitaryBasesBubbles();
								UpdateMilitaryBaseUnitsCoords(MapObjects[dic.Key]);
								factory = FindFactoryForSpaceportId(MapObjects[dic.Key].ObjectId);
							}
							dropResourcesOnBreak = true;
						}
						else if (toSetState is BuildingProcessState)
						{
							// Entering the building process starts an upgrade: a drone is assigned
							// when needed, and a research center also puts its factory into the
							// building action.
							var need_builder = (int)DictionaryUtils.GetValueOrDefault(MapObjects[dic.Key].Properties, "need_builder", 0);
							if (need_builder != 0)
							{
								BusyDrone(MapObjects[dic.Key]);
								sleepRobot = true;
								setWorkState = true;
								objectSetForBuildingAction.Add(MapObjects[dic.Key]);
							}
							if (MapObjects[dic.Key] == CommandCenter)
							{
								MonoSingleton<StatUtils>.get.townhall((int)CommandCenter.Properties["level"]);
							}
							if (MapObjects[dic.Key] is FactoryResearchCenter)
							{
								factory = FindFactoryForResearchCenterId(MapObjects[dic.Key].ObjectId);
								if (factory != null)
								{
									sleepRobot = true;
									setWorkState = true;
									objectSetForBuildingAction.Add(factory);
								}
							}
							MapObjects[dic.Key].UnregisterBoost(true);
						}
					}

					// Applied after every branch so the object's state object matches the stored
					// state.
					MapObjects[dic.Key].SetObjStateBasedOnState();
					if (dropResourcesOnBreak)
					{
						MapObjects[dic.Key].UpdateHPBuff();
					}

					MapObjects[dic.Key].CheckBoost(true);

					if (MapObjects[dic.Key] is ShipBuilderMapObject)
					{
						addRemoveBuildingForNewSquadSlot = true;
					}

					// Re-evaluates resource consumption for the new state.
					AddIfObjConsumeResource(MapObjects[dic.Key]);
				}
				if (changesFlags.PositionChanged)
				{
					// Moves the object in the grid, unavailable cells and path maps.
					UpdatesAfterPositionChanged(dic.Key, changesFlags);
				}

				if (changesFlags.AtChanged)
				{
					// Statues also re-check boosts when their "at" value changes.
					MapObjects[dic.Key].At = (int)objData[dic.Key]["at"];
					MapObjects[dic.Key].UpdateBubbles();
					if (MapObjects[dic.Key].GetObjectType() == MapObjectType.Statue)
					{
						MapObjects[dic.Key].CheckBoost(true);
					}
				}

				if (changesFlags.StoppedChanged)
				{
					MapObjects[dic.Key].SetObjStateBasedOnState();
				}
			}
		}

		// Construction sites and deferred builds start only after every object of the batch is
		// applied, so drone assignment is already complete.
		if (sleepRobot)
		{
			foreach (MapObject obj in objectSetForBuildingAction)
			{
				obj.StartBuildingFromDeployingState(setWorkState);
			}
		}
		foreach (MapObject obj in objectSetForWorkStateAction)
		{
			obj.StartBuildindFromWorkState();
		}
		// After an upgrade finishes, models are re-synced with logical positions.
		if (factoryUnitsChanged)
		{
			foreach (MapObject obj in objectSetForBuildingAction)
			{
				obj.SyncModelPositionWithPosition();
			}
		}
		// New factories, military bases or units labs need their links rebuilt.
		if (setBusyDrones || unitsLabAdded)
		{
			SetResearchCenterAndMilitaryBaseToFactories();
		}
		if (factory != null)
		{
			factory.OnStateChanged();
		}
		if (setBusyDrones || factory != null)
		{
			UpdateFactoriesLights();
		}
		if (addRemoveBuildingForNewSquadSlot)
		{
			UpdateReinforceIndicatorAndButton();
		}
		if (!string.IsNullOrEmpty(heroDefender))
		{
			StartHeroAppearingJob(heroDefender);
		}
	}

	/// <summary>
	/// Moves an object to its new x and/or y. Cells still pointing to it are freed before the
	/// position changes, then it is re-added and its unavailable cells move. A working drone is
	/// sent back to rally, drones and bots targeting it are reset, and drone bay buffs are
	/// refreshed.
	/// </summary>
	private void UpdatesAfterPositionChanged(int objKey, MainChangesFlags changesFlags)
	{
		// Copied because Position is replaced below and the old value is still needed for the
		// unavailable cells.
		Int2 previousPosition = new Int2(MapObjects[objKey].Position);
		RebuildMapObjectRemoved(MapObjects[objKey], false);
		Int2 newPosition = new Int2(previousPosition);
		// int.MinValue means that axis did not change, so a change of only y keeps the old x.
		if (changesFlags.NewX > int.MinValue)
		{
			newPosition.x = changesFlags.NewX;
		}
		if (changesFlags.NewY > int.MinValue) 
		{
			newPosition.y = changesFlags.NewY;
		}
		MapObjects[objKey].Position = newPosition;
		RebuildMapObjectAdded(MapObjects[objKey]);
		MapObjectType objType = MapObjects[objKey].GetObjectType();
		UpdateUnavalableCells(MapObjects[objKey], MapObjects[objKey].ObjectId,
			MapObjects[objKey].Width,
			MapObjects[objKey].Height,
			MapObjects[objKey].Position,
			previousPosition, false, !InReplayTutorial(), objType);
		if (objType == MapObjectType.Wall)
		{
			AdjustWall(MapObjects[objKey], false);
		}
		else
		{
			// Walls update their neighbours instead; other objects mark every path map dirty.
			SetPathMapsDirty();
		}
		if (MapObjects[objKey].ObjState is BuildingProcessState
		    || (MapObjects[objKey].GetObjectType() == MapObjectType.Obstacle && MapObjects[objKey].ObjState is WorkingProcessState))
		{
			MoveDrone(MapObjects[objKey]);
		}
		CheckIfDroneOrBotTarget(MapObjects[objKey]);
		MapObjects[objKey].UnderDroneBayBuff = false;
		// Moving an object of class 80100 refreshes the buffs of all objects.
		RefreshDroneBaysBuffs(MapObjects[objKey].ClassId == 80100, null);
		if (MapObjects[objKey] is HeroplaceBuilderMapObject)
		{
			GameObjectState actualState = MapObjects[objKey].GetObjStateBasedOnState(true);
			if (actualState is BrokenState || actualState is WorkingProcessState)
			{
				(MapObjects[objKey] as HeroplaceBuilderMapObject).SetHeroState();
			}
		}
	}

	/// <summary>
	/// Re-instantiates an object whose upgrade finished, putting its GameObject and ObjectTransform
	/// back where they were so the rebuilt model stays in place. Research centers also rebuild
	/// their factory, and the command center refreshes UI that depends on its level. Returns the
	/// factory that was rebuilt, or null.
	/// </summary>
	private MapObject UpdateObjAfterUpgrade(HashSet<MapObject> objectSetForBuildingAction, int objId, int objKey)
	{
		MapObject factory = null;
		bool objectTransNotNull = false;
		bool objectGONotNull = false;
		Vector3 objectTransPos = Vector3.zero;
		Vector3 objectGOPos = Vector3.zero;
		if (MapObjects[objKey].GameObject != null)
		{
			objectGONotNull = true;
			objectGOPos = MapObjects[objKey].GameObject.transform.position;
		}
		if (MapObjects[objKey].ObjectTransform != null)
		{
			objectTransNotNull = true;
			objectTransPos = MapObjects[objKey].ObjectTransform.position;
		}
		MapObjects[objKey].InstantiateMapObject(false);
		if (MapObjects[objKey].GetObjectType() == MapObjectType.Wall)
		{
			AdjustWall(MapObjects[objKey], false);
		}
		if (objectGONotNull && MapObjects[objKey].GameObject != null)
		{
			MapObjects[objKey].GameObject.transform.position = objectGOPos;
		}
		if (objectTransNotNull && MapObjects[objKey].ObjectTransform != null)
		{
			MapObjects[objKey].ObjectTransform.position = objectTransPos;
		}
		if (MapObjects[objKey] is LaboratoryBuilderMapObject || MapObjects[objKey] is ShipBuilderMapObject)
		{
			RefreshLaboratoryHint();
		}

		if (MapObjects[objKey] is UnitsLabBuilderMapObject)
		{
			((UnitsLabBuilderMapObject) MapObjects[objKey]).ResetCanBeUpgraded();
			if (ActiveTool != null)
			{
				SelectObjectTool tool = ActiveTool.ChildTool as SelectObjectTool;
				if (tool != null && tool.SelectedObject is FactoryBuilderMapObject
				    && objKey == (tool.SelectedObject as FactoryBuilderMapObject).UnitsLabId)
				{
					ActiveTool.RemoveChildTool(false);
				}
			}
		}
		if (MapObjects[objKey] is FactoryResearchCenter)
		{
			RefreshLaboratoryHint();
			factory = FindFactoryForResearchCenterId(MapObjects[objKey].ObjectId);
			if (factory != null)
			{
				objectGONotNull = false;
				objectTransNotNull = false;
				if (factory.GameObject != null)
				{
					objectGONotNull = true;
					objectGOPos = factory.GameObject.transform.position;
				}
				if (factory.ObjectTransform != null)
				{
					objectTransNotNull = true;
					objectTransPos = factory.ObjectTransform.position;
				}

				factory.InstantiateMapObject(false);
				// The factory's ObjectTransform is restored only when its GameObject was present
				// too.
				if (objectGONotNull)
				{
					factory.GameObject.transform.position = objectGOPos;
					if (factory.ObjectTransform != null && objectTransNotNull)
					{
						factory.ObjectTransform.transform.position = objectTransPos;
					}
				}
				objectSetForBuildingAction.Add(factory);
			}
		}
		else if (CommandCenter == MapObjects[objKey])
		{
			UpdateUpgradeBubbles();
			UpdateMainGUIButtons();
			UpdateBrokenMilitaryBasesBubbles();
			UpdateShopCounters();
			UpdateBrokenShipHint();
			UpdateUnitsLab();
		}
		return factory;
	}

	private void UpdateUnitsLab()
	{
		for (int i = 0; i < UnitsLabs.Count; i++)
		{
			UnitsLabBuilderMapObject lab = UnitsLabs[i] as UnitsLabBuilderMapObject;
			if (lab == null)
			{
				continue;
			}
			lab.ResetCanBeUpgraded();
		}
	}

	private void RemoveFromConsumingObjectsAndFreeDrone(int objKey)
	{
		RemoveObjectFromConsumingListAndFreeDrone(MapObjects[objKey]);
	}

	private void RemoveObjectFromConsumingListAndFreeDrone(MapObject obj)
	{
		RemoveResourceConsumingObj(obj);
		FreeDrone(obj);
	}

	/// <summary>
	/// An obstacle entering its working process plays the clearing sound and takes a drone; leaving
	/// it frees the drone.
	/// </summary>
	private void UpdateObstacleAfterStateChanged(int objKey, GameObjectState previousState, GameObjectState newState)
	{
		if (newState is WorkingProcessState)
		{
			PlaySound2D("obstacles.clean_started");
			BusyDrone(MapObjects[objKey]);
		}
		else if (previousState is WorkingProcessState)
		{
			FreeDrone(MapObjects[objKey]);
		}
	}

	/// <summary>
	/// x and y always count as changed, carrying their new values, and "stopped" always counts;
	/// state, "at" and code count only when they differ from the object's current values. Unknown
	/// keys are ignored.
	/// </summary>
	private MainChangesFlags GetChangesFlags(Dictionary<int, Dictionary<string, object>> objData, int objKey)
	{
		MainChangesFlags flags;
		flags.PositionChanged = false;
		flags.NewX = int.MinValue;
		flags.NewY = int.MinValue;
		flags.StateChanged = false;
		flags.StoppedChanged = false;
		flags.AtChanged = false;
		flags.CodeChanged = false;
		foreach (var key in objData[objKey].Keys)
		{
			if (key == "x")
			{
				flags.NewX = (int)objData[objKey][key];
				flags.PositionChanged = true;
			}
			else if (key == "y")
			{
				flags.NewY = (int)objData[objKey][key];
				flags.PositionChanged = true;
			}
			else if (key == "stopped")
			{
				flags.StoppedChanged = true;
			}
			else if (key == "state"
			         && MapObjects[objKey].State != (int)objData[objKey][key])
			{
				flags.StateChanged = true;
			}
			else if (key == "at"
			         && MapObjects[objKey].At != (int)objData[objKey][key])
			{
				flags.AtChanged = true;
			}
			else if (key == "code"
			         && MapObjects[objKey].Code != (int)objData[objKey][key])
			{
				flags.CodeChanged = true;
			}
		}
		return flags;
	}

	/// <summary>
	/// Reloads config for the object's new code and refreshes its HP buff. Objects that need a
	/// builder are queued for the building action and true is returned. Others are re-instantiated
	/// at once, walls with their prefab change flag set.
	/// </summary>
	private bool UpdateObjectAfterCodeChange(HashSet<MapObject> objectSetForBuildingAction,
		int objKey,
		MainChangesFlags changesFlags)
	{
		bool sleepRobot = false;
		Dictionary<string, object> config = LibProcessor.GetConfigItemByCode(MapObjects[objKey].Code);
		if (config != null)
		{
			MapObjects[objKey].Properties = config;
			MapObjects[objKey].ResetCachedProperties();
		}
		if (MapObjects[objKey].GetObjectType() == MapObjectType.MilitaryBase)
		{
			UpdateMilitaryBasesBubbles();
		}
		MapObjects[objKey].UpdateHPBuff();
		var need_builder = (int)DictionaryUtils.GetValueOrDefault(MapObjects[objKey].Properties, "need_builder", 0);
		var wall = MapObjects[objKey].GetObjectType() == MapObjectType.Wall;
		if (need_builder != 0 && !wall)
		{
			sleepRobot = true;
			objectSetForBuildingAction.Add(MapObjects[objKey]);
		}
		else
		{
			MapObjects[objKey].InstantiateMapObject(changesFlags.StateChanged);
			if (wall)
			{
				AdjustWall(MapObjects[objKey], true);
			}
		}
		return sleepRobot;
	}

	/// <summary>
	/// Removes an object whose code became 0: plays the obstacle sound, unregisters it everywhere,
	/// and shows a spice bubble when spice grew in this batch. Its drone is freed; a statue drops
	/// its crystal and resets statue data. Shop counters and hit subscriptions are updated before
	/// the bubble fades out.
	/// </summary>
	private void UpdatesForRemovingObject(bool spiceChanged, int spiceAdded, Dictionary<int, Dictionary<string, object>> objData, int objKey, int oldCode)
	{
		MapObject removingObj = MapObjects[objKey];
		GameObjectState actualState = removingObj.ObjState;
		MapObjectType type = removingObj.GetObjectType();
		if (actualState is WorkingProcessState && type == MapObjectType.Obstacle)
		{
			PlaySound2D("obstacles.clean_over");
		}

		UpdateRemoveObject(removingObj);

		if (spiceChanged && spiceAdded > 0)
		{
			// For spiceAdded 3 the bubble text is "#R+3##".
			removingObj.ResourceCollected = string.Format("#R+{0}##", spiceAdded);
			PlaySound2D("gui.buy_rubin");
		}
		RemoveObjectFromConsumingListAndFreeDrone(removingObj);
		SubsystemMgrBase<SelectRepairPlateRenderMgr>.instance.UnegisterMapObject(removingObj);
		if (type == MapObjectType.Statue)
		{
			var statue = AllStatues.GetStatueDataByCode(oldCode);
			SetCrystalBubble(removingObj, statue);
			AllStatues.Reset();
			UpdateTechLabBubbles();
			PlaySound2D("gui.dissection_statue");
		}
		MainBuilderTool mainBuilderTool = ActiveTool as MainBuilderTool;
		if (mainBuilderTool != null)
		{
			if (type != MapObjectType.Obstacle && type != MapObjectType.Decor && type != MapObjectType.Statue)
			{
				mainBuilderTool.IncrementShopCounter();
			}
			mainBuilderTool.UnsubscribeToBubbleHitRaycast(removingObj);
			mainBuilderTool.UnsubscribeToHitEvent(removingObj);
		}
		Job.make(removingObj.BubbleCountDisappearRoutine());
	}

	/// <summary>
	/// Finishes adding a new object. With the main builder tool active it subscribes the object's
	/// hits and may decrement the shop counter. The object then enters the grid and the unavailable
	/// cells, and its model is raised by 2 and synced with its position. Path maps are marked
	/// dirty, and walls, upgrade bubbles, base assignments and drone bay buffs are updated.
	/// </summary>
	private void UpdateAfterNewBuilding(MapObject newMapObj)
	{
		MapObjectType type = newMapObj.GetObjectType();
		MainBuilderTool mainBuilderTool = ActiveTool as MainBuilderTool;
		if (mainBuilderTool != null)
		{
			mainBuilderTool.SubscribeToBubbleHitRaycast(newMapObj);
			mainBuilderTool.SubscribeToHitEvent(newMapObj);

			if (CommandCenter != null)
			{
				string strCode = newMapObj.ClassId.ToString();
				// The value stored in the command center properties under the object's class id; a
				// wall decrements the shop counter only once the building count in the model
				// reaches it, while other types (except decor, drone bays and statues) always do.
				int increment = (int) DictionaryUtils.GetValueOrDefault(CommandCenter.Properties, strCode, 0);
				int total = ClassSingleton<LibModel>.get.Get("user", "buildings", strCode);
				if (type == MapObjectType.Statue)
				{
					UpdateTechLabBubbles();
				}
				if (type != MapObjectType.Wall || total >= increment)
				{
					if (type != MapObjectType.Decor && !(newMapObj is DronBayBuilderMapObject) && type != MapObjectType.Statue)
					{
						mainBuilderTool.DecrementShopCounter();
					}
				}
			}
		}
		RebuildMapObjectAdded(newMapObj);
		UpdateUnavalableCells(newMapObj, newMapObj.ObjectId, 
			newMapObj.Width, newMapObj.Height,
			newMapObj.Position, null,
			false, !InReplayTutorial(), type);

		if (newMapObj.ObjectTransform != null)
		{
			newMapObj.ObjectTransform.position += new Vector3(0, 2f, 0);
		}
		newMapObj.SyncModelPositionWithPosition();

		SetPathMapsDirty();

		if (type == MapObjectType.Wall)
		{
			AdjustWall(newMapObj, false);
		}
		UpdateUpgradeBubbles();
		if (newMapObj is MilitaryBaseBuilderMapObject)
		{
			AssignToUnitsWithNoBase(newMapObj);
		}
		newMapObj.UnderDroneBayBuff = false;
		RefreshDroneBaysBuffs(newMapObj.ClassId == 80100, null);
	}

	/// <summary>
	/// Moves units from the old code to the upgraded one. The old code is taken from the first
	/// "army" change in the batch whose new value is 0. Each moved unit is re-instantiated in
	/// place. The new code must not already be a key in Units.
	/// </summary>
	private int UpdateUnitsAfterUpgrade(Changes changes, ChangeValue change)
	{
		int oldUnitCode = 0;
		foreach (ChangeValue changeValue in changes)
		{
			if (changeValue.Class != "army" || changeValue.Value != 0)
			{
				continue;
			}
			oldUnitCode = int.Parse(changeValue.Object);
			break;
		}
		int newUnitCode = int.Parse(change.Object);
		Units.Add(newUnitCode, new List<MapObject>());
		if (Units.ContainsKey(oldUnitCode))
		{
			foreach (MapObject mapObject in Units[oldUnitCode])
			{
				Units[newUnitCode].Add(mapObject);
				mapObject.Code = newUnitCode;
			}
			Units[oldUnitCode].Clear();
			Units.Remove(oldUnitCode);
		}
		// update geometry for real
		foreach (MapObject mapObject in Units[newUnitCode])
		{
			Unit unit = mapObject as Unit;
			bool assignedToMilBase = false;
			// The arrival flag is cleared while the model is rebuilt and restored afterwards, so
			// re-instantiating does not re-trigger base assignment.
			if (unit.UpdateMilitaryBaseWhenArrived)
			{
				unit.UpdateMilitaryBaseWhenArrived = false;
				assignedToMilBase = true;
			}
			mapObject.InstantiateUnitInSamePositionAndRotation();
			if (assignedToMilBase)
			{
				unit.UpdateMilitaryBaseWhenArrived = true;
			}
		}
		return newUnitCode;
	}

	/// <summary>
	/// A count increase plays the ready sound and queues one AddUnitRoutine per unit on the
	/// factory's job, chaining onto a running job. A decrease removes that many units of the code
	/// from the factory's base.
	/// </summary>
	private void UpdatesForUnitsChanges(int objId, ChangeValue change)
	{
		int delta = change.Value - change.OldValue;
		if (delta > 0)
		{
			PlaySound2D("units.ready");
			for (int i = 0; i < delta; i++)
			{
				OnUnitCreated(change.Object);
				float onStart = ConfigConstants.units_creation_delay;
				Job addUnitJob = DictionaryUtils.GetValueOrDefault(_addUnitsJobs, objId, null);
				if (addUnitJob == null || !addUnitJob.running)
				{
					// _totalUnits + i gives each queued unit a distinct index, which spreads spawn
					// x positions across the factory gate.
					addUnitJob = new Job(AddUnitRoutine(onStart, ConfigConstants.units_creation_delay_end, int.Parse(change.Object), _totalUnits + i, MapObjects[objId] as FactoryBuilderMapObject));
					_addUnitsJobs[objId] = (addUnitJob);
				}
				else
				{
					addUnitJob.createAndAddChildJob(AddUnitRoutine(onStart, ConfigConstants.units_creation_delay_end, int.Parse(change.Object), _totalUnits + i, MapObjects[objId] as FactoryBuilderMapObject));
				}
			}
		}
		else
		{
			int delete = -delta;
			int unitCode = int.Parse(change.Object);
			for (int i = 0; i < delete; i++)
			{
				RemoveUnit(unitCode, objId);
			}
		}
	}

	/// <summary>
	/// Places units that did not come from a factory. During the tutorial they fan out from a fixed
	/// point by row i of the offsets table; the first appears at once with an effect and camera
	/// focus, and later ones are queued. After the tutorial each unit appears at its rally point
	/// and roams. A decrease removes a single unit.
	/// </summary>
	private void InstantiateTutorialUnits(int objId, ChangeValue change)
	{
		int delta = 0;
		delta = change.Value - change.OldValue;
		if (delta > 0)
		{
			Int2 pos = null;
			string placedSoundName = "units.placed";
			for (int i = 0; i < delta; i++)
			{
				if (!ClassSingleton<LibModel>.get.TutorialCompleted())
				{
					pos = new Int2(DEFAULT_TUTORIAL_UNITS_POSITION);
					pos.x += _tutorialPositionsOffsets[i, 0];
					pos.y += _tutorialPositionsOffsets[i, 1];
				
					// play animation
					if (i == 0)
					{
						MapObject mapObj = AddUnit(int.Parse(change.Object), false, false, pos, false);
						((Unit) mapObj).BuildPath(GetShipRallyPosition(i));
						mapObj.SetState(new RoamingState(mapObj), false);
						PlaySound2D(placedSoundName);
						ObjectsPool.instance.request_effect_instantiation("4000000", "1", pos.ToVector3_XZ(), Quaternion.identity, i);
						MonoSingleton<TargetWatcher>.get.SetTarget(mapObj.BasicTransform, true, false, 0.75f);
						TouchControl.CheckLock();
					}
					else
					{
						float onStart = ConfigConstants.units_creation_delay;
						Job addUnitJob = DictionaryUtils.GetValueOrDefault(_addUnitsJobs, objId, null);
						if (addUnitJob == null || !addUnitJob.running)
						{
							// A fresh queue waits 2 seconds before its first unit.
							onStart = 2f;
							addUnitJob = new Job(AddUnitRoutineTutorial(onStart, int.Parse(change.Object), pos));
							_addUnitsJobs[objId] = addUnitJob;
						}
						else
						{
							addUnitJob.createAndAddChildJob(AddUnitRoutineTutorial(onStart, int.Parse(change.Object), pos));
						}
					}
				}

				else
				{
					MapObject unitMapObj = AddUnit(int.Parse(change.Object), false, false, null, true);
					((Unit) unitMapObj).ReadyToRoam(MonoSingleton<SyncQueue>.get.serverTime);
				}
			}
		}
		else
		{
			int unitCode = int.Parse(change.Object);
			RemoveUnit(unitCode, objId);
		}
	}

	private void UpdatesOnTutorialComplete()
	{
		App.OnTutorialCompleted();
		UpdateBrokenMilitaryBasesBubbles();
		UpdateShopCounters();
		ShowGPConnect();
		UpdateMissionCounter();
	}

	/// <summary>
	/// Swaps the hero to its new code, reloads its config and rebuilds its model in place.
	/// </summary>
	private void UpdateHero(MapObject hero, ChangeValue change)
	{
		hero.Code = change.Value;
		hero.Properties = LibProcessor.GetConfigHeroByCode(hero.Code);
		hero.InstantiateUnitInSamePositionAndRotation();
	}

	/// <summary>
	/// Files one map change under its object id and returns that id. A second change with the same
	/// name for the same object in one batch makes Dictionary.Add throw. Boost, defend-flag and
	/// upgrade-flag changes also take effect here at once.
	/// </summary>
	private int AddMapChangesToObjectData(Dictionary<int, Dictionary<string, object>> objData, ChangeValue change)
	{
		int itemId = int.Parse(change.Object);
		if (!objData.ContainsKey(itemId))
		{
			objData.Add(itemId, new Dictionary<string, object>());
		}
		objData[itemId].Add(change.Name, change.Value);

		if (change.Name == "boost_till")
		{
			if (change.Value > 0)
			{
				PlaySound2D("gui.acceleration_crystals");
			}
			// The object must already be in MapObjects for a boost change.
			MapObjects[itemId].CheckBoost(true);
		}

		if (change.Name == "dont_defend")
		{
			var hero = MapObjects[itemId] as HeroplaceBuilderMapObject;
			if (hero != null)
			{
				hero.SetHeroState();
			}
		}

		if (change.Name == "not_upgraded" && change.Value == 0)
		{
			MainBuilderTool mainBuilderTool = ActiveTool as MainBuilderTool;
			if (mainBuilderTool != null)
			{
				mainBuilderTool.DecrementShopCounter();
			}
		}
		return itemId;
	}

	/// <summary>
	/// Re-reads buffs from the player's world, then reapplies drone bay buffs.
	/// </summary>
	private void RefreshBuffs()
	{
		Config.InitBuffs(ClassSingleton<LibModel>.get.our_world);
		RefreshDroneBaysBuffs(false, null);
	}
	#endregion

	/// <summary>
	/// Chains onto a running appearing job so heroes appear one after another, each after its own
	/// delay.
	/// </summary>
	private void StartHeroAppearingJob(string newHeroId)
	{
		if (_heroAppearingJob != null && _heroAppearingJob.running)
		{
			_heroAppearingJob.createAndAddChildJob(HeroAppearingRoutine(newHeroId));
		}
		else
		{
			_heroAppearingJob = new Job(HeroAppearingRoutine(newHeroId));
		}
	}

	protected void KillHeroAppearingJob()
	{
		JobHelper.kill_job(_heroAppearingJob);
	}

	/// <summary>
	/// Waits HERO_APPEAR_DELAY seconds of real time, then adds the hero from the player's world as
	/// a defender, with a sound and a spawn effect.
	/// </summary>
	private IEnumerator HeroAppearingRoutine(string newHeroId)
	{
		float startedAt = Time.realtimeSinceStartup;
		while (Time.realtimeSinceStartup - startedAt < HERO_APPEAR_DELAY)
		{
			yield return null;
		}

		var heroes = ClassSingleton<LibModel>.get.our_world["heroes"] as Dictionary<string, object>;
		var hero = AddHero(heroes[newHeroId] as Dictionary<string, object>, true, newHeroId);
		PlaySound2D("units.placed");
		ObjectsPool.instance.request_effect_instantiation("4000000", "1", hero.Position.ToVector3_XZ(), Quaternion.identity, _totalUnits);
	}

	private void UpdateMissionCounter()
	{
		MainBuilderTool mainBuilderTool = ActiveTool as MainBuilderTool;
		if (mainBuilderTool == null)
		{
			return;
		}

		CampaignTool.CampaignClicked = false;
		mainBuilderTool.UpdateCampaignCounter();
	}

	/// <summary>
	/// Only a statue with a reclaim crystal shows a crystal bubble and a drop effect at its
	/// footprint centre.
	/// </summary>
	private void SetCrystalBubble(MapObject removingObj, StatueItemData statue)
	{
		if (removingObj is Statue && statue != null && statue.ReclaimCrystal != null)
		{
			removingObj.ResourceCollected = string.Format("+{0}", statue.ReclaimCrystal.Cost);
			removingObj.Crystal = statue.ReclaimCrystal.Type;
			removingObj.ResourceBubbleCode = GlobalConstants.GetCrystalPrefabCode(statue.ReclaimCrystal.Type);
			Vector3 drop_pos = MapObject.GetFixedPosition(removingObj.Position, removingObj.Width, removingObj.Height);
			var effect = ObjectsPool.instance.request_effect_instantiation("crystal_drop", "1", drop_pos, Quaternion.identity, removingObj.ObjectId, null, string.Empty, 5f);
			if (effect != null)
			{
				CrystalDropEffectViewController crystalBubbleScript = effect.GetComponent<CrystalDropEffectViewController>();
				crystalBubbleScript.SetupAnimationByCrystalType(statue.ReclaimCrystal.Type, true);
			}
		}
	}

	private void UpdateTechLabBubbles()
	{
		TechLabBuilderMapObject techLabBuilderMapObject = TechLab as TechLabBuilderMapObject;
		if (techLabBuilderMapObject != null)
		{
			techLabBuilderMapObject.ResetCanBuildValue();
			techLabBuilderMapObject.UpdateBubbles();
		}
	}

	private void UpdateMilitaryBaseUnitsCoords(MapObject mapObject)
	{
		var militaryBase = mapObject as MilitaryBaseBuilderMapObject;
		if(militaryBase == null)
		{
			return;
		}

		militaryBase.UpdateAllUnitsCoords();
	}

	public void ShowGPConnect()
	{
		CheckGPConnection = false;
		if (PlatformHelper.currentPlatform() == Platforms.android)
		{
			var mainTool = ActiveTool as MainBuilderTool;
			if (mainTool != null)
			{
				mainTool.ShowGPConnectionForm();
			}
		}
	}

	/// <summary>
	/// Ship rally point: the research center rally point moved left by 6 plus index modulo 3, so
	/// indices 0, 1, 2, 3 give -6, -7, -8, -6. It needs a research center, since the null case is
	/// not handled.
	/// </summary>
	private Int2 GetShipRallyPosition(int index)
	{
		Int2 p = GetResearchCenterRallyPosition();
		p.x -= _shipRallyPointXMinOffset + (index % _shipRallyPointXMaxOffset);
		return p;
	}

	/// <summary>
	/// Removes one unit of the code. With a factory id, the unit must belong to that factory's
	/// military base; with none matching nothing is removed. The unit is frozen, cleared and
	/// dropped from Units, and the reinforce indicators refresh.
	/// </summary>
	private void RemoveUnit(int unitCode, int factoryId)
	{
		if (unitCode > 0 && Units.ContainsKey(unitCode) && Units[unitCode].Count > 0)
		{
			MapObject mapObject = Units[unitCode][0];
			if (factoryId > 0)
			{
				MapObject militaryBase = FindMilitaryBaseForFactoryId(factoryId);
				mapObject = Units[unitCode].Find(u =>
				{
					var unit = u as Unit;
					if (unit == null || unit.UnitMilitaryBase == null)
					{
						return false;
					}
					return unit.UnitMilitaryBase == militaryBase;
				});
			}
			if (mapObject == null)
			{
				return;
			}

			if (!(mapObject.ObjState is FreezeState))
			{
				mapObject.SetState(new FreezeState(mapObject), false);
			}
			ClearUnit(mapObject);
			Units[unitCode].Remove(mapObject);

			UpdateReinforceIndicatorAndButton();
		}
	}

	public void UpdateFactoriesLights()
	{
		for (int i = 0; i < Factories.Count; i++)
		{
			FactoryBuilderMapObject factory = Factories[i] as FactoryBuilderMapObject;
			if (factory == null)
			{
				continue;
			}

			factory.SetLights();
		}
	}

	/// <summary>
	/// Links each factory to its research center, military base and units lab through model ids.
	/// Every factory must have a linked base and research center here, since both are used without
	/// null checks. A factory whose research center is being built starts its work state.
	/// </summary>
	private void SetResearchCenterAndMilitaryBaseToFactories()
	{
		for (int i = 0; i < Factories.Count; i++)
		{
			var factory = Factories[i] as FactoryBuilderMapObject;
			if (factory == null)
			{
				continue;
			}

			factory.ResearchCenter = FindResearchCenterForFactoryId(factory.ObjectId);
			MapObject milBase = FindMilitaryBaseForFactoryId(factory.ObjectId);
			factory.MilitarBase = milBase;
			MapObject unitsLab = FindUnitsLabForFactoryId(factory.ObjectId);
			if (unitsLab != null)
			{
				factory.UnitsLab = unitsLab;
				(unitsLab as UnitsLabBuilderMapObject).Factory = factory;
				factory.SetWorkStateForUnitsLabBuilderMapObject();
			}

			(milBase as MilitaryBaseBuilderMapObject).Factory = factory;

			if (factory.ResearchCenter.ObjState is BuildingProcessState)
			{
				factory.StartBuildindFromWorkState();
			}

			factory.CheckBoost(false);
		}
	}

	private void UpdateBrokenShipHint()
	{
		if (Ship != null)
		{
 	     	Ship.ResetCanBeActivated(); 	    
		}

		MainBuilderTool mainTool = ActiveTool as MainBuilderTool;
		if (mainTool != null)
		{
			mainTool.UpdateShipReinforceIndicatorAndButton();
		}
	}

	private void UpdateReinforceIndicatorAndButton()
	{
		MainBuilderTool mainTool = ActiveTool as MainBuilderTool;
		if (mainTool != null)
		{
			mainTool.UpdateUnitsReinforceIndicatorAndButton();
			mainTool.UpdateShipReinforceIndicatorAndButton();
		}
	}

	/// <summary>
	/// Gives every regular unit with no base the new base, marked for arrival, and sets it roaming
	/// towards it.
	/// </summary>
	private void AssignToUnitsWithNoBase(MapObject mapObject)
	{
		foreach (List<MapObject> value in Units.Values)
		{
			for (int j = 0; j < value.Count; j++)
			{
				var unit = value[j] as Unit;
				if (unit == null)
				{
					continue;
				}
				if (unit.UnitMilitaryBase == null)
				{
					unit.UpdateMilitaryBaseWhenArrived = true;
					unit.UnitMilitaryBase = mapObject;
					unit.ReadyToRoam(MonoSingleton<SyncQueue>.get.serverTime);
				}
			}
		}
	}

	private void UpdateMainGUIButtons()
	{
		MainBuilderTool mainBuilderTool = ActiveTool as MainBuilderTool;
		if (mainBuilderTool != null)
		{
			mainBuilderTool.UpdateBattleButton();
			mainBuilderTool.UpdateSquadButton();
			mainBuilderTool.UpdateResourcesForm();
			mainBuilderTool.CheckEarnRedminGUIButton();
		}
		AsteroidsCampaignTool campaignTool = ActiveTool as AsteroidsCampaignTool;
		if (campaignTool != null)
		{
			campaignTool.UpdateBattleLogAndScanButton();
		}
	}

	#region Delegates
	public CallbackS UnitCreatedCallback;
	private void OnUnitCreated(string code)
	{
		if (UnitCreatedCallback != null)
		{
			UnitCreatedCallback(code);
		}
	}
	#endregion

	private void UpdateShopCounters()
	{
		if (ActiveTool is MainBuilderTool)
		{
			(ActiveTool as MainBuilderTool).ClearShopItems();
			(ActiveTool as MainBuilderTool).InitShopForm();
			(ActiveTool as MainBuilderTool).CheckNewShopBuildingsCount();
			if (ClassSingleton<LibModel>.get.TutorialCompleted())
			{
				ActiveTool.RemoveChildTool(false);
			}
		}
	}

	/// <summary>
	/// Any drone or bot working on the moved object is sent back to its rally point.
	/// </summary>
	private void CheckIfDroneOrBotTarget(MapObject mapObject)
	{
		for (int i = 0; i < Drones.Count; i++)
		{
			ResetDrone(mapObject, Drones[i]);
		}
		for (int i = 0; i < Bots.Count; i++)
		{
			ResetDrone(mapObject, Bots[i]);
		}
	}

	private void ResetDrone(MapObject mapObject, MapObject drone)
	{
		Drone droneObject = drone as Drone;
		if (droneObject != null)
		{
			if (droneObject.WorkingWithObject == mapObject)
			{
				droneObject.SetState(new HurryUpState(droneObject, droneObject.GetRallyPosition()), false);
			}
		}
	}

	private void UpdateMilitaryBasesBubbles()
	{
		for (int index = 0; index < _militaryBases.Count; index++)
		{
			(_militaryBases[index] as MilitaryBaseBuilderMapObject).RepairActionChecked = false;
			_militaryBases[index].UpdateBubbles();
		}
	}

	/// <summary>
	/// Only bases of class 60200 have their repair check cleared and hint refreshed.
	/// </summary>
	private void UpdateBrokenMilitaryBasesBubbles()
	{
		for (int index = 0; index < _militaryBases.Count; index++)
		{
			if (_militaryBases[index].ClassId == 60200)
			{
				(_militaryBases[index] as MilitaryBaseBuilderMapObject).RepairActionChecked = false;
				_militaryBases[index].UpdateHintBubble();
			}
		}
	}

	/// <summary>
	/// Clears the cached research flag so the hint recomputes it.
	/// </summary>
	private void RefreshLaboratoryHint()
	{
		LaboratoryBuilderMapObject laboratoryBuilderMapObject = Laboratory as LaboratoryBuilderMapObject;
		if (laboratoryBuilderMapObject == null)
		{
			return;
		}
		laboratoryBuilderMapObject.CanResearchActual = false;
		laboratoryBuilderMapObject.UpdateHintBubble();
	}

	/// <summary>
	/// Sends back only the first busy drone working on the object.
	/// </summary>
	private void MoveDrone(MapObject mapObject)
	{
		for (int i = 0; i < Drones.Count; i++)
		{
			Drone drone = Drones[i] as Drone;
			if (drone == null)
			{
				continue;
			}
			if (drone.WorkingWithObject == mapObject && drone.Busy)
			{
				drone.SetState(new HurryUpState(drone, drone.GetRallyPosition()), false);
				break;
			}
		}
	}

	/// <summary>
	/// Runs the destroyed handler directly, then frees the object's unavailable cells without
	/// flashing the mesh, and closes the selection panel if it shows this object.
	/// </summary>
	private void UpdateRemoveObject(MapObject removeObject)
	{
		MainBuilderTool activeTool = ActiveTool as MainBuilderTool;
		if (activeTool != null)
		{
			activeTool.UnsubscribeToBubbleHitRaycast(removeObject);
		}
		MapObjectDestroyedHandler(removeObject, MonoSingleton<SyncQueue>.get.serverTime);
		UpdateUnavalableCells(removeObject,
			removeObject.ObjectId,
			removeObject.Width,
			removeObject.Height,
			removeObject.Position, null, true, false, removeObject.GetObjectType()); // it will remove object from buildable area, which means it can build buildings on this place
		if (ActiveTool is MainBuilderTool
		    && ActiveTool.ChildTool != null
		    && ActiveTool.ChildTool is SelectObjectTool
		    && (ActiveTool.ChildTool as SelectObjectTool).SelectedObject == removeObject)
		{
			ActiveTool.RemoveChildTool(false);
		}
	}

	/// <summary>
	/// Frees the first busy drone working on the object and sets it roaming; the builder hint is
	/// tried whether or not a drone was freed.
	/// </summary>
	private void FreeDrone(MapObject obj)
	{
		for (int i = 0; i < Drones.Count; i++)
		{
			Drone drone = Drones[i] as Drone;
			if (drone == null)
			{
				continue;
			}
			if (drone.WorkingWithObject == obj && drone.Busy)
			{
				drone.Busy = false;
				drone.ReadyToRoam(MonoSingleton<SyncQueue>.get.serverTime);
				break;
			}
		}
		TryToCallJim();
	}

	private void TryToCallJim()
	{
		MainBuilderTool mainTool = ActiveTool as MainBuilderTool;
		if (mainTool == null)
		{
			return;
		}
		mainTool.JimCall();
	}

	/// <summary>
	/// Assigns the first idle drone and sends it off. Objects outside the grid get no drone unless
	/// their class is 50200. Nothing happens when every drone is busy.
	/// </summary>
	private void BusyDrone(MapObject obj)
	{
		if (obj.ClassId != 50200 &&
		    (obj.Position.x < MapOffset || obj.Position.x >= MapSize + MapOffset ||
		     obj.Position.y < MapOffset || obj.Position.y >= MapSize + MapOffset))
		{
			return;
		}
		for (int i = 0; i < Drones.Count; i++)
		{
			Drone drone = Drones[i] as Drone;
			if (drone == null)
			{
				continue;
			}
			if (drone.Busy == false)
			{
				drone.Busy = true;
				drone.WorkingWithObject = obj;
				drone.SetState(new HurryUpState(drone, drone.GetRallyPosition()), false);
				break;
			}
		}
	}

	private void SetPathMapsDirty()
	{
		foreach (var pathMap in UnitPath.PathMaps)
		{
			pathMap.Value.Dirty = true;
		}
	}

	/// <summary>
	/// Spawns one factory unit after delays. It first checks the model: the upgraded code for the
	/// unit class must exist and the army count must exceed the units on the map. It opens the
	/// gate, waits, and picks a spawn cell. After a frame it checks the count again, since other
	/// routines may have filled it. Then it adds the unit tied to the factory's base and sets it
	/// roaming.
	/// </summary>
	private IEnumerator AddUnitRoutine(float delay, float delay_end, int unitCode, int index, FactoryBuilderMapObject factory)
	{
		Dictionary<string, object> config = LibProcessor.GetConfigUnitByCode(unitCode);
		int unitClass = (int) DictionaryUtils.GetValueOrDefault(config, "class_id", 0);
		int currentCode = ClassSingleton<LibModel>.get.Get("user", "upgrades", unitClass.ToString());
		if (currentCode == 0)
		{
			yield break;
		}
		int currentCount = ClassSingleton<LibModel>.get.Get("army", currentCode.ToString(), "count");
		if (currentCount == 0 || (Units.ContainsKey(currentCode) && Units[currentCode].Count >= currentCount))
		{
			yield break;
		}
		if (factory != null)
		{
			factory.OpenGate();
		}
		yield return new WaitForSeconds(delay);
		Int2 factoryPos = new Int2();
		// Units line up across at most factory_min_width cells: with width 3, factory x 10 and
		// index 4, x = 10 + (-3/2 + 4 % 3) = 10 + (-1 + 1) = 10; integer division truncates -3/2
		// to -1.
		int width = Math.Min(ConfigConstants.factory_min_width, factory.Width);
		factoryPos.x = factory.Position.x + (-width / 2 + index % width);
		bool isFlying = (bool) DictionaryUtils.GetValueOrDefault(config, "IsFlying", false);
		// Flying units and classes teleported inside the factory appear on its far row, y plus
		// half the height rounded up minus 1 (height 4 gives +1), with an effect; ground units
		// walk out from y - 2.
		if (isFlying || GlobalConstants.ClassesShouldBeTeleportedInFactory.Contains(unitClass))
		{
			factoryPos.y = factory.Position.y + factory.Height / 2 + factory.Height % 2 - 1;
			PlaySound2D("units.placed");
			ObjectsPool.instance.request_effect_instantiation("4000000", "1", factoryPos.ToVector3_XZ(), Quaternion.identity, _totalUnits + index);
		}
		else
		{
			factoryPos.y = factory.Position.y - 2;
		}
		yield return null;
		currentCount = ClassSingleton<LibModel>.get.Get("army", currentCode.ToString(), "count");
		if (currentCount == 0 || (Units.ContainsKey(currentCode) && Units[currentCode].Count >= currentCount))
		{
			yield break;
		}
		MapObject milBase = FindMilitaryBaseForFactoryId(factory.ObjectId);
		// The unit must be created here, since its result is used without a check.
		MapObject unit = AddUnit(currentCode, false, false, factoryPos, false, false, false, milBase);
		if (unit.GetObjectType() == MapObjectType.Unit)
		{
			Unit unitAsUnit = unit as Unit;
			unitAsUnit.UpdateMilitaryBaseWhenArrived = true;
			unitAsUnit.ReadyToRoam(MonoSingleton<SyncQueue>.get.serverTime);
			if (unitAsUnit.NextPoint != null)
			{
				unitAsUnit.RotateModel(unitAsUnit.GetNextPositionWithOffset());
			}
		}
		yield return new WaitForSeconds(delay_end);
	}

	/// <summary>
	/// Tutorial spawn after a delay. When the model has no upgrade for the class, the code falls
	/// back to class_id + 1. The unit then roams towards a ship rally point chosen by the running
	/// unit count.
	/// </summary>
	private IEnumerator AddUnitRoutineTutorial(float delay, int unitCode, Int2 pos)
	{
		yield return new WaitForSeconds(delay);
		Dictionary<string, object> config = LibProcessor.GetConfigUnitByCode(unitCode);
		string unitClass = config["class_id"].ToString();
		int currentCode = ClassSingleton<LibModel>.get.Get("user", "upgrades", unitClass);
		if (currentCode == 0)
		{
			currentCode = int.Parse(unitClass) + 1;
		}
		MapObject unit = AddUnit(currentCode, false, false, pos, false);
		PlaySound2D("units.placed");
		ObjectsPool.instance.request_effect_instantiation("4000000", "1", pos.ToVector3_XZ(), Quaternion.identity, _totalUnits);
		yield return null;
		if (unit.GetObjectType() == MapObjectType.Unit)
		{
			(unit as Unit).UpdateMilitaryBaseWhenArrived = true;
			(unit as Unit).BuildPath(GetShipRallyPosition(_totalUnits));
			unit.SetState(new RoamingState(unit), false);
		}
	}
	/// <summary>
	/// Kills every queued unit job and forgets them, so no unit appears after teardown.
	/// </summary>
	protected void KillAddUnitsJob()
	{
		foreach (Job addUnitJob in _addUnitsJobs.Values)
		{
			if (addUnitJob != null)
			{
				addUnitJob.kill();
			}
		}
		_addUnitsJobs.Clear();
	}
	#region Collectors
	private List<MapObject> _collectors = new List<MapObject>();
	public List<MapObject> Collectors { get { return _collectors; } }

	/// <summary>
	/// Collector fill is computed against the player's world, or the opponent's in battle, by
	/// running each update inside that world's context.
	/// </summary>
	protected virtual void UpdateCollectorsPrefabs()
	{
		Dictionary<string, object> world = ClassSingleton<LibModel>.get.world;
		if (MonoSingleton<App>.get.BattleOrReplay())
		{
			world = ClassSingleton<LibModel>.get.opponent;
		}
		ClassSingleton<LibModel>.get.ExecuteOnWorld(world, () =>
		{
			for (int i = 0; i < Collectors.Count; i++)
			{
				UpdateCollectorPrefab(Collectors[i]);
			}
		});
	}

	/// <summary>
	/// Shows how full a collector is: the collected amount times 100 divided by the buffed
	/// ResourceMax (default 1), in whole percent. 250 of 1000 gives 25. An error from the collect
	/// action shows 0.
	/// </summary>
	public void UpdateCollectorPrefab(MapObject obj)
	{
		CollectAction action = new CollectAction(obj.Code, obj.State, obj.ObjectId);
		string result = action.ExecuteNoLimit();
		int percent = 0;
		if (string.IsNullOrEmpty(result))
		{
			percent = (action.OutValue*100)/obj.GetBuffedProperty("ResourceMax", 1);
		}
		MineBuilderMapObject builder = obj as MineBuilderMapObject;
		if (builder != null)
		{
			builder.SetFill(percent);
		}
		else
		{
			MineBattleMapObject battle = obj as MineBattleMapObject;
			if (battle != null)
			{
				battle.SetFill(percent);
			}
		}
	}

	#endregion

	#region Storages
	private List<MapObject> _mineralStorages = new List<MapObject>();
	private List<MapObject> _uraniumStorages = new List<MapObject>();
	private List<MapObject> _goldOreStorages = new List<MapObject>();
	public List<MapObject> MineralStorages { get { return _mineralStorages; } }
	public List<MapObject> UraniumStorages { get { return _uraniumStorages; } }
	public List<MapObject> GoldOreStorages { get { return _goldOreStorages; } }
	/// <summary>
	/// -1 means no fill has been shown yet, which forces the first update.
	/// </summary>
	private int _lastStageMinerals = -1;
	private int _lastStageUranium = -1;
	private int _lastStageGoldOre = -1;

	/// <summary>
	/// Sets storage fill levels from current resources and limits. The command center's own
	/// capacity is taken off minerals and uranium first. Storages update only when the percentage
	/// crosses into a new tens bucket. Minerals 5000 with limit 10000 and capacity 1000 give 4000
	/// of 9000, 44 percent; a later 48 keeps the same bucket and changes nothing.
	/// </summary>
	protected virtual void UpdateStoragesPrefabs()
	{
		int minerals = 0, uranium = 0, goldOre = 0;
		int mineralsLimit = 0, uraniumLimit = 0, goldOreLimit = 0;
		if (MonoSingleton<App>.get.BuilderOrVisit())
		{
			minerals = MonoSingleton<UserInfo>.get.minerals;
			mineralsLimit = ClassSingleton<LibModel>.get.Get("user", "limits", ResourceType.minerals.ToString());
			uranium = MonoSingleton<UserInfo>.get.uranium;
			uraniumLimit = ClassSingleton<LibModel>.get.Get("user", "limits", ResourceType.uranium.ToString());
			goldOre = MonoSingleton<UserInfo>.get.gold_ore;
			goldOreLimit = ClassSingleton<LibModel>.get.Get("user", "limits", ResourceType.gold_ore.ToString());
		}
		else if (MonoSingleton<App>.get.BattleOrReplay())
		{
			ClassSingleton<LibModel>.get.ExecuteOnWorld(ClassSingleton<LibModel>.get.opponent, () =>
			{
				// PVP battles and other views read the opponent's stored resources; non-PVP
				// battles use the amounts the battle view reports as available.
				BattleMapView view = this as BattleMapView;
				if ((view == null || view.PVP))
				{
					minerals = ClassSingleton<LibModel>.get.Get("user", "resources", ResourceType.minerals.ToString());
					uranium = ClassSingleton<LibModel>.get.Get("user", "resources", ResourceType.uranium.ToString());
					goldOre = ClassSingleton<LibModel>.get.Get("user", "resources", ResourceType.gold_ore.ToString());
				}
				else
				{
					minerals = view.MineralsAvailable;
					uranium = view.UraniumAvailable;
					goldOre = view.GoldOreAvailable;
				}
				mineralsLimit = ClassSingleton<LibModel>.get.Get("user", "limits", ResourceType.minerals.ToString());
				uraniumLimit = ClassSingleton<LibModel>.get.Get("user", "limits", ResourceType.uranium.ToString());
				goldOreLimit = ClassSingleton<LibModel>.get.Get("user", "limits", ResourceType.gold_ore.ToString());
			});
		}
		if (CommandCenter != null)
		{
			int capacity = GetCapacity(CommandCenter);
			minerals = minerals - capacity;
			mineralsLimit = mineralsLimit - capacity;
			if (minerals < 0)
			{
				minerals = 0;
			}
			uranium = uranium - capacity;
			uraniumLimit = uraniumLimit - capacity;
			if (uranium < 0)
			{
				uranium = 0;
			}
		}
		if (mineralsLimit > 0)
		{
			int percent = (minerals * 100) / mineralsLimit;
			if (_lastStageMinerals < 0 || Math.Floor(_lastStageMinerals/10f) != Math.Floor(percent/10f))
			{
				if (minerals >= 0)
				{
					for (int i = 0; i < MineralStorages.Count; i++)
					{
						MineralStorages[i].SetFill(percent);
					}
				}
			}
			_lastStageMinerals = percent;
		}
		if (uraniumLimit > 0)
		{
			int percent = (uranium*100)/uraniumLimit;
			if (_lastStageUranium < 0 || Math.Floor(_lastStageUranium/10f) != Math.Floor(percent/10f))
			{
				if (uranium >= 0)
				{
					for (int i = 0; i < UraniumStorages.Count; i++)
					{
						UraniumStorages[i].SetFill(percent);
					}
				}
			}
			_lastStageUranium = percent;
		}
		if (goldOreLimit > 0)
		{
			int percent = (goldOre*100)/goldOreLimit;
			if (_lastStageGoldOre < 0 || Math.Floor(_lastStageGoldOre/10f) != Math.Floor(percent/10f))
			{
				if (goldOre >= 0)
				{
					for (int i = 0; i < GoldOreStorages.Count; i++)
					{
						GoldOreStorages[i].SetFill(percent);
					}
				}
			}
			_lastStageGoldOre = percent;
		}
	}

	/// <summary>
	/// Returns the command center's MaxStored. While an upgrade builds, the value of the level it
	/// upgrades from is used; while the first construction builds, capacity is 0.
	/// </summary>
	private int GetCapacity(MapObject obj)
	{
		int capacity = 0;
		if (obj.ObjState is BuildingProcessState && Array.IndexOf(obj.Classes, "upgrade") != -1)
		{
			int upgradeFrom = (int)DictionaryUtils.GetValueOrDefault(obj.Properties, "UpgradeFrom", 0);
			Dictionary<string, object> properties = LibProcessor.GetConfigItemByCode(upgradeFrom);
			if (properties != null)
			{
				capacity = (int)DictionaryUtils.GetValueOrDefault(properties, "MaxStored", 0);
			}
		}
		else if (!(obj.ObjState is BuildingProcessState))
		{
			capacity = (int)DictionaryUtils.GetValueOrDefault(obj.Properties, "MaxStored", 0);
		}
		return capacity;
	}
	#endregion

	/// <summary>
	/// Cells inside the grid read MapObjectsByPosition; cells outside use the outside-map
	/// dictionary, and an unknown cell gives null.
	/// </summary>
	public MapObject FindObjectForPosition(Int2 position)
	{
		if (position.x < MapOffset || position.x >= MapSize + MapOffset
		    || position.y < MapOffset || position.y >= MapSize + MapOffset)
		{
			if (MapObjectsByCoordsOutsideMap.ContainsKey(position))
			{
				return MapObjectsByCoordsOutsideMap[position];
			}

			return null;
		}
		return MapObjectsByPosition[position.x - MapOffset, position.y - MapOffset];
	}

	/// <summary>
	/// Both corners are inclusive; an object covering several cells appears once.
	/// </summary>
	public List<MapObject> FindObjectsForRect(Int2 topLeftCorner, Int2 bottomRightCorner)
	{
		List<MapObject> objectsInRect = new List<MapObject>();
		for (int i = topLeftCorner.x; i <= bottomRightCorner.x; i++)
		{
			for (int j = topLeftCorner.y; j <= bottomRightCorner.y; j++)
			{
				MapObject mapObject = FindObjectForPosition(new Int2(i, j));
				if (mapObject != null && !objectsInRect.Contains(mapObject))
				{
					objectsInRect.Add(mapObject);
				}
			}
		}
		return objectsInRect;
	}

	/// <summary>
	/// Scans MapObjects in id order and returns the entry whose key equals id, or null.
	/// </summary>
	public MapObject FindObjectById(int id)
	{
		foreach (KeyValuePair<int, MapObject> item in MapObjects)
		{
			if (item.Key == id)
			{
				return item.Value;
			}
		}
		return null;
	}

	public MapObject FindFirstObjectByClass(int class_id)
	{
		foreach (KeyValuePair<int, MapObject> item in MapObjects)
		{
			if (item.Value.ClassId == class_id)
			{
				return item.Value;
			}
		}
		return null;
	}

	public MapObject FindFirstObjectByCode(int code)
	{
		foreach (KeyValuePair<int, MapObject> item in MapObjects)
		{
			if (item.Value.Code == code)
			{
				return item.Value;
			}
		}
		return null;
	}

	/// <summary>
	/// Finds a spot for a building of the given size. During the tutorial the model may dictate it.
	/// Otherwise the start is clamped into the buildable area, which changes it in place, and a
	/// breadth-first search spreads over buildable cells in four directions. The first centre whose
	/// rectangle lies inside the map and is empty wins, or is merely inside the map when
	/// returnFirstInsideMap is set. The clamped start is returned when nothing fits.
	/// </summary>
	public Int2 GetBuildingPosition(Int2 startPosition, int width, int height, bool returnFirstInsideMap = false)
	{
		if (ClassSingleton<LibModel>.isInstantinated && !ClassSingleton<LibModel>.get.TutorialCompleted())
		{
			Int2 pos = ClassSingleton<LibModel>.get.GetBuildPosition();
			if (pos != null)
			{
				return pos;
			}
		}
		if (!IsInBuildableArea(startPosition))
		{
			SetPositionWithinBuildableBorders(startPosition);
		}

		Queue<Int2> queue = new Queue<Int2>();
		HashSet<Int2> visitedPositions = new HashSet<Int2>();
		queue.Enqueue(startPosition);
		while (queue.Count > 0)
		{
			Int2 position = queue.Dequeue();
			// Cells can be queued more than once; the visited check on dequeue processes each only
			// once.
			if (visitedPositions.Contains(position))
			{
				continue;
			}
			visitedPositions.Add(position);

			Int2 topLeft, bottomRight;
			MapObject.GetRect(position, out topLeft, out bottomRight, width, height, true);
			if (PositionIsInsideMap(topLeft) && PositionIsInsideMap(bottomRight))
			{
				List<MapObject> objectsInRect = FindObjectsForRect(topLeft, bottomRight);
				if (objectsInRect.Count == 0 || returnFirstInsideMap)
				{
					return position;
				}
			}

			sbyte[,] coords = new sbyte[,] {{0, -1}, {0, 1}, {1, 0}, {-1, 0}};
			for (int i = 0; i < 4; ++i)
			{
				int x = position.x + coords[i, 0];
				int y = position.y + coords[i, 1];
				Int2 newPos = new Int2(x, y, true);
				if (IsInBuildableArea(newPos))
				{
					queue.Enqueue(newPos);
				}
			}
		}

		return startPosition;
	}

	public static void SetPositionWithinBuildableBorders(Int2 pos)
	{
		int lowBorder = MapOffset + LeftOuterBorder;
		int highBorder = MapSize + MapOffset - RightOuterBorder;
		SetPositionWithinBorders(pos, lowBorder, highBorder);
	}

	public static void SetPositionWithinWalkableBorders(Int2 pos)
	{
		int lowBorder = MapOffset;
		int highBorder = MapSize + MapOffset;
		SetPositionWithinBorders(pos, lowBorder, highBorder);
	}

	/// <summary>
	/// World cell from which tutorial units fan out.
	/// </summary>
	private Int2 DEFAULT_TUTORIAL_UNITS_POSITION = new Int2(3, -40);
	/// <summary>
	/// Five offsets, one per tutorial unit index.
	/// </summary>
	private int[,] _tutorialPositionsOffsets = new int[,] { { 0, 0 }, { 1, 1 }, { 2, 2 }, { 1, -1 }, { 2, -2 } };
	/// <summary>
	/// Ship rally points lie 6 to 8 cells left of the research center rally point, cycling with
	/// period 3.
	/// </summary>
	private int _shipRallyPointXMinOffset = 6;
	private int _shipRallyPointXMaxOffset = 3;
	/// <summary>
	/// One job per factory id; each new unit routine is chained as a child so units leave one at a
	/// time.
	/// </summary>
	private Dictionary<int, Job> _addUnitsJobs = new Dictionary<int, Job>();

	/// <summary>
	/// Two inclusive rectangles of grid indices that BuildFullMap marks Closed: columns 0 to 36 by
	/// rows 7 to 20, and 38 to 63 by 8 to 20.
	/// </summary>
	private Int2 _leftTopCornerClosed1 = new Int2(0, 7);
	private Int2 _rightBottomCornerClosed1 = new Int2(36, 20);
	private Int2 _leftTopCornerClosed2 = new Int2(38, 8);
	private Int2 _rightBottomCornerClosed2 = new Int2(63, 20);
	/// <summary>
	/// World cells still free for obstacles in Builder state; BuildFullMap fills it and
	/// RebuildMapObjectAdded removes covered cells.
	/// </summary>
	protected List<Int2> _freeCellsForObstacles = new List<Int2>();

	/// <summary>
	/// Resets every grid cell to Closed inside the two rectangles and Walkable elsewhere, then
	/// re-adds every map object. In Builder it also lists free cells strictly inside the border
	/// zones: indices 24 to 61, not the buildable range used elsewhere.
	/// </summary>
	protected void BuildFullMap()
	{
		for (int i = 0; i < MapSize; i++)
		{
			for (int j = 0; j < MapSize; j++)
			{
				if (i >= _leftTopCornerClosed1.x && i <= _rightBottomCornerClosed1.x && j >= _leftTopCornerClosed1.y &&
				    j <= _rightBottomCornerClosed1.y ||
				    i >= _leftTopCornerClosed2.x && i <= _rightBottomCornerClosed2.x &&
				    j >= _leftTopCornerClosed2.y && j <= _rightBottomCornerClosed2.y)
				{
					_map[i, j] = MapObjectType.Closed;
				}
				else
				{
					_map[i, j] = MapObjectType.Walkable;
				}
				if (MonoSingleton<App>.get.AppState == AppState.Builder && i > LeftOuterBorder && i < MapSize - RightOuterBorder && j > LeftOuterBorder && j < MapSize - RightOuterBorder)
				{
					_freeCellsForObstacles.Add(new Int2(i + MapOffset, j + MapOffset));
				}
			}
		}

		foreach (MapObject mapObj in MapObjects.Values)
		{
			RebuildMapObjectAdded(mapObj);
		}
	}

	/// <summary>
	/// Cells outside the deploy range (-22 up to 21 with the defaults) are never walkable; inside
	/// it, only cells marked Walkable in _map are.
	/// </summary>
	public bool IsPositionWalkable(Int2 pos)
	{
		int x = pos.x - MapOffset;
		int y = pos.y - MapOffset;
		int lowBorder = MapOffset + LeftOuterBorder - BorderForDeploy;
		int highBorder = MapSize + MapOffset - RightOuterBorder + BorderForDeploy;
		if (pos.x >= lowBorder && pos.x < highBorder && pos.y >= lowBorder && pos.y < highBorder)
		{
			return _map[x, y] == MapObjectType.Walkable;
		}

		return false;
	}

	/// <summary>
	/// Puts an object's footprint into MapObjectsByPosition and, for blocking objects, into _map.
	/// Research factories and classes 90100 and 90200 are never placed. Outside Builder and Visit,
	/// bombs, military bases, decor, statues, obstacles, classes 50100 and 50200 and idle
	/// untriggered sentries are left out too. Cells beyond the grid go to the outside-map
	/// dictionary, whose Add throws if the cell is already there.
	/// </summary>
	public void RebuildMapObjectAdded(MapObject newMapObj)
	{
		MapObjectType objType = newMapObj.GetObjectType();
        if (objType == MapObjectType.FactoryResearch 
            || newMapObj.ClassId == 90100 
            || newMapObj.ClassId == 90200)
        {
			return;
		}

		bool isBuilderApp = MonoSingleton<App>.get.BuilderOrVisit();
		if (!isBuilderApp)
		{
			if (objType == MapObjectType.Bomb || objType == MapObjectType.MilitaryBase ||
				objType == MapObjectType.Decor || objType == MapObjectType.Statue ||
				objType == MapObjectType.Obstacle
				|| newMapObj.ClassId == 50100 || newMapObj.ClassId == 50200)
			{
				return;
			}
		}

		if (!isBuilderApp && newMapObj is SentryCannon 
			&& !((newMapObj as SentryCannon).Triggered) && newMapObj.RealStateIsNormal())
		{
			return;
		}

		int rows, cols;
		// Width 3 gives offsets -1 to 1, and width 2 gives -1 to 0, so even sizes extend one cell
		// further on the negative side.
		int wNumAdded = newMapObj.Width%2;
		int hNumAdded = newMapObj.Height%2;
		int wHalf = newMapObj.Width/2;
		int hHalf = newMapObj.Height/2;
		for (int i = -wHalf; i < wHalf + wNumAdded; i++)
		{
			for (int j = -hHalf; j < hHalf + hNumAdded; j++)
			{
				rows = newMapObj.Position.x - MapOffset + i;
				cols = newMapObj.Position.y - MapOffset + j;

				if (_freeCellsForObstacles.Count > 0)
				{
					// The free-obstacle list stores world coordinates, so the grid indices are
					// shifted back by MapOffset.
					_freeCellsForObstacles.Remove(new Int2(rows + MapOffset, cols + MapOffset));
				}

				if (rows >= 0 && rows < MapSize && cols >= 0 && cols < MapSize)
				{
					MapObjectsByPosition[rows, cols] = newMapObj;
					// The edge cells of a non-wall object larger than 1 by 1 keep their _map
					// value, so units can walk along its rim. A 3x3 object blocks only its centre
					// cell in _map, and a 2x2 object blocks none, while both still fill every cell
					// of MapObjectsByPosition.
					if (objType != MapObjectType.Wall && 
					    newMapObj.Width > 1 && newMapObj.Height > 1 && (i == -wHalf || j == -hHalf || i == wHalf + wNumAdded - 1 || j == hHalf + hNumAdded - 1))
					{
						continue;
					}
					// In Builder and Visit, walls and military bases do not block _map.
					if (!isBuilderApp ||
						(objType != MapObjectType.Wall && objType != MapObjectType.MilitaryBase))
					{
						_map[rows, cols] = objType;
					}
				}
				else
				{
					Int2 objPosition = new Int2(rows + MapOffset, cols + MapOffset);
					MapObjectsByCoordsOutsideMap.Add(objPosition, newMapObj);
				}
			}
		}
	}

	/// <summary>
	/// Clears a footprint in both grids. With destroyed false, a cell is cleared only while it
	/// still points to this object, so a neighbour that now owns it keeps it. Cleared cells become
	/// Walkable even if they were Closed. The outside-map dictionary is left as it is.
	/// </summary>
	public void RebuildMapObjectRemoved(MapObject removedObj, bool destroyed = false)
	{
		int rows, cols;
		int wNumAdded = removedObj.Width%2;
		int hNumAdded = removedObj.Height%2;
		int wHalf = removedObj.Width/2;
		int hHalf = removedObj.Height/2;
		for (int i = -wHalf; i < wHalf + wNumAdded; i++)
		{
			for (int j = -hHalf; j < hHalf + hNumAdded; j++)
			{
				rows = removedObj.Position.x - MapOffset + i;
				cols = removedObj.Position.y - MapOffset + j;
				if (rows >= 0 && rows < MapSize && cols >= 0 && cols < MapSize)
				{
					if (destroyed || MapObjectsByPosition[rows, cols] == removedObj)
					{
						_map[rows, cols] = MapObjectType.Walkable;
						MapObjectsByPosition[rows, cols] = null;
					}
				}
			}
		}
	}

	/// <summary>
	/// Detaches every path map's destroyed subscription from every object in the Any list.
	/// </summary>
	protected void UnsubscribeUnitPathsSubscribtions()
	{
		List<MapObject> mapObjects = DictionaryUtils.GetValueOrDefault(MapObjectsByType, MapObjectType.Any, null);
		if (mapObjects != null)
		{
			for (int i = 0; i < mapObjects.Count; i++)
			{
				foreach (var unitPath in UnitPath.PathMaps.Values)
				{
					unitPath.UnsubscribeToDestroyed(mapObjects[i]);
				}
			}
		}
	}

	/// <summary>
	/// Tears the view down: it stops jobs and subscriptions, freezes all units at once, resets
	/// render managers, and empties every registry and role reference. Objects are frozen and
	/// released, units and heroes cleared, pending death animations cut short and wrecks returned
	/// to the pool. The order matters, since units are frozen before their registries are cleared.
	/// </summary>
	protected void DestroyPrefabsAndObjects()
	{
		if (MonoSingleton<GameCamera>.isInstantinated)
		{
			MonoSingleton<GameCamera>.get.dragControl.OnAnyTouchCallback -= TouchHandler;
		}

		UnsubscribeUnitPathsSubscribtions();
		ObjectsPool.instance.stop_all_jobs();
		_returnedUnits.Clear();
		JobHelper.kill_job(_returningUnitsJob);
		JobHelper.kill_job(_freezeJob);
		// The freeze routine is run to completion right here by calling MoveNext until it ends,
		// with no frame yields.
		IEnumerator freezeNow = FreezeRoutine(false);
		while (freezeNow.MoveNext())
		{
		}
		SubsystemMgrBase<BoostGameObjectRenderMgr>.instance.ClearAllWithRestoreMaterial();
		if (MonoSingleton<PerformanceMonitor>.isInstantinated)
		{
			MonoSingleton<PerformanceMonitor>.get.StatusChanged -= PerformanceStatusChangedHandler;
		}
		ResetHighlightClassAndAction();
		StopWatcher();
		if (MonoSingleton<TouchControl>.isInstantinated)
		{
			MonoSingleton<TouchControl>.get.Unlock();
		}
		if (PureCamera.IsInstantiated)
		{
			PureCamera.Instance.GuiIsLock = false;
		}
		if (MonoSingleton<App>.isInstantinated)
		{
			MonoSingleton<App>.get.AllUnitsCallback -= ShowAllUnits;
			MonoSingleton<App>.get.AndroidBackButtonPressed -= AndroidBackButtonPressedHandler;
		}
		ShowAllUnits(false);
		KillAddUnitsJob();
		KillHeroAppearingJob();

		ClearDronesAndBots();

		// The grid array is replaced rather than cleared.
		MapObjectsByType.Clear();
		MapObjectsByPosition = new MapObject[MapSize, MapSize];

		_unavailableCells.Clear();
		_meshCellIndices.Clear();

		Collectors.Clear();
		Freezables.Clear();

		MapObjectsByCoordsOutsideMap.Clear();
		// Walls are unregistered from the wall renderer one by one before its full reset.
		foreach (MapObject target in Walls)
		{
			target.MoveYCompletedCallback -= UpdateWallRegistration;
			WallRenderMgr.instance.UnregisterWallSegment(target);
		}

		Walls.Clear();
		if (WallRenderMgr.Initialized)
		{
			WallRenderMgr.instance.ClearAll();
		}

		if (BackPlateRenderMgr.Initialized)
		{
			BackPlateRenderMgr.instance.ClearAll();
		}
		if (SelectRepairPlateRenderMgr.Initialized)
		{
			SelectRepairPlateRenderMgr.instance.ClearAll();
		}
		Bombs.Clear();
		Factories.Clear();
		DroneBays.Clear();
		Heroplaces.Clear();
		Statues.Clear();
		Turrets.Clear();
		DronesTargets.Clear();
		HeroTargets.Clear();
		MineralStorages.Clear();
		UraniumStorages.Clear();
		_resourceConsumingObjects.Clear();

		for (int index = 0; index < _militaryBases.Count; index++)
		{
			var militaryBuilderObject = _militaryBases[index] as MilitaryBaseBuilderMapObject;
			if(militaryBuilderObject == null)
			{
				continue;
			}
			militaryBuilderObject.Units.Clear();
		}

		_militaryBases.Clear();

		_unitsLabs.Clear();

		_commandCenter = null;

		_squad = null;

		_ourAsteroid = null;

		_techLab = null;

		_laboratory = null;

		foreach (MapObject mapObj in MapObjects.Values)
		{
			FreezeAndDestroyMapObject(mapObj);
		}

		MapObjects.Clear();

		for (int i = 0; i < Asteroids.Count; ++i)
		{
			FreezeAndDestroyMapObject(Asteroids[i]);
		}

		Asteroids.Clear();
		ClearUnits(Units);
		ClearUnits(SquadUnits);
		ClearUnits(DefendersSquadUnits);
		_destroyedDefenderHeroes.Clear();
		_destroyedAndRetreatedAttackerHeroes.Clear();
		ClearHeroes(DefenderHeroes);
		ClearHeroes(AttackerHeroes);

		// ClearDestroyingObject removes the first entry each time, so the loop ends once the list
		// is empty.
		while (_destroyingObjects.Count > 0)
		{
			MapObject mo = _destroyingObjects[0];
			ClearDestroyingObject(mo);
		}

		foreach (KeyValuePair<string, List<GameObject>> pair in _destroyedGrids)
		{
			// Splits the "ClassId.version" key back into the pool's name and version.
			string[] s = pair.Key.Split(new char[] {'.'});
			string key = s[0];
			string version = s[1];
			foreach (GameObject gObj in _destroyedGrids[pair.Key])
			{
				if (gObj != null)
				{
					ObjectsPool.instance.disable_obj(gObj, key, version, ObjectPrefabType.Destroyed, false);
				}
			}
		}
		_destroyedGrids.Clear();

		CellInfo.Clear();
	}

	/// <summary>
	/// Freezes the object if needed, stops its timer, detaches the view's handlers and releases its
	/// GameObject.
	/// </summary>
	private void FreezeAndDestroyMapObject(MapObject mapObj)
	{
		if (!(mapObj.ObjState is FreezeState))
		{
			mapObj.SetState(new FreezeState(mapObj), true);
		}
		mapObj.KillTimer();
		mapObj.Clear();
		mapObj.Destroyed -= MapObjectDestroyedHandler;
		mapObj.DestinationYChanged -= MapObjectDestinationYChangedHandler;
		mapObj.ReleaseGameObject();
	}

	/// <summary>
	/// Detaches drone wall-crossing handlers, releases every drone and bot, then empties both
	/// lists.
	/// </summary>
	public void ClearDronesAndBots()
	{
		ClearDrones(Drones);
		ClearDrones(Bots);
		Drones.Clear();
		Bots.Clear();
	}

	private void ClearDrones(List<MapObject> drones)
	{
		for (int i = 0; i < drones.Count; ++i)
		{
			MapObject drone = drones[i];
			Drone dr = drone as Drone;
			if (dr != null)
			{
				dr.LeavingCurrentPosition -= UnitWentAway;
				dr.MovingToPosition -= UnitGoingIn;
			}
			drone.Clear();
			drone.ReleaseGameObject();
		}
	}

	protected void ClearHeroes(List<MapObject> heroes)
	{
		ClearUnits(heroes);
		heroes.Clear();
	}

	/// <summary>
	/// Clears each code's units, then empties the dictionary after the iteration ends.
	/// </summary>
	private void ClearUnits(SortedDictionary<int, List<MapObject>> units)
	{
		foreach (int unit in units.Keys)
		{
			ClearUnits(units[unit]);
		}

		units.Clear();
	}

	private void ClearUnits(List<MapObject> units)
	{
		foreach (MapObject unit in units)
		{
			if (!(unit.ObjState is FreezeState))
			{
				unit.SetState(new FreezeState(unit), false);
			}
			ClearUnit(unit);
		}
	}

	/// <summary>
	/// Clears the unit, marks it destroyed, detaches every handler AddUnit attached, removes it
	/// from its builder base's unit list and its path map, and releases its GameObject. The unit
	/// must be a Unit.
	/// </summary>
	private void ClearUnit(MapObject unit)
	{
		unit.Clear();
		unit.SetDestroyed();
		unit.Destroyed -= UnitDestroyedHandler;

		Unit unt = unit as Unit;
		unt.Moved -= UnitMovedHandler;
		unt.UnitUnhide -= UnitUnhideHandler;
		unt.UnitHide -= UnitHideHandler;
		unt.Attacked -= UnitAttackedHandler;
		unt.Retreated -= UnitRetreatedHandler;
		unt.Attacked -= DefenderAttackedHandler;
		unt.LeavingCurrentPosition -= UnitWentAway;
		unt.MovingToPosition -= UnitGoingIn;
		Perk perk = unit as Perk;
		if (perk != null)
		{
			perk.PerkDeployed -= PerkDeployedHandler;
		}
		if (unt.UnitMilitaryBase != null && (unt.UnitMilitaryBase as MilitaryBaseBuilderMapObject).Units != null)
		{
			(unt.UnitMilitaryBase as MilitaryBaseBuilderMapObject).Units.Remove(unit);
		}

		UnitPath path = UnitPath.GetPathMap(unit.Code);
		if (path != null)
		{
			path.PathChanged -= (unit as Unit).PathChangedHandler;
		}
		unit.ReleaseGameObject();
	}

	protected virtual void PerkDeployedHandler(MapObject obj)
	{}

	/// <summary>
	/// Destroys and resets the active tool and logs any exception; if Destroy throws, ActiveTool
	/// stays set.
	/// </summary>
	protected void DestroyTool()
	{
		try
		{
			if (ActiveTool != null)
			{
				ActiveTool.Destroy();
				ActiveTool.ResetView();
				ActiveTool = null;
			}
		}
		catch (Exception e)
		{
			fxLog.Error(this, string.Format("Error during tool destroying. Message {0} Stack {1}", e.Message, e.StackTrace));
		}
	}

	#region CheatAllUnits
	/// <summary>
	/// A cheat view that spawns one unit of every configured code at _testPosition and shows their
	/// looping animations. Ground units whose codes follow one another step right by 2 cells, and a
	/// gap in codes starts a new row 2 cells further on. Flying units are laid out after them with
	/// 4-cell row steps. Turning it off destroys the spawned GameObjects.
	/// </summary>
	private void ShowAllUnits(bool value)
	{
		if (value)
		{
			Dictionary<string, object> units = MonoSingleton<Config>.get.Value<Dictionary<string, object>>(new string[] {"units"});
			int previousClassId = 0;
			int addedX = 0;
			int addedY = 0;
			Dictionary<int, List<MapObject>> flyingUnits = new Dictionary<int, List<MapObject>>();
			foreach (KeyValuePair<string, object> kvp in units)
			{
				int code = int.Parse(kvp.Key);
				MapObject unit = MapObject.CreateUnit(code, string.Empty);
				// Codes that fail to create, and bomb units, are skipped.
				if (unit == null || unit is BombBattleMapObject)
				{
					continue;
				}
				if (!TestUnits.ContainsKey(code))
				{
					TestUnits.Add(code, new List<MapObject>());
				}
				TestUnits[code].Add(unit);
				unit.SetState(new WaitingState(unit), false);
				if ((unit as Unit).IsFlying)
				{
					if (!flyingUnits.ContainsKey(code))
					{
						flyingUnits.Add(code, new List<MapObject>());
					}
					flyingUnits[code].Add(unit);
				}
				else
				{
					Int2 pos = new Int2(_testPosition);
					if (unit.Code - previousClassId == 1)
					{
						addedX += 2;
					}
					else if (previousClassId > 0)
					{
						addedX = 0;
						addedY += 2;
					}

					pos.x += addedX;
					pos.y += addedY;

					unit.InstantiateUnit(pos, true);
					unit.Position = pos;

					previousClassId = code;
				    TestAnimation(unit);
				}
			}
			foreach (int code in flyingUnits.Keys)
			{
				if (code - previousClassId == 1)
				{
					addedX += 2;
				}
				else if (previousClassId > 0)
				{
					addedX = 0;
					addedY += 4;
				}

				foreach (MapObject unit in flyingUnits[code])
				{
					Int2 pos = new Int2(_testPosition);
					pos.y += addedY;
					pos.x += addedX;
					unit.InstantiateUnit(pos, true);
					unit.Position = new Int2(pos);
					TestAnimation(unit);
				}
				previousClassId = code;
			}

			if (MonoSingleton<GameCamera>.isInstantinated)
			{
				MonoSingleton<GameCamera>.get.dragControl.SetDragTarget(_testPosition.ToVector3_XZ());
			}
		}
		else
		{
			foreach (int unitClass in TestUnits.Keys)
			{
				foreach (MapObject unit in TestUnits[unitClass])
				{
					if (unit.GameObject != null)
					{
						Destroy(unit.GameObject);
					}
				}
			}

			TestUnits.Clear();
		}
	}

	private void TestAnimation(MapObject unit)
	{
		//basic
		LODScript lodScript = unit.GameObject.GetComponent<LODScript>();
        // The model is switched into its test mode before the animation clip is set to loop.
        lodScript.ChangeModelForTests = true;
		if (lodScript != null && lodScript.ActiveLOD != null)
		{
			Animation animation = lodScript.ActiveLOD.GetComponent<Animation>();
			if (animation != null && animation.clip != null)
			{
				animation.clip.wrapMode = WrapMode.Loop;
				animation.Play(animation.clip.name);
			}
		}

		// upgrade
		ObjectPropertiesCommon props = unit.GameObject.GetComponent<ObjectPropertiesCommon>();
		if (props != null && props.BasicTransform != null)
		{
			Animation animation = props.BasicTransform.GetComponent<Animation>();
			if (animation != null && animation.clip != null)
			{
				animation.clip.wrapMode = WrapMode.Loop;
				animation.Play(animation.clip.name);
			}
		}
	}
	#endregion

	/// <summary>
	/// Accepts the whole grid, -43 &lt;= x &lt; 21 with the defaults.
	/// </summary>
	public virtual bool PositionIsInsideMap(Int2 position)
{
		return position.x >= MapOffset && position.x < MapSize + MapOffset
		       && position.y >= MapOffset && position.y < MapSize + MapOffset;
	}

	protected void IncrementServerTime()
	{
		if (MonoSingleton<SyncQueue>.isInstantinated)
		{
			MonoSingleton<SyncQueue>.get.IncrementServerTime();
		}
	}

	/// <summary>
	/// Runs the AI only while one is set, limited to limitTime.
	/// </summary>
	protected void AIRun(long limitTime = long.MaxValue)
	{
		if (ai == null)
		{
			return;
		}

		ai.Run(limitTime);
	}

	private long _lastTimeAnimationsChanged = 0;
	private List<int> _randomIds = new List<int>();

	/// <summary>
	/// Renders every list the view owns once per call. Outside battle, when the performance budget
	/// is below the number of map objects, only a random set of freezables animates: the set is
	/// redrawn every INTERVAL_FOR_OBJ seconds and the rest are frozen. Otherwise every freezable
	/// animates.
	/// </summary>
	protected void RenderModels(bool battle)
	{
		if (!battle && MonoSingleton<PerformanceMonitor>.get.AnimationsAllowedForCurrentPerformance < MapObjects.Count)
		{
			if (MonoSingleton<SyncQueue>.get.serverTimeSec - _lastTimeAnimationsChanged > INTERVAL_FOR_OBJ)
			{
				_randomIds.Clear();
				// As many random indices are drawn as the budget allows; duplicates mean fewer
				// objects may end up animating.
				for (int i = 0; i < MonoSingleton<PerformanceMonitor>.get.AnimationsAllowedForCurrentPerformance; i++)
				{
					_randomIds.Add(UnityEngine.Random.Range(0, Freezables.Count - 1));
				}
				
				int counter = 0;
				for (int i = 0; i < Freezables.Count; ++i)
				{
					MapObject obj = Freezables[i];
					obj.RenderModel();
					if (_randomIds.Contains(counter))
					{
						obj.Unfreeze();
					}
					else
					{
						obj.Freeze();
					}
					counter++;
				}
				_lastTimeAnimationsChanged = MonoSingleton<SyncQueue>.get.serverTimeSec;
			}
			else
			{
				// Between redraws the current frozen or animating split is only rendered.
				RenderListOfMapObjects(Freezables);
			}
		}
		else
		{
			for (int i = 0; i < Freezables.Count; ++i)
			{
				MapObject obj = Freezables[i];
				obj.RenderModel();
				obj.Unfreeze();
			}
		}
		RenderListOfMapObjects(_militaryBases);
		RenderListOfMapObjects(Walls);
		RenderListOfMapObjects(Bombs);
		RenderUnits(Units);
		RenderUnits(SquadUnits);
		RenderHeroes(DefenderHeroes);
		RenderHeroes(AttackerHeroes);
		RenderUnits(DefendersSquadUnits);
		RenderListOfMapObjects(Drones);
		RenderListOfMapObjects(Bots);
		RenderListOfMapObjects(Heroplaces);
		if (Squad != null)
		{
			Squad.RenderModel();
		}
		if (_previewObject != null)
		{
			_previewObject.RenderModel();
		}
	}

	protected void RenderListOfMapObjects(List<MapObject> list)
	{
		if (list == null)
		{
			return;
		}
		for (int i = 0; i < list.Count; ++i)
		{
			MapObject obj = list[i];
			obj.RenderModel();
		}
	}

	protected void RenderHeroes(List<MapObject> heroes)
	{
		if (heroes == null)
		{
			return;
		}
		for (int i = 0; i < heroes.Count; ++i)
		{
			var obj = heroes[i];
			obj.RenderModel();
		}
	}

    protected void RenderUnits(SortedDictionary<int, List<MapObject>> units)
	{
		if (units == null)
		{
			return;
		}

		foreach (int code in units.Keys)
		{
			if (units[code] == null)
			{
				continue;
			}
			for (int i = 0; i < units[code].Count; ++i)
			{
				var obj = units[code][i];
				obj.RenderModel();
			}
		}
	}

	/// <summary>
	/// Sends queued model requests through the processor.
	/// </summary>
	public void SendActions(bool notifyNow = true)
	{
		ClassSingleton<LibProcessor>.get.ProcessRequests(notifyNow);
	}

	/// <summary>
	/// 0 when there is no command center or it has no fly_by_percent property.
	/// </summary>
	public int GetFlyByPercent()
	{
		return CommandCenter != null
			? (int)DictionaryUtils.GetValueOrDefault(CommandCenter.Properties, "fly_by_percent", 0)
			: 0;
	}

	/// <summary>
	/// Points the camera at the first military base of class 60100, if any.
	/// </summary>
	public void MoveCameraToMilitaryBase()
	{
		for (int i = 0; i < _militaryBases.Count; i++)
		{
			var militaryBase = _militaryBases[i];
			if (militaryBase.ClassId == 60100)
			{
				MonoSingleton<TargetWatcher>.get.SetTarget(militaryBase.ObjectTransform);
				break;
			}
		}
	}

	public void MoveCameraToObj(MapObject obj)
	{
		if (obj == null || obj.ObjectTransform == null)
		{
			return;
		}
		MonoSingleton<TargetWatcher>.get.SetTarget(obj.ObjectTransform);
	}

	public void MoveCameraToBeginnersHelpObject()
	{
		if (TargetObj != null)
		{
			MonoSingleton<TargetWatcher>.get.SetTarget(TargetObj.transform);
		}
		else
		{
			ResetHighlightClassAndAction();
		}
	}

	public void StopWatcher()
	{
		if (MonoSingleton<TargetWatcher>.isInstantinated)
		{
			MonoSingleton<TargetWatcher>.get.Stop();
		}
	}

	private Job _returningUnitsJob = null;
	/// <summary>
	/// Server second at which the overlay mesh was last made visible; ShowMeshOfUnavailableCells
	/// fades it relative to this.
	/// </summary>
	private int _meshTimer = 0;
	private int _lastSetMesh = 0;
	/// <summary>
	/// The overlay stays on for _showMeshTime seconds and starts fading after _timeBeforeFading.
	/// </summary>
	private int _showMeshTime = 4; // seconds
	private int _timeBeforeFading = 2;
	private MeshRenderer _meshRenderer;
	/// <summary>
	/// Units frozen by FreezeRoutine that ReturningUnitsRoutine clears one by one with a spawn
	/// effect.
	/// </summary>
	private List<MapObject> _returnedUnits = new List<MapObject>();

	private Job _freezeJob = null;

	/// <summary>
	/// Restarts the freeze routine with frame skipping, killing a run still in progress.
	/// </summary>
	protected void FreezeAllObjects()
	{
		if (_freezeJob != null)
		{
			_freezeJob.kill();
		}
		_freezeJob = new Job(FreezeRoutine(true));
	}

	/// <summary>
	/// Takes returned units off the front of the list, plays an effect for real units, clears each
	/// one, and waits at least _period seconds of real time between units.
	/// </summary>
	private IEnumerator ReturningUnitsRoutine()
	{
		float startedAt = Time.realtimeSinceStartup;
		string deploySoundName = "units.placed";
		while (_returnedUnits.Count > 0)
		{
			MapObject unit = _returnedUnits[0];
			_returnedUnits.Remove(unit);
			if (unit.GetObjectType() == MapObjectType.Unit)
			{
				Vector3 pos = unit.GameObject != null ? unit.GameObject.transform.position : unit.Position.ToVector3_XZ();
				PlaySound2D(deploySoundName);
				ObjectsPool.instance.request_effect_instantiation("4000000", "1", pos, Quaternion.identity, (unit as Unit).UnitIndex);
			}
			ClearUnit(unit);
			while (Time.realtimeSinceStartup - startedAt < _period)
			{
				yield return null;
			}
			startedAt = Time.realtimeSinceStartup;
		}
	}

	private void FreezeDefenders()
	{
		foreach (KeyValuePair<int, List<MapObject>> unitsPair in DefendersSquadUnits)
		{
			for (int i = 0; i < unitsPair.Value.Count; ++i)
			{
				MapObject unit = unitsPair.Value[i];
				unit.SetState(new FreezeState(unit), false);
			}
		}
		foreach (MapObject hero in DefenderHeroes)
		{
			hero.SetState(new FreezeState(hero), false);
		}
	}

	/// <summary>
	/// Freezes defenders, then regular units, squad units, attacker heroes and finally every map
	/// object not already frozen. Units waiting to deploy are skipped and are not queued for
	/// return. With skipFrames it yields between stages and after every FREEZE_SKIP_FRAMES items,
	/// and starts the returning job when that feature is on.
	/// </summary>
	private IEnumerator FreezeRoutine(bool skipFrames)
	{
		if (skipFrames)
		{
			yield return null;
		}
		FreezeDefenders();
		if (skipFrames)
		{
			yield return null;
		}
		int counter = 0;
		foreach (int unitCode in Units.Keys)
		{
			for (int i = 0; i < Units[unitCode].Count; ++i)
			{
				MapObject unit = Units[unitCode][i];

				if (unit.ObjState is DeployWaitingState || unit.ObjState is WaitingState)
				{
					continue;
				}
				unit.SetState(new FreezeState(unit), false);
				_returnedUnits.Add(unit);
				counter++;
				if (skipFrames && counter % FREEZE_SKIP_FRAMES == 0)
				{
					yield return null;
				}
			}
		}
		foreach (int unitCode in SquadUnits.Keys)
		{
			for (int i = 0; i < SquadUnits[unitCode].Count; ++i)
			{
				MapObject unit = SquadUnits[unitCode][i];

				if (unit.ObjState is DeployWaitingState || unit.ObjState is WaitingState)
				{
					continue;
				}
				unit.SetState(new FreezeState(unit), false);
				_returnedUnits.Add(unit);
				counter++;
				if (skipFrames && counter % FREEZE_SKIP_FRAMES == 0)
				{
					yield return null;
				}
			}
		}
		for (int i = 0; i < AttackerHeroes.Count; ++i)
		{
			MapObject unit = AttackerHeroes[i];
			if (unit.ObjState is DeployWaitingState || unit.ObjState is WaitingState)
			{
				continue;
			}
			unit.SetState(new FreezeState(unit), false);
			_returnedUnits.Add(unit);
			counter++;
			if (skipFrames && counter % FREEZE_SKIP_FRAMES == 0)
			{
				yield return null;
			}
		}

		if (skipFrames)
		{
			if (Feature.UnitsReturnedBattle())
			{
				_returningUnitsJob = new Job(ReturningUnitsRoutine());
			}
			else
			{
				yield return null;
			}
		}

		// The counter carries on from the unit loops, so yields keep the same rhythm into the
		// object loop.
		foreach (MapObject obj in MapObjects.Values)
		{
			if (obj.ObjState is FreezeState)
			{
				continue;
			}

			counter++;
			if (counter % FREEZE_SKIP_FRAMES == 0 && skipFrames)
			{
				yield return null;
			}
			obj.SetState(new FreezeState(obj), false);
		}
	}

	/// <summary>
	/// Restarts the overlay timeline at the current server second, making the mesh visible again.
	/// </summary>
	public void ResetMeshTimer()
	{
		_meshTimer = MonoSingleton<SyncQueue>.get.serverTimeSec;
	}

	/// <summary>
	/// The first call starts the timeline; later calls restart it every _showMeshTime seconds, so
	/// the overlay stays up while this keeps being called.
	/// </summary>
	public void UpdateMeshOfUnavailableCells()
	{
		if (_lastSetMesh == 0)
		{
			_lastSetMesh = MonoSingleton<SyncQueue>.get.serverTimeSec;
			ResetMeshTimer();
		}
		else if (MonoSingleton<SyncQueue>.get.serverTimeSec - _lastSetMesh >= _showMeshTime)
		{
			ResetMeshTimer();
			_lastSetMesh = MonoSingleton<SyncQueue>.get.serverTimeSec;
		}
	}

	public void ControlMeshVisibility(bool enable, float alpha)
	{
		_meshRenderer.enabled = enable;
		_meshRenderer.material.SetFloat("_Alpha", alpha);
	}

	/// <summary>
	/// Drives the overlay's alpha from the mesh timer: during the first 2 seconds alpha rises as
	/// elapsed/2000 ms, capped at 0.5, so it reaches 0.5 after one second. From 2 to 4 seconds it
	/// falls as 0.5 - (elapsed - 2 s)/2000 ms, so it is 0.25 at 2.5 s and 0 at 3 s. After 4 seconds
	/// the renderer is off.
	/// </summary>
	protected void ShowMeshOfUnavailableCells()
	{
		if (_meshRenderer == null)
		{
			_meshRenderer = GetComponent<MeshRenderer>();
		}

		bool endTiming = MonoSingleton<SyncQueue>.get.serverTimeSec - _meshTimer > _showMeshTime;
		if (endTiming && _meshRenderer.enabled)
		{
			ControlMeshVisibility(false, 0);
		}
		else if (!endTiming && !_meshRenderer.enabled)
		{
			ControlMeshVisibility(true, 0);
		}

		if (endTiming)
		{
			return;
		}

		if (_meshRenderer.enabled && MonoSingleton<SyncQueue>.get.serverTimeSec - _meshTimer >= _timeBeforeFading)
		{
			// serverTime is in milliseconds while _meshTimer is in seconds, hence the * 1000.
			float delta = (MonoSingleton<SyncQueue>.get.serverTime - (_meshTimer + _timeBeforeFading) * 1000L) /
			              (float)((_showMeshTime - _timeBeforeFading) * 1000L);
			_meshRenderer.material.SetFloat("_Alpha", 0.5f - delta);
		}
		else if (MonoSingleton<SyncQueue>.get.serverTimeSec - _meshTimer < _timeBeforeFading)
		{
			float delta = (MonoSingleton<SyncQueue>.get.serverTime - _meshTimer * 1000L) /
			              (float)((_showMeshTime - _timeBeforeFading) * 1000L);
			_meshRenderer.material.SetFloat("_Alpha", Mathf.Clamp(0f + delta, 0f, 0.5f));
		}
	}

	/// <summary>
	/// -1 means no highlight; Highlight resets everything while it is negative.
	/// </summary>
	private int _highlightClassId = -1;

	public int HighlightClassId
	{
		get { return _highlightClassId; }
	}

	private string _highlightAction = string.Empty;

	public string HighlightAction
	{
		get { return _highlightAction; }
	}

	private Dictionary<string, object> _highlightFormsWidgets;

	public Dictionary<string, object> HighlightFormsWidgets
	{
		get { return _highlightFormsWidgets; }
	}

	private float _highlightTimer
		= 0f;

	private MapObject _targetMapObj;

	public MapObject TargetMapObj
	{
		get { return _targetMapObj; }
	}

	private GameObject _targetObj;

	public GameObject TargetObj
	{
		get { return _targetObj; }
	}

	public string HighlightMessage { get; set; }

	public string HighlightTitle { get; set; }

	private bool _formMessageForBeginnersShowed = false;
	public bool FormMessageForBeginnersShowed
	{
		get { return _formMessageForBeginnersShowed; }
		set { _formMessageForBeginnersShowed = value; }
	}

	private string _lastActionChecked = string.Empty;

	/// <summary>
	/// Starts a beginners' highlight for a class id and action, clears any previous target and
	/// restarts the HIGHLIGHT_INTERVAL timeout; players above MAX_LEVEL_BEGINNERS_HELP get a reset
	/// instead.
	/// </summary>
	public void SetHighlightClassAndAction(int highlightClass, string highlightAction)
	{
		if (MonoSingleton<UserInfo>.get.level > MAX_LEVEL_BEGINNERS_HELP)
		{
			ResetHighlightClassAndAction();
			return;
		}
		// Clearing _lastActionChecked lets SearchObjectToHighlight scan again for the new class
		// and action.
		ResetHighlightObject();
		_lastActionChecked = string.Empty;
		_highlightTimer = Time.time;
		_highlightClassId = highlightClass;
		_highlightAction = highlightAction;
	}

	public void SetHighlightFormsWidgets(Dictionary<string, object> highlightFormsWidgets)
	{
		_highlightFormsWidgets = highlightFormsWidgets;
	}

	public void ResetHighlightClassAndAction()
	{
		ResetHighlightObject();
		_lastActionChecked = string.Empty;
		_highlightClassId = -1;
		_highlightAction = string.Empty;
		_highlightTimer = 0;
		HighlightMessage = string.Empty;
		HighlightTitle = string.Empty;
		_formMessageForBeginnersShowed = false;
		ResetHighglightFormsAndWidgets();
	}

	public void ResetHighglightFormsAndWidgets()
	{
		_highlightFormsWidgets = null;
	}

	public void ResetHighlightObject()
	{
		if (MonoSingleton<TargetWatcher>.isInstantinated &&
			TargetObj != null && TargetObj.transform == MonoSingleton<TargetWatcher>.get.Target)
		{
			MonoSingleton<TargetWatcher>.get.ResetTarget();
			MonoSingleton<TargetWatcher>.get.Stop();
		}
		_targetObj = null;
		_targetMapObj = null;
	}

	public void HighlightWidget(FormCursorMarker form, PureWidget targetWidget)
	{
		if (targetWidget != null)
		{
			form.Widget.Active = true;
			form.Direct(targetWidget, CursorMarkerDirection.South);
		}
		else
		{
			form.Widget.Active = false;
		}
	}

	/// <summary>
	/// Shows or hides the pointer form. No highlight resets it. A timed-out highlight resets it and
	/// closes formToClose. A given widget is pointed at directly; otherwise the map object found by
	/// SearchObjectToHighlight is pointed at, or the form is hidden.
	/// </summary>
	public void Highlight(FormCursorMarker form, PureWidget targetWidget, PureForm formToClose = null, bool doNotSearchObj = false)
	{
		if (_highlightClassId < 0 || string.IsNullOrEmpty(_highlightAction))
		{
			form.Widget.Active = false;
			ResetHighlightClassAndAction();
		}
		else if (Time.time - _highlightTimer > HIGHLIGHT_INTERVAL)
		{
			ResetHighlightClassAndAction();
			form.Widget.Active = false;
			if (formToClose != null)
			{
				formToClose.Widget.Active = false;
			}
		}
		else if (targetWidget != null)
		{
			form.Widget.Active = true;
			form.Direct(targetWidget, CursorMarkerDirection.South);
		}
		else
		{
			if (_targetObj == null && !doNotSearchObj)
			{
				SearchObjectToHighlight();
			}
			if (_targetObj == null)
			{
				form.Widget.Active = false;
			}
			else
			{
				form.Widget.Active = true;
				form.Direct(_targetObj, CursorMarkerDirection.South);
			}
		}
	}

	public void SetHighlightObj(GameObject obj, MapObject mapObjectToHighlight)
	{
		_targetObj = obj;
		_targetMapObj = mapObjectToHighlight;
	}

	/// <summary>
	/// Looks for the object to highlight at most once per class and action pair, using a key such
	/// as "5upgrade" for class 5 with "upgrade". Among matching objects in a normal state, and
	/// upgradeable ones when the action is "upgrade", it picks the lowest level, or the highest
	/// when searchMaxLevel is set. force skips the state checks. When nothing matches, the earlier
	/// target stays.
	/// </summary>
	public void SearchObjectToHighlight(bool force = false, bool searchMaxLevel = false)
	{
		string sConcatedBaseClassId = string.Concat(_highlightClassId.ToString(), _highlightAction);
		int minLevel = int.MaxValue;
		int maxLevel = int.MinValue;
		if (_lastActionChecked != sConcatedBaseClassId)
		{
			_lastActionChecked = sConcatedBaseClassId;
			foreach (KeyValuePair<int, MapObject> mapObject in MapObjects)
			{
				if (mapObject.Value.ClassId == _highlightClassId)
				{
					if ((mapObject.Value.RealStateIsNormal() &&
						(_highlightAction != "upgrade" || Array.IndexOf(mapObject.Value.Classes, "upgradeable") != -1))
						|| force)
					{
						int mapValueLevel = (int) DictionaryUtils.GetValueOrDefault(mapObject.Value.Properties, "level", 0);
						if (searchMaxLevel)
						{
							if (mapValueLevel > maxLevel)
							{
								_targetObj = mapObject.Value.GameObject;
								_targetMapObj = mapObject.Value;
								maxLevel = mapValueLevel;
							}
						}
						else if (mapValueLevel < minLevel)
						{
							_targetObj = mapObject.Value.GameObject;
							_targetMapObj = mapObject.Value;
							minLevel = mapValueLevel;
						}
					}
				}
			}
		}
	}
	#region Walls

	/// <summary>
	/// Offsets for the four axis neighbours, used by CheckAndSetPositionAround.
	/// </summary>
	private sbyte[,] _coords = new sbyte[,] {{0, -1}, {0, 1}, {1, 0}, {-1, 0}};

	public void AdjustRowOfWalls(List<MapObject> walls)
	{
		foreach (MapObject wall in walls)
		{
			AdjustWall(wall, false);
		}
	}

	/// <summary>
	/// Refreshes the wall's models and its immediate neighbours', then its registration with the
	/// wall renderer.
	/// </summary>
	public void AdjustWall(MapObject obj, bool in_wallPrefubIsChange)
	{
		UpdateWallVisual(obj, true);
		UpdateWallRegistration(obj, in_wallPrefubIsChange);
	}

	/// <summary>
	/// Picks which wall parts to show from the four axis neighbours. Straight segments along x or
	/// along y appear when exactly the two opposite neighbours share the wall's code and the other
	/// two do not. Any other case, or a neighbour wall of another code, shows a tower with stubs
	/// toward +x and +y neighbours. With in_updateNeighbourWals, each neighbour wall is refreshed
	/// first, one level deep.
	/// </summary>
	private void UpdateWallVisual(MapObject obj, bool in_updateNeighbourWals)
	{
		if (obj == null || obj.GameObject == null)
		{
			return;
		}

		// Index 0 is +y, 1 is +x, 2 is -x and 3 is -y in grid coordinates, which the checks below
		// depend on.
		sbyte[,] coords = new sbyte[,] {{0, 1}, {1, 0}, {-1, 0}, {0, -1}};
		const int NUM_COORDS = 4;
		MapObject[] neighbour = new MapObject[NUM_COORDS];
		MapObject[] neighbourSameCode = new MapObject[NUM_COORDS];
		bool condition = true;
		int currX = obj.Position.x - MapOffset;
		int currY = obj.Position.y - MapOffset;
		for (int i = 0; i < NUM_COORDS; i++)
		{
			int newX = currX + coords[i, 0];
			int newY = currY + coords[i, 1];
			MapObject current = MapObjectsByPosition[newX, newY];
			if (current == null)
			{
				continue;
			}
			if (current.GetObjectType() != MapObjectType.Wall)
			{
				continue;
			}
			if (in_updateNeighbourWals)
			{
				UpdateWallVisual(current, false);
			}
			// Neighbours headed for a different height are ignored while both heights are
			// non-negative.
			if (current.DestinationY.y != obj.DestinationY.y &&
			    obj.DestinationY.y >= 0 && current.DestinationY.y >= 0)
			{
				continue;
			}
			// One neighbour of another code rules out the straight segments, though that neighbour
			// still counts for the stubs.
			if (obj.Code != (current).Code)
			{
				condition = false;
			}
			else
			{
				neighbourSameCode[i] = current;
			}
			neighbour[i] = current;
		}

		bool towerActive = false;
		bool wallXActive = false;
		bool wallZActive = false;
		bool longWallXActive = false;
		bool longWallZActive = false;

		// Walls of the same code at -x and +x only, for example, give a straight x segment with no
		// tower.
		if (condition)
		{
			if (neighbourSameCode[2] != null && neighbourSameCode[1] != null && 
			    neighbourSameCode[0] == null && neighbourSameCode[3] == null)
			{
				longWallXActive = true;
			}
			else if (neighbourSameCode[0] != null && neighbourSameCode[3] != null && 
			         neighbourSameCode[2] == null && neighbourSameCode[1] == null)
			{
				longWallZActive = true;
			}
		}

		if (!longWallXActive && !longWallZActive)
		{
			towerActive = true;
			if (neighbour[1] != null)
			{
				wallXActive = true;
			}
			if (neighbour[0] != null)
			{
				wallZActive = true;
			}
		}
		
		// A prefab missing any of the five parts only logs a warning and keeps its current parts.
		if (obj.WallXTransform == null || 
			obj.WallZTransform == null || 
			obj.LongWallXTransform == null || 
			obj.LongWallZTransform == null || 
			obj.TowerTransform == null)
		{
			fxLog.Warn(this, string.Format("Wall prefab has null references. Code {0}", obj.Code));
		}
		else
		{
			obj.TowerTransform.gameObject.SetActive(towerActive);
			obj.WallXTransform.gameObject.SetActive(wallXActive);
			obj.WallZTransform.gameObject.SetActive(wallZActive);
			obj.LongWallXTransform.gameObject.SetActive(longWallXActive);
			obj.LongWallZTransform.gameObject.SetActive(longWallZActive);
		}

		WallRenderMgr.instance.DoOnWallSegmentChanged(obj);
	}

	/// <summary>
	/// A wall is registered with the wall renderer only while alive, meant to rest at height 0, and
	/// with its model at y = 0; otherwise it is unregistered.
	/// </summary>
	public void UpdateWallRegistration(MapObject obj, bool in_wallPrefubIsChange)
	{
		if (obj.IsDestroyed == false && obj.DestinationY.y == 0 && obj.ObjectTransform != null &&
			obj.ObjectTransform.position.y == 0)
		{
			WallRenderMgr.instance.RegisterWallSegment(obj, in_wallPrefubIsChange);
		}
		else
		{
			WallRenderMgr.instance.UnregisterWallSegment(obj);
		}
	}

	/// <summary>
	/// Collects the unbroken run of walls through the selected wall. The scans along x fill
	/// verticalWallsRow and those along y fill horizontalWallsRow; each stops at the first non-wall
	/// cell. The longer run is returned, the x run on ties, with the selected wall last, so the
	/// first entry is its nearest neighbour in the + direction when one exists there.
	/// </summary>
	public List<MapObject> GetRowOfWalls(MapObject selectedWall)
	{
		if (selectedWall == null || selectedWall.GetObjectType() != MapObjectType.Wall)
		{
			return null;
		}

		List<MapObject> horizontalWallsRow = new List<MapObject>();
		List<MapObject> verticalWallsRow = new List<MapObject>();
		// horizontal walls
		for (int i = selectedWall.Position.x + 1; i < MapSize + MapOffset - RightOuterBorder; i++)
		{
			if (MapObjectsByPosition[i - MapOffset, selectedWall.Position.y - MapOffset] != null && 
				MapObjectsByPosition[i - MapOffset, selectedWall.Position.y - MapOffset].GetObjectType() == MapObjectType.Wall)
			{
				verticalWallsRow.Add(MapObjectsByPosition[i - MapOffset, selectedWall.Position.y - MapOffset]);
			}
			else
			{
				break;
			}
		}
		for (int i = selectedWall.Position.x - 1; i >= MapOffset + LeftOuterBorder; i--)
		{
			if (MapObjectsByPosition[i - MapOffset, selectedWall.Position.y - MapOffset] != null && 
				MapObjectsByPosition[i - MapOffset, selectedWall.Position.y - MapOffset].GetObjectType() == MapObjectType.Wall)
			{
				verticalWallsRow.Add(MapObjectsByPosition[i - MapOffset, selectedWall.Position.y - MapOffset]);
			}
			else
			{
				break;
			}
		}
		// vertical walls
		for (int i = selectedWall.Position.y + 1; i < MapSize + MapOffset - RightOuterBorder; i++)
		{
			if (MapObjectsByPosition[selectedWall.Position.x - MapOffset, i - MapOffset] != null && 
				MapObjectsByPosition[selectedWall.Position.x - MapOffset, i - MapOffset].GetObjectType() == MapObjectType.Wall)
			{
				horizontalWallsRow.Add(MapObjectsByPosition[selectedWall.Position.x - MapOffset, i - MapOffset]);
			}
			else
			{
				break;
			}
		}
		// The y scan stops at the low edge of the buildable area, like the x scan.
		for (int i = selectedWall.Position.y - 1; i >= MapOffset + LeftOuterBorder; i--)
		{
			if (MapObjectsByPosition[selectedWall.Position.x - MapOffset, i - MapOffset] != null && 
				MapObjectsByPosition[selectedWall.Position.x - MapOffset, i - MapOffset].GetObjectType() == MapObjectType.Wall)
			{
				horizontalWallsRow.Add(MapObjectsByPosition[selectedWall.Position.x - MapOffset, i - MapOffset]);
			}
			else
			{
				break;
			}
		}
		List<MapObject> row = verticalWallsRow.Count >= horizontalWallsRow.Count ? verticalWallsRow : horizontalWallsRow;
		row.Add(selectedWall);
		return row;
	}

	/// <summary>
	/// Proposes where to place the next wall. With no row it takes the cell to the right, clamped,
	/// or a free neighbour of it. With a row it extends away from the row's first wall: a selected
	/// wall at (5,5) with the first row wall at (6,5) gives (4,5).
	/// </summary>
	private Int2 SuggestNewWallPosition(Int2 pos2Int)
	{
		List<MapObject> row = GetRowOfWalls(MapObjectsByPosition[pos2Int.x - MapOffset, pos2Int.y - MapOffset]);
		if (row == null || row.Count == 1)
		{
			Int2 result = new Int2(pos2Int.x + 1, pos2Int.y, true);
			SetPositionWithinBuildableBorders(result);
			return CheckAndSetPositionAround(result);
		}
		Int2 rowPos = row[0].Position;
		Int2 buildingPos = pos2Int;
		Int2 right = null;
		if (rowPos.x > buildingPos.x)
		{
			right = new Int2(pos2Int.x - 1, pos2Int.y, true);
		}
		else if (rowPos.x < buildingPos.x)
		{
			right = new Int2(pos2Int.x + 1, pos2Int.y, true);
		}
		else if (rowPos.y > buildingPos.y)
		{
			right = new Int2(pos2Int.x, pos2Int.y - 1, true);
		}
		else if (rowPos.y < buildingPos.y)
		{
			right = new Int2(pos2Int.x, pos2Int.y + 1, true);
		}
		return right;
	}

	/// <summary>
	/// Returns the first axis neighbour inside the buildable area that is a wall of a lower "level"
	/// than the selected wall, or null; non-walls give null at once.
	/// </summary>
	internal MapObject GetWallAroundWithLowerLevel(MapObject selectedObject)
	{
		if (selectedObject.GetObjectType() != MapObjectType.Wall)
		{
			return null;
		}
		sbyte[,] coords = new sbyte[,] {{0, 1}, {1, 0}, {-1, 0}, {0, -1}};
		int selectedObjectLevel = (int) DictionaryUtils.GetValueOrDefault(selectedObject.Properties, "level", 0);
		int currX = selectedObject.Position.x - MapOffset;
		int currY = selectedObject.Position.y - MapOffset;
		for (int i = 0; i < 4; i++)
		{
			int newX = currX + coords[i, 0];
			int newY = currY + coords[i, 1];
			if (!IsInBuildableArea(newX + MapOffset, newY + MapOffset))
			{
				continue;
			}
			MapObject current = MapObjectsByPosition[newX, newY];
			if (current == null)
			{
				continue;
			}
			if (current.GetObjectType() == MapObjectType.Wall)
			{
				int currentLevel = (int)DictionaryUtils.GetValueOrDefault(current.Properties, "level", 0);
				if (currentLevel < selectedObjectLevel)
				{
					return current;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// When the cell is taken, the four neighbours are tried in _coords order, each clamped into
	/// the buildable area, and the first empty one is returned. The same Int2 is reused across
	/// tries. The original cell is returned when all are taken.
	/// </summary>
	private Int2 CheckAndSetPositionAround(Int2 newPos)
	{
		if (MapObjectsByPosition[newPos.x - MapOffset, newPos.y - MapOffset] != null)
		{
			int currX, currY;
			Int2 newPosition = new Int2(newPos);
			for (int i = 0; i < 4; i++)
			{
				currX = newPos.x + _coords[i, 0];
				currY = newPos.y + _coords[i, 1];
				newPosition.x = currX;
				newPosition.y = currY;
				SetPositionWithinBuildableBorders(newPosition);
				if (MapObjectsByPosition[newPosition.x - MapOffset, newPosition.y - MapOffset] == null)
				{
					return newPosition;
				}
			}
		}
		return newPos;
	}

	/// <summary>
	/// Continues a wall drag: a step of one cell continues in the same direction, with x winning on
	/// diagonals. Last (3,4) to current (4,5) gives dx 1, dy forced to 0, so (5,5). A first step,
	/// no movement or a jump of more than one cell falls back to SuggestNewWallPosition. The result
	/// is clamped and moved to a free neighbour if taken.
	/// </summary>
	public Int2 GetNextWallPosition(Int2 currentPosition, Int2 lastPosition)
	{
		Int2 nextPosition = null;
		int dx = 0, dy = 0;
		if (lastPosition != null)
		{
			dx = currentPosition.x - lastPosition.x;
			dy = currentPosition.y - lastPosition.y;
		}
		if (lastPosition == null ||
			currentPosition == lastPosition ||
			Mathf.Abs(dx) > 1 ||
			Mathf.Abs(dy) > 1)
		{
			nextPosition = SuggestNewWallPosition(currentPosition);
		}
		else
		{
			if (dx != 0)
			{
				dy = 0;
			}
			nextPosition = new Int2(currentPosition.x + dx, currentPosition.y + dy);
		}
		SetPositionWithinBuildableBorders(nextPosition);
		return CheckAndSetPositionAround(nextPosition);
	}

	#endregion
	/// <summary>
	/// Draws the grid in the editor: lines at indices 23 to 61 in blue, the outer rows in white.
	/// </summary>
	private void OnDrawGizmos()
	{
		Gizmos.color = new Color(1, 1, 1, 0.5f);
		for (int i = 0; i < MapSize; i++)
		{
			if (i >= LeftOuterBorder && i < MapSize - RightOuterBorder)
			{
				Gizmos.color = Color.blue;
				Gizmos.DrawLine(new Vector3(0 + MapOffset, 0, i + MapOffset), new Vector3(MapSize + MapOffset, 0, i + MapOffset));
				Gizmos.DrawLine(new Vector3(i + MapOffset, 0, 0 + MapOffset), new Vector3(i + MapOffset, 0, MapSize + MapOffset));
			}
			else
			{
				Gizmos.color = Color.white;
				Gizmos.DrawLine(new Vector3(0 + MapOffset, 0, i + MapOffset), new Vector3(MapSize + MapOffset, 0, i + MapOffset));
				Gizmos.DrawLine(new Vector3(i + MapOffset, 0, 0 + MapOffset), new Vector3(i + MapOffset, 0, MapSize + MapOffset));
			}
		}
	}
	#region bufferMesh
	/// <summary>
	/// Marks the cells busy, then re-detects border cells and rebuilds the whole border mesh.
	/// </summary>
	private void AddVerticesFromMeshForUnavailableCells(List<Int2> cells)
	{
		fxLog.Warn(this, "AddVerticesFromMeshForUnavailableCells");
		SetIsBusyForCellsInfo(cells, true);
		UpdateBorderCells();
	}

	private void RemoveVerticesFromMeshForUnavailableCells(List<Int2> cells)
	{
		SetIsBusyForCellsInfo(cells, false);
		UpdateBorderCells();
	}

	private void UpdateBorderCells()
	{
		CellInfo.DetectBorderCells();
		BuildMeshForBorderCells();
	}
	
	/// <summary>
	/// Builds the cell table from _unavailableCells, links neighbouring cells, finds borders and
	/// builds the mesh; the incremental paths reuse the table built here.
	/// </summary>
	private void BuildFullMeshForUnavailableCells()
	{
		FillCellsInfo();
		CellInfo.InitRoundCells(MapSize, MapOffset);
		CellInfo.DetectBorderCells();
		BuildMeshForBorderCells();
	}
	
	/// <summary>
	/// Numbers cells column by column: id = x * 64 + y for grid index x, y, with four vertex slots
	/// and six triangle slots each. Grid cell (1,2) gets id 66, mesh index 264 and triangle index
	/// 396.
	/// </summary>
	private void FillCellsInfo()
	{
		CellInfo.Clear();
		_meshCellIndices = new Dictionary<Int2, int>();
		CellInfo cell;
	    int meshI = 0;
	    int meshJ = 0;
	    int cellsId = 0;
		for(int x = 0; x < MapSize; x++)
		{
			for(int y = 0; y < MapSize; y++)
			{
				cell = new CellInfo(x+MapOffset, y+MapOffset, cellsId);
				CellInfo.CellsInfoDic.Add(cellsId, cell);
				CellInfo.CellsInfoDicByMeshIndexes.Add(meshI, cell);
				var currentCoords = new Int2(cell.x, cell.y);
				_meshCellIndices.Add(currentCoords, meshI);

				cell.MeshIndex = meshI;
				cell.TriangleIndex = meshJ;

				meshJ += 6;
				meshI += 4;
				if (_unavailableCells.ContainsKey(currentCoords) && _unavailableCells[currentCoords].Count > 0)
				{
					cell.IsBusy = true;
				}

				cellsId += 1;
			}
		}
	}

	/// <summary>
	/// Rebuilds the overlay mesh from scratch as one quad per border piece. Each quad uses the two
	/// triangles (0,1,2) and (1,3,2), white vertex colours and upward normals.
	/// </summary>
	private void BuildMeshForBorderCells()
	{
		Mesh mesh = GetComponent<MeshFilter>().mesh;
		if (mesh == null)
			return;
	    
		List<CellInfo> borderInfo = CellInfo.GetBorderCells();
		List<MapBorder.BorderMesh> meshesInfo = MapBorder.GetBordersMeshes(borderInfo);

		Vector3[] vertices = new Vector3[meshesInfo.Count * 4];
		int[] triangles = new int[meshesInfo.Count * 6];
		Vector2[] uvs = new Vector2[meshesInfo.Count * 4];
		Vector3[] normals = new Vector3[meshesInfo.Count * 4];
		Color32[] colors = new Color32[meshesInfo.Count * 4];
		int index = 0;
		int triIndex = 0;
		Color32 color = new Color32(255, 255, 255, 255);
		foreach (MapBorder.BorderMesh meshInfo in meshesInfo)
		{
			triangles[triIndex] = index;
			triangles[triIndex+1] = index + 1;
			triangles[triIndex+2] = index + 2;
			triangles[triIndex+3] = index + 1;
			triangles[triIndex+4] = index + 3;
			triangles[triIndex+5] = index + 2;
			triIndex += 6;

			vertices[index] = meshInfo.vertices[0];
			vertices[index+1] = meshInfo.vertices[1];
			vertices[index+2] = meshInfo.vertices[2];
			vertices[index+3] = meshInfo.vertices[3];
			colors[index] = color;
			colors[index+1] = color;
			colors[index+2] = color;
			colors[index+3] = color;

			meshInfo.MeshIndex = index;

			normals[index] = Vector3.up;
			normals[index + 1] = Vector3.up;
			normals[index + 2] = Vector3.up;
			normals[index + 3] = Vector3.up;

			SetUV(index, meshInfo, ref uvs);
			index += 4;
		}
		mesh.Clear();
		mesh.vertices = vertices;
		mesh.triangles = triangles;
		mesh.uv = uvs;
		mesh.colors32 = colors;
		mesh.normals = normals;
		mesh.Optimize();
	}

	private void SetUV(int vertFirstIndex, MapBorder.BorderMesh m, ref Vector2[] uvs)
	{
		// UVs are stretched 10 times the piece length along it, so the texture repeats along
		// horizontal pieces in u and vertical pieces in v.
		int size = m.size * 10;
		if (m.type == MapBorder.BorderType.HorizontalUp || m.type == MapBorder.BorderType.HorizontalDown)
		{
			uvs[vertFirstIndex] = new Vector2(0, 0);
			uvs[vertFirstIndex+1] = new Vector2(0, 1);
			uvs[vertFirstIndex+2] = new Vector2(size, 0);
			uvs[vertFirstIndex+3] = new Vector2(size, 1);
		}
		else
		{
			uvs[vertFirstIndex] = new Vector2(0, 0);
			uvs[vertFirstIndex+1] = new Vector2(0, size);
			uvs[vertFirstIndex+2] = new Vector2(1, 0);
			uvs[vertFirstIndex+3] = new Vector2(1, size);
		}
	}

	/// <summary>
	/// Zeroes every vertex, then sets the caller's reference to null.
	/// </summary>
	private void ClearMeshes(ref Vector3[] vertices)
	{
		if (vertices == null)
		{
			return;
		}
		
		for (var i = 0; i < vertices.Length; i++)
		{
			vertices[i] = Vector3.zero;
		}
		
		vertices = null;
	}
	
	/// <summary>
	/// Every cell must be in _meshCellIndices, which covers the whole grid, so cells from the
	/// buildable area always resolve.
	/// </summary>
	private void SetIsBusyForCellsInfo(List<Int2> cells,bool val)
	{
		CellInfo cell;
		int meshI;
		foreach (Int2 coord in cells)
		{
			meshI = _meshCellIndices[coord];
			cell = CellInfo.CellsInfoDicByMeshIndexes[meshI];
		    cell.IsBusy = val;
		}
	}
	#endregion

	#region SelectPath

	public MapObject FindSquad()
	{
		return Squad;
	}

	/// <summary>
	/// Tells the wall under a ground unit that the unit left its cell; flying units, null positions
	/// and cells outside the grid are ignored.
	/// </summary>
	protected void UnitWentAway(MapObject obj, Int2 pos)
	{
		if (pos == null)
		{
			return;
		}

		var unit = obj as Unit;
		if (unit == null || unit.IsFlying)
		{
			return;
		}

		if (!PositionIsInsideMap(pos))
		{
			return;
		}

		var wallmap = MapObjectsByPosition[pos.x - MapOffset, pos.y - MapOffset] as WallMapObject;
		if (wallmap != null)
		{
			wallmap.UnitWentAway();
		}
	}

	/// <summary>
	/// Tells the wall under a ground unit that the unit is entering its cell, with the same filters
	/// as UnitWentAway.
	/// </summary>
	protected void UnitGoingIn(MapObject obj, Int2 pos)
	{
		if (pos == null)
		{
			return;
		}

		var unit = obj as Unit;
		if (unit == null || unit.IsFlying)
		{
			return;
		}

		if (!PositionIsInsideMap(pos))
		{
			return;
		}

		var wallmap = MapObjectsByPosition[pos.x - MapOffset, pos.y - MapOffset] as WallMapObject;
		if (wallmap != null)
		{
			wallmap.ClearPathForUnit();
		}
	}
	#endregion

	/// <summary>
	/// Returns the research center with the smallest x, the first one on ties; with freeOnly,
	/// centers whose model factory_id is non-zero are skipped.
	/// </summary>
	public MapObject FindResearchCenterWithMinX(bool freeOnly)
	{
		int minX = int.MaxValue;
		MapObject result = null;
		for (int i = 0; i < ResearchCenters.Count; i++)
		{
			if (freeOnly)
			{
				if (ClassSingleton<LibModel>.get.Get("map", ResearchCenters[i].ObjectId.ToString(), "factory_id") != 0)
				{
					continue;
				}
			}
			if (ResearchCenters[i].Position.x < minX)
			{
				minX = ResearchCenters[i].Position.x;
				result = ResearchCenters[i];
			}
		}
		return result;
	}

	/// <summary>
	/// Only bases the model links to a factory are considered; the smallest x wins, the first on
	/// ties.
	/// </summary>
	public MapObject FindMilitaryBaseWithMinX()
	{
		int minX = int.MaxValue;
		MapObject result = null;
		for (int i = 0; i < _militaryBases.Count; i++)
		{
			if (ClassSingleton<LibModel>.get.Get("map", _militaryBases[i].ObjectId.ToString(), "factory_id") == 0)
			{
				continue;
			}
			if (_militaryBases[i].Position.x < minX)
			{
				minX = _militaryBases[i].Position.x;
				result = _militaryBases[i];
			}
		}
		return result;
	}

	/// <summary>
	/// Considers factories whose model lab_code is 0 and whose units lab exists and is not being
	/// built, and returns the leftmost.
	/// </summary>
	public MapObject FindFactoryWithMinXWithoutUnitsLab()
	{
		int minX = int.MaxValue;
		MapObject result = null;
		FactoryBuilderMapObject lab;
		for (int i = 0; i < Factories.Count; i++)
		{
			if (ClassSingleton<LibModel>.get.Get("map", Factories[i].ObjectId.ToString(), "lab_code") != 0)
			{
				continue;
			}
			lab = Factories[i] as FactoryBuilderMapObject;
			if (lab == null || lab.UnitsLab == null || lab.UnitsLab.ObjState is BuildingProcessState)
			{
				continue;
			}
			if (Factories[i].Position.x < minX)
			{
				minX = Factories[i].Position.x;
				result = Factories[i];
			}
		}
		return result;
	}

	/// <summary>
	/// The factory id comes from the research center's own model entry; null when no loaded factory
	/// has it.
	/// </summary>
	public MapObject FindFactoryForResearchCenterId(int researchId)
	{
		int factoryId = ClassSingleton<LibModel>.get.Get("map", researchId.ToString(), "factory_id");
		for (int i = 0; i < Factories.Count; i++)
		{
			if (Factories[i].ObjectId == factoryId)
			{
				return Factories[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Searches factories for the one whose model spaceport_id matches the given base id.
	/// </summary>
	public MapObject FindFactoryForSpaceportId(int spaceportId)
	{
		for (int i = 0; i < Factories.Count; i++)
		{
			if (ClassSingleton<LibModel>.get.Get("map", Factories[i].ObjectId.ToString(), "spaceport_id") == spaceportId)
			{
				return Factories[i];
			}
		}
		return null;
	}

	/// <summary>
	/// The base id comes from the factory's model entry; null when no loaded base has it.
	/// </summary>
	public MapObject FindMilitaryBaseForFactoryId(int factoryId)
	{
		int milBaseId = ClassSingleton<LibModel>.get.Get("map", factoryId.ToString(), "spaceport_id");
		for (int i = 0; i < _militaryBases.Count; i++)
		{
			if (_militaryBases[i].ObjectId == milBaseId)
			{
				return _militaryBases[i];
			}
		}
		return null;
	}

	public MapObject FindFactoryForUnitsLabId(int unitsLabId)
	{
		for (int i = 0; i < Factories.Count; i++)
		{
			if (ClassSingleton<LibModel>.get.Get("map", Factories[i].ObjectId.ToString(), "units_lab_id") == unitsLabId)
			{
				return Factories[i];
			}
		}
		return null;
	}

	public MapObject FindUnitsLabForFactoryId(int factoryId)
	{
		int unitsLabId = ClassSingleton<LibModel>.get.Get("map", factoryId.ToString(), "units_lab_id");
		for (int i = 0; i < _unitsLabs.Count; i++)
		{
			if (_unitsLabs[i].ObjectId == unitsLabId)
			{
				return _unitsLabs[i];
			}
		}
		return null;
	}

	public MapObject FindResearchCenterForFactoryId(int factoryId)
	{
		int labId = ClassSingleton<LibModel>.get.Get("map", factoryId.ToString(), "research_id");
		for (int i = 0; i < ResearchCenters.Count; i++)
		{
			if (ResearchCenters[i].ObjectId == labId)
			{
				return ResearchCenters[i];
			}
		}
		return null;
	}

	#region Ship
	protected Job _shipMovingJob;

	protected virtual Vector3 GetShipDestinationEulerToRotation()
	{
		return Vector3.zero;
	}

	protected virtual void SetShipInitialRotation(MapObject ship)
	{
	}

	protected virtual Vector3 GetShipStartPosition()
	{
		return Vector3.zero;
	}

	protected virtual Vector3 GetShipDestinationPosition()
	{
		return Vector3.zero;
	}

	/// <summary>
	/// Moves the ship from its start to its destination, instantiating it first if asked. With
	/// slowing, each frame covers a third of the frame time's share of the remaining distance, so
	/// it slows as it arrives. Otherwise the progress t grows by a third of the frame time each
	/// frame and the ship moves along t squared, reaching the end after about 3 seconds. The loop
	/// ends when Unity's approximate Vector3 equality matches the destination.
	/// </summary>
	protected IEnumerator ShipMovingRoutine(MapObject ship, bool instantiate, bool slowing)
	{
		if (ship == null)
		{
			yield break;
		}

		Vector3 start = GetShipStartPosition();
		if (instantiate)
		{
			// Start coordinates are converted to a grid position before instantiation.
			ship.Position = new Int2(start.x, start.z);
			ship.InstantiateMapObject(false);
		}

		if (ship.GameObject == null)
		{
			yield break;
		}

		SetShipInitialRotation(ship);
		Vector3 destination = GetShipDestinationPosition();
		Quaternion destinationRot = Quaternion.Euler(GetShipDestinationEulerToRotation());

		Quaternion startRot = ship.GameObject.transform.rotation;

		ship.GameObject.transform.position = start;

		float delta = 0;
		float doubleDelta = 0;
		while (ship.GameObject.transform.position != destination)
		{
			if (slowing)
			{
				ship.GameObject.transform.position = Vector3.Lerp(ship.GameObject.transform.position, destination,
					Time.smoothDeltaTime / 3);
				ship.GameObject.transform.rotation = Quaternion.Slerp(ship.GameObject.transform.rotation, destinationRot,
					Time.smoothDeltaTime / 3);
			}
			else
			{
				doubleDelta = delta * delta;
				ship.GameObject.transform.position = Vector3.Lerp(start, destination, doubleDelta);
				ship.GameObject.transform.rotation = Quaternion.Slerp(startRot, destinationRot, doubleDelta);
				delta += Time.smoothDeltaTime / 3;
			}
			yield return null;
		}
	}
	#endregion

	/// <summary>
	/// Which fields of an object changed in one batch. NewX and NewY hold int.MinValue when that
	/// axis did not change.
	/// </summary>
	private struct MainChangesFlags
	{
		public int NewX;
		public int NewY;
		public bool PositionChanged;
		public bool StateChanged;
		public bool AtChanged;
		public bool CodeChanged;
		public bool StoppedChanged;
	}
}
