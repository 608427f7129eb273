/*
 * MonoBehaviour test harness with an immediate-mode GUI. Once the city scene exists it draws debug
 * buttons and a grid of replay buttons read from the Tests/replays resource. Start loads the
 * replays and runs a coroutine that polls each frame for App.get.CityMapView, then subscribes to
 * battle creation and sets _cityLoaded. A replay click calls BattleReplayStart, which re-reads the
 * resource and may swap in deployments from CreateDeploys before handing the replay to
 * App.get.SimulateBattle. Battle events then apply the chosen speed. On battle end StartNextBattle
 * tears the view down, requests the world again and re-enables the grid.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Pathfinding.Serialization.JsonFx;


public class FakeSceneReplayStarter : MonoBehaviour
{
	/// <summary>
	/// Serves both as GUI spacing in pixels and, in CreateDeploys, as the level from which class
	/// names get a leading zero.
	/// </summary>
	private const int Padding = 10;
	BattleMapView _battleMapView;
	
	int _battleIndex = 0; // Battle index in replays array to start
	ReplaysData _replays;
	
	bool _cityLoaded = false;    // Indicates that city scene was loaded, required for fake code
	
	int _battleSpeed = 1;        // Speed to set for battle (default speed)
	
	bool m_singleAttack = false;
	
	const int _width = 80;
	const int _height = 30;
	const int _top = 60;
	const int _left = 160;
	
	/// <summary>
	/// 360000 ms is six minutes; it is written into each replay before start.
	/// </summary>
	int _replayLength = 360000; // in millisec
	
	/// <summary>
	/// Tracks the Stop Server Time toggle, so returning home can resume a replay that is still
	/// paused.
	/// </summary>
	bool _serverTimeStoped = false;
	/// <summary>
	/// Remembers the last non-zero speed so Pause can restore it.
	/// </summary>
	int _speedBeforeZero = 0;
	
	/// <summary>
	/// Solid-colour button backgrounds, built on first use by GetVoidGreenTexture and then reused.
	/// </summary>
	Texture2D m_greenVoidTexture = null;
	Texture2D m_redVoidTexture = null;
	
	bool m_showFakeAttack = true;
	
	void Start()
	{
		StartCoroutine(WaitForCitySceneLoaded());
		
		var asset = Resources.Load("Tests/replays") as TextAsset;
		_replays = JsonReader.Deserialize<ReplaysData>(asset.text);
	}

	/// <summary>
	/// Polls once per frame. Returning home passes subscribe=false so OnBattleInstantiated is not
	/// added a second time.
	/// </summary>
	IEnumerator WaitForCitySceneLoaded(bool subscribe = true)
	{
		while (true)
		{
			yield return null;
	
			// Check if loaded 
			if (App.get.CityMapView != null)
			{
				if (subscribe)
				{
					App.get.OnBattleInstantiated += OnBattleInstantiated;
				}
				_cityLoaded = true;
				yield break;
			}
		}
	}
	
	void BattleReplayStart()
	{
		if (_replays == null)
		{
			return;
		}
		
		// An index past the end returns silently without starting anything.
		if (_battleIndex > _replays.Replays.Length-1)
		{
			return;
		}
		
		// Static test flags are set before the battle starts; nothing here sets them back.
		SyncQueue.DontUpdateServerTimeTESTONLY = true;
		StatUtils.DisableStats = true;
		
		// Deserializes again instead of using _replays, so the edits below leave the cached copy
		// untouched and each run starts from the file contents.
		var replay = JsonReader.Deserialize<ReplaysData>((Resources.Load("Tests/replays") as TextAsset).text).Replays[_battleIndex];
		
		replay.system.replay_length = _replayLength;
		replay.system.session_id = "new_session"; // it was unique getted from server
		
		//setup battle _Parameters
		if (m_singleAttack)
		{	
			//x,y deploy positions depends on height of arena (odd numbers)
			//left - bottom corner
			//up - left corner
			//right - upper corner
			//bottom - right corner
			replay.deployed_units = CreateDeploys(50*1000,
				new DeployUnitsParametersTesting("10", 1, 1, 500, 20000, 40));
		}
		
		// With m_singleAttack set, the deployments were replaced by a generated ring. It uses
		// class prefix "10" at level 1 only, with 500 between units, 20000 between levels, a step
		// of 40 cells and 50000 between classes.
		App.get.SimulateBattle(replay);
	}
	
	// Example of handling events
	void OnBattleInstantiated(BattleMapView battle)
	{
		// Unhooks the previous view first, so an old battle's events stop arriving and handlers
		// are not doubled.
		if (_battleMapView != null)
		{
			_battleMapView.ViewInitialized -= BattleViewInitialized;
			_battleMapView.BattleEnd -= BattleEnded;
		}
		_battleMapView = battle;
		_battleMapView.ViewInitialized += BattleViewInitialized;
		_battleMapView.BattleEnd += BattleEnded;

		FormPlayingReplay form = GUIBehaviour.get.FindForm<FormPlayingReplay>();
		if (form != null)
		{
			// Removing before adding keeps exactly one subscription when several battles reuse the
			// form.
			form.ReturnHomeButton.Clicked -= ReturnHomeButtonClicked;
			form.ReturnHomeButton.Clicked += ReturnHomeButtonClicked;
		}
	}

	void ReturnHomeButtonClicked(object obj)
	{
		if (_serverTimeStoped)
		{
			_battleMapView.ResumeReplayTESTONLY();
		}

		// Waits for the city again without adding another OnBattleInstantiated subscription.
		StartCoroutine(WaitForCitySceneLoaded(false));
	}

	void BattleViewInitialized()
	{
		App.get.Speed = _battleSpeed;
	}
	
	void BattleEnded()
	{
		new Job(StartNextBattle(), true);	
	}
	
	IEnumerator StartNextBattle()
	{
		yield return null; // some other will go and show battle results
		
		// Handlers are removed before the view is destroyed and the reference is cleared.
		_battleMapView.ViewInitialized -= BattleViewInitialized;
		_battleMapView.BattleEnd -= BattleEnded;
		
		App.get.SetBlurScreen(GlobalConstants.LoadingTextStrings.Loading);;
		Destroy(_battleMapView);
		_battleMapView = null;
		
		yield return null;
		
		App.get.SendNeedWorldRequest(false, false);
		
		// Set right after the world request, without waiting for the city, so the replay grid
		// returns on the next GUI pass.
		_cityLoaded = true;
	}
	
	/// <summary>
	/// Builds a deployment schedule keyed by unit class name. For each parameter set and each
	/// level, it walks the four sides of a square ring and adds one DeployAction every
	/// DeployXYInterval cells, skipping cells already used at that level. The "at" time grows by
	/// DeployInterval per unit, by the level gap between levels and by
	/// IntervalBetweenDifferentClassesUnitsDeploy between parameter sets. DeployXYInterval must be
	/// positive for the side loops to advance.
	/// </summary>
	public Dictionary<string, SyncData.DeployAction[]> CreateDeploys(int IntervalBetweenDifferentClassesUnitsDeploy, params DeployUnitsParametersTesting[] parameters)
	{
		Dictionary<string, SyncData.DeployAction[]> result = new Dictionary<string, SyncData.DeployAction[]>();
		
		List<SyncData.DeployAction> deploys = new List<SyncData.DeployAction>();
		string unitClass;
		int enemyX, enemyX2;
		int enemyY, enemyY2;
		
		SyncData.DeployAction deploy;
		int deployTime = 0;
		
		// Half-width of the ring. An offset of 43 gives (43 - 3) / 2 = 20, so the bounds are -20
		// and 20. Integer division truncates, and both axes share these bounds.
		enemyX = -(Mathf.Abs(MapView.MapOffset) - 3) / 2;
		enemyX2 = -enemyX;
		
		enemyY = -(Mathf.Abs(MapView.MapOffset) - 3) / 2;
		enemyY2 = -enemyY;
		
		int intervalBetweenDifferentLevelsUnitsDeploy = 0;
		
		List<Int2> deployedPositions = new List<Int2>();
		
		for (int i=0; i<parameters.Length; i++)	
		{
			var curParameters = parameters[i];
			
			for (int k = curParameters.MinUnitLevel; k <= curParameters.MaxUnitLevel ; k ++)
			{
				// Name is prefix plus level, padded to two digits only when MaxUnitLevel >= 10.
				// Prefix "10" with levels 1..12 gives "1001".."1012"; with max 9, level 5 gives
				// "105".
				unitClass = curParameters.UnitClassNamePref + (curParameters.MaxUnitLevel >= Padding && k < Padding ? ("0" + k.ToString()) : k.ToString());
				deploys.Clear();
				// Cleared per level, so duplicate skipping applies only within one level's ring.
				deployedPositions.Clear();
				
				
				// Side 1 fixes x at enemyY2 and steps y up. Side 2 fixes y at enemyX2 and steps x
				// down. Side 3 fixes x at enemyX and steps y down. Side 4 fixes y at enemyX and
				// steps x up. With bounds ±20 and step 40, only (20,-20), (20,20), (-20,20) and
				// (-20,-20) are placed, at times 0, 500, 1000 and 1500. Repeated corners are
				// skipped without adding time.
				for (int j=1; j<=4; j++)
				{
					switch (j)
					{
					case 1: // left - bottom corner
						for (int x=enemyY; x <= enemyY2; x+=curParameters.DeployXYInterval)
						{
							Int2 deployPos = new Int2(enemyY2, x);
							if (deployedPositions.Contains(deployPos))
								continue;
							
							deploy = new SyncData.DeployAction();
							deploy.Add("at", deployTime);
							deploy.Add("x", enemyY2);
							deploy.Add("y", x);
							deploys.Add(deploy);
							deployedPositions.Add(deployPos);
							deployTime += curParameters.DeployInterval;
						}
						break;
					case 2: //top - left corner
						for (int x=enemyX2; x >= enemyX; x-=curParameters.DeployXYInterval)
						{
							Int2 deployPos = new Int2(x, enemyX2);
							if (deployedPositions.Contains(deployPos))
								continue;
							
							deploy = new SyncData.DeployAction();
							deploy.Add("at", deployTime);
							deploy.Add("x", x);
							deploy.Add("y", enemyX2);
							deploys.Add(deploy);
							deployedPositions.Add(deployPos);
							deployTime += curParameters.DeployInterval;
						}
						break;
					case 3: // right - upper corner
						for (int y = enemyY2; y >= enemyY; y-=curParameters.DeployXYInterval)
						{
							Int2 deployPos = new Int2(enemyX, y);
							if (deployedPositions.Contains(deployPos))
								continue;
							
							deploy = new SyncData.DeployAction();
							deploy.Add("at", deployTime);
							deploy.Add("x", enemyX);
							deploy.Add("y", y);
							deploys.Add(deploy);
							deployedPositions.Add(deployPos);
							deployTime += curParameters.DeployInterval;
						}
						break;
					case 4: //bottom - right corner
						for (int x=enemyX; x <= enemyX2; x+=curParameters.DeployXYInterval)
						{
							Int2 deployPos = new Int2(x, enemyX);
							if (deployedPositions.Contains(deployPos))
								continue;
							
							deploy = new SyncData.DeployAction();
							deploy.Add("at", deployTime);
							deploy.Add("x", x);
							deploy.Add("y", enemyX);
							deploys.Add(deploy);
							deployedPositions.Add(deployPos);
							deployTime += curParameters.DeployInterval;
						}
						break;
					default:
						break;
					}	
				}
				
				// A class name seen again, such as from two sets with the same prefix and levels,
				// has its new actions appended rather than replacing the old ones.
				if (result.ContainsKey(unitClass))
				{
					List<SyncData.DeployAction> curDeploys = new List<SyncData.DeployAction>();
					curDeploys.AddRange(result[unitClass]);
					curDeploys.AddRange(deploys);
					result[unitClass] = curDeploys.ToArray();
				}
				else
					result.Add(unitClass, deploys.ToArray());
				
				// After four units at interval 500, deployTime is 2000. Taking one interval back
				// gives 1500, the last unit's time, and adding 20000 gives 21500 for the next
				// level.
				deployTime -= curParameters.DeployInterval;//remove last interval after last deploy
				deployTime += curParameters.IntervalBetweenDifferentLevelsUnitsDeploy;
				intervalBetweenDifferentLevelsUnitsDeploy = curParameters.IntervalBetweenDifferentLevelsUnitsDeploy;
			}
			
			// At a class boundary the trailing level gap is taken back and the class gap applied,
			// so 21500 - 20000 + 50000 = 51500.
			deployTime -= intervalBetweenDifferentLevelsUnitsDeploy;
			deployTime += IntervalBetweenDifferentClassesUnitsDeploy;
		}
		
		return result;
	}
	
	/// <summary>
	/// One texture per colour is built on first request and cached; later calls get the cached
	/// texture whatever size they pass.
	/// </summary>
	Texture2D GetVoidGreenTexture(int in_Wsize,int in_Hsize,bool in_isGreen)
	{
		if (in_isGreen && m_greenVoidTexture == null || !in_isGreen && m_redVoidTexture == null)
		{
			Color[] pixels = new Color[in_Wsize * in_Hsize];
			Color cl = in_isGreen ? Color.green : Color.red;
			for(int i=0;i<pixels.Length;i++)
				pixels[i] = cl;
			
			Texture2D tex = new Texture2D(in_Wsize,in_Hsize);
			tex.SetPixels(pixels);
			tex.Apply();
			
			if (in_isGreen)
				m_greenVoidTexture = tex;
			else
				m_redVoidTexture = tex;
		}
		
		return in_isGreen ? m_greenVoidTexture : m_redVoidTexture;
	}
	
	void OnGUI()
	{
		if (_cityLoaded || App.get.AppState == AppState.Replay)
		{
			var self_rect = new Rect(0, 0, 120, 50);
			GUIStyle bStyle = GUI.skin.label;
			bStyle.alignment = TextAnchor.MiddleCenter;
			bStyle.normal.textColor = Color.black;

			// The button shows green while preview is off and red while it is on.
			if (GUI.Button(self_rect,GetVoidGreenTexture((int)self_rect.width,(int)self_rect.height,!ObjectsPool.instance.ReplacePrefabsFromPreviewFolder)))
			{
				if (_cityLoaded)
				{
					// Only acts once the city is loaded. It flips preview, restarts the app with a
					// pool reset, and in battle re-receives the last response.
					ObjectsPool.instance.ReplacePrefabsFromPreviewFolder = !ObjectsPool.instance.ReplacePrefabsFromPreviewFolder;
					App.ResetObjectsPool = true;
					App.get.RestartApp();

					if (App.get.AppState == AppState.Battle)
					{
						App.get.ReReceiveLastResponse(false, true);
					}
				}
			}
			GUI.Label(self_rect, ObjectsPool.instance.ReplacePrefabsFromPreviewFolder ? "Preview On" : "Preview Off",bStyle);
			
			self_rect.x += self_rect.width;
			// Green means mass battle, that is m_singleAttack false, matching the reversed label
			// below.
			if (GUI.Button(self_rect,GetVoidGreenTexture((int)self_rect.width,(int)self_rect.height,!m_singleAttack)))
			{
				if (_cityLoaded)
				{
					m_singleAttack = !m_singleAttack;
				}
			}
			GUI.Label(self_rect, m_singleAttack ? "Mass Battle Off" : "Mass Battle On",bStyle);
			self_rect.x += self_rect.width;
			if (GUI.Button(self_rect,GetVoidGreenTexture((int)self_rect.width,(int)self_rect.height,m_showFakeAttack)))
			{
				if (_cityLoaded)
				{
					m_showFakeAttack = !m_showFakeAttack;
				}
			}
			GUI.Label(self_rect, m_showFakeAttack ? "Hide Replays" : "Show Replays",bStyle);
			
			// The bottom row is anchored 10 px above the bottom edge, and each button sits left of
			// a point 130 px from the right edge.
			int offsetY = Screen.height - _height - Padding, offsetX = Screen.width - 130;
			
			//stop server time for testing
			if (GUI.Button(new Rect(offsetX - 5 * _width - 50, offsetY, _width * 2, _height), "Stop Server Time") && _battleMapView != null)
			{
				// The click counts only while a battle view exists; it alternates between pausing
				// and resuming the replay.
				if (!_serverTimeStoped)
					_battleMapView.PauseReplayTESTONLY();
				else
					_battleMapView.ResumeReplayTESTONLY();
				_serverTimeStoped = !_serverTimeStoped;
			}
			
			//look at camera
			if (GUI.Button(new Rect(offsetX - 7.3f * _width - 73, offsetY, _width, _height), "Look camera"))
			{
				if (GameCamera.isInstantinated)
				{
					// Looks up the object by exact name and does nothing if it is absent.
					var frigate1Class10Unit = GameObject.Find("6001.1(Clone)");
					if (frigate1Class10Unit != null)
					{
						GameCamera.get.lookCamera.Enable(frigate1Class10Unit);
					}
				}
			}
			
			// Pause
			if (GUI.Button(new Rect(offsetX - 6.2f * _width - 62, offsetY, _width, _height), "Pause"))
			{
				// The first press stores the current speed and sets it to 0, and the next press
				// restores it. If the speed is already 0 on the first press, _speedBeforeZero is
				// still 0, so it stays 0.
				if (App.get.Speed > 0)
				{
					_speedBeforeZero = App.get.Speed; // store one
				}
				
				App.get.Speed = App.get.Speed > 0 ? 0 : _speedBeforeZero;
			}
			
			//LOD SECTION/////////////////////////////////
			// Lod 0
			if (GUI.Button(new Rect(offsetX - 3 * _width - 30, offsetY, _width, _height), "Lod0"))
			{
				// ChangeStatusInUpdateStatus is cleared before forcing the status; the Lod1 and
				// Lod2 buttons do the same.
				PerformanceMonitor.get.ChangeStatusInUpdateStatus = false;
				PerformanceMonitor.get.CurrentStatus = (int)PerformanceInfo.Status.Normal;
			}
			
			// Lod 1
			if (GUI.Button(new Rect(offsetX - 2 * _width - 20, offsetY, _width, _height), "Lod1"))
			{
				PerformanceMonitor.get.ChangeStatusInUpdateStatus = false;
				PerformanceMonitor.get.CurrentStatus = (int)PerformanceInfo.Status.MediumLOD;
			}
			
			// Lod 2
			if (GUI.Button(new Rect(offsetX - _width - Padding, offsetY, _width, _height), "Lod2"))
			{
				PerformanceMonitor.get.ChangeStatusInUpdateStatus = false;
				PerformanceMonitor.get.CurrentStatus = (int)PerformanceInfo.Status.LowLOD;
			}
		}

		// The replay grid shows only in the city, outside replays, when replays exist and display
		// is on.
		if (!_cityLoaded) return;
		if (App.get.AppState == AppState.Replay) return;
		if (_replays == null || _replays.Replays.Length == 0) return;
		if (!m_showFakeAttack) return;
		
		int x = 0, y = 0;
		for (int k=0; k<_replays.Replays.Length; k++)
		{
			// Four buttons per row. For k=5, x=1 and y=1 give left 160+10+80 = 250 and top
			// 60+60+10 = 130.
			if(x == 4)
			{
				y ++;
				x = 0;
			}
			
			string text = _replays.Replays[k].system.name;
			if (string.IsNullOrEmpty(text))
				text = (k+1).ToString();
			if (GUI.Button(new Rect(_left + Padding * x + _width * x, _top + _height * (y +1) + Padding * y, _width, _height), text))
			{
				_battleIndex = k;
				BattleReplayStart();
				// Cleared after starting, so the grid hides until StartNextBattle sets it again.
				_cityLoaded = false;
			}
			x++;
		}
	}
	
	// data storage
	class ReplaysData
	{
		/// <summary>
		/// Root of the JSON in Tests/replays.
		/// </summary>
		public SyncData[] Replays;
	}
	
}
/// <summary>
/// Settings consumed by CreateDeploys; the five-argument constructor fixes MinUnitLevel at 1.
/// </summary>
public class DeployUnitsParametersTesting
{
	public string UnitClassNamePref = string.Empty;
	public int DeployInterval;
	public int IntervalBetweenDifferentLevelsUnitsDeploy;
	public int MinUnitLevel;
	public int MaxUnitLevel;
	public int DeployXYInterval;//interval for deploy update on x or y position
	
	public DeployUnitsParametersTesting(string UnitClassNamePref, int MaxUnitLevel,  int DeployInterval, int IntervalBetweenDifferentLevelsUnitsDeploy, int DeployXYInterval)
	{
		this.UnitClassNamePref = UnitClassNamePref;
		this.MinUnitLevel = 1;
		this.MaxUnitLevel = MaxUnitLevel;
		this.DeployInterval = DeployInterval;
		this.IntervalBetweenDifferentLevelsUnitsDeploy = IntervalBetweenDifferentLevelsUnitsDeploy;
		this.DeployXYInterval = DeployXYInterval;
	}
	
	public DeployUnitsParametersTesting(string UnitClassNamePref, int MinUnitLevel, int MaxUnitLevel, int DeployInterval, int IntervalBetweenDifferentLevelsUnitsDeploy, int DeployXYInterval)
	{
		this.UnitClassNamePref = UnitClassNamePref;
		this.MinUnitLevel = MinUnitLevel;
		this.MaxUnitLevel = MaxUnitLevel;
		this.DeployInterval = DeployInterval;
		this.IntervalBetweenDifferentLevelsUnitsDeploy = IntervalBetweenDifferentLevelsUnitsDeploy;
		this.DeployXYInterval = DeployXYInterval;
	}
}
