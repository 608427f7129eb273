/*
 * Base model for every object on the map, covering buildings, walls, obstacles, decorations and
 * units. It holds the object's config in Properties and caches values read from it. It owns the
 * pooled Unity GameObject and all visual helpers hung on it: LOD parts, animations, bubbles,
 * effects and the construction buildsite. It runs the per-object state machine. The static
 * CreateBuilding and CreateUnit pick a subclass by config class name, then fill Properties,
 * ObjectId, Code, At and Position in that order. InstantiateMapObject then takes a prefab from
 * ObjectsPool, and the GameObject setter resets every cached component lookup and re-subscribes
 * touch and LOD events. Each frame, Update advances the current state and RenderModel moves the
 * model and keeps its animation running. Anything requested from the pool is returned under the
 * same key, mostly through Clear and ReturnAllBubbles.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PureGUI;

/// <summary>
/// A plain C# object rather than a component. Everything on the Unity side is reached through the
/// GameObject property and the pooled instances it requests. Cached getters such as ClassId, Width
/// and Height read Properties once, so Properties must be assigned before they are first read.
/// </summary>
public class MapObject
{
	/// <summary>
	/// Snap tolerance used by both MoveY and MoveXZ. Once the model is closer than this on the
	/// moved axes, it is placed exactly on the target and lerping stops.
	/// </summary>
	private const float HEIGHT_EPSILON = 0.0001f;
	/// <summary>
	/// Seconds the target marker stays up after the most recent UpdateTargetBubble call. Each call
	/// resets the timer, so an object attacked every second keeps its marker continuously.
	/// </summary>
	protected const float TARGET_BUBBLE_TIME = 3.0f;
	/// <summary>
	/// GetBSLocalScale divides Width by this. Width 3 gives scale 1. Width 4 gives about 1.333,
	/// which is above the 1.25 threshold ShowDustEffect uses for the big dust effect.
	/// </summary>
	private const float DEFAULT_BS_SCALE_FACTOR = 3.0f;
	/// <summary>
	/// CollectChecked reports "already checked" except when RefreshCollectCounter is a multiple of
	/// this value, which forces a real check on every sixth count.
	/// </summary>
	private const int COLLECTCHECK_INTERVAL = 6;
	/// <summary>
	/// World-space Y at which GetUpgradeBubblePosition places the upgrade arrow, whatever the
	/// footprint.
	/// </summary>
	protected const float UPGRADE_BUBBLE_HEIGHT = 0.75f;
	/// <summary>
	/// Offset added to ObjectId by GetAISortId. ObjectId 5 sorts as 1005.
	/// </summary>
	private const int BUILDINGS_ID_ADD = 1000;

	/// <summary>
	/// Target height used by LiftUpHigh. Setting Deleted to true sends the model up to this Y.
	/// </summary>
	private const float BIG_HEIGHT = 100.0f;

    /// <summary>
    /// Static, so it is shared by every instance. InstantiateMapObject applies the config scale
    /// only while this is true.
    /// </summary>
    public static bool EnableScaling = false;
	/// <summary>
	/// Raised from OnTouched, which the collider script on the current GameObject calls.
	/// SubscribeToTouchEvent and UnsubscribeToTouchEvent move that link whenever the GameObject
	/// changes.
	/// </summary>
	public CallbackMapObject ObjTouched;

    public delegate void MapObjectDelegate(MapObject mapObject);

	/// <summary>
	/// Defaults to true. When false, UpdateNameLevelBubble returns the name and level bubble to the
	/// pool even while the object is selected.
	/// </summary>
	private bool _showBubbleSelected = true;

	/// <summary>
	/// Config dictionary for this item or unit. The factories replace it wholesale. Cached getters
	/// copy values out of it on first read, so editing it later does not reach ClassId, Width,
	/// Height, IsFlying or DroneBayBuffRange.
	/// </summary>
	public Dictionary<string, object> Properties = new Dictionary<string, object>();
	public Callback GOChanged;
	public bool IgnoreAIInStateMachine = false;

	/// <summary>
	/// The factories point its Obj back at the new instance right after creation.
	/// </summary>
	public ObjectActionTimePair ObjTimePair;
	public bool ActionPlanned = false;
	
	/// <summary>
	/// -1 means "not read yet". The ClassId getter treats any value of 0 or more as cached,
	/// including the 0 it stores when the key is missing.
	/// </summary>
	private int _classId = -1;
	/// <summary>
	/// int.MinValue is the "not read yet" sentinel. The HP getter reloads the buffed Hitpoints
	/// while the field holds it, and ResetHitpoints and ResetCachedProperties put it back.
	/// </summary>
	private int _hp = int.MinValue;
    /// <summary>
    /// Pool key of the prefab currently in GameObject. The instantiate methods compare it with
    /// FindPrefabCode, and ReleaseGameObject returns the object under it.
    /// </summary>
    private string _instanceCode = string.Empty;

	// state for AI
	protected GameObjectState _objState = null;

	// state for visual only
	public Callback StateChanged;
	public Callback AtChanged;
	/// <summary>
	/// Server time in seconds at which the current timed process ends. GetDueTime and
	/// FillTimeLeftAndPercent subtract serverTimeSec from it.
	/// </summary>
	private int _at = 0;
	/// <summary>
	/// Name of the clip last picked by PlayAnimationForCurrentState. SynchronizeAnimation uses it
	/// to resume the same clip at the same point after a model or LOD swap.
	/// </summary>
	public string AnimationName = string.Empty;
	
	/// <summary>
	/// Grid cell of the object's centre. The Position setter copies the old value into
	/// _previousPosition before overwriting it.
	/// </summary>
	protected Int2 _position = null;
	protected Int2 _previousPosition = null;
	private bool _deleted = false;
	
	private GameObject _nameLevelBubble = null;

	private bool _selected = false;
	
	/// <summary>
	/// IsFlying reads the config flag once and keeps it until the object is discarded.
	/// ResetCachedProperties does not clear these two fields.
	/// </summary>
	private bool _isFlying = false;
	private bool _isFlyingInited = false;
	
	/// <summary>
	/// -1 means not read. Width and Height cache any value above 0, and the config default is 1.
	/// </summary>
	private int _width = -1;
	
	private int _height = -1;
	
	/// <summary>
	/// Only values above 0 count as cached. ResetCachedProperties stores 0, which makes Scale parse
	/// the config again.
	/// </summary>
	private float _scale = -1f;

	/// <summary>
	/// Targets that MoveXZ and MoveY lerp toward. Only x and z of _destinationXZ are used, and only
	/// y of _destinationY.
	/// </summary>
	private Vector3 _destinationXZ = Vector3.zero;	
	private Vector3 _destinationY = Vector3.zero;

	public CallbackMapObjectLong Destroyed;

	/// <summary>
	/// Reused by MoveModel each frame. Nothing writes _yVector.x or _yVector.z, so the model's
	/// local offset always comes out as (0, y, 0).
	/// </summary>
	protected Vector3 _xzVector = Vector3.zero;
	protected Vector3 _yVector = Vector3.zero;

	public CallbackObjectIntLong Attacked;

	/// <summary>
	/// _damageEffectInit stops ApplyDamageEffects from asking the pool again after its first try.
	/// _damageEffectExist records whether that try produced a prefab with real damage effects.
	/// </summary>
	private bool _damageEffectInit = false;
	private bool _damageEffectExist = false;
	private GameObject _damageEffect = null;
	private DamageProperties _dmgProp = null;
	
	/// <summary>
	/// Records whether the destroy effect was found under Code or had to fall back to ClassId.
	/// ClearDestroy must return it to the pool under the same key.
	/// </summary>
	protected bool m_destroyEffectIsByCode = false;
	protected GameObject _destroyEffect = null;
	protected GameObject _selfDestroyEffect = null;
	/// <summary>
	/// Pool key of the collect bubble currently shown. It is needed to return that bubble, because
	/// the key depends on resource type and on whether collection is blocked.
	/// </summary>
	string _prefabCode = string.Empty;

	private GameObject _backlayer = null;

	public EffectsControllerBase EffectsController;

	/// <summary>
	/// The NextAction for which animation speed was last set up. PlayAnimationForCurrentState skips
	/// the setup while NextAction is unchanged, unless that action asks for CheckAnimations.
	/// </summary>
	private AIAction _animationAction = null;
	/// <summary>
	/// Cached Animation of the death or self-destroy effect, read by
	/// CheckDeadAndSelfDestroyStatesAnimation.
	/// </summary>
	private Animation _destroyAnimationItem = null;

	/// <summary>
	/// Set by the DestinationXZ setter. While true, MoveXZ moves the repair-circle wave centre
	/// along with the model.
	/// </summary>
	private bool m_needUpdateRepairCircleEffectOnMove = false;

    /// <summary>
    /// Pool key of the floating "resources collected" counter bubble shown by
    /// BubbleCountDisappearRoutine.
    /// </summary>
    public string ResourceBubbleCode = "800005";
	/// <summary>
	/// Text for the counter bubble. When empty, BubbleCountDisappearRoutine shows no counter and
	/// only clears any old one.
	/// </summary>
	public string ResourceCollected = string.Empty;
	/// <summary>
	/// Running total of resources taken from this object during the one-second window of
	/// ResLostCountRoutine. Its Type is whichever resource arrived last.
	/// </summary>
	public CostValueType ResourceLost = new CostValueType(0, ResourceType.none);
    /// <summary>
    /// Per-resource totals used to build two-line text for command-centre objects. Slot 0 holds
    /// minerals and slot 1 holds uranium.
    /// </summary>
    CostValueType[] ResLostForCC = new CostValueType[] { new CostValueType(0, ResourceType.none), new CostValueType(0, ResourceType.none) };

	/// <summary>
	/// Kept sorted by descending At by EnqueueExternalAIAction, so the latest action is first and
	/// the earliest is last.
	/// </summary>
	public List<AIAction> QueuedExternalAIActions = new List<AIAction>();

	/// <summary>
	/// Reset to -1 whenever the progress bubble goes back to the pool, so subclasses can tell a
	/// fresh bubble from one already set up.
	/// </summary>
	protected int _lastIconClassForProgress = -1;

	public CrystalType? Crystal;

	public MapObjectDelegate OnBubbleHitCallback;

	private void OnTouched()
	{
		if (ObjTouched != null)
			ObjTouched(this);
	}

	/// <summary>
	/// -1 means not read yet. DroneBayBuffRange caches the buffed BuffRange for the life of the
	/// object, because ResetCachedProperties leaves it alone.
	/// </summary>
	int _droneBayBuffRange = -1;

	/// <summary>
	/// Asks Config for a buffed value using ClassId, this object's Properties and
	/// IsOurWorldForProperty. The same key can give different numbers on our base and on an
	/// opponent's base.
	/// </summary>
	public int GetBuffedProperty(string key, int defaultValue = 0)
	{
		return Config.GetBuffedValueForItem(ClassId, key, Properties, IsOurWorldForProperty(), defaultValue);
	}

	/// <summary>
	/// Checks run in order. Without an App instance, or in Builder or BaseEditor, the answer is our
	/// world. Visit and battle or replay are not. Any other state counts as our world.
	/// </summary>
	protected virtual bool IsOurWorldForProperty()
	{
		if (!MonoSingleton<App>.isInstantinated)
		{
			return true;
		}

		if(MonoSingleton<App>.get.AppState == AppState.Builder || MonoSingleton<App>.get.AppState == AppState.BaseEditor)
		{
			return true;
		}

		if(MonoSingleton<App>.get.AppState == AppState.Visit)
		{
			return false;
		}

		if (MonoSingleton<App>.get.BattleOrReplay())
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Runs from the GameObject setter while the old object is still assigned. The highlight and
	/// the touch subscription are removed from that old object, not from the new one.
	/// </summary>
	protected virtual void BeforeGameObjectChanged()
	{
		ResetHighlight();
		UnsubscribeToTouchEvent();
	}

	/// <summary>
	/// Runs after the new object and its cached components are in place. It hooks touch on the new
	/// collider script, then notifies GOChanged listeners.
	/// </summary>
	protected virtual void GameObjectChanged()
	{
		SubscribeToTouchEvent();

		if(GOChanged != null)
		{
			GOChanged();
		}
	}

	/// <summary>
	/// Both subscription helpers look up the collider script on whatever GameObject is current.
	/// Calling order relative to the assignment in the GameObject setter therefore decides which
	/// object they affect.
	/// </summary>
	void UnsubscribeToTouchEvent()
	{
		if(GameObject != null)
		{
			ObjColliderScript objColliderScript = GameObject.GetComponent<ObjColliderScript>();
			
			if(objColliderScript != null)
			{
				objColliderScript.OnTouchCallback -= OnTouched;
			}
		}
	}
	
	void SubscribeToTouchEvent()
	{
		if(GameObject != null)
		{
			ObjColliderScript objColliderScript = GameObject.GetComponent<ObjColliderScript>();
			
			if(objColliderScript != null)
			{
				objColliderScript.OnTouchCallback += OnTouched;
			}
		}
	}
	
	/// <summary>
	/// Clears only the class id, scale and hit point caches. Width, Height, IsFlying and
	/// DroneBayBuffRange stay as first read.
	/// </summary>
	public virtual void ResetCachedProperties()
	{
		_classId = -1;
		_scale = 0.0f;
		_hp = int.MinValue;
	}
	
	/// <summary>
	/// Gets the class id cached.
	/// We can use this method for cases classId won't change after it is first called
	/// This method is much faster than accessing classId in the dictionary
	/// </summary>
	/// <value>The class identifier.</value>
	public int ClassId
	{
		get
		{
			if(_classId >= 0)
			{
				return _classId;
			}

			// A missing class_id caches 0, and later reads return that 0 without looking at
			// Properties again.
			_classId = (int)DictionaryUtils.GetValueOrDefault(Properties, "class_id", 0);

			return _classId;
		}
	}
	
	public int ObjectId {get;set;}
	
	public int Code {get; set;}
	
	
	// Logically generated state
	public int State {get; set;}
	/// <summary>
	/// Layer of the freshly instantiated prefab. ReleaseGameObject calls SetDefaultLayer so a
	/// pooled object goes back with its original layer.
	/// </summary>
	public int DefaultLayer{get;private set;}
	public GameObjectState ObjState
	{
		get
		{
			return this._objState;
		}
	}
	
	public virtual void OnStateChanged()
	{
		if(StateChanged != null)
		{
			StateChanged();
		}
	}
	
	void OnAtChanged()
	{
		if(AtChanged != null)
		{
			AtChanged();
		}
	}
	
	/// <summary>
	/// Storing a value always succeeds. Only in Builder mode does it also drive the finish timer
	/// and raise AtChanged.
	/// </summary>
	public int At
	{
		get
		{
			return this._at;
		}
		
		set
		{
			this._at = value;

			if(MonoSingleton<App>.get.AppState == AppState.Builder)
			{
				// At 0 means no timed process, so any running timer is killed. Any other value
				// restarts the timer. If that time has already passed, StartTimer runs
				// ExecuteOnFinish at once.
				if(this._at == 0)
				{
					KillTimer();
				}
				else
				{
					StartTimer();
				}
				OnAtChanged();
			}
		}
	}

	public Int2 Position 
	{
		get
		{
			return _position;
		}
		
		// Only moves the lerp targets through SyncModelPositionWithPosition. The model itself
		// reaches the new cell later through MoveXZ and MoveY, or at once through the
		// MoveGameObjectTo*Immediate methods.
		set
		{
			_previousPosition = _position;
			_position = value;
			SyncModelPositionWithPosition();
		}
	}	

	public bool Deleted
	{
		get
		{
			return _deleted;
		}

		// A deleted object loses its drone-bay buff, is lifted to BIG_HEIGHT and leaves the
		// back-plate renderer. Restoring it lowers the model to 0 and unregisters before
		// registering again. Both paths then refresh the transforms hidden on select.
		set 
		{
			_deleted = value;

			if (_deleted)
			{
				UnderDroneBayBuff = false;
				LiftUpHigh ();
				HideBacklayer();
			}
			else
			{
				LiftDown ();
				HideBacklayer();
				ShowBacklayer();
			}

			UpdateSelectedTransforms();
		}
	}
	
	public virtual MapObjectType GetObjectType()
	{
		return MapObjectType.Unknown;
	}
	
	/// <summary>
	/// True when the object type or one of the listed class ids should take no part in battle
	/// logic.
	/// </summary>
	public bool IgnoredInBattle()
	{
		MapObjectType objectType = GetObjectType();
		
		return	objectType == MapObjectType.Obstacle || 
				objectType == MapObjectType.Decor ||
				objectType == MapObjectType.Statue ||
				objectType == MapObjectType.MilitaryBase ||
                objectType == MapObjectType.Asteroid ||
                objectType == MapObjectType.FactoryResearch ||
				ClassId == 50100 ||
				ClassId == 50200 ||
                ClassId == 90100 ||
                ClassId == 90200;
	}

	public bool ShowBubbleSelected 
	{
		get 
		{
			return _showBubbleSelected;
		}

		// Stores only. The new value takes effect on the next UpdateNameLevelBubble call.
		set {
			_showBubbleSelected = value;
		}
	}

	public bool Selected 
	{
		get {
			return _selected;
		}

		// Order of side effects: the name bubble is refreshed, then the back plate and upgrade
		// arrow are swapped, then subclasses are told, then the tap sound plays, then
		// select-hidden parts are toggled.
		set 
		{
			_selected = value;

			UpdateNameLevelBubble();
			if (_selected) {
				HideBacklayer();
                HideUpgradeBubble();
			} else {
				ShowBacklayer();
                ShowUpgradeBubble();
            }

			OnSelectedChanged();

			SelectedSound();

			UpdateSelectedTransforms();
		}
	}

	protected virtual void OnSelectedChanged()
	{
	}

	/// <summary>
	/// Parts listed as disabled on select stay hidden while the object is selected or deleted, and
	/// come back otherwise.
	/// </summary>
	void UpdateSelectedTransforms()
	{
		if(DisabledOnSelectTransforms != null)
		{
			for(int i = 0; i < DisabledOnSelectTransforms.Length; ++i)
			{
				if(Selected || Deleted)
				{
					DisableTransform(DisabledOnSelectTransforms[i]);
				}
				else
				{
					EnableTransform(DisabledOnSelectTransforms[i]);
				}
			}
		}
	}

	/// <summary>
	/// Re-enables every select-hidden part unconditionally. Clear uses it so the pooled prefab goes
	/// back with those parts active.
	/// </summary>
	void EnableSelectedTranforms()
	{
		if(DisabledOnSelectTransforms != null)
		{
			for(int i = 0; i < DisabledOnSelectTransforms.Length; ++i)
			{
				EnableTransform(DisabledOnSelectTransforms[i]);
			}
		}
	}

	/// <summary>
	/// Picks a class-specific tap sound keyed "buildings.tap_*". Any class not listed uses the
	/// overridable DefaultSelectedSound. Nothing plays when the object is not selected.
	/// </summary>
	protected void SelectedSound()
	{
		if(Selected)
		{
			switch(ClassId)
			{
			case 40100: // Command Center
				this.MapObjPlay3DSound(string.Format("{0}.{1}", "buildings", "tap_command_center"));
				break;
			case 45200: // Squad Base
				this.MapObjPlay3DSound(string.Format("{0}.{1}", "buildings", "tap_squad_base"));
				break;
			case 50100: // Factory
				this.MapObjPlay3DSound(string.Format("{0}.{1}", "buildings", "tap_factory"));
				break;
			case 50200: // Data Center
				this.MapObjPlay3DSound(string.Format("{0}.{1}", "buildings", "tap_data_center"));
				break;
			case 75100: // Laboratory
				this.MapObjPlay3DSound(string.Format("{0}.{1}", "buildings", "tap_laboratory"));
				break;
			case 70100: // Laboratory research
				this.MapObjPlay3DSound(string.Format("{0}.{1}", "buildings", "tap_laboratory_research"));
				break;
			case 80100: // Drone Bay
				this.MapObjPlay3DSound(string.Format("{0}.{1}", "buildings", "tap_drone_bay"));
				break;
			case 90100: // Ship
				this.MapObjPlay3DSound(string.Format("{0}.{1}", "buildings", "tap_ship"));
				break;
			case 46200: // Atlas HeroPlace
				this.MapObjPlay3DSound(string.Format("{0}.{1}", "buildings", "tap_atlas_heroplace"));
				break;
			case 46300: // Kratos HeroPlace
				this.MapObjPlay3DSound(string.Format("{0}.{1}", "buildings", "tap_kratos_heroplace"));
				break;
			case 30400: // Minerals Storage
				this.MapObjPlay3DSound(string.Format("{0}.{1}", "buildings", "tap_minerals_storage"));
				break;
			case 30600: // Gold Ore Storage
				this.MapObjPlay3DSound(string.Format("{0}.{1}", "buildings", "tap_gold_ore_storage"));
				break;
			default:
				DefaultSelectedSound();
				break;
			}
		}
	}
	
	/// <summary>
	/// Repeats the Selected check because subclasses may call it directly.
	/// </summary>
	protected virtual void DefaultSelectedSound() 
	{
		if(Selected)
		{
			this.MapObjPlay3DSound(string.Format("{0}.{1}", "buildings", "tap_universal"));
		}
	}

	/// <summary>
	/// Returns at once when sounds are off. Without a model transform to attach to, the sound plays
	/// in 2D instead of at a position.
	/// </summary>
	public void MapObjPlay3DSound(string in_soundName)
	{
		if (MasterAudioConstants.SoundsEnabled() == false) { return; }
		
		if (ObjectTransform == null) 
		{
            MapView.PlaySound2D(in_soundName);
		}
		else
		{
			MasterAudio.PlaySound3DAtTransformAndForget(in_soundName, ObjectTransform);
		}
	}

	/// <summary>
	/// Shows the name and level bubble only while selected, allowed and without a progress bubble,
	/// so an active progress bubble takes precedence. In every other case the bubble goes back to
	/// the pool. Base editor mode changes nothing.
	/// </summary>
	public virtual void UpdateNameLevelBubble()
	{
        if (MonoSingleton<App>.isInstantinated && MonoSingleton<App>.get.AppState == AppState.BaseEditor)
        {
            return;
        }
        
		if (Selected && ShowBubbleSelected && _progressBubble == null) {
            UpdateHintBubble();
            if (ObjectTransform == null)
            {
                return;
            }
			// ObjectTransform comes from the component on GameObject, so once it is non-null
			// GameObject is also set. That makes reading GameObject.transform here safe from null.
			if (_nameLevelBubble == null)
            {
                _nameLevelBubble = ObjectsPool.instance.request_obj_instance("800003", "1", GameObject.transform.position, Quaternion.identity, ObjectPrefabType.Bubble);
                if (_nameLevelBubble == null)
                {
                    return;
                }
            }
		
			SetBubbleRotationScript(_nameLevelBubble, BubbleOffset);
			NameLevelBubble nameLevelBubbleScript = _nameLevelBubble.GetComponent<NameLevelBubble>();
			
			UpdateNameLevel(nameLevelBubbleScript);
		} else {
            ReturnNameLevelBubbleToPool();
            UpdateHintBubble();
		}
	}

	/// <summary>
	/// While an upgrade is being built, the level shown is the one being upgraded from, read from
	/// the UpgradeFrom config. If localisation returns an empty name, the raw config Name is shown.
	/// </summary>
	protected virtual void UpdateNameLevel(NameLevelBubble nameLevelBubbleScript)
	{
		if (nameLevelBubbleScript == null) {
			return;
		}

        int codeToUse = (ObjState is BuildingProcessState) && (UpgradeOrUpgShipClass()) ? (int)DictionaryUtils.GetValueOrDefault(Properties, "UpgradeFrom", 0) : Code;

		Dictionary<string, object> props = LibProcessor.GetConfigItemByCode(codeToUse);
		MapObjectType type = GetObjectType ();
		int level = (int)DictionaryUtils.GetValueOrDefault(props, "level", 0);

		// No level is shown for obstacles, decorations, statues or the listed class, or when the
		// level is 0.
		bool showLevel = (level > 0 && type != MapObjectType.Obstacle && type != MapObjectType.Decor && type != MapObjectType.Statue && ClassId != 60200);

		string str = L10N.GetLocalizedL10NInfoClassIdOrCode(ClassId.ToString(), Code.ToString(), "shop_item_");
		nameLevelBubbleScript.UpdateNameLevel(!string.IsNullOrEmpty(str) ? str : Properties["Name"].ToString(), level, showLevel);
	}

	/// <summary>
	/// Reads the classes array from config, so a missing classes key throws here.
	/// </summary>
	public bool UpgradeOrUpgShipClass()
	{
        return Array.IndexOf(Classes, "upgrade") != -1 || Array.IndexOf(Classes, "upg_ship") != -1;
	}

	public bool IsDestroyed { get; protected set; }
	public bool IsHidden { get; protected set; }
	
	public virtual bool CanBeTarget()
	{
		return !this.IsDestroyed && !this.IsHidden;
	}

	/// <summary>
	/// Lazily loads buffed Hitpoints. The setter lets SetHPBuff store a boosted value, while HPMax
	/// always recomputes the unboosted one. With Hitpoints 1000 and a 20% drone-bay buff, HP reads
	/// 1200 and HPMax reads 1000.
	/// </summary>
	public int HP
	{
		get
		{
			if(_hp != int.MinValue)
			{
				return _hp;
			}

			_hp = this.GetBuffedProperty("Hitpoints", 0);
			
			return _hp;
		}

		set
		{
			_hp = value;
		}
	}

    public void ResetHitpoints()
    {
        _hp = int.MinValue;
    }

	public bool IsFlying
	{
		get
		{
			if(_isFlyingInited)
			{
				return _isFlying;
			}
			
			_isFlyingInited = true;
			_isFlying = (bool)DictionaryUtils.GetValueOrDefault(Properties, "IsFlying", false);
			
			return _isFlying;
		}
	}

	public int HPMax
	{
		get
		{
			return GetBuffedProperty("Hitpoints", 0);
		}
	}
	
	/// <summary>
	/// Footprint size in cells, 1 when the key is missing. GetFixedPosition, GetRect and the
	/// coordinate lists all depend on it.
	/// </summary>
	public int Width
	{
		get
		{
			if(_width > 0)
			{
				return _width;
			}
			
			_width = (int)DictionaryUtils.GetValueOrDefault(Properties, "Width", 1);
			
			return _width;
		}
	}
	
	public int Height
	{
		get
		{
			if(_height > 0)
			{
				return _height;
			}
			
			_height = (int)DictionaryUtils.GetValueOrDefault(Properties, "Height", 1);
			
			return _height;
		}
	}
	
	public float Scale
	{
		get
		{
			if(_scale > 0.0f)
			{
				return _scale;
			}

			// The config value may be stored as any type, so it goes through ToString and
			// float.Parse. A missing key gives "1".
			_scale = float.Parse(DictionaryUtils.GetValueOrDefault(Properties, "scale", "1").ToString());
			
			return _scale;
		}
	}

	/// <summary>
	/// Order: effect controller first, then subclass cleanup, then Destroyed listeners, which
	/// receive the time of destruction.
	/// </summary>
	protected virtual void OnDestroyed(long time)
	{
        EffectsControllerBaseHelper.OnDestroy(EffectsController);

        CleanOnDestroyed();
		
		if(Destroyed != null)
		{
			Destroyed(this, time);
		}
	}

	/// <summary>
	/// Damage visuals are updated before Attacked listeners run, so listeners see the new damage
	/// stage.
	/// </summary>
	protected void OnAttacked(int dmg, long time)
	{
		ApplyDamageEffects();

		if(Attacked != null)
		{
			Attacked(this, dmg, time);
		}
	}

	/// <summary>
	/// On the first call, asks the pool for a DamageEffect prefab keyed by ClassId. If that prefab
	/// has no damage effects it goes straight back, and no further request is made until
	/// ClearDamage. After that, effects are driven by the fraction of health lost: HPMax 1000 and
	/// HP 250 gives 0.75.
	/// </summary>
	void ApplyDamageEffects()
	{
		if(!_damageEffectInit)
		{
			_damageEffectInit = true;
			_damageEffectExist = false;
			_damageEffect = ObjectsPool.instance.request_obj_instance(ClassId.ToString(), "1", GetFixedPosition(Position, Width, Height), Quaternion.identity, ObjectPrefabType.DamageEffect);

			if(_damageEffect != null)
			{
				_dmgProp = _damageEffect.GetComponent<DamageProperties>();
				if (_dmgProp != null && _dmgProp.DamageEffects.Length != 0)
				{
					_damageEffectExist = true;
				}

				if (!_damageEffectExist)
				{
	                ObjectsPool.instance.disable_obj(_damageEffect, ClassId.ToString(), "1", ObjectPrefabType.DamageEffect);
				}
			}
		}
		if (_damageEffectExist)
		{
			_dmgProp.TurnOnEffectsByValue((HPMax - HP)/(float)HPMax);
		}
	}

	/// <summary>
	/// Returns the damage prefab and switches its effects off. Clearing the init flag makes the
	/// next attack request a fresh one.
	/// </summary>
	public void ClearDamage()
	{
		if (_damageEffectExist)
		{
			if(_damageEffect != null)
			{
				ObjectsPool.instance.disable_obj(_damageEffect, ClassId.ToString(), "1", ObjectPrefabType.DamageEffect);
				_damageEffect = null;
			}
			
			if (_dmgProp != null)
			{
				_dmgProp.TurnOffAllEffectTransforms();
				_dmgProp = null;
			}
		}
		_damageEffectInit = false;
	}

	/// <summary>
	/// Units spawn the effect at their model position, or at their logical position plus offset
	/// when there is no model. Other objects use the centre of their footprint. Flying objects keep
	/// only the y and w rotation components. The pool is asked by Code first and then by ClassId,
	/// and the key that worked is recorded for ClearDestroy.
	/// </summary>
	public void ApplyDestroyEffect()
	{
		Vector3 position;
		
		if(GetObjectType() == MapObjectType.Unit)
		{
			if(ObjectTransform)
			{
				position = ObjectTransform.position;
			}
			else
			{
				position = (this as Unit).GetPositionWithOffset();
			}
		}
		else
		{
			position = GetFixedPosition(Position, Width, Height);
		}

        Transform rotationTransform = RotationTransformBasic ?? RotationTransform;
		Quaternion rotToApply = rotationTransform == null ? Quaternion.identity : rotationTransform.rotation;

		// Zeroing x and z keeps the effect upright instead of tilted like a banking flyer.
		if( IsFlying)
		{
			rotToApply.x = rotToApply.z = 0.0f;
		}
		
		_destroyEffect = ObjectsPool.instance.request_obj_instance(Code.ToString(), "1", position, rotToApply , ObjectPrefabType.DestroyEffect);
		if(_destroyEffect == null)
		{
			_destroyEffect = ObjectsPool.instance.request_obj_instance(ClassId.ToString(), "1", position, rotToApply, ObjectPrefabType.DestroyEffect);
			m_destroyEffectIsByCode = false;
		}
		else
		{
			m_destroyEffectIsByCode = true;
		}
	}

	/// <summary>
	/// Self-destroy effects are looked up only by ClassId. ClearDestroy returns them under that
	/// key.
	/// </summary>
	public virtual void ApplySelfDestroyEffect()
	{
		Vector3 position;
		position = GetFixedPosition(Position, Width, Height);
		
		_selfDestroyEffect = ObjectsPool.instance.request_obj_instance(ClassId.ToString(), "1", position, Quaternion.identity , ObjectPrefabType.SelfDestroyEffect);
	}

	protected virtual void CleanOnDestroyed(){}

	/// <summary>
	/// Direct cast of the config entry. A missing classes key throws, and every Array.IndexOf check
	/// in this class depends on it.
	/// </summary>
	public string[] Classes
	{
		get
		{	
			return (string[])Properties["classes"];
		}
	}

    /// <summary>
    /// Comparison for List.Sort. Both arguments must be Unit, since the casts are not checked.
    /// </summary>
    protected static int CompareUnitsByDeployTime(MapObject first, MapObject second)
    {
        return (first as Unit).DeployTime.CompareTo((second as Unit).DeployTime);
    }

	/// <summary>
	/// In Builder mode the prefab key is Code followed by the optional builder_suffix. With Code
	/// 30101 and suffix "_b" the key is "30101_b".
	/// </summary>
	public virtual string FindPrefabCode(bool buildingProcessPrefab = false)
	{
		if(MonoSingleton<App>.get.AppState == AppState.Builder)
		{
			return string.Format("{0}{1}", Code.ToString(), DictionaryUtils.GetValueOrDefault(Properties, "builder_suffix", string.Empty));
		}

		return Code.ToString();
	}

	/// <summary>
	/// Called after every model swap. It refreshes the cached null flags that MoveModel relies on
	/// and picks up the effects controller.
	/// </summary>
	protected virtual void AfterInstantiate()
	{
        InitGameObjectsFlags();
		InitEffectsController();
	}

	/// <summary>
	/// True only while InstantiateMapObject is between taking the old object's transform and
	/// finishing the new object's setup.
	/// </summary>
	bool _instantiating = false;
	public bool Instantiating
	{
		get
		{
			return this._instantiating;
		}
	}

    /// <summary>
    /// If the prefab key is unchanged, only the back plate and flags are refreshed. Otherwise the
    /// old world position and turret rotations are captured first, then Clear and ReleaseGameObject
    /// run, and the new prefab is requested at the saved position. The saved rotations are put back
    /// afterwards.
    /// </summary>
    public virtual void InstantiateMapObject(bool buildingProcessPrefab = false)
	{
		string instanceCode = FindPrefabCode(buildingProcessPrefab);
		if( instanceCode == _instanceCode)
		{//already the same GO is there
			ReleaseBacklayer();
			InitBacklayerOnInstantiate(buildingProcessPrefab);
			AfterInstantiate();
			return;
		}
        
        this._instantiating = true;
		
		Vector3? position = null;
		
		if(this.GameObject != null)
		{
			position = this.GameObject.transform.position;
		}
		
		Quaternion quaternion = Quaternion.identity;
		Quaternion verticalQuaternion = Quaternion.identity;

		bool rotationTransformExid = false;
		Transform rotTransformToUse = this.RotationTransformBasic ?? this.RotationTransform;

		if(rotTransformToUse != null)
		{
			quaternion = rotTransformToUse.rotation;
			rotationTransformExid = true;
			if(this.VerticalRotationTransform != null)
			{
				verticalQuaternion = this.VerticalRotationTransform.localRotation;
			}
			else if(this.VerticalRotationTransformBasic != null)
			{
				verticalQuaternion = this.VerticalRotationTransformBasic.localRotation;
			}
		}

        Clear();

    	InitBacklayerOnInstantiate(buildingProcessPrefab);

		ReleaseGameObject();

        _instanceCode = instanceCode;

		Quaternion randomAngleAroundY = Quaternion.identity;
		
		MapObjectType type = GetObjectType();
		
		if(type == MapObjectType.Obstacle)
		{
			// Seeding with ObjectId gives each obstacle the same random yaw every time it is
			// instantiated. ObjectId 42 always produces the same angle.
			System.Random rand = new System.Random(ObjectId);	// Random with ObjectId as a seed
			int randomAngle = rand.Next(0, 360);
			randomAngleAroundY = Quaternion.AngleAxis(randomAngle, Vector3.up);
		}

		// Keeps the old world position when a model existed, so swapping prefabs does not jump the
		// object. A fresh object is placed at GetInstantiatePosition.
		this.GameObject = ObjectsPool.instance.request_obj_instance(_instanceCode, DictionaryUtils.GetValueOrDefault(Properties, "asset_verion", "1").ToString(), position.HasValue ? position.Value : GetInstantiatePosition(), randomAngleAroundY, GetPrefabType());

		if(type == MapObjectType.Bomb)
		{
			EnableObject();	// To show bomb blast radius on generated decision in builder mode
		}

		// Walls start as a bare tower with every segment hidden. Segments are switched on by code
		// elsewhere.
		if(type == MapObjectType.Wall)
		{
			EnableTransform(TowerTransform);

			DisableTransform(WallZTransform);
			DisableTransform(WallXTransform);
			DisableTransform(LongWallXTransform);
			DisableTransform(LongWallZTransform);
		}

        UnhideBuilsiteTransform();

		// Zeroes any lift offset left on the model transform by a previous use of the pooled
		// instance.
		if(ObjectTransform != null)
		{
			ObjectTransform.localPosition = Vector3.zero;
		}

		// A turret that had no rotation transform before aims at a random point near itself.
		// Otherwise it restores the captured horizontal and vertical rotations.
		if(GetObjectType() == MapObjectType.Military)
		{
			if(!rotationTransformExid)
			{
				(this as AttackerBattleMapObject).RotateTurretTo(Int2.GetRandomPosOnRange(Position, Mathf.Max(Width, Height), 10).ToVector3_XZ());
			}
			else
			{
				(this as AttackerBattleMapObject).RotateTurretTo(quaternion, verticalQuaternion);
			}
		}
		
		EnableTransform(ObjectTransform);
		
		// localScale is multiplied, not set, so scaling is applied only when the pool reports it
		// created the instance during this request. Repeating it on reused instances would
		// compound: scale 2 would give 2, then 4, then 8.
		if(EnableScaling)
		{
			if (ObjectsPool.instance.AddedDuringLastRequest)
			{
                if (!FpsCounter.FPSEnabled)
			    {
					this.GameObject.transform.localScale *= this.Scale;
			    }
			}
		}
		
		if(this.GameObject != null)
		{
			DefaultLayer = this.GameObject.layer;
		}
		
		this._instantiating = false;

        SubsystemMgrBase<BoostGameObjectRenderMgr>.instance.Reset(this);

		AfterInstantiate();
	}

	protected virtual Vector3 GetInstantiatePosition()
	{
		return GetFixedPosition(Position, Width, Height);
	}

    protected virtual void InitBacklayerOnInstantiate(bool buildingProcessPrefab)
	{
		if(!buildingProcessPrefab)
		{
			InitBacklayer();
		}
	}

	/// <summary>
	/// Kills the resource-lost job only when immediate. The layer is restored and the active LOD
	/// deactivated before the object goes back to the pool. The backing field is cleared directly,
	/// so the setter's touch, highlight and GOChanged steps do not run here.
	/// </summary>
	public virtual void ReleaseGameObject(bool immediate = true)
	{
		EffectsController = null;

        if (immediate)
        {
            JobHelper.kill_job(_resLostCountJob);
        }

        if (GameObject != null)
        {
            SetDefaultLayer();

            if (LODScript != null && LODScript.ActiveLOD != null)
            {
                LODScript.ActiveLOD.SetActive(false);
            }

            DisableBasicEffects();

            string assetVersion = DictionaryUtils.GetValueOrDefault(Properties, "asset_verion", "1").ToString();
            ObjectPrefabType objectPrefabType = GetPrefabType();

            ObjectsPool.instance.disable_obj(GameObject, _instanceCode, assetVersion, objectPrefabType);
            UpdateSubscriptionToLODEvents(true);
            _gameObject = null;
        }
	}

    /// <summary>
    /// Searches inactive children too, so effects on disabled parts also get their return-to-pool
    /// call.
    /// </summary>
    private void DisableBasicEffects()
    {
        BasicEffectSetter[] basicEffects = GameObject.GetComponentsInChildren<BasicEffectSetter>(true);

        if (basicEffects != null)
        {
            for (int i = 0; i < basicEffects.Length; ++i)
            {
                basicEffects[i].OnReturnToPool();
            }
        }
    }

	public virtual ObjectPrefabType GetPrefabType()
	{
		return ObjectPrefabType.MapObject;
	}
	
	/// <summary>
	/// Spawns at the given cell, or at the origin when position is null. Scale is applied only to
	/// instances the pool newly created. The unit's shadow and layer are set up only when a
	/// GameObject was actually obtained.
	/// </summary>
	public virtual void InstantiateUnit(Int2 position, bool instantiateInPosition)
	{
		(this as Unit).UpdatePositionOffset(true);
		
		_instanceCode = FindPrefabCode(false);
		
		this.GameObject = ObjectsPool.instance.request_obj_instance(_instanceCode, DictionaryUtils.GetValueOrDefault(Properties, "asset_version", "1").ToString(), position == null ? Vector3.zero : position.ToVector3_XZ(), Quaternion.identity, GetPrefabType());
		
		EnableTransform(ObjectTransform);
		
        if (!FpsCounter.FPSEnabled && ObjectsPool.instance.AddedDuringLastRequest)
		{
			this.GameObject.transform.localScale *= this.Scale;
		}
		
		if(this.GameObject != null)
		{
			AfterInstantiate();
			
			ObjectsPool.instance.request_shadow_instance((this as Unit), this._instanceCode);
			
			DefaultLayer = this.GameObject.layer;
		}
	}

	/// <summary>
	/// Swaps the unit's prefab while keeping world position, root rotation, model local offset and
	/// both turret rotations. It returns early when the key is unchanged or there is no model to
	/// copy from.
	/// </summary>
	public virtual void InstantiateUnitInSamePositionAndRotation()
	{
		string instanceCode = FindPrefabCode(false);
		
		if( instanceCode == this._instanceCode)
		{//already the same GO is there
			return;
		}

		if(this.ObjectTransform == null)
		{
			return;
		}

		Vector3 position = this.GameObject.transform.position;
		Quaternion rotation = this.GameObject.transform.rotation;
		bool horizontalRotationTransformExist = true;

		Vector3 localPosition = Vector3.zero;
		horizontalRotationTransformExist = true;
		localPosition = this.ObjectTransform.localPosition;

		Quaternion horizontalRotation = Quaternion.identity;
		Transform rotTransformToUse = this.RotationTransformBasic ?? this.RotationTransform;
		bool rotationTransformExid = false;
		if(rotTransformToUse != null)
		{
			rotationTransformExid = true;
			horizontalRotation = rotTransformToUse.rotation;
		}

		Quaternion verticalQuaternion = Quaternion.identity;
		Transform verticalTransformToUse = this.VerticalRotationTransform ?? this.VerticalRotationTransformBasic;
		bool verticalRotationExid = false;
		if(verticalTransformToUse != null)
		{
			verticalRotationExid = true;
			verticalQuaternion = verticalTransformToUse.rotation;
		}
		
		ReleaseGameObject();
		
		this._instanceCode = instanceCode;
		
		this.GameObject = ObjectsPool.instance.request_obj_instance(_instanceCode, DictionaryUtils.GetValueOrDefault(Properties, "asset_version", "1").ToString(), position, rotation, GetPrefabType());
		
		EnableTransform(ObjectTransform);
		
		if(horizontalRotationTransformExist && this.ObjectTransform != null)
		{
			this.ObjectTransform.localPosition = localPosition;
		}

		if(rotationTransformExid)
		{
			if(this.RotationTransform != null)	
			{
				this.RotationTransform.rotation = horizontalRotation;
			}	
			if(this.RotationTransformBasic != null)
			{
				this.RotationTransformBasic.rotation = horizontalRotation;
			}	
		}

		if(verticalRotationExid)
		{
			if(this.VerticalRotationTransform != null)
			{
				this.VerticalRotationTransform.localRotation = verticalQuaternion;
			}	
			if(this.VerticalRotationTransformBasic != null)
			{
				this.VerticalRotationTransformBasic.localRotation = verticalQuaternion;
			}	
		}
		
		if(this.GameObject != null)
		{
			AfterInstantiate();
			
			Unit unit = this as Unit;
			
			ObjectsPool.instance.request_shadow_instance(unit, this._instanceCode);
			
			DefaultLayer = this.GameObject.layer;
		}
	}

	GameObject _gameObject = null;
	/// <summary>
	/// Order matters. Touch and LOD handlers are removed while the old object and its cached LOD
	/// script are still current. Only after the field changes are the caches reset, the new LOD
	/// events subscribed, fill stages updated and GOChanged raised.
	/// </summary>
	public GameObject GameObject 
	{
		get 
		{
			return this._gameObject;
		}	
		
		set 
		{
            BeforeGameObjectChanged();

            UpdateSubscriptionToLODEvents(true);
			
			this._gameObject = value;

            ResetGameObjectItems();

            UpdateSubscriptionToLODEvents(false);

			UpdateStoragePrefab();

            GameObjectChanged();
		}
	}

	/// <summary>
	/// HideBacklayer and ReleaseBacklayer unregister the same segment, while ShowBacklayer and
	/// InitBacklayer register it. InitBacklayer skips registration while selected, because Selected
	/// already hides it.
	/// </summary>
	protected virtual void HideBacklayer()
	{
		if (CanContainBacklayer())
		{
			SubsystemMgrBase<BackPlateRenderMgr>.instance.UnregisterWallSegment (this);
		}
	}
	
	protected virtual void ShowBacklayer()
	{
		if (CanContainBacklayer())
		{
			SubsystemMgrBase<BackPlateRenderMgr>.instance.RegisterBacklayerSegment (this);
		}
	}
	
	protected virtual void InitBacklayer()
	{
		if (CanContainBacklayer())
		{
			if (!Selected)
				SubsystemMgrBase<BackPlateRenderMgr>.instance.RegisterBacklayerSegment (this);
		}
	}
	
	private void ReleaseBacklayer()
	{
		if (CanContainBacklayer())
		{
			SubsystemMgrBase<BackPlateRenderMgr>.instance.UnregisterWallSegment (this);
		}
	}	

	/// <summary>
	/// The four listed class ids are excluded before any type test. The remaining objects qualify
	/// by type or by one of the class ids listed last.
	/// </summary>
	protected bool CanContainBacklayer()
	{
		MapObjectType type = GetObjectType ();
		if (ClassId == 90100) return false;
		if (ClassId == 90200) return false;
		if (ClassId == 10600) return false;
		if (ClassId == 51100) return false;
        return type == MapObjectType.Wall ||
               type == MapObjectType.Military ||
               type == MapObjectType.Resource ||
               type == MapObjectType.Squad ||
               type == MapObjectType.Decor ||
               type == MapObjectType.Statue ||
               type == MapObjectType.OtherBuilding ||
               type == MapObjectType.CommandCenter ||
               ClassId == 50100 ||
               ClassId == 50200 ||
               ClassId == 30500 ||
               ClassId == 30600 ||
               ClassId == 46200 ||
               ClassId == 46300;
	}

	/// <summary>
	/// Toggles only Renderer.enabled, including renderers under inactive children. GameObject
	/// active state is left alone. Returns false when there is no model.
	/// </summary>
	public bool EnableObject()
	{
		if(this.GameObject == null)
		{
			return false;
		}
		
		Renderer[] renderers = this.GameObject.GetComponentsInChildren<Renderer>(true);
		
		for(int i = 0; i < renderers.Length; ++i)
		{
			renderers[i].enabled = true;
		}

		return true;
	}

	public bool DisableObject()
	{
		if(this.GameObject == null)
		{
			return false;
		}

		Renderer[] renderers = this.GameObject.GetComponentsInChildren<Renderer>(true);

		for(int i = 0; i < renderers.Length; ++i)
		{
			renderers[i].enabled = false;
		}

		return true;
	}

	public virtual void Reveal()
	{

	}

	public virtual void Hide()
	{

	}

    /// <summary>
    /// Reads the old animation components and rotation transform before the init flags are cleared,
    /// so their state can be copied onto the new model. The common root properties are preferred
    /// over the LOD properties for that rotation.
    /// </summary>
    public virtual void ResetGameObjectItems()
    {
        Animation prevAnimation = AnimationItem;
        Animation prevBasicAnimation = BasicAnimationItem;
        Transform prevRotationTransform = null;
        if (GOPropertiesCommon != null && GOPropertiesCommon.RotationTransform)
        {
            prevRotationTransform = GOPropertiesCommon.RotationTransform;
        }
        else if (GOProperties != null)
        {
            prevRotationTransform = GOProperties.RotationTransform;
        }

        _basicAnimationItemInited = false;
        _lodScriptInited = false;
        _goPropertiesInited = false;
        _goPropertiesCommonInited = false;
        _wallPropertiesInited = false;
        _mainAnimationItemInited = false;
        _fillStagesScriptInited = false;

        SynchronizeRotationBasic(prevRotationTransform);

        ResetLODItems();

        SetActiveLOD(prevAnimation, prevBasicAnimation, prevRotationTransform);

        // The movement function is rebuilt from the new model's algorithm name. SetState later
        // sets its start point.
        Function = MovementAlgorithmsCreator.Create(ModelMovementAlgortihmName);
    }

    public void UpdateSubscriptionToLODEvents(bool unsubscribe)
    {
        if (LODScript == null)
        {
            return;
        }

        if (unsubscribe)
        {
            LODScript.LODChanged -= LODChangedHandler;
        }
        else
        {
            LODScript.LODChanged += LODChangedHandler;
        }
    }

    /// <summary>
    /// Resets only the caches that live on the active LOD. Root-level caches such as
    /// GOPropertiesCommon stay valid across LOD changes.
    /// </summary>
    public virtual void ResetLODItems()
    {
        _goPropertiesInited = false;
        _mainAnimationItemInited = false;
        _fillStagesScriptInited = false;
    }

    /// <summary>
    /// Runs when the LOD script switches level. The old LOD's animation and rotation are captured,
    /// then copied onto the newly active LOD, and fill stages are refreshed for it.
    /// </summary>
    private void LODChangedHandler()
    {
        Animation prevAnimation = AnimationItem;
        Animation prevBasicAnimation = BasicAnimationItem;
        Transform prevRotationTransform = null;
        if (GOProperties != null)
        {
            prevRotationTransform = GOProperties.RotationTransform;
        }

        ResetLODItems();

        SetActiveLOD(prevAnimation, prevBasicAnimation, prevRotationTransform);

        UpdateStoragePrefab();
    }

	LODScript _lodScript = null;
	bool _lodScriptInited = false;
	/// <summary>
	/// Cached until ResetGameObjectItems clears the flag. A null result is cached too, until the
	/// next model swap.
	/// </summary>
	public LODScript LODScript
	{
		get
		{
			if(!_lodScriptInited)
			{
				if(this.GameObject != null)
				{
					_lodScript = this.GameObject.GetComponent<LODScript>();
				}

				_lodScriptInited = true;
			}

			return _lodScript;
		}
	}

    /// <summary>
    /// The new LOD is activated before syncing and the previous one deactivated after, so the
    /// object is never left with no visible LOD.
    /// </summary>
    void SetActiveLOD(Animation previousAnimation, Animation previousBasicAnimation, Transform previousRotationTransform)
    {
        if (LODScript != null && LODScript.ActiveLOD != null)
        {
            LODScript.ActiveLOD.SetActive(true);

            SyncAllAnimations(previousAnimation, previousBasicAnimation, previousRotationTransform);

            if (LODScript.PreviousLOD != null && LODScript.ActiveLOD != LODScript.PreviousLOD)
            {
                LODScript.PreviousLOD.SetActive(false);
            }
        }
        else
        {
            SyncAllAnimations(previousAnimation, previousBasicAnimation, previousRotationTransform);
        }
    }

    /// <summary>
    /// Skipped for skinned LODs, which share animation state and need no copying.
    /// </summary>
    private void SyncAllAnimations(Animation previousAnimation, Animation previousBasicAnimation, Transform previousRotationTransform)
    {
        if (!SkinAnimationLods)
        {
            if (previousAnimation != null || previousBasicAnimation != null)
            {
                SynchronizeAnimation(previousAnimation, previousBasicAnimation);
            }

            if (previousRotationTransform != null)
            {
                SynchronizeRotation(previousRotationTransform);
            }
        }
    }

    /// <summary>
    /// Copies normalized time and speed from the clip that was playing under AnimationName. If the
    /// old clip was 40% through, the new one starts at 40%. The old components are then stopped.
    /// </summary>
    private void SynchronizeAnimation(Animation previousAnimation, Animation previousBasicAnimation)
    {
        Animation usePrev = previousAnimation == null ? previousBasicAnimation : previousAnimation;
        if (!string.IsNullOrEmpty(AnimationName) && usePrev != null && usePrev.IsPlaying(AnimationName))
        {
            float normalizedTime = 0.0f;
            float normalizedSpeed = 0.0f;
            if (usePrev[AnimationName] != null)
            {
                normalizedTime = usePrev[AnimationName].normalizedTime;
                normalizedSpeed = usePrev[AnimationName].normalizedSpeed;
            }
            if (previousAnimation != null && AnimationItem != null && AnimationItem[AnimationName] != null)
            {
                AnimationItem[AnimationName].normalizedTime = normalizedTime;
                AnimationItem[AnimationName].normalizedSpeed = normalizedSpeed;
                AnimationItem.Play(AnimationName);
            }
            if (previousBasicAnimation != null && BasicAnimationItem != null && BasicAnimationItem[AnimationName] != null)
            {
                BasicAnimationItem[AnimationName].normalizedTime = normalizedTime;
                BasicAnimationItem[AnimationName].normalizedSpeed = normalizedSpeed;
                BasicAnimationItem.Play(AnimationName);
            }
            if (previousAnimation != null)
            {
                previousAnimation.Stop();
            }
            if (previousBasicAnimation != null)
            {
                previousBasicAnimation.Stop();
            }
        }
    }

    private void SynchronizeRotation(Transform previousRotationTransform)
    {
        if (previousRotationTransform == null || RotationTransform == null)
        {
            return;
        }

        RotationTransform.rotation = previousRotationTransform.rotation;
    }

    private void SynchronizeRotationBasic(Transform previousRotationTransform)
    {
        if (previousRotationTransform == null || RotationTransformBasic == null)
        {
            return;
        }

        RotationTransformBasic.rotation = previousRotationTransform.rotation;
    }

    ObjectPropertiesCommon _goPropertiesCommon = null;
	bool _goPropertiesCommonInited = false;
    /// <summary>
    /// Root-level properties component. Most pass-through getters below return null, false or a
    /// default when it is missing.
    /// </summary>
    public ObjectPropertiesCommon GOPropertiesCommon
	{
		get
		{
			if(!_goPropertiesCommonInited)
			{
				_goPropertiesCommon = null;
				if(this.GameObject != null)
				{
					_goPropertiesCommon = this.GameObject.GetComponent<ObjectPropertiesCommon>();
				}

				_goPropertiesCommonInited = true;
			}

			return _goPropertiesCommon;
		}
	}

	public UnityEngine.Transform[] LaserEveryAttackTransforms
	{
		get 
		{
			if(this.GOPropertiesCommon != null)
			{
				return this.GOPropertiesCommon.LasersEveryAttack;
			}

			return null;
		}
	}
	
	public UnityEngine.Transform[] LaserContinuousAttackTransforms
	{
		get 
		{
			if(this.GOPropertiesCommon != null)
			{
				return this.GOPropertiesCommon.LasersContinuousAttack;
			}
			
			return null;
		}
	}

	public bool LasersRotateToTarget
	{
		get 
		{
			if(this.GOPropertiesCommon != null)
			{
				return this.GOPropertiesCommon.LasersRotateToTarget;
			}
			
			return false;
		}
	}

	/// <summary>
	/// Falls back to the overridable DefaultBuildsiteOffset, which is zero in the base.
	/// </summary>
	public Vector3 BuildsiteOffset
	{
		get 
		{
			if(this.GOPropertiesCommon != null)
			{
				return this.GOPropertiesCommon.BuildsiteOffset;
			}
			
			return DefaultBuildsiteOffset;
		}
	}

	public UnityEngine.Transform ObjectTransform
	{
		get 
		{
			if(this.GOPropertiesCommon != null)
			{
				return this.GOPropertiesCommon.ObjectTransform;
			}
			
			return null;
		}
	}

    WallProperties _wallProperties = null;
	bool _wallPropertiesInited = false;
    /// <summary>
    /// Lazily fetched wall component. The tower and segment getters below return null when the
    /// prefab is not a wall.
    /// </summary>
    public WallProperties WallPropertiesScript
    {
        get
        {
            if (!_wallPropertiesInited)
            {
                _wallProperties = null;
                if (GameObject != null)
                {
                    _wallProperties = GameObject.GetComponent<WallProperties>();
                }

				_wallPropertiesInited = true;
            }

            return _wallProperties;
        }
    }

    public UnityEngine.Transform TowerTransform
    {
        get
        {
            if (WallPropertiesScript != null)
            {
                return WallPropertiesScript.Tower;
            }

            return null;
        }
    }

    public UnityEngine.Transform WallXTransform
    {
        get
        {
            if (WallPropertiesScript != null)
            {
                return WallPropertiesScript.WallX;
            }

            return null;
        }
    }

    public UnityEngine.Transform WallZTransform
    {
        get
        {
            if (WallPropertiesScript != null)
            {
                return WallPropertiesScript.WallZ;
            }

            return null;
        }
    }

    public UnityEngine.Transform LongWallXTransform
    {
        get
        {
            if (WallPropertiesScript != null)
            {
                return WallPropertiesScript.LongWallX;
            }

            return null;
        }
    }

    public UnityEngine.Transform LongWallZTransform
    {
        get
        {
            if (WallPropertiesScript != null)
            {
                return WallPropertiesScript.LongWallZ;
            }

            return null;
        }
    }

	public UnityEngine.Transform DamagePoint
	{
		get 
		{
			if(this.GOPropertiesCommon != null)
			{
				return this.GOPropertiesCommon.DamagePoint;
			}
			
			return null;
		}
	}

	public virtual UnityEngine.Vector3 BubbleOffset
	{
		get 
		{
			if(this.GOPropertiesCommon != null)
			{
				return this.GOPropertiesCommon.BubbleOffset;
			}
			
			return Vector3.zero;
		}
	}

	/// <summary>
	/// Not cached, so GetComponent runs on every access.
	/// </summary>
	public SelectionWidthHeight SelectionWidthHeight
	{
		get 
		{
			if(GameObject != null)
			{
				return GameObject.GetComponent<SelectionWidthHeight>();
			}
			
			return null;
		}
	}

	public bool SkinAnimationLods 
	{
		get 
		{
			if(this.GOPropertiesCommon != null)
			{
				return GOPropertiesCommon.SkinAnimationLods;
			}
			
			return false;
		}
	}

	public bool RotateToTargetDamagePoint
	{
		get 
		{
			if(this.GOPropertiesCommon != null)
			{
				return this.GOPropertiesCommon.RotateToTargetDamagePoint;
			}
			
			return false;
		}
	}

    public float TurretRotationAroundUpAngle
    {
        get
        {
            if (GOPropertiesCommon != null)
            {
                return GOPropertiesCommon.TurretRotationAroundUpAngle;
            }

            return 0.0f;
        }
    }

    public float TurretAngleSpeed
    {
        get
        {
            if (GOPropertiesCommon != null)
            {
                return GOPropertiesCommon.TurretAngleSpeed;
            }

            return 0.0f;
        }
    }

    public Transform RotationTransformBasic
    {
        get
        {
            if (GOPropertiesCommon != null)
            {
                return GOPropertiesCommon.RotationTransform;
            }

            return null;
        }
    }

    public Transform VerticalRotationTransformBasic
	{
		get 
		{
			if(this.GOPropertiesCommon != null)
			{
				return this.GOPropertiesCommon.VerticalBasicRotationTransform;
			}
			
			return null;
		}
	}

	public UnityEngine.Transform BasicTransform
	{
		get 
		{
			if(this.GOPropertiesCommon != null)
			{
				return GOPropertiesCommon.BasicTransform;
			}
			
			return null;
		}
	}

    protected Animation _basicAnimationItem = null;
	bool _basicAnimationItemInited = false;

    /// <summary>
    /// Animation found on the root's basic transform. Used alongside, or instead of, the LOD's main
    /// animation.
    /// </summary>
    public Animation BasicAnimationItem
	{
		get 
		{
			if(!_basicAnimationItemInited)
			{
				_basicAnimationItem = null;
				if(BasicTransform != null)
				{
                    _basicAnimationItem = BasicTransform.GetComponent<Animation>();
				}

				_basicAnimationItemInited = true;
			}

			return _basicAnimationItem;
		}
	}

	public UnityEngine.Transform[] WorkingTransforms
	{
		get 
		{
			if(this.GOPropertiesCommon != null)
			{
				return GOPropertiesCommon.WorkingTransforms;
			}
			
			return null;
		}
	}

	public UnityEngine.Transform[] DisabledOnFreezeTransforms
	{
		get 
		{
			if(this.GOPropertiesCommon != null)
			{
				return GOPropertiesCommon.DisabledOnFreezeTransforms;
			}
			
			return null;
		}
	}

	public UnityEngine.Transform[] DisabledOnSelectTransforms
	{
		get 
		{
			if(this.GOPropertiesCommon != null)
			{
				return GOPropertiesCommon.DisabledOnSelectTransforms;
			}
			
			return null;
		}
	}

	public string ModelMovementAlgortihmName 
	{
		get 
		{
			if(this.GOPropertiesCommon != null)
			{
				return GOPropertiesCommon.ModelMovementAlgorithmName;
			}
			
			return string.Empty;
		}
	}
	
	public string[] AttackAnimationsList
	{
		get 
		{
			if(this.GOPropertiesCommon != null)
			{
				return GOPropertiesCommon.AttackAnimationsList;
			}
			
			return null;
		}
	}
	
	public string[] IdleAnimationsList
	{
		get 
		{
			if(this.GOPropertiesCommon != null)
			{
				return GOPropertiesCommon.IdleAnimationsList;
			}
			
			return null;
		}
	}
	
	public string[] MovementAnimationsList
	{
		get 
		{
			if(this.GOPropertiesCommon != null)
			{
				return GOPropertiesCommon.MovementAnimationsList;
			}
			
			return null;
		}
	}
	
	public string[] DieAnimationsList
	{
		get 
		{
			if(this.GOPropertiesCommon != null)
			{
				return GOPropertiesCommon.DieAnimationsList;
			}
			
			return null;
		}
	}
	
	public string[] FlyingTargetAttackAnimationsList
	{
		get 
		{
			if(this.GOPropertiesCommon != null)
			{
				return GOPropertiesCommon.FlyingTargetAttackAnimationsList;
			}
			
			return null;
		}
	}
	
	public string[] SelfDestroyAnimationsList
	{
		get 
		{
			if(this.GOPropertiesCommon != null)
			{
				return GOPropertiesCommon.SelfDestroyAnimationsList;
			}
			
			return null;
		}
	}
	
	public string[] ActivationAnimationsList
	{
		get 
		{
			if(this.GOPropertiesCommon != null)
			{
				return GOPropertiesCommon.ActivationAnimationsList;
			}
			
			return null;
		}
	}
	
	public string[] WorkingAnimationsList
	{
		get 
		{
			if(this.GOPropertiesCommon != null)
			{
				return GOPropertiesCommon.WorkingAnimationsList;
			}
			
			return null;
		}
	}

	public float AnimationsPerCell
	{
		get 
		{
			if(this.GOPropertiesCommon != null)
			{
				return GOPropertiesCommon.AnimationsPerCell;
			}
			
			return 1.0f;
		}
	}

	ObjectProperties _goProperties = null;
	bool _goPropertiesInited = false;
	/// <summary>
	/// Properties of the active LOD, cleared on every LOD change by ResetLODItems.
	/// </summary>
	public ObjectProperties GOProperties
	{
		get
		{
			if(!_goPropertiesInited)
			{
				_goProperties = null;
				if(LODScript != null && LODScript.ActiveLOD != null)
				{
					_goProperties = LODScript.ActiveLOD.GetComponent<ObjectProperties>();
				}

				_goPropertiesInited = true;
			}

			return _goProperties;
		}
	}

	public UnityEngine.Transform MainTransform
	{
		get 
		{
			if(this.GOProperties != null)
			{
				return GOProperties.MainTransform;
			}
			
			return null;
		}
	}

	public UnityEngine.Transform RotationTransform
	{
		get 
		{
			if(this.GOProperties != null)
			{
				return GOProperties.RotationTransform;
			}
			
			return null;
		}
	}

	public UnityEngine.Transform VerticalRotationTransform
	{
		get 
		{
			if(this.GOProperties != null)
			{
				return this.GOProperties.VerticalRotationTransform;
			}
			
			return null;
		}
	}

    protected Animation _animationItem = null;
	bool _mainAnimationItemInited = false;
    /// <summary>
    /// Animation on the active LOD's main transform. PlayAnimationForCurrentState prefers it to the
    /// basic animation when looking up clip state.
    /// </summary>
    public Animation AnimationItem
	{
		get 
		{
			if(!_mainAnimationItemInited)
			{
				_animationItem = null;
				if(MainTransform != null)
				{
                    _animationItem = MainTransform.GetComponent<Animation>();
				}

				_mainAnimationItemInited = true;
			}

			return _animationItem;
		}
	}

	FillStages _fillStagesScript = null;
	bool _fillStagesScriptInited = false;
	/// <summary>
	/// Fill-stage setup of the active LOD. Storage visuals go through it in UpdateStoragePrefab.
	/// </summary>
	public FillStages FillStagesScript
	{
		get 
		{
			if(!_fillStagesScriptInited)
			{
				_fillStagesScript = null;
				if(LODScript != null && LODScript.ActiveLOD != null)
				{
					_fillStagesScript = LODScript.ActiveLOD.GetComponent<FillStages>();
				}
				_fillStagesScriptInited = true;
			}

			return _fillStagesScript;
		}
	}
	
	public Transform[] FillingStages
	{
		get 
		{			
			if(FillStagesScript != null)
			{
				return FillStagesScript.FillingStages;
			}
			
			return null;
		}	
	}
	
	public bool UseHeights
	{
		get 
		{
			if(FillStagesScript != null)
			{
				return FillStagesScript.UseHeights;
			}
			
			return false;
		}
	}
	
	public float MinHeight
	{
		get 
		{
			if(FillStagesScript != null)
			{
				return FillStagesScript.MinHeight;
			}
			
			return 0.0f;
		}
	}
	
	public float MaxHeight
	{
		get 
		{
			if(FillStagesScript != null)
			{
				return FillStagesScript.MaxHeight;
			}
			
			return 0.0f;
		}
	}

	/// <summary>
	/// In dead or self-destroy states with an effect spawned, the effect's animation is what
	/// counts. Otherwise the main animation is checked, then the basic one.
	/// </summary>
	public virtual bool IsAnimationPlaying()
	{
		if(((this.ObjState is DeadState) && this._destroyEffect != null) || ((this.ObjState is SelfDestroyState) && this._selfDestroyEffect != null))
		{
			return CheckDeadAndSelfDestroyStatesAnimation();
		}

		if(AnimationItem != null)
		{
			return AnimationItem.isPlaying;
		}
		
		if(BasicAnimationItem != null)
		{
			return BasicAnimationItem.isPlaying;
		}
		
		return false;
	}

	/// <summary>
	/// Takes the controller from the model only once. ReleaseGameObject and Clear null the field so
	/// the next model supplies its own.
	/// </summary>
	protected virtual void InitEffectsController()
	{
		if(this.GameObject == null || this.EffectsController != null)
		{
			return;
		}

		this.EffectsController = this.GameObject.GetComponent<EffectsControllerBase>();
	}

	public void ApplyAllRepeatableEffects()
	{
        ApplyRepeatableEffects();
	}

	/// <summary>
	/// Start and stop run in mirror order: effects come up before the animation starts, and the
	/// animation stops before effects go down.
	/// </summary>
	public virtual void StartAnimationAndStateBasedEffects()
	{
		EnableCurrentStateEffects();
		ApplyRepeatableEffects();
		PlayAnimationForCurrentState();
	}

	public virtual void StopAnimationAndStateBasedEffects()
	{
		StopAnimation();
		DisableRepeatableEffects();
		DisableCurrentStateEffects();
	}

	protected virtual void StopAnimation()
	{
		if(this.AnimationItem != null)
		{
			this.AnimationItem.Stop();
		}
		
		if(this.BasicAnimationItem != null)
		{
			this.BasicAnimationItem.Stop();
		}
	}

    public void RewindAnimationOnKey(bool in_rewindOnEnd)
    {
        RewindAnimationOnKeyByName(in_rewindOnEnd, AnimationName);
    }

    public void RewindAnimationOnKeyByName(bool in_rewindOnEnd, string animationName)
    {
        if (this.AnimationItem != null)
        {
            ResetAnimationClipByName(this.AnimationItem, this.AnimationItem.GetClip(animationName), in_rewindOnEnd);
        }

        if (this.BasicAnimationItem != null)
        {
            ResetAnimationClipByName(this.BasicAnimationItem, this.BasicAnimationItem.GetClip(animationName), in_rewindOnEnd);
        }
    }

    /// <summary>
    /// Samples the clip at its own length, which poses the object on the clip's last frame.
    /// </summary>
    public static void ResetAnimationClipByName(Animation in_animation, AnimationClip in_clip, bool in_rewindOnEnd)
    {
        if (in_clip != null && in_animation.gameObject != null)
        {
            in_animation.gameObject.SampleAnimation(in_clip, in_clip.length);
        }
    }

	public virtual void ApplyRepeatableEffects()
	{		
	}	
	
	public virtual void DisableRepeatableEffects()
	{	
	}
	
	public virtual void DisableCurrentStateEffects()
	{	
	}
	
	public virtual void EnableCurrentStateEffects()
	{			
	}

	public virtual string GetAnimationForCurrentState()
	{
		return string.Empty;
	}

	protected void DisableAllComponents()
	{
		DisableTransform(ObjectTransform);
	}

	public void DisableTransform(UnityEngine.Transform transform)
	{
		if(transform != null)
		{
			transform.gameObject.SetActive(false);
		}
	}

	public void EnableTransform(UnityEngine.Transform transform)
	{
		if(transform != null)
		{
			transform.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// The integer Random.Range excludes its upper bound, so any index from 0 to len-1 can be
	/// picked. A null or empty list gives an empty name.
	/// </summary>
	public string SelectRandomAnimation(string[] animationList)
	{
		if(animationList == null)
		{
			return string.Empty;
		}
		
		int len = animationList.Length;
		string selectedAnimation = string.Empty;
		
		if(len > 0)
		{
			int rnd = UnityEngine.Random.Range(0, len);
			selectedAnimation = animationList[rnd];
		}
		
		return selectedAnimation;
	}

    public void ForcedAnimationAction(long time)
    { }

    public bool ForceAnimation { get; set; }
    public string ForcedAnimationName { get; set; }

    /// <summary>
    /// Flags are cleared first, so any failure leaves no forced clip behind. On success it returns
    /// the clip length in milliseconds: a 1.25 s clip returns 1250.
    /// </summary>
    public int SetForcedAnimation(string[] animationsNames)
    {
        ForceAnimation = false;
        ForcedAnimationName = string.Empty;

        string animation = SelectRandomAnimation(animationsNames);

        if (string.IsNullOrEmpty(animation))
        {
            return 0;
        }

        Animation anim = AnimationItem ?? BasicAnimationItem;

        if (anim == null)
        {
            return 0;
        }

        AnimationState state = anim[animation];

        if (state == null)
        {
            return 0;
        }

        ForceAnimation = true;
        ForcedAnimationName = animation;

        return Mathf.FloorToInt(state.length * 1000.0f);
    }

	/// <summary>
	/// The forced clip replaces the state clip for one call only. Clip speed is scaled so the clip
	/// fits the action's period: a 2 s clip over a 1000 ms period plays at speed 2. Setup is
	/// skipped while NextAction is unchanged, except that a null NextAction recreates the
	/// placeholder each call and so always replays.
	/// </summary>
	public void PlayAnimationForCurrentState()
	{
		AnimationName = GetAnimationForCurrentState();

        if (ForceAnimation && !string.IsNullOrEmpty(ForcedAnimationName))
        {
            AnimationName = ForcedAnimationName;
            ForceAnimation = false;
        }

		if(this.AnimationItem != null || this.BasicAnimationItem != null)
		{
			if(SpecialAnimationCase())
			{ // castomised case
				return;
			}
			float realSpeed = 1.0f;
			if(_animationAction == null)
			{
				// A placeholder differs from any real NextAction, which forces setup the first
				// time.
				_animationAction = new AIAction(0, Vector3.zero, null, 0, true, false, false, Vector3.zero);
			}

			if(!string.IsNullOrEmpty(AnimationName))
			{
				if(_animationAction != NextAction || (NextAction != null && NextAction.CheckAnimations))
				{
					_animationAction = NextAction;

					float realPeriod = 1.0f;
					AnimationState state = null;
					if(this.AnimationItem != null)
					{
                        state = this.AnimationItem[AnimationName];
					}
					if(this.BasicAnimationItem != null && state == null)
					{
                        state = this.BasicAnimationItem[AnimationName];
					}

    				float additionalTime = 0.0f;

					if ( IsGeneralAttackState() )
					{
						additionalTime = GlobalConstants.TargetFrameTime();
					}
				
					if(state != null)
					{
						if (NextAction != null && !NextAction.KeepLastAnimationSpeed)
						{
							if ( !IsGeneralAttackState() || state.wrapMode != WrapMode.Loop)	// From bug #24897 - Slow animation of attacking
							{
								// Attack clips that loop keep their natural length so they do not
								// slow down. Other cases stretch the clip to the action period.
								realPeriod = NextAction.Period / 1000.0f;
							}
							else
							{	
                                realPeriod = state.length + additionalTime;
							}
						}
						else
						{
                            realPeriod = state.length + additionalTime;
						}

                        // A period of zero or near zero falls back to normal speed instead of
                        // dividing by zero.
                        realSpeed = realPeriod < float.Epsilon ? 1.0f : (state.length + additionalTime) / realPeriod;

						Unit u = this as Unit;
						
						MapObjectType type = GetObjectType();
						
						if(type == MapObjectType.Unit || type == MapObjectType.Drone)
						{
							if(IsGeneralMovingState() && Array.IndexOf(MovementAnimationsList, state.name) != -1)
							{
								// Walking clips for ground units scale with distance moved. A
								// logical distance of 200 gives 2 cells, so speed is multiplied by
								// AnimationsPerCell times 4, then by the physical-to-logical
								// distance ratio.
								if(u != null && u.IsFlying)
								{	//correct fly unit jerks (flying to the sky - it derpends the speed)
									realSpeed = realSpeed / 5.0f;
								}
								else
								{
									float distanceInCells = u.GetLogicalDistance() / 100.0f;
									realSpeed *= AnimationsPerCell * distanceInCells * distanceInCells;          //square power for L2 targeting algorithm
									realSpeed *= GetPhysicalLogicalDistanceRatio();
								}
							}
						}
						
						// Binds as (non-unit and builder or visit) or dead. Dead objects in any
						// mode get up to ±20% random speed, so identical objects do not move in
						// lockstep.
						if(GetObjectType() != MapObjectType.Unit && (MonoSingleton<App>.isInstantinated && MonoSingleton<App>.get.BuilderOrVisit()) || this.ObjState is DeadState)
						{
							realSpeed += UnityEngine.Random.Range(-0.2f, 0.2f) * realSpeed;
						}

						if (realSpeed > 0f)
						{
                            state.speed = realSpeed;
						}
						else
						{
							state.speed = 0f;
						}

					}
					
					bool raiseEvent = false;
					if(this.AnimationItem != null &&
					   this.AnimationItem[AnimationName] != null )
					{
						// Play does not restart a clip that is already playing, so a playing
						// non-looping clip is stopped first to replay it from the start.
						if( this.AnimationItem.IsPlaying( AnimationName ) &&
						  this.AnimationItem[AnimationName].wrapMode != WrapMode.Loop)
						{
							this.AnimationItem.Stop();
						}
						this.AnimationItem.Play(AnimationName);

						raiseEvent = true;
					}	

					if(this.BasicAnimationItem != null &&
					this.BasicAnimationItem[AnimationName] != null)
					{
						if( this.BasicAnimationItem.IsPlaying( AnimationName ) &&
						  this.BasicAnimationItem[AnimationName].wrapMode != WrapMode.Loop)
						{
							this.BasicAnimationItem.Stop();
						}
						// The basic animation gets the speed set explicitly. The main animation's
						// speed was already set through state when it owned the clip.
						this.BasicAnimationItem[AnimationName].speed = realSpeed;
						this.BasicAnimationItem.Play(AnimationName);	

						raiseEvent = true;
					}
					
					if(raiseEvent)
					{
						EffectsControllerBaseHelper.OnAnimationChange(EffectsController, this, AnimationName);
					}
				}
			}
		}
	}


	protected bool IsGeneralAttackState()
	{
		return (this.ObjState is AttackState) || (this.ObjState is HealingState) || (this.ObjState is DefendState);
	}
	protected bool IsGeneralMovingState()
	{
		return (this.ObjState is MovingState) || (this.ObjState is RoamingState) || (this.ObjState is HurryUpState);
	}

	protected virtual bool SpecialAnimationCase()
	{	// customised case for animation playing
		return false;
	}

	/// <summary>
	/// Replays the state animation when either animation component has stopped. Dead and
	/// self-destroy states are left alone.
	/// </summary>
	protected virtual void CheckAnimation()
	{
		if(this.ObjState is DeadState || this.ObjState is SelfDestroyState)
		{// no need to check animation here
			return;
		}
		
		if( (this.AnimationItem != null && !this.AnimationItem.isPlaying) || 
			(this.BasicAnimationItem != null && !this.BasicAnimationItem.isPlaying))
		{
			this.PlayAnimationForCurrentState();
		}
	}

	/// <summary>
	/// Ratio of world distance to the action's destination, scaled by 100 to match logical units,
	/// over the unit's logical distance. A value above 1 means the model trails its logical
	/// position, which speeds up walking clips. Returns 1 when there is no action, unit, next point
	/// or model.
	/// </summary>
	public float GetPhysicalLogicalDistanceRatio()
	{
		if(NextAction == null)
		{
			return 1.0f;
		}

		Unit u = (this as Unit);
		if(u == null || u.NextPoint == null)
		{
			return 1.0f;
		}

		if(ObjectTransform == null)
		{
			return 1.0f;
		}

		float physicalDistance = (ObjectTransform.position - NextAction.Destination).magnitude * 100.0f;
		float logicalDistance = u.GetLogicalDistance();

		return physicalDistance / logicalDistance;
	}

	/// <summary>
	/// Fetches and caches the destroy animation from whichever effect matches the current state.
	/// Returns false when neither applies.
	/// </summary>
	bool CheckDeadAndSelfDestroyStatesAnimation()
	{
		bool deadState = this.ObjState is DeadState;
		bool selfDestroyState = this.ObjState is SelfDestroyState;

		if(deadState && this._destroyEffect != null)
		{
			if(this._destroyAnimationItem == null)
			{
				this._destroyAnimationItem = this._destroyEffect.GetComponent<Animation>();
			}
			
			if(_destroyAnimationItem != null)
			{
				return this._destroyAnimationItem.isPlaying;
			}
		}
		else if(selfDestroyState && this._selfDestroyEffect != null)
		{
			if(this._destroyAnimationItem == null)
			{
				this._destroyAnimationItem = this._selfDestroyEffect.GetComponent<Animation>();
			}
			
			if(_destroyAnimationItem != null)
			{
				return this._destroyAnimationItem.isPlaying;
			}
		}

		return false;
	}

	/// <summary>
	/// The old state's Leave runs before the new state's Enter. The movement functions then restart
	/// from the current cell. StateChanged is not raised for the WaitForNormal to Normal or
	/// TurretIdle step, or when doNotRaiseEvent is set.
	/// </summary>
	public void SetState(GameObjectState newState, bool doNotRaiseEvent = false)
	{
		GameObjectState prevState = this._objState;

		// doNotRaiseEvent - for case when the enemy units are in battle from the start - we should not show health bars
		bool needRaise = (this._objState is WaitForNormalState && (newState is NormalState || newState is TurretIdleState )) || doNotRaiseEvent;

		if(this._objState != null)
		{
			this._objState.Leave();
		}
		
		this._objState = newState;
		
		if(this._objState != null)
		{
			this._objState.Enter();
		}

		if(this.Function != null && this.Position != null)
		{
			Function.StartPoint = Position.ToVector3_XZ();
		}

		if(this.BulletFunctions != null && this.Position != null)
		{
			for(int i = 0; i < BulletFunctions.Length; ++i)
			{
				BulletFunctions[i].StartPoint = Position.ToVector3_XZ();
			}
		}

		if(!needRaise)
		{
			OnStateChanged();
		}

		if(this is Unit && prevState is MovingState && newState is ActivationState)
		{
			(this as Unit).OnUnitMoved();
		}
	}

	/// <summary>
	/// With checkAt, the state advances only on the tick the pending action is scheduled for. With
	/// no pending action it always advances.
	/// </summary>
	public void Update(long at, bool checkAt = true)
    {
        if (checkAt && NextAction != null && NextAction.At != at)
        {
			return;
		}

		// AIactions should not be invoked before states Leave and Enter calls
		if(this._objState != null)
		{
			this._objState.Update();
		}
	}

	/// <summary>
	/// Flags the XZ target for MoveXZ. Drone bays also ask MoveXZ to drag their repair circle
	/// along.
	/// </summary>
	public Vector3 DestinationXZ
	{
		get
		{
			return this._destinationXZ;
		}
		set
		{
			_destinationXZUpdated = true;
			
			this._destinationXZ = value;

			m_needUpdateRepairCircleEffectOnMove = IsDroneBay();
		}
	}

    private void OnDestinationYChanged()
	{
		if(DestinationYChanged != null)
		{
			DestinationYChanged(this);
		}
	}

    /// <summary>
    /// Unlike XZ, a new Y target is announced to DestinationYChanged listeners at once.
    /// </summary>
    public Vector3 DestinationY
	{
		get
		{
			return this._destinationY;
		}
		set
		{
			_destinationYUpdated = true;
			
			this._destinationY = value;

            this.OnDestinationYChanged();
		}
	}

    public CallbackMapObject DestinationYChanged;

	protected bool _destinationXZUpdated = false;
	protected bool _destinationYUpdated = false;
	FreezeState _freezeState = null;
	bool _wasFreezed = false;

	/// <summary>
	/// Swaps in the cached FreezeState without calling SetState, so no Leave, Enter or StateChanged
	/// happens. The frozen animation and effects play, then the real state is put back. _wasFreezed
	/// makes repeated calls do nothing.
	/// </summary>
	public void Freeze()
	{
		if(!_wasFreezed)
		{
			StopAnimationAndStateBasedEffects();

			if(this._freezeState == null)
			{
				this._freezeState = new FreezeState(this);
			}
			
			GameObjectState state = this.ObjState;
			
			this._objState = this._freezeState;
			
			PlayAnimationForCurrentState();
			ApplyAllRepeatableEffects();
			
			DisableFreezeTransforms();

			this._objState = state;

			_wasFreezed = true;
		}
	}

	/// <summary>
	/// Restarts animation and effects for the real state. It does not re-enable the freeze-hidden
	/// parts.
	/// </summary>
	public void Unfreeze()
	{
		if(_wasFreezed)
		{
			StartAnimationAndStateBasedEffects();

			_wasFreezed = false;
		}
	}

	bool _retreatEffectInstantiated = false;
	
	/// <summary>
	/// While waiting to retreat, each call has a 1 in 10 chance to spawn the retreat effect, and it
	/// spawns only once. The model then moves, its animation is checked and, where the condition
	/// holds, builder-style lerping runs.
	/// </summary>
	public void RenderModel()
	{
		if (ObjState is ReadyToRetreatState &&
			 !_retreatEffectInstantiated &&
			UnityEngine.Random.Range(0, 10) == 0)
		{
			_retreatEffectInstantiated = true;
			InstatiateRetreatEffect();
		}

		MoveModel();
		
		//  Fixes issue #26972
		if (NextAction == null || NextAction.CheckAnimations)
		{
			CheckAnimation();
		}

		MapObjectType type = GetObjectType();

		// Binds as (not the two excluded classes, in builder or visit, not a unit) or wall. Walls
		// therefore lerp in every mode.
		if(ClassId != 90100 && ClassId != 90200 && MonoSingleton<App>.get.BuilderOrVisit() && type != MapObjectType.Unit ||
			type == MapObjectType.Wall)
		{
			MoveModelBuilderScene();
		}
	}

	protected virtual void InstatiateRetreatEffect(){}

	protected void EnableWorkingTransforms()
	{
		if(WorkingTransforms != null)
		{
			for(int i = 0; i < WorkingTransforms.Length; ++i)
			{
				this.EnableTransform(WorkingTransforms[i]);
			}
		}
	}

	protected void DisableWorkingTransforms()
	{
		if(WorkingTransforms != null)
		{
			for(int i = 0; i < WorkingTransforms.Length; ++i)
			{
				this.DisableTransform(WorkingTransforms[i]);
			}
		}
	}

	/// <summary>
	/// Freeze-hidden parts come back only outside construction, cancel and waiting states. The
	/// disable counterpart also hides them while frozen.
	/// </summary>
	protected void EnableFreezeTransformsIfNeeded()
	{
		if(!(this.ObjState is BuildingProcessState) && !(this.ObjState is BuildingCancelState) && !(this.ObjState is WaitForNormalState))
		{
			this.EnableFreezeTransforms();
		}
	}
	
	protected void DisableFreezeTransformsIfNeeded()
	{
		if((this.ObjState is BuildingProcessState) || (this.ObjState is BuildingCancelState) || (this.ObjState is FreezeState) || (this.ObjState is WaitForNormalState))
		{
			this.DisableFreezeTransforms();
		}
	}

	protected void DisableFreezeTransforms()
	{
		if(DisabledOnFreezeTransforms != null)
		{
			for(int i = 0; i < DisabledOnFreezeTransforms.Length; ++i)
			{
				this.DisableTransform(DisabledOnFreezeTransforms[i]);
			}
		}		
	}	
	
	protected void EnableFreezeTransforms()
	{
		if(DisabledOnFreezeTransforms != null)
		{
			for(int i = 0; i < DisabledOnFreezeTransforms.Length; ++i)
			{
				this.EnableTransform(DisabledOnFreezeTransforms[i]);
			}
		}		
	}
	
	public void LiftUpWithSound()
	{
        MapView.PlaySound2D(string.Format("{0}.{1}", "buildings", "take"));
		LiftUp();
	}

	/// <summary>
	/// Each lift method only sets a Y target (2, BIG_HEIGHT or 0) and does nothing without a model.
	/// The movement itself happens in MoveY.
	/// </summary>
	public void LiftUp()
	{
		if(this.ObjectTransform == null)
		{
			return;
		}

		this.DestinationY = new Vector3(this.ObjectTransform.position.x, 2.0f, this.ObjectTransform.position.z);

        OnLiftUp();
	}
	
	public void LiftUpHigh()
	{
		if(this.ObjectTransform == null)
		{
			return;
		}
		
        this.DestinationY = new Vector3(this.ObjectTransform.position.x, BIG_HEIGHT, this.ObjectTransform.position.z);

        OnLiftUp();
	}

    /// <summary>
    /// Parents the buildsite to the model so it rises with it. OnMoveYCompleted detaches it once
    /// the model lands at 0.
    /// </summary>
    protected virtual void OnLiftUp()
    {
        LinkBuilsiteTransformToObject();
    }
	
	public void LiftDownWithSound()
	{
        MapView.PlaySound2D(string.Format("{0}.{1}", "buildings", "placed"));
		LiftDown();
	}
	
    public void LiftDown()
	{
		if(this.ObjectTransform == null)
		{
			return;
		}

		this.DestinationY = new Vector3(this.ObjectTransform.position.x, 0.0f, this.ObjectTransform.position.z);

        OnLiftDown();
	}

    protected virtual void OnLiftDown()
    { }

	public void SetDestinationXZ (Vector3 destination)
	{
		if(this.GameObject == null)
		{
			return;
		}
		
		this.DestinationXZ = destination;
	}

	private void MoveModelBuilderScene ()
	{
		this.MoveXZ();
		this.MoveY();
	}

    /// <summary>
    /// Landing exactly at height 0 detaches the buildsite and shows the parts hidden during
    /// construction. MoveYCompletedCallback always receives false.
    /// </summary>
    private void OnMoveYCompleted()
    {
        if (this.DestinationY.y == 0)
        {
            UnlinkBuilsiteTransformToObject();
            UnhideBuilsiteTransform();
        }

        if (MoveYCompletedCallback != null)
        {
            MoveYCompletedCallback(this, false);
        }
    }

    public CallbackMapObjectBool MoveYCompletedCallback;

    /// <summary>
    /// Eases toward the target: each frame closes smoothDeltaTime/0.2 of the remaining gap, about
    /// 8% at 60 fps. Once within HEIGHT_EPSILON, or when there is no model, it snaps, clears the
    /// flag and reports completion.
    /// </summary>
    protected virtual void MoveY()
	{
		if(!this._destinationYUpdated)
		{
			return;
		}
		
		if(ObjectTransform == null || Mathf.Abs(this.ObjectTransform.transform.position.y - this.DestinationY.y) < HEIGHT_EPSILON)
		{
			if(this.ObjectTransform != null)
			{
				Vector3 pos = this.ObjectTransform.transform.position;
				pos.y = this.DestinationY.y;
				
				this.ObjectTransform.transform.position = pos;
			}
			
			this._destinationYUpdated = false;

            OnMoveYCompleted();

			return;
		}
		
		Vector3 newPos = new Vector3(this.ObjectTransform.position.x, this.DestinationY.y, this.ObjectTransform.position.z);
		float time = Time.smoothDeltaTime / 0.2f;
		
		this.ObjectTransform.position = Vector3.Lerp(this.ObjectTransform.position, newPos, time);
	}

	/// <summary>
	/// Moves the root object, not the model, and keeps its Y. It stops once both x and z are within
	/// HEIGHT_EPSILON of the target.
	/// </summary>
	protected virtual void MoveXZ()
	{
		if(!this._destinationXZUpdated)
		{
			return;
		}
		
		if(GameObject == null || (Mathf.Abs(this.GameObject.transform.position.x - this.DestinationXZ.x) < HEIGHT_EPSILON && Mathf.Abs(this.GameObject.transform.position.z - this.DestinationXZ.z) < HEIGHT_EPSILON))
		{
			this._destinationXZUpdated = false;
			return;
		}
		
		Vector3 newPos = new Vector3(this.DestinationXZ.x, this.GameObject.transform.position.y, DestinationXZ.z);
		float time = Time.smoothDeltaTime / 0.2f;
		
		this.GameObject.transform.position = Vector3.Lerp(this.GameObject.transform.position, newPos, time);

		if (this.m_needUpdateRepairCircleEffectOnMove)
		{
			SubsystemMgrBase<SelectRepairPlateRenderMgr>.instance.UpdateWaveCenterPos (this.GameObject.transform.position, false);
		}
	}

	public void MoveGameObjectToXZImmediate()
	{
		if(GameObject == null)
		{
			return;
		}

		Vector3 pos = GameObject.transform.position;
		pos.x = DestinationXZ.x;
		pos.z = DestinationXZ.z;

		GameObject.transform.position = pos;
	}

	public void MoveGameObjectToYImmediate()
	{
		if(ObjectTransform == null)
		{
			return;
		}

		Vector3 pos = ObjectTransform.transform.position;
		pos.y = DestinationY.y;
		
		this.ObjectTransform.transform.position = pos;
	}

    /// <summary>
    /// Snapshot taken in AfterInstantiate. MoveModel trusts these flags, so any model swap must be
    /// followed by AfterInstantiate or MoveModel acts on stale values.
    /// </summary>
    protected void InitGameObjectsFlags()
    {
        _objectTransformNotNull = ObjectTransform != null;
        _gameObjectNotNull = GameObject != null;
        _rotationTransformNotNull = RotationTransform != null;
        _rotationTransformBasicNotNull = RotationTransformBasic != null;
    }

	/// <summary>
	/// Null means never initialised, and reads as false.
	/// </summary>
	bool? _objectTransformNotNull = null;
    protected bool ObjectTransformNotNull
    {
        get
        {
            return _objectTransformNotNull.HasValue && _objectTransformNotNull.Value;
        }
    }

	bool? _gameObjectNotNull = null;
    protected bool GameObjectNotNull
    {
        get
        {
            return _gameObjectNotNull.HasValue && _gameObjectNotNull.Value;
        }
    }

	bool? _rotationTransformNotNull = null;
    protected bool RotationTransformNotNull
    {
        get
        {
            return _rotationTransformNotNull.HasValue && _rotationTransformNotNull.Value;
        }
    }

	bool? _rotationTransformBasicNotNull = null;
    protected bool RotationTransformBasicNotNull
    {
        get
        {
            return _rotationTransformBasicNotNull.HasValue && _rotationTransformBasicNotNull.Value;
        }
    }		

    /// <summary>
    /// The root takes the computed XZ while the model's local transform takes only Y. Ground units
    /// lose pitch and roll from the computed rotation, and a vertical turret part is aimed at the
    /// action's RotateTo point. Nothing moves without a pending action, a movement function and a
    /// model.
    /// </summary>
    public virtual void MoveModel()
    {

        if (NextAction != null && Function != null && ObjectTransformNotNull)
        {			
			bool rotationTransformBasicNotNull = RotationTransformBasicNotNull;
            Quaternion localRotation = RotationTransformBasic != null ? RotationTransformBasic.rotation : Quaternion.identity;

			Vector3 nextRotateTo = NextAction.RotateTo;
            if ( IsFlying == true)
			{	// droid whould move straightly without jerks
				// Flyers aim at their own current height so the rotation carries no pitch from
				// height changes.
				nextRotateTo.y = ObjectTransform.localPosition.y;
			}

            VectorQuaternionPair pair = Function.Calculate(NextAction.At, NextAction.Destination, this.GameObject.transform.position + ObjectTransform.localPosition, 
			                                               localRotation, NextAction.UseRotateTo, nextRotateTo);
			
            _xzVector.x= pair.Vector.x;
            _xzVector.z= pair.Vector.z;
			_xzVector.y = this.GameObject.transform.position.y;
			this.GameObject.transform.position = _xzVector;

			_yVector.y = pair.Vector.y; 
			this.ObjectTransform.localPosition = _yVector;

			
			Unit u = this as Unit;
			if (u != null && !u.IsFlying)
			{
				pair.Quaternion.x = 0.0f;
				pair.Quaternion.z = 0.0f;
			}
			
			if(rotationTransformBasicNotNull)
			{
                RotationTransformBasic.rotation = pair.Quaternion;
			}

			if (RotationTransformNotNull)
			{
				RotationTransform.rotation = pair.Quaternion;
			}
			
			Transform verticalRotationTransform = (this.VerticalRotationTransformBasic == null ? this.VerticalRotationTransform : this.VerticalRotationTransformBasic);
			if(verticalRotationTransform != null)
			{
				Vector3 direction = NextAction.RotateTo - verticalRotationTransform.position;
				Quaternion localVerticalRotation = GetRotationForVerticalTransforms(direction);

				if(this.VerticalRotationTransform != null)
				{
                    this.VerticalRotationTransform.localRotation = localVerticalRotation;
                }

				if(this.VerticalRotationTransformBasic != null)
                {
                    this.VerticalRotationTransformBasic.localRotation = localVerticalRotation;
				}
			}			
		}
	}

	/// <summary>
	/// Keeps only the x and w components of the look rotation, leaving a pitch about the local x
	/// axis.
	/// </summary>
	protected virtual Quaternion GetRotationForVerticalTransforms(Vector3 direction)
	{
		Quaternion result = Quaternion.LookRotation(direction);
		result.y = 0.0f;
		result.z = 0.0f;
		
		return result;
	}

	/// <summary>
	/// Both targets are set from the footprint centre; MoveXZ uses its x and z, MoveY its y.
	/// Obstacles do not move the back plate.
	/// </summary>
	public virtual void SyncModelPositionWithPosition()
	{
        Vector3 v = GetFixedPosition(Position, this.Width, this.Height);
		
		this.DestinationXZ = v;
		this.DestinationY = v;
		
		if(this.GetObjectType() != MapObjectType.Obstacle)
		{
			if(_backlayer != null)
			{
				_backlayer.transform.position = v;
			}
		}
	}
	
	int _fill = 0;
	
	/// <summary>
	/// Index of the active fill stage. Changing it redraws stages at once, while setting the same
	/// value does nothing.
	/// </summary>
	public int Fill 
	{
		get 
		{
			return _fill;
		}
		
		private set
		{
			if(_fill != value)
			{
				_fill = value;
				UpdateStoragePrefab();	
			}
		}
	}

	private void DisableAllStages()
	{
		if(this.FillingStages == null)
		{
			return;
		}

		for(int i = 0; i < this.FillingStages.Length; ++i)
		{
			this.FillingStages[i].gameObject.SetActive(false);	
		}
	}
	
	/// <summary>
	/// In heights mode, stage 0 slides between MinHeight and MaxHeight: Min 0.2, Max 1.2 and 50%
	/// gives y 0.7. Otherwise every stage is hidden and only index Fill is shown, and only when
	/// that index exists.
	/// </summary>
	public void UpdateStoragePrefab()
	{
		if(FillingStages == null)
		{
			return;
		}
		
		if(UseHeights)
		{
			float h = MaxHeight - MinHeight;
			Vector3 locT = FillingStages[0].localPosition;
			locT.y = h * _fillPercent / 100.0f + MinHeight;

			FillingStages[0].localPosition = locT;
		}
		else
		{
			DisableAllStages();
			
			if(FillingStages.Length > 0 && FillingStages.Length > Fill)
			{
				FillingStages[Fill].gameObject.SetActive(true);
			}
		}
	}

	int _fillPercent = 0;
	
	/// <summary>
	/// Clamps the percent to 0..100, then rounds it onto the stage range away from zero. With 4
	/// stages and 50%, 50*3/100 = 1.5, which becomes stage 2. With a single stage, Fill stays 0.
	/// </summary>
	public void SetFill(int percent)
	{
		if(FillingStages == null)
		{
			return;
		}
		
		_fillPercent = Mathf.Clamp(percent, 0, 100);
		
		int len = FillingStages.Length - 1;
		
		if(len > 0)
		{
			Fill = (int)Math.Round((decimal)(_fillPercent * len / 100.0f), MidpointRounding.AwayFromZero);
		}
		else
		{
			Fill = 0;
		}		
	}

	public bool _readyToCollect = false;

	private UnityEngine.GameObject _resourceToCollect = null;

	private bool _unableToCollect = false;
	private bool _lastUnableToCollect = false;

    /// <summary>
    /// Only objects in normal or waiting state with the collector class qualify. The threshold is
    /// max(ResourcePerHour * level / 60, 1): 600 per hour at level 3 gives 30. If the limited check
    /// fails, the unlimited amount is compared instead, and _unableToCollect decides which bubble
    /// variant is shown.
    /// </summary>
    public bool IsReadyToCollect()
	{
        if (!(ObjState is NormalState || ObjState is WaitForNormalState) || Array.IndexOf(Classes, "collector") == -1)
        {
            return false;
        }

        CollectAction collectAction = new CollectAction(Code, State, ObjectId);
        // Limits only for base!
        string error = collectAction.ExecuteCheckLimit();
        bool wasReady = false;
 
        if (collectAction.CollectValue != null)
        {
    		_unableToCollect = !string.IsNullOrEmpty(error);
            int outValueTreshold = Math.Max(GetBuffedProperty("ResourcePerHour", 0) * (int)Properties["level"] / 60, 1);


            if (_unableToCollect)
            {
                error = collectAction.ExecuteNoLimit();
                wasReady = (string.IsNullOrEmpty(error) && collectAction.OutValue >= outValueTreshold);
            }
            else
            {
                wasReady = collectAction.CollectValue.Value >= outValueTreshold;
            }
        }

        return wasReady;        
    }

	/// <summary>
	/// Every assignment, even an unchanged value, re-runs ShowCollectBubble.
	/// </summary>
	public bool ReadyToCollect
	{
		get
		{
			return this._readyToCollect;
		}
		set
		{
			this._readyToCollect = value;

			ShowCollectBubble();
		}
	}

	/// <summary>
	/// While ready in a normal or waiting state, the bubble is created only when missing or when
	/// its blocked or unblocked variant must change. When no longer ready, an existing bubble
	/// floats away through a job started once, together with the counter bubble.
	/// </summary>
	private void ShowCollectBubble()
	{
		bool noCollectBubble = _resourceToCollect == null;

		if(ReadyToCollect)
        {
			if((this.ObjState is NormalState) || (this.ObjState is WaitForNormalState))
			{
				if(noCollectBubble || _unableToCollect != _lastUnableToCollect)
				{
					Vector3 position = this.Position.ToVector3_XZ() + new Vector3(0, 2.5f, 0);

					if(!noCollectBubble)
					{
						ReturnCollectBubbleToPool();
					}

					// Resource must name a ResourceType value, or Enum.Parse throws. Only
					// minerals, uranium and gold ore set a bubble key.
					ResourceType resType = (ResourceType)System.Enum.Parse(typeof(ResourceType), Properties["Resource"].ToString());

                    if (resType == ResourceType.minerals)
                    {
                        if (_unableToCollect)
                        {
                            _prefabCode = "999997";
                        }
                        else
                        {
                            _prefabCode = "999994";
                        }
                    }
                    else if (resType == ResourceType.uranium)
                    {
                        if (_unableToCollect)
                        {
                            _prefabCode = "999998";
                        }
                        else
                        {
                            _prefabCode = "999995";
                        }
                    }
                    else if (resType == ResourceType.gold_ore)
                    {
                        if (_unableToCollect)
                        {
                            _prefabCode = "999985";
                        }
                        else
                        {
                            _prefabCode = "999984";
                        }
                    }

                    _resourceToCollect = ObjectsPool.instance.request_obj_instance(_prefabCode, "1", position, Quaternion.identity, ObjectPrefabType.Bubble);

					if(_resourceToCollect != null)
					{
						ResourceBubble resourceBubble = _resourceToCollect.GetComponent<ResourceBubble>();

                        if (resourceBubble != null)
                        {
                            // ReturnCollectBubbleToPool and BubbleDisappearRoutine remove this
                            // handler before returning the bubble, so a recycled bubble does not
                            // call back into this object.
                            resourceBubble.OnMineralTouchCallback += BubbleHitHandler;
                        }
					}

					_lastUnableToCollect = _unableToCollect;
				}
			}
		}
		else
		{
			if(!noCollectBubble)
            {
                if ((_bubblesDisapperanceJob == null || !_bubblesDisapperanceJob.running))
                {
                    _bubblesDisapperanceJob = new Job(BubbleDisappearRoutine());

					if (_bubbleCountDisappearJob == null || !_bubbleCountDisappearJob.running)
					{
						StartBubbleCount();
					}
                }
			}
        }
	}

    Job _bubblesDisapperanceJob = null;
    Job _bubbleCountDisappearJob = null;
    GameObject _resCountBubble = null;

    /// <summary>
    /// Spawns the counter bubble and plays its curves: height drives both offset and scale, with
    /// scale = height * 2 / final height. A height of 0.5 with a final height of 1 gives scale 1,
    /// and the end of the curve gives 2. The bubble is then returned under ResourceBubbleCode.
    /// </summary>
    public IEnumerator BubbleCountDisappearRoutine()
    {
		if(!string.IsNullOrEmpty(ResourceCollected))
		{
			bool jobResourceCountCompleted = false;
			float resCountAnimationTime = 0.0f;
			float resCountMaxHeight = 1.0f;
			BubblesRotation bubblesRotation = null;
			ObjectPropertiesCommon resCountProperties = null;
			PureSprite sprite = null;
			
			_resCountBubble = ObjectsPool.instance.request_obj_instance(ResourceBubbleCode, "1", Position.ToVector3_XZ(), Quaternion.identity, ObjectPrefabType.Bubble);
			if (_resCountBubble == null)
			{
				yield break;
			}
		
			resCountProperties = _resCountBubble.GetComponent<ObjectPropertiesCommon>();
			if (resCountProperties != null && resCountProperties.ResourceCountDisappearCurve != null)
			{
				// The last key of the curve gives both the duration and the final height used to
				// normalise scale.
				resCountAnimationTime = resCountProperties.ResourceCountDisappearCurve[resCountProperties.ResourceCountDisappearCurve.length - 1].time;
				resCountMaxHeight = resCountProperties.ResourceCountDisappearCurve[resCountProperties.ResourceCountDisappearCurve.length - 1].value;
			}
			
			bubblesRotation = _resCountBubble.GetComponent<BubblesRotation>();
			if ( bubblesRotation != null )
			{
				bubblesRotation.no_obj_transform_position = GetFixedPosition(Position, Width, Height);
				bubblesRotation.bubble_offset = BubbleOffset;
				bubblesRotation.AutoScaling = false;
			}
			
			ResourceHintBubble hintBubble = _resCountBubble.GetComponent<ResourceHintBubble>();
			if(hintBubble != null)
			{
				if (GetObjectType() == MapObjectType.Statue && Crystal != null)
				{
					hintBubble.UpdateHint(ResourceCollected, GlobalConstants.CrystallsIcons[(CrystalType)Crystal], true);
				}
				else
				{
					hintBubble.UpdateHint(ResourceCollected, GetObjectType() == MapObjectType.Obstacle ? L10N.GetLocalizedEnumTypeValueResourceType(ResourceType.spice) : string.Empty, false);
				}
			}
			
			sprite = _resCountBubble.GetComponentInChildren<PureSprite>();
			if(sprite != null)
			{
				if(Crystal != null)
				{
					FormUtility.SetupImageToCrystalIcon((CrystalType)Crystal, sprite);
				}
				sprite.Font.opacity = 1.0f;
			}
			
			float scale = 1.0f;
			float jobBubbleTime = 0.0f;
			Vector3 bblScale = Vector3.zero;

			if(resCountProperties != null && bubblesRotation != null)
			{
				while (!jobResourceCountCompleted)
				{
					// Completion is tested before time advances, so the loop spends one extra
					// frame before it returns the bubble.
					jobResourceCountCompleted = (jobBubbleTime >= resCountAnimationTime);
					jobBubbleTime += Time.smoothDeltaTime;

					if (!jobResourceCountCompleted)
					{
						float height = resCountProperties.ResourceCountDisappearCurve.Evaluate(jobBubbleTime);

						bubblesRotation.bubble_offset.y = height;
						scale = height * 2.0f / resCountMaxHeight;

						bblScale.x = scale;
						bblScale.y = scale;
						bblScale.z = scale;
						
						bubblesRotation.transform.localScale = bblScale;
						
						if (resCountProperties.ResourceCountAlphaDisappearCurve != null && sprite != null)
						{
							sprite.Font.opacity = resCountProperties.ResourceCountAlphaDisappearCurve.Evaluate(jobBubbleTime);
						}
					}

					yield return null;
				}
			}
		}

		if (_resCountBubble != null)
		{
			ObjectsPool.instance.disable_obj(_resCountBubble, ResourceBubbleCode, "1", ObjectPrefabType.Bubble);
		}

		_resCountBubble = null;
    }

    /// <summary>
    /// Kills any running counter animation first, so only one counter bubble is driven at a time.
    /// </summary>
    public void StartBubbleCount()
    {
		JobHelper.kill_job(_bubbleCountDisappearJob);
        _bubbleCountDisappearJob = new Job(BubbleCountDisappearRoutine());
    }

	Job _resLostCountJob = null;

	/// <summary>
	/// Indices 0, 1 and 2 are minerals, uranium and gold ore. Each non-zero amount opens the
	/// one-second counting window if it is not already open. All amounts add into one ResourceLost
	/// value whose type is the last non-zero one: [10, 5, 0] gives 15 typed uranium, with 10 and 5
	/// in the two command-centre slots.
	/// </summary>
	public void UpdateResLost(int[] resCollected)
	{
		if (resCollected[0] != 0)
		{
			StartResourcesLostCount();
            ResourceLost.Value += resCollected[0];
            ResourceLost.Type = ResourceType.minerals;

            ResLostForCC[0].Type = ResourceType.minerals;
            ResLostForCC[0].Value += resCollected[0];
        }
		if (resCollected[1] != 0)
		{
			StartResourcesLostCount();
            ResourceLost.Value += resCollected[1];
            ResourceLost.Type = ResourceType.uranium;

            ResLostForCC[1].Type = ResourceType.uranium;
            ResLostForCC[1].Value += resCollected[1];
        }
		if (resCollected[2] != 0)
		{
			StartResourcesLostCount();
            ResourceLost.Value += resCollected[2];
            ResourceLost.Type = ResourceType.gold_ore;
        }
	}

	/// <summary>
	/// Totals are reset only when a new window opens, so amounts arriving within one second add up.
	/// </summary>
	private void StartResourcesLostCount()
	{
		if((_resLostCountJob == null || !_resLostCountJob.running))
		{
			ResetResourceCollectedData();
			_resLostCountJob = new Job(ResLostCountRoutine());
		}
	}

	private void ResetResourceCollectedData()
	{
		ResourceCollected = string.Empty;
		ResourceLost.Value = 0;
        ResLostForCC[0].Value = 0;
        ResLostForCC[1].Value = 0;
    }

	/// <summary>
	/// Waits one real-time second, or until destroyed, while losses accumulate. Any counter still
	/// shown is then cut short and replaced by one showing the total. Command-centre objects list
	/// minerals and uranium on separate lines: 120 and 40 give "#M+120##\n#G+40##".
	/// </summary>
	private IEnumerator ResLostCountRoutine()
	{
		float startedAt = UnityEngine.Time.realtimeSinceStartup;
		while (UnityEngine.Time.realtimeSinceStartup - startedAt < 1.0f && !IsDestroyed)
		{
			yield return null;
		}

		if (IsDestroyed)
		{
			yield return null;
		}

		if(this._bubbleCountDisappearJob != null && this._bubbleCountDisappearJob.running)
		{
			JobHelper.kill_job(this._bubbleCountDisappearJob);

			if (_resCountBubble != null)
			{
				ObjectsPool.instance.disable_obj(_resCountBubble, "800005", "1", ObjectPrefabType.Bubble);
			}

			_resCountBubble = null;
		}

        if (!(this is CommandCenterBattleMapObject) && !(this is PirateCommandCenter))
        {
            SetCollected(ResourceLost);
        }
        else
        {
            ResourceCollected = string.Empty;

            if (ResLostForCC[0].Value > 0)
            {
                ResourceCollected = string.Format(
                    "#M+{0}##",
                    ResLostForCC[0].Value
                );
            }

            if (ResLostForCC[1].Value > 0)
            {
                ResourceCollected = string.Format(
                    "{0}\n#G+{1}##",
                    ResourceCollected,
                    ResLostForCC[1].Value
                );
            }
        }
	    this._bubbleCountDisappearJob = new Job(BubbleCountDisappearRoutine());
	}

    /// <summary>
    /// Builds the counter text with a markup prefix per resource type. A value of 0 or less leaves
    /// it empty, so no counter appears.
    /// </summary>
    public void SetCollected(CostValueType res)
    {
        ResourceCollected = string.Empty;

        if (res.Value <= 0)
        {
            return;
        }

        if (res.Type == ResourceType.minerals)
        {
            ResourceCollected = string.Format(
                "#M+{0}##",
                res.Value
            );
        }
        else if (res.Type == ResourceType.uranium)
        {
            ResourceCollected = string.Format(
                "#G+{0}##",
                res.Value
            );
        }
        else if (res.Type == ResourceType.gold_ore)
        {
            ResourceCollected = string.Format(
                "#Y+{0}##",
                res.Value
            );
        }
    }

	/// <summary>
	/// The tap handler is removed first, so taps during the fade are ignored. The bubble then rises
	/// by the curve's offset from its starting height and goes back to the pool under _prefabCode.
	/// Without the curve it stays where it is.
	/// </summary>
	private IEnumerator BubbleDisappearRoutine()
	{
		if(this._resourceToCollect == null)
		{
			yield break;
		}

		ResourceBubble resourceBubble = this._resourceToCollect.GetComponent<ResourceBubble>();

        if (resourceBubble != null)
        {
            resourceBubble.OnMineralTouchCallback -= BubbleHitHandler;
        }

		ObjectPropertiesCommon properties = this._resourceToCollect.GetComponent<ObjectPropertiesCommon>();

		if(properties == null || properties.BubbleDisappearCurve == null)
		{
			yield break;
		}

		bool jobBubbleCompleted = false;
		float jobBubbleTime = 0.0f;
		float animationTime = properties.BubbleDisappearCurve[properties.BubbleDisappearCurve.length - 1].time;

		Vector3 newPosition = Vector3.zero;
		Transform gameObjTransform = _resourceToCollect.gameObject.transform;
		float initialHeight = gameObjTransform.position.y;

		while (!jobBubbleCompleted)
		{
			jobBubbleCompleted = (jobBubbleTime >= animationTime);
			jobBubbleTime += Time.smoothDeltaTime;


			if (!jobBubbleCompleted)
			{
				float height = properties.BubbleDisappearCurve.Evaluate(jobBubbleTime);

				newPosition.x = gameObjTransform.position.x;
				newPosition.y = initialHeight + height;
				newPosition.z = gameObjTransform.position.z;
				gameObjTransform.position = newPosition;
			}

			yield return null;
		}

		ObjectsPool.instance.disable_obj(_resourceToCollect, _prefabCode, "1", ObjectPrefabType.Bubble);
		_resourceToCollect = null;
	}

	void BubbleHitHandler()
    {
        if (OnBubbleHitCallback != null)
        {
            OnBubbleHitCallback(this);
        }
    }

    public void ReturnCollectBubbleToPool()
    {
        if (_resourceToCollect == null)
        {
            return;
        }

        ResourceBubble resourceBubble = this._resourceToCollect.GetComponent<ResourceBubble>();

        if (resourceBubble != null)
        {
            resourceBubble.OnMineralTouchCallback -= BubbleHitHandler;
        }

        ObjectsPool.instance.disable_obj(_resourceToCollect, _prefabCode, "1", ObjectPrefabType.Bubble);
        _resourceToCollect = null;
    }

	void ReturnCollectBubbleCountToPool()
	{
		if (_resCountBubble != null)
		{
			ObjectsPool.instance.disable_obj(_resCountBubble, "800005", "1", ObjectPrefabType.Bubble);
		}

		_resCountBubble = null;
	}

	/// <summary>
	/// The bubble follows the model transform, falling back to objTransform and then to the fixed
	/// footprint centre. The widget is told to recompute its screen position for the new target.
	/// </summary>
	protected void SetBubbleRotationScript(GameObject bubble, Vector3 bubbleOffset, bool autoScaling = true, Transform objTransform = null)
	{
		PureWidget widget = bubble.GetComponent<PureWidget>();
		if (widget != null )
		{
			widget.Transform.SetNeedRefreshPosition();
		}
        BubblesRotation bblRotScript = bubble.GetComponent<BubblesRotation>();			
        bblRotScript.obj_transform = ObjectTransform == null ? objTransform : ObjectTransform; 
        bblRotScript.no_obj_transform_position = GetFixedPosition(Position, Width, Height);
        bblRotScript.bubble_offset = bubbleOffset;
        bblRotScript.AutoScaling = autoScaling;
	}

	public virtual void UpdateHintBubble(){}
    public virtual void UpdateAsteroidBubble() { }

	/// <summary>
	/// Shows progress only in Builder mode, when the object is not marked stopped, and while it is
	/// working, building, a broken heroplace or a squad base with an open request. A percent
	/// outside 0..1, or no time left, returns the bubble. RaiseRequestExpired runs on every call
	/// for squad bases.
	/// </summary>
	public virtual void UpdateProgressBubble()
	{
		if (this is Statue || IsWall())
		{
			return;
		}
		
        bool alwaysStopped = (ClassSingleton<LibModel>.get.Get("map", this.ObjectId.ToString(), "stopped") == 1);
        SquadBuilderMapObject unit = this as SquadBuilderMapObject;
        bool squadReady = unit != null && unit.HasActiveRequestAndNormalState() && !unit.Full();

        if (unit != null)
        {
            unit.RaiseRequestExpired();
        }

		bool isAtlasHeroplaceBroken = IsHeroplace() && ObjState is BrokenState;

		if(!alwaysStopped && 
			(isAtlasHeroplaceBroken ||
			 (this.ObjState is WorkingProcessState || this.ObjState is BuildingProcessState || squadReady)))
		{
			if(MonoSingleton<App>.get.AppState == AppState.Builder)
			{
				int timeLeft;
				float percent;
				FillTimeLeftAndPercent(out timeLeft, out percent);
				
				if(timeLeft <= 0)
				{
					if(this._progressBubble != null)
					{
						this.ReturnProgressBubbleToPool();
					}
				}
				else
				{
					// The model is the anchor, or the buildsite while the model has not appeared
					// yet.
					Transform objectTransformToUse = null;
					
					if(this.ObjectTransform != null)
					{
						objectTransformToUse = this.ObjectTransform;
                    }
                    else if (m_buildsiteIsExist)
                    {
						objectTransformToUse = this.m_buildsiteObj.transform;
						
					}

					if(_progressBubble == null)
					{
						Vector3 progressBubblePosition = objectTransformToUse != null ? objectTransformToUse.position : GetFixedPosition(Position, this.Width, this.Height);

                        _progressBubble = ObjectsPool.instance.request_obj_instance("800001", "1", progressBubblePosition, Quaternion.identity, ObjectPrefabType.Bubble);

                        if (_progressBubble == null)
                        {
							_lastIconClassForProgress = -1;
                            return;
                        }

                        ObjectPropertiesCommon BblProperties = _progressBubble.GetComponent<ObjectPropertiesCommon>();
						// Fresh bubbles start with the icon group hidden. SetupIconForProgress may
						// turn it back on.
						if (BblProperties != null && BblProperties.BubbleIconGroupTransform.gameObject.activeSelf)
						{
							BblProperties.BubbleIconGroupTransform.gameObject.SetActive(false);
						}
					}
					
					SetupIconForProgress();
					
					SetBubbleRotationScript(_progressBubble, BubbleOffset, true, objectTransformToUse);
					
					ProgressBubble progressBubble = _progressBubble.GetComponent<ProgressBubble>();

                    if (percent < 0 || percent > 1)
                    {
                        ReturnProgressBubbleToPool();
                    }
                    else
                    {
                        progressBubble.UpdateProgress(percent, timeLeft,
							squadReady && ClassSingleton<LibModel>.get.OurSquadBasicInfo != null ? ClassSingleton<LibModel>.get.OurSquadBasicInfo.badge : null, GetProgressText());
                    }
				}
				
			}
			else
			{
                if (this._progressBubble != null)
				{
                    this.ReturnProgressBubbleToPool();
				}
			}
		}
		else
		{
			if(_progressBubble != null)
			{
				ReturnProgressBubbleToPool();
			}
		}
	}

	protected virtual string GetProgressText()
	{
		return string.Empty;
	}

	protected virtual void SetupIconForProgress()
	{
		
	}

	/// <summary>
	/// Gives seconds left and completed fraction 1 - timeLeft/max, where max depends on the kind of
	/// process. A 3600 s job with 900 s left gives 0.75. While boosted, max is divided by
	/// boost_amp: with amp 2 the same job gives 1 - 900/1800 = 0.5. Missing durations leave percent
	/// at 0.
	/// </summary>
	void FillTimeLeftAndPercent(out int timeLeft, out float percent)
	{
		percent = 0;	
		timeLeft = this.At - MonoSingleton<SyncQueue>.get.serverTimeSec;
		bool isHeroplace = IsHeroplace();
		
		if(timeLeft < 0)
		{
			timeLeft = 0;
		}

		if(isHeroplace)
		{
			if(ObjState is BrokenState)
			{
                HeroplaceBuilderMapObject hBBrocken = this as HeroplaceBuilderMapObject;
                if (hBBrocken == null || hBBrocken.LinkedHero == null)
                {
					return;
				}
				
                float max = (int)DictionaryUtils.GetValueOrDefault(hBBrocken.LinkedHero.Properties, "FullRegenTime", 0);
                if (this.BoostTill > 0)
                {
					max /= (int)DictionaryUtils.GetValueOrDefault(Properties, "boost_amp", 1);	// speeds up regen time
				}

				if(max > 0)
				{
					percent = 1.0f - timeLeft / max;
				}
			}
			else if(ObjState is WorkingProcessState)
			{
                HeroplaceBuilderMapObject hBWorking = this as HeroplaceBuilderMapObject;
                if (hBWorking == null || hBWorking.LinkedHero == null)
                {
					return;
				}
				
                float max = (int)DictionaryUtils.GetValueOrDefault(hBWorking.LinkedHero.Properties, "UpgradeTime", 0);
				
				if(max > 0)
				{
					percent = 1.0f - timeLeft / max;
				}
			}
		}
		else if(GetObjectType() == MapObjectType.Obstacle && ObjState is WorkingProcessState)
		{
			float max = (int)DictionaryUtils.GetValueOrDefault(Properties, "gather_time", 0);

			if(max > 0)
			{
				percent = 1.0f - timeLeft / max;
			}
		}
		else if( (this.ObjState is NormalState) || (this.ObjState is WaitForNormalState))
		{
			if(ClassId == 45200)
			{
				SquadBuilderMapObject sb = this as SquadBuilderMapObject;
				int reqtime = sb.GetLastRequestTime();
				if(sb != null && reqtime > 0)
				{
					timeLeft = reqtime;
					percent = 1.0f - sb.RequestTimePercent;
				}
			}
		}
		else if(this.ObjState is WorkingProcessState)
		{
			if(Array.IndexOf(this.Classes, "factory") != -1 || Array.IndexOf(this.Classes, "new_factory") != -1)
			{
				// Reads the unit class the factory is producing, then its upgraded code. Without a
				// recorded upgrade, the next code (class + 1) is assumed.
				int currOut = ClassSingleton<LibModel>.get.Get("map", this.ObjectId.ToString(), "out");
				int upgradeCode = ClassSingleton<LibModel>.get.Get("user", "upgrades", currOut.ToString());
				if(upgradeCode == 0)
				{
					upgradeCode = currOut + 1;
				}
				Dictionary<string, object> res = LibProcessor.GetConfigUnitByCode(upgradeCode);
				if(res != null)
				{
					float max = (int)DictionaryUtils.GetValueOrDefault(res, "BuildTime", 0);

                    if (this.BoostTill > 0)
                    {
                        max /= (int)DictionaryUtils.GetValueOrDefault(Properties, "boost_amp", 1);	// speeds up create time
                    }

					if(max > 0)
					{
						percent = 1.0f - timeLeft / max;
					}
				}
			}
			else if(Array.IndexOf(this.Classes, "ship") != -1)
			{
				float max = (int)DictionaryUtils.GetValueOrDefault(this.Properties, "recharge_time", 0);

				if(this.BoostTill > 0)
				{
					max /= (int)DictionaryUtils.GetValueOrDefault(this.Properties, "boost_amp", 1);	// speeds up create time
				}
					
				if(max > 0)
				{
					percent = 1.0f - timeLeft / max;
				}
			}
			else if(Array.IndexOf(this.Classes, "laboratory") != -1)
			{
				int currLevel = ClassSingleton<LibModel>.get.Get("map", this.ObjectId.ToString(), "upgrade_class");
				int upgradeCode = ClassSingleton<LibModel>.get.Get("user", "upgrades", currLevel.ToString());
				
				if(upgradeCode == 0)
				{
					upgradeCode = currLevel + 1;
				}
				
				Dictionary<string, object> res = LibProcessor.GetConfigUnitByCode(upgradeCode);
				
				if(res != null)
				{	
					float max = (int)DictionaryUtils.GetValueOrDefault(res, "UpgradeTime", 0);
					
					if(max > 0)
					{
						percent = 1.0f - timeLeft / max;
                    }
				}
            }

            else if (System.Array.IndexOf(this.Classes, "tech_lab") != -1 && this is TechLabBuilderMapObject)
			{
				StatueItemData itemdata = (this as TechLabBuilderMapObject).GetCurrentStatue();
                float time = itemdata.BuildTime;
				if(time > 0)
				{
					percent = 1.0f - timeLeft / time;
				}                
			}
		}
		else if(this.ObjState is BuildingProcessState)
		{
			// Direct index, so BuildTime must be present while in construction.
			int max = (int)this.Properties["BuildTime"];
			
			if(max > 0)
			{
				percent = 1.0f - timeLeft/(float)max;
			}
		}
	}

	private int _targetBubbleAttackerId = -1;
    public int TargetBubbleAttackerId
	{
		get 
		{
			return _targetBubbleAttackerId;
		}
	}

    GameObject _targetBubble = null;

    protected GameObject _hintBubble = null;

    protected GameObject _asteroidBubble = null;
    public GameObject _progressBubble = null;

	Job _disableTargetBubbleJob = null;
	float _disableTargetBubbleTimer = 0.0f;

    /// <summary>
    /// Skipped in builder and visit modes and without a model. It remembers the attacker and
    /// restarts the timeout. The fade job starts only if none is running, so repeated hits just
    /// keep the marker alive.
    /// </summary>
    public void UpdateTargetBubble(int attackerId)
    {
		if(MonoSingleton<App>.get.BuilderOrVisit())
        {
            return;
        }
		
		if(this.ObjectTransform == null)
		{
			return;
		}
		
		if(this._targetBubble == null)
		{
            this._targetBubble = ObjectsPool.instance.request_obj_instance("800004", "1", this.GameObject.transform.position, Quaternion.identity, ObjectPrefabType.Bubble);
		}

		if(this._targetBubble == null)
		{
			return;
		}
		
		ObjectPropertiesCommon properties = this._targetBubble.GetComponentInChildren<ObjectPropertiesCommon>();
		
		if(properties == null || properties.AttackMarkerScaleCurve == null)
		{
			return;
		}

		this._targetBubbleAttackerId = attackerId;

		SetBubbleRotationScript(_targetBubble, properties.BubbleOffset, false);

		this.ResetTargetBubbleTimer();

		if(this._disableTargetBubbleJob == null || !this._disableTargetBubbleJob.running)
		{
			// Initial footprint-sized scale with z 0. The job's curve overwrites x and y from its
			// first frame.
			this._targetBubble.transform.localScale = new Vector3(this.Width, this.Height);
			this._disableTargetBubbleJob = new Job(this.DisableTargetBubbleRoutine());
		}
	}

	/// <summary>
	/// Loops the scale curve until TARGET_BUBBLE_TIME seconds pass with no refresh, then returns
	/// the marker. Time wraps by whole curve lengths: with a 0.5 s curve, 1.2 s becomes 0.2 s.
	/// </summary>
	private IEnumerator DisableTargetBubbleRoutine()
	{
		if(this._targetBubble == null)
		{
			yield break;
		}

		ObjectPropertiesCommon properties = this._targetBubble.GetComponentInChildren<ObjectPropertiesCommon>();
		if(properties == null || properties.AttackMarkerScaleCurve == null)
		{
			yield break;
		}

		float curveTime = properties.AttackMarkerScaleCurve[properties.AttackMarkerScaleCurve.length - 1].time;
		Vector3 scaleVector = Vector3.zero;
		float time = 0f;
		
		while (Time.realtimeSinceStartup - this._disableTargetBubbleTimer < TARGET_BUBBLE_TIME)
		{
			time += Time.smoothDeltaTime;
			if(time > curveTime)
			{
				time -= curveTime * (int)Math.Floor(time / curveTime);
			}

			float scale = properties.AttackMarkerScaleCurve.Evaluate(time);
			scaleVector.x = scale;
			scaleVector.y = scale;
			
			this._targetBubble.transform.localScale = scaleVector;

			yield return null;
		}

		ReturnTargetBubbleToPool();
	}

	void ResetTargetBubbleTimer()
	{
		this._disableTargetBubbleTimer = UnityEngine.Time.realtimeSinceStartup;
	}

	/// <summary>
	/// Kills the fade job first, so it cannot touch a marker already returned to the pool.
	/// </summary>
	public void ReturnTargetBubbleToPool()
	{
		StopDisableTargetBubbleJob();

		if(this._targetBubble != null)
		{
            ObjectsPool.instance.disable_obj(_targetBubble, "800004", "1", ObjectPrefabType.Bubble);
		}
	
		this._targetBubble = null;
	}

	void StopDisableTargetBubbleJob()
	{
		JobHelper.kill_job(_disableTargetBubbleJob);
	}

	protected void ReturnNameLevelBubbleToPool()
	{
		if(_nameLevelBubble != null)
		{
            ObjectsPool.instance.disable_obj(_nameLevelBubble, "800003", "1", ObjectPrefabType.Bubble);
            _nameLevelBubble = null;
		}
	}

	protected void ReturnHintBubbleToPool()
	{
		if(_hintBubble != null)
		{
            ObjectsPool.instance.disable_obj(_hintBubble, "800002", "1", ObjectPrefabType.Bubble);
            _hintBubble = null;
		}
	}

	public void ReturnUpgradeBubbleToPool()
	{
		if(_upgradeBubble != null)
		{
			ObjectsPool.instance.disable_obj(_upgradeBubble, "800006", "1", ObjectPrefabType.Bubble);
			_upgradeBubble = null;
		}
	}

	protected virtual void ReturnAsteroidBubbleToPool()
	{
		if(_asteroidBubble != null)
		{
			ObjectsPool.instance.disable_obj(_asteroidBubble, "800100", "1", ObjectPrefabType.Bubble);
			_asteroidBubble = null;
		}
	}

	/// <summary>
	/// Each return method uses the same literal key its bubble was requested with. Changing one key
	/// means changing both places.
	/// </summary>
	protected virtual void ReturnProgressBubbleToPool()
	{
		_lastIconClassForProgress = -1;
		
		if(_progressBubble != null)
		{
            ObjectsPool.instance.disable_obj(_progressBubble, "800001", "1", ObjectPrefabType.Bubble);
			_progressBubble = null;
		}
	}

	/// <summary>
	/// Default entrance is the footprint centre converted back to an Int2.
	/// </summary>
	public virtual Int2 GetEntrancePoint()
	{
		UnityEngine.Vector3 v = GetFixedPosition(Position, Width, Height);
		return new Int2(v.x, v.z);
	}

    /// <summary>
    /// Looks up config by code and picks the builder or battle class name for the current mode.
    /// Returns null when config or class is missing, and for asteroids outside Builder. In any
    /// other app state it logs and restarts the app. Properties is assigned before At and Position
    /// because their setters read cached config values.
    /// </summary>
    public static MapObject CreateBuilding(Dictionary<string, object> objData, int objId)
    {
        int code = int.Parse(DictionaryUtils.GetValueOrDefault(objData, "code", 0).ToString());
        Dictionary<string, object> props = LibProcessor.GetConfigItemByCode(code);

		if(props == null)
		{
			return null;
		}

		MapObject obj;
		
		if(MonoSingleton<App>.get.BuilderOrVisit())
		{
			string buildingPropName = DictionaryUtils.GetValueOrDefault(props, "builder_class_name", string.Empty).ToString();
			
			obj = MapObjectsCreator.Create(buildingPropName);
			if(obj == null)
				return null;

            if (MonoSingleton<App>.get.AppState != AppState.Builder && obj is Asteroid)
            {
                return null;
            }

			if(objData.ContainsKey("state"))
			{
				obj.State = (int)objData["state"];
			}
		}
		else if(MonoSingleton<App>.get.BattleOrReplay())
		{
			string buildingPropName = DictionaryUtils.GetValueOrDefault(props, "battle_class_name", string.Empty).ToString();
			
			obj = MapObjectsCreator.Create(buildingPropName);
			if(obj == null)
				return null;

			if(objData.ContainsKey("state"))
			{
				obj.State = (int)objData["state"];
			}
		}
		else
		{
			fxLog.Error("MapObject.CreateBuilding", "Application is in wrong state. Obj data " + DictionaryUtils.ToFxJson(objData));
	        MonoSingleton<App>.get.RestartApp(true);
			return null;
		}

        obj.Properties = props;
        obj.ObjectId = objId;
        obj.Code = code;
		obj.ObjTimePair.Obj = obj;
	
		if(objData.ContainsKey("at"))
		{
			// In Builder mode, assigning At may start the finish timer or run the finish action at
			// once.
			obj.At = (int)objData["at"];
		}
		else
		{
			obj.At = 0;
		}
        Int2 v = new Int2();

        // The second map coordinate is read from "z" if present, otherwise "y", otherwise 0.
        if (objData.ContainsKey("x"))
        {
            v.x = (int)objData["x"];
        }
        else
        {
            v.x = 0;
        }

        if (objData.ContainsKey("z"))
        {
            v.y = (int)objData["z"];
        }
        else if (objData.ContainsKey("y"))
        {
            v.y = (int)objData["y"];
        }
        else
        {
            v.y = 0;
        }

        obj.Position = v;

        return obj;
    }

	
	/// <summary>
	/// Config is looked up as a unit, then hero, then hero perk, then special unit. That config
	/// must exist and contain the class-name key for the current mode, or the indexing throws.
	/// fixedClassName, when given, overrides the configured class.
	/// </summary>
	public static MapObject CreateUnit(int unitCode, string fixedClassName = "")
	{
		string unitPropName = string.Empty;
		
		if(MonoSingleton<App>.get.BuilderOrVisit())
		{
			unitPropName = "builder_class_name";
		}
		else if(MonoSingleton<App>.get.BattleOrReplay())
		{
			unitPropName = "battle_class_name";
		}
		else
		{
			fxLog.Error("MapObject.CreateUnit", "Application is in wrong state");
	        MonoSingleton<App>.get.RestartApp(true);
			return null;
		}
	
		string unitClassName = string.Empty;
		
		Dictionary<string, object> props = LibProcessor.GetConfigUnitByCode(unitCode);

		if(props == null)
			props = LibProcessor.GetConfigHeroByCode(unitCode);

		if(props == null)
			props = LibProcessor.GetConfigHeroPerkByCode(unitCode);

		if(props == null)
			props = LibProcessor.GetConfigUnitSpecialByCode(unitCode);
		
		unitClassName = props[unitPropName].ToString();


		if(!string.IsNullOrEmpty(fixedClassName))
		{
			unitClassName = fixedClassName;
		}
		
		MapObject unit = MapObjectsCreator.Create(unitClassName);
		if(unit == null)
		{
			return null;
		}
        
        unit.ObjectId = -1;
		
		unit.Code = unitCode;
        unit.ObjTimePair.Obj = unit;
		
		unit.Properties = props;

		// Battle units start in WaitingState. Builder units get no state here.
		if(MonoSingleton<App>.get.BattleOrReplay())
			unit.SetState(new WaitingState(unit));

		return unit;
	}

	public bool RealStateIsNormal()
	{
		GameObjectState state = GetObjStateBasedOnState(true);

		return (state is NormalState) || (state is WaitForNormalState);
	}

    /// <summary>
    /// Clears the pending action and its time, so DequeueExternalAIAction treats only actions at
    /// time 0 as due.
    /// </summary>
    public void ResetActionAndLastTime()
    {
        NextAction = null;
        LastActionAt = 0;
    }

	/// <summary>
	/// In builder or visit, or when realState is asked for, State maps to a state object: 0 cancel,
	/// 1 construction, 3 working, 4 broken, 5 full, anything else waiting for normal. On other
	/// paths any State other than 2 yields FreezeState. State 3 in battle is therefore frozen,
	/// while the real state is working.
	/// </summary>
	public virtual GameObjectState GetObjStateBasedOnState(bool realState = false)
	{
		GameObjectState state;
		
		if(!MonoSingleton<App>.isInstantinated && MonoSingleton<App>.get.BattleOrReplay())
		{
			state = new NormalState(this);
		}
		else
		{
			state = new WaitForNormalState(this);
		}

		if(MonoSingleton<App>.isInstantinated)
		{
			if(MonoSingleton<App>.get.BuilderOrVisit() || realState)
			{
				if(this.State == 0)
				{
					state = new BuildingCancelState(this);
				}
				else if(this.State == 1)
				{
					state = new BuildingProcessState(this);
				}
				else if(this.State == 3)
				{
					state = new WorkingProcessState(this);
				}
				else if(this.State == 4)
				{
					state = new BrokenState(this);
				}
				else if(this.State == 5)
				{
					state = new FullState(this);
				}
				
				return state;
			}
		}
		
		if(this.State != 2)
		{
			state = new FreezeState(this);
		}

		return state;
	}

	public virtual void SetObjStateBasedOnState()
	{
		SetState(GetObjStateBasedOnState(), false);
		UpdateBubbles();
	}

	/// <summary>
	/// Progress must update before the name bubble, since UpdateNameLevelBubble yields to an
	/// existing progress bubble.
	/// </summary>
	public void UpdateBubbles()
	{
		UpdateProgressBubble();
		UpdateHintBubble();
		this.UpdateNameLevelBubble();
	}

	public bool ThisIsFactoryUpgrading()
	{
        return (this is FactoryBuilderMapObject) && ((this as FactoryBuilderMapObject).ResearchCenter != null) && ((this as FactoryBuilderMapObject).ResearchCenter.GetObjStateBasedOnState(true) is BuildingProcessState);
	}

    GameObject m_buildsiteObj = null;
    BuildsiteProperties m_buildsiteScript = null;
    bool m_buildsiteIsExist = false;
    /// <summary>
    /// The setter raises BuildsiteStateChanged only when the value actually changes.
    /// </summary>
    public bool BuildsiteIsDeployngNow
    {
        get { return m_buildsiteIsDeployingNow; }
        set
        {
            if (m_buildsiteIsDeployingNow != value)
            {
                m_buildsiteIsDeployingNow = value;
                OnBuildsiteStateChanged();
            }
        }
    }

    public Callback BuildsiteStateChanged;
    private void OnBuildsiteStateChanged()
    {
        if (BuildsiteStateChanged != null)
        {
            BuildsiteStateChanged();
        }
    }

    bool m_ignoreRemoveBuilsite = false;
    bool m_buildsiteIsDeployingNow = false;
    Job m_buildSiteDeployingJob = null;
    Job m_buildSiteWorkingJob = null;

    /// <summary>
    /// Under construction or upgrade, and for eligible types, a fresh buildsite is created and its
    /// deploy animation plays before the model appears. Otherwise, or when the pool gives no
    /// buildsite, the model is instantiated at once.
    /// </summary>
    public void StartBuildingFromDeployingState(bool in_isUpgradeBuilding)
    {
        MapObjectType objType = GetObjectType();
        if (GetObjStateBasedOnState() is BuildingProcessState
            || ThisIsFactoryUpgrading()
            || SpecialIsBuildingOrUpgrade()
            )
        {
            if (
                objType != MapObjectType.Bomb &&
                objType != MapObjectType.MilitaryBase &&    // in normal case we should not reach this statemet, but.. just in a case
                objType != MapObjectType.FactoryResearch &&
                ClassId != 90100 &&
                ClassId != 90200
                )
            {
                RemoveBuildsite();
                SetupBuildsite();
                if (m_buildsiteIsExist)
                {
                    BuildsiteIsDeployngNow = true;
                    OnBuildsiteStateChanged();
                    m_buildSiteDeployingJob = new Job(BuildsiteDeployngAnimationRoutine(in_isUpgradeBuilding));
                }
                else
                {
                    InstantiateMapObject();
                }
            }
            else
            {
                InstantiateMapObject();
            }
        }
        else
        {
            InstantiateMapObject();
        }
    }

    public void StartBuildindFromWorkState()
    {
        BuildsiteIsDeployngNow = false;

        if (!m_buildsiteIsExist)
        {
            SetupBuildsite();
        }

        if (m_buildsiteIsExist)
        {
            m_buildSiteWorkingJob = new Job(BuildsiteWorkAnimationRoutine());
        }
    }

    /// <summary>
    /// Placed at the footprint centre plus the prefab's offset and scaled to the width.
    /// m_buildsiteIsExist is set only if the pool returned an object.
    /// </summary>
    void SetupBuildsite()
    {
        Vector3 bsPos = GetFixedPosition(Position, Width, Height) + BuildsiteOffset;
        m_buildsiteObj = ObjectsPool.instance.request_obj_instance("buildsite", "1", bsPos, Quaternion.identity, ObjectPrefabType.MapObject);
        if (m_buildsiteObj != null)
        {
            m_buildsiteObj.transform.localScale = GetBSLocalScale();
            m_buildsiteScript = m_buildsiteObj.GetComponent<BuildsiteProperties>();
            m_buildsiteIsExist = true;
        }
    }

    public virtual bool SpecialIsBuildingOrUpgrade()
    {
        return false;
    }

    /// <summary>
    /// An upgrade plays deploy, second deploy and two waits: the old model sinks at stage 2 and the
    /// new one rises at stage 3. A new building plays deploy, N work clips and second deploy, and
    /// the model appears before stage N+1. With N 2 that is stage 3. Heroplaces create no model
    /// here.
    /// </summary>
    IEnumerator BuildsiteDeployngAnimationRoutine(bool in_isUpgradeBuilding)
    {
        int stageIndexForLiftUndeground = -1;
        int stageIndexForInstantiateForBuilding = -1;

        List<string> stageList = new List<string>(8);

        if (in_isUpgradeBuilding)
        {
            stageList.Add(m_buildsiteScript.FirstStageDeployAnimation);

            stageList.Add(m_buildsiteScript.SecondStageDeployAnimation);

            if (GetObjectType() != MapObjectType.Heroplace)	// No animation for heroplace upgrade
            {
                stageIndexForLiftUndeground = 2;
                stageList.Add(m_buildsiteScript.SecondStageWaitAnimation);
                stageIndexForInstantiateForBuilding = 3;
                stageList.Add(m_buildsiteScript.SecondStageWaitAnimation);
            }
        }
        else
        {
            stageList.Add(m_buildsiteScript.FirstStageDeployAnimation);
            for (int i = 0; i < m_buildsiteScript.FirstStageWorkAnimationCountToPlay; i++)
            {
                stageList.Add(SelectRandomAnimation(m_buildsiteScript.FirstStageWorkAnimations));
            }

            if (GetObjectType() != MapObjectType.Heroplace) // No animation for heroplace 
            {
                stageIndexForInstantiateForBuilding = m_buildsiteScript.FirstStageWorkAnimationCountToPlay + 1;
                stageList.Add(m_buildsiteScript.SecondStageDeployAnimation);
            }
        }

        for (int k = 0; k < stageList.Count; k++)
        {
            if (k == stageIndexForLiftUndeground)
            {
                LiftUndeground();
                ShowDustEffect();
            }
            if (k == stageIndexForInstantiateForBuilding)
            {
                // InstantiateForBuilding reaches Clear and RemoveBuildsite, which would kill this
                // very job and drop the buildsite. The flag makes RemoveBuildsite return early
                // during that call.
                m_ignoreRemoveBuilsite = true;
                InstantiateForBuilding();
                m_ignoreRemoveBuilsite = false;
                ShowDustEffect();
            }

            var animName = stageList[k];
            if (!string.IsNullOrEmpty(animName))
            {
                m_buildsiteScript.AnimationItem.Play(animName);
                while (m_buildsiteScript.AnimationItem.IsPlaying(animName))
                {
                    yield return null;
                }
            }
        }

        HideDustEffect();

        StartBuildindFromWorkState();

    }

    /// <summary>
    /// Loops random work clips while construction or upgrade lasts. In battle it also keeps going
    /// for an object built mid-construction until it is destroyed. It then plays the beams-down
    /// clip and removes the buildsite. The state is re-read after each clip.
    /// </summary>
    IEnumerator BuildsiteWorkAnimationRoutine()
    {
        if (m_buildsiteIsExist && m_buildsiteObj != null && m_buildsiteScript != null)
        {
            var itemAnimation = m_buildsiteScript.AnimationItem;
            var moveBeamsDownAnimationName = m_buildsiteScript.MoveBeamsDownAnimation;
            string[] animationList = new string[m_buildsiteScript.SecondStageWorkAnimations.Length];
            m_buildsiteScript.SecondStageWorkAnimations.CopyTo(animationList, 0);

            var currentState = GetObjStateBasedOnState();
            var buildingInBattle = MonoSingleton<App>.get.BattleOrReplay() && GetObjStateBasedOnState(true) is BuildingProcessState; //"Shaking" building animation when army attack

            while (currentState is BuildingProcessState || ThisIsFactoryUpgrading() || SpecialIsBuildingOrUpgrade() || (buildingInBattle && !IsDestroyed))
            {
                var randomAnimationName = SelectRandomAnimation(animationList);

                if (!string.IsNullOrEmpty(randomAnimationName))
                {
                    if (itemAnimation != null)
                    {
                        itemAnimation.Play(randomAnimationName);
                    }
                    while (itemAnimation != null && itemAnimation.IsPlaying(randomAnimationName))
                    {
                        yield return null;
                    }
                }

                currentState = GetObjStateBasedOnState();
            }

            if (!string.IsNullOrEmpty(moveBeamsDownAnimationName))
            {
                if (itemAnimation != null)
                {
                    itemAnimation.Play(moveBeamsDownAnimationName);
                }
                while (itemAnimation != null && itemAnimation.IsPlaying(moveBeamsDownAnimationName))
                {
                    yield return null;
                }
            }
        }
        else
        {
            fxLog.Error(this, "BuildsiteWorkAnimationRoutine fail");
        }
        RemoveBuildsite();
    }

    private void HideBuilsiteTransform()
    {
        if (GameObject != null)
        {
            var buildsiteHideTransform = GameObject.GetComponent<BuildsiteHideTransform>();
            if (buildsiteHideTransform != null)
            {
                buildsiteHideTransform.Hide();
            }
        }
    }

    private void UnhideBuilsiteTransform()
    {
        if (GameObject != null)
        {
            var buildsiteHideTransform = GameObject.GetComponent<BuildsiteHideTransform>();
            if (buildsiteHideTransform != null)
            {
                buildsiteHideTransform.UnHide();
            }
        }
    }

    /// <summary>
    /// Only links while both the buildsite and the model exist.
    /// </summary>
    private void LinkBuilsiteTransformToObject()
    {
        if (m_buildsiteIsExist && m_buildsiteObj != null && ObjectTransform != null)
        {
            m_buildsiteObj.transform.parent = ObjectTransform;
        }
    }

    /// <summary>
    /// Drops the buildsite, makes sure a model exists and snaps it to its cell at height 0. It then
    /// restarts the work animation, which builds a new buildsite because the flag was cleared by
    /// the removal.
    /// </summary>
    internal void SetBuildsiteForEditorMode()
    {
        if (m_buildsiteIsExist && m_buildsiteObj != null)
        {
            RemoveBuildsite();

            if (GameObject == null)
            {
                InstantiateForBuilding();
            }

            MoveGameObjectToXZImmediate();
            DestinationY = Vector3.zero;
            MoveGameObjectToYImmediate();

            StartBuildindFromWorkState();
        }
    }

    private void UnlinkBuilsiteTransformToObject()
    {
        if (m_buildsiteIsExist && m_buildsiteObj != null)
        {
            m_buildsiteObj.transform.parent = null;
        }
    }

    /// <summary>
    /// Buildsites scaled above 1.25 on any axis get the big dust: Width 4 scales to about 1.33.
    /// Width 3 scales to 1 and gets the medium dust.
    /// </summary>
    private void ShowDustEffect()
    {
        if (m_buildsiteIsExist && m_buildsiteObj != null && m_buildsiteScript != null)
        {
            HideDustEffect();

            float bscaleForBigBuildings = 1.25f;
            Vector3 scale = GetBSLocalScale();

            bool isNeedBigDust = scale.x > bscaleForBigBuildings || scale.y > bscaleForBigBuildings || scale.z > bscaleForBigBuildings;

            if (isNeedBigDust)
            {
                m_buildsiteScript.DustEffectRootBig.SetActive(true);
            }
            else
            {
                m_buildsiteScript.DustEffectRootMid.SetActive(true);
            }
        }
    }

    private void HideDustEffect()
    {
        if (m_buildsiteIsExist && m_buildsiteObj != null && m_buildsiteScript != null && m_buildsiteScript.DustEffectRootBig != null && m_buildsiteScript.DustEffectRootMid != null)
        {
            m_buildsiteScript.DustEffectRootBig.SetActive(false);
            m_buildsiteScript.DustEffectRootMid.SetActive(false);
        }
    }

    /// <summary>
    /// Instantiates the model, then drops it to -BubbleOffset.y below ground and targets height 0,
    /// so MoveY raises it out of the buildsite. The hideable parts stay hidden until it lands.
    /// </summary>
    void InstantiateForBuilding()
    {
        InstantiateMapObject(ObjState is BuildingProcessState || ThisIsFactoryUpgrading());
        if (ObjectTransform != null)
        {
            var position = new Vector3(ObjectTransform.position.x, -BubbleOffset.y, ObjectTransform.position.z);
            ObjectTransform.position = position;
            position.y = 0;
            DestinationY = position;

            HideBuilsiteTransform();
        }
    }
    /// <summary>
    /// Sets only a target below ground, so the current model sinks through MoveY.
    /// </summary>
    void LiftUndeground()
    {
        if (ObjectTransform != null)
        {
            var position = new Vector3(ObjectTransform.position.x, -BubbleOffset.y, ObjectTransform.position.z);
            DestinationY = position;
            HideBuilsiteTransform();
        }
    }

    /// <summary>
    /// Uniform scale of Width / 3: Width 2 gives about 0.67 and Width 6 gives 2.
    /// </summary>
    protected virtual Vector3 GetBSLocalScale()
    {
        Vector3 scale = Vector3.one * (Width / DEFAULT_BS_SCALE_FACTOR);
        return scale;
    }

    /// <summary>
    /// Kills both buildsite jobs, including the one that may be calling it. The buildsite is
    /// un-parented and its scale reset before going back to the pool, so the next user gets a clean
    /// instance.
    /// </summary>
    void RemoveBuildsite()
    {
        if (m_ignoreRemoveBuilsite)
        {
            return;
        }

        JobHelper.kill_job(m_buildSiteDeployingJob);
        JobHelper.kill_job(m_buildSiteWorkingJob);

        BuildsiteIsDeployngNow = false;

        if (m_buildsiteObj != null)
        {
            m_buildsiteObj.transform.parent = null;
            m_buildsiteObj.transform.localScale = Vector3.one;

            ObjectsPool.instance.disable_obj(m_buildsiteObj, "buildsite", "1", ObjectPrefabType.MapObject, true);
        }
        HideDustEffect();
        m_buildsiteObj = null;
        m_buildsiteScript = null;
        m_buildsiteIsExist = false;
    }

    /// <summary>
    /// Military objects idle as turrets and all others go normal, after which every bubble is
    /// refreshed.
    /// </summary>
    public virtual void ReadyForNormalState(long time)
	{
		if(this.GetObjectType() == MapObjectType.Military)
		{
            SetState(new TurretIdleState(this));
		}
		else
		{
            SetState(new NormalState(this));
		}

		this.UpdateBubbles();
	}

	public ModelMovementAlgorithm Function{get; set;}
	
	public ModelMovementAlgorithm[] BulletFunctions{get; set;}

	/// <summary>
	/// Sorting after every add keeps the latest At first and the earliest last, which
	/// DequeueExternalAIAction relies on.
	/// </summary>
	public void EnqueueExternalAIAction(AIAction action)
	{
		QueuedExternalAIActions.Add(action);
		
		QueuedExternalAIActions.Sort((AIAction l, AIAction r) =>
			{
				return r.At.CompareTo(l.At);
			});
	}
	
	public void ClearQueueExternalActions()
	{
		QueuedExternalAIActions.Clear();
	}
	
	public bool HasQueuedExternalActions()
	{
		return QueuedExternalAIActions.Count > 0;
	}
	
	/// <summary>
	/// Removes every action whose time has come (At at or before LastActionAt) and returns the last
	/// one removed. Because of the sort, that is the earliest. The others are dropped: with times
	/// [30, 20, 10] and LastActionAt 25, 10 runs and 20 is discarded.
	/// </summary>
	AIAction DequeueExternalAIAction()
	{
		if(!HasQueuedExternalActions())
		{
			return null;
		}

		List<AIAction> toRemove = new List<AIAction>();

		for(int i = 0; i < this.QueuedExternalAIActions.Count; ++i)
		{
			AIAction action = QueuedExternalAIActions[i];

			if(this.LastActionAt >= action.At)
			{
				toRemove.Add(action);
			}
		}

		for(int i = 0; i < toRemove.Count; ++i)
		{
			QueuedExternalAIActions.Remove(toRemove[i]);
		}

		if(toRemove.Count == 0)
		{
			return null;
		}

		return toRemove[toRemove.Count - 1];
	}
	
	/// <summary>
	/// LastDequeuedAction is set only while the action runs, so code the action calls can tell
	/// which queued action invoked it.
	/// </summary>
	public void CheckAndExecuteQueuedExternalAction ()
	{
		AIAction action = DequeueExternalAIAction();
		
		if(action == null)
		{
			return;
		}
		
		LastDequeuedAction = action;
		action.Action(LastActionAt);
		LastDequeuedAction = null;
	}

	public AIAction NextAction;
	public long LastActionAt = 0;
	public AIAction LastDequeuedAction = null;
	bool _finishLastAction = false;
	public bool FinishLastAction
	{
		get
		{
			return this._finishLastAction;
		}
		
		set
		{
			this._finishLastAction = value;
		}
	}

	public AIAction LastAction;

	/// <summary>
	/// Even sizes shift the centre half a cell back, so it sits between the two middle cells: Width
	/// 2 at x 5 gives 4.5, while Width 3 stays at 5.
	/// </summary>
	public static Vector3 GetFixedPosition(Int2 position, int width, int height)
	{
        Vector3 fix = position.ToVector3_XZ();
        Vector3 data = new Vector3(width % 2 == 0 ? fix.x - 0.5f : fix.x, fix.y, height % 2 == 0 ? fix.z - 0.5f : fix.z);

        return data;
    }

	public bool CoordIsInsideObject(Int2 coord, bool strict)
	{
		if(coord == null)
		{
			return false;
		}
		
		return CoordIsInsideObject(this.Position, coord, this.Width, this.Height, strict);
	}

	/// <summary>
	/// Inclusive test against the rectangle from GetRect. Non-strict mode widens it by one cell on
	/// every side.
	/// </summary>
	public static bool CoordIsInsideObject(Int2 objectPosition, Int2 coord, int width, int height, bool strict = false)
	{	
		Int2 leftCorner, rightCorner;
		GetRect(objectPosition, out leftCorner, out rightCorner, width, height, strict);
		
		return (coord.x >= leftCorner.x && coord.x <= rightCorner.x && coord.y >= leftCorner.y && coord.y <= rightCorner.y);
	}

	/// <summary>
	/// Lists every footprint cell. Even sizes extend one cell further toward negative: Width 4 at x
	/// 10 covers 8 to 11, and Width 3 covers 9 to 11.
	/// </summary>
	public List<Int2> GetObjectCoords()
	{
		List<Int2> result = new List<Int2>();

		int halfx = Width / 2;
		int halfy = Height / 2;

		int extraWidth = Width % 2;
		int extraHeight = Height % 2;
		
		for(int i = -halfx; i < halfx + extraWidth; ++i)
		{
			for(int j = -halfy; j < halfy + extraHeight; ++j)
			{
				result.Add(new Int2(Position.x + i, Position.y + j));
			}
		}

        return result;
	}

	/// <summary>
	/// The offset is doubled to shrink both sides. Width 5 with offset 1 keeps x-1 to x+1. If the
	/// doubled offset is at least both width and height, the list is empty.
	/// </summary>
	public List<Int2> GetObjectCoordsWithEdgeOffset(int in_edgeOffset)
	{
		List<Int2> result = new List<Int2>();

        in_edgeOffset *= 2;
        if (in_edgeOffset < Width ||
            in_edgeOffset < Height)
        {
		    int halfx = (Width-in_edgeOffset) / 2;
		    int halfy = (Height-in_edgeOffset) / 2;

		    int extraWidth = Width % 2;
		    int extraHeight = Height % 2;
		
		    for(int i = -halfx; i < halfx + extraWidth; ++i)
		    {
			    for(int j = -halfy; j < halfy + extraHeight; ++j)
			    {
				    result.Add(new Int2(Position.x + i, Position.y + j));
			    }
		    }
        }
        
        return result;
	}

	/// <summary>
	/// A spaceport component on the model may replace the footprint size and shift it by its
	/// offsets. Otherwise it matches GetObjectCoords.
	/// </summary>
	public List<Int2> GetMilitaryBaseCoords()
	{
		List<Int2> result = new List<Int2>();

		int h = Height;
		int w = Width;
		
		int offsetY = 0;
		int offsetX = 0;
		
		if(GameObject != null)
		{
			SpaceportHeight spaceportHeight = GameObject.GetComponent<SpaceportHeight>();
			
			if(spaceportHeight != null)
			{
				h = spaceportHeight.Height;
				offsetY = spaceportHeight.OffsetY;
				w = spaceportHeight.Width;
				offsetX = spaceportHeight.OffsetX;
			}
		}

		int halfx = w / 2;
		int halfy = h / 2;

		int extraWidth = w % 2;
		int extraHeight = h % 2;
		
		for(int i = -halfx; i < halfx + extraWidth; ++i)
		{
			for(int j = -halfy; j < halfy + extraHeight; ++j)
			{
				result.Add(new Int2(Position.x + i + offsetX, Position.y + j + offsetY));
			}
		}

		return result;
	}

	public void GetRect(Int2 pos, out Int2 leftCorner, out Int2 rightCorner, bool strict = true)
	{
		GetRect(pos, out leftCorner, out rightCorner, this.Width, this.Height, strict);
	}
	
	/// <summary>
	/// Strict corners for Width 3 at x 10 are 9 and 11. For Width 4 they are 8 and 11. Non-strict
	/// adds a cell each side, giving 7 and 12 for Width 4.
	/// </summary>
	public static void GetRect(Int2 pos, out Int2 leftCorner, out Int2 rightCorner, int width, int height, bool strict = true)
	{	
		int halfx = width / 2;
		int halfy = height / 2;

		int extraWidth = width % 2;
		int extraHeight = height % 2;
		
		leftCorner = new Int2(pos);
		leftCorner.x -= halfx + (strict ? 0 : 1);
		leftCorner.y -= halfy + (strict ? 0 : 1);
		
		rightCorner = new Int2(pos);
		rightCorner.x += halfx + extraWidth - 1 + (strict ? 0 : 1);
		rightCorner.y += halfy + extraHeight - 1 + (strict ? 0 : 1);
	}

	Job _timerJob = null;

	public void KillTimer()
	{
		JobHelper.kill_job(this._timerJob);
	}

	/// <summary>
	/// Polls every frame until At has passed, then runs the finish action once.
	/// </summary>
	IEnumerator TimerRoutine()
	{
		while(GetDueTime() > 0)
		{
			yield return null;
		}
		
		ExecuteOnFinish();
	}

	/// <summary>
	/// Any previous timer is killed first, so only one runs. An already due time finishes without
	/// starting a job.
	/// </summary>
	public void StartTimer()
	{
		KillTimer();

		if(GetDueTime() <= 0)
		{
			ExecuteOnFinish();
		}
		else
		{
			this._timerJob = new Job(TimerRoutine());
		}
	}

	public int GetDueTime()
	{
		return this.At - MonoSingleton<SyncQueue>.get.serverTimeSec;
	}

	/// <summary>
	/// The first Execute, with its leading flag true, is only a check. The action runs for real
	/// with false only if that check returns no error. The request queue is processed only when
	/// process is true.
	/// </summary>
	public void ExecuteOnFinish(bool process = true)
	{
		OnFinishAction onFinishAction = new OnFinishAction(Code, State, ObjectId, MonoSingleton<SyncQueue>.get.serverTimeSec);
        string error = onFinishAction.Execute(true, true, true, true);
		if(string.IsNullOrEmpty(error))
		{
            onFinishAction.Execute(false, true, true, true);
            
			if(process)
			{
				ClassSingleton<LibProcessor>.get.ProcessRequests(false);
			}
		}
	}

	/// <summary>
	/// Destroy effects go back under the key recorded in m_destroyEffectIsByCode. Self-destroy
	/// effects always go back under ClassId.
	/// </summary>
	public virtual void ClearDestroy()
	{
		if(this._destroyEffect != null)
		{
            ObjectsPool.instance.disable_obj(this._destroyEffect, m_destroyEffectIsByCode ? Code.ToString() : ClassId.ToString(), "1", ObjectPrefabType.DestroyEffect);
		}

		if(this._selfDestroyEffect != null)
		{
            ObjectsPool.instance.disable_obj(this._selfDestroyEffect, ClassId.ToString(), "1", ObjectPrefabType.SelfDestroyEffect);
		}

		this._destroyEffect = null;
		this._selfDestroyEffect = null;
	}

	/// <summary>
	/// Applies to the model transform's subtree only. Nothing happens without a model.
	/// </summary>
	public void SetLayer(string layerName)
	{
		if(ObjectTransform != null)
		{
			ObjectLayer.SetLayerMask(ObjectTransform.gameObject, LayerMask.NameToLayer(layerName), true);
		}
	}
	
	public void SetLayer(int layer)
	{
		if(ObjectTransform != null)
		{
			ObjectLayer.SetLayerMask(ObjectTransform.gameObject, layer, true);
		}
	}
	
	public void SetDefaultLayer()
	{
		SetLayer(DefaultLayer);
	}

	/// <summary>
	/// Undoes everything tied to the current model: view controller, effects link, highlight,
	/// collected totals, touch hook, select-hidden parts, bubbles, buildsite, damage effects and
	/// back plate. InstantiateMapObject calls it before releasing the old object.
	/// </summary>
	public virtual void Clear()
	{
		ResetViewController();
		EffectsController = null;

		ResetHighlight();
		
		ResetResourceCollectedData();
		UnsubscribeToTouchEvent();
		EnableSelectedTranforms();

		ReturnAllBubbles();
		RemoveBuildsite();
        ClearDamage();
		ReleaseBacklayer();

	}

    protected virtual void ResetViewController()
	{
	}

	/// <summary>
	/// Returns every bubble kind, then kills the two collect animation jobs so they cannot touch
	/// bubbles already returned.
	/// </summary>
	public void ReturnAllBubbles()
	{
		ReturnProgressBubbleToPool();
		ReturnHintBubbleToPool();
		ReturnNameLevelBubbleToPool();
		ReturnCollectBubbleToPool();
		ReturnCollectBubbleCountToPool();
		ReturnUpgradeBubbleToPool();
        ReturnAsteroidBubbleToPool();
        ReturnTargetBubbleToPool();

		JobHelper.kill_job(this._bubblesDisapperanceJob);
		JobHelper.kill_job(this._bubbleCountDisappearJob);
	}

	/// <summary>
	/// No info before the tutorial is done, or for obstacles, decorations, the listed classes,
	/// visited instances of one class, or broken military bases. Objects still under construction
	/// need an upgrade class to show info.
	/// </summary>
	public bool InfoActionAvailable()
	{
		if(!ClassSingleton<LibModel>.get.TutorialCompleted())
		{
			return false;
		}
		
		MapObjectType objType = GetObjectType();
		
		return (objType != MapObjectType.Obstacle && objType != MapObjectType.Decor && ClassId != 51100 && ClassId != 50100) &&
			!((MonoSingleton<App>.get.AppState == AppState.Visit) && ClassId == 90200) &&
				Array.IndexOf(this.Classes, "broken_mil_base") == -1 &&
					((ClassId != 90100 && (Array.IndexOf(this.Classes, "upgrade") != -1 || !(this.ObjState is BuildingProcessState))) ||
				(ClassId == 90100 && (Array.IndexOf(this.Classes, "upg_ship") != -1 || !(this.ObjState is BuildingProcessState))));
	}

	/// <summary>
	/// Starts with info and the special-case actions, then adds config actions for each class:
	/// those for the current State plus those under "-1". The state entry wins on duplicate keys.
	/// Automatic and server actions, invalid names, disallowed ids and boost without its feature
	/// are skipped, and duplicates across classes are added once.
	/// </summary>
	public virtual List<string> GetAvailableActions()
	{
		List<string> result = new List<string>();
		
		if(this.InfoActionAvailable())
		{
			result.Add("info");
		}

		AddSquadActions(result);
		AddFactoryActions(result);
		AddMilitaryBaseActions(result);
		AddCommandCenterActions(result);
		
		for(int i = 0; i < this.Classes.Length; ++i)
		{
			string @class = this.Classes[i];
			Dictionary<string, object> props = MonoSingleton<Config>.get.Value<Dictionary<string, object>>(new string[]{"actions", @class});

			if(props == null)
			{
				continue;
			}

			Dictionary<string, object> stateProps = null;
			
			if(props.ContainsKey(this.State.ToString()))
			{
				stateProps = props[this.State.ToString()] as Dictionary<string, object>;
			}

			if(props.ContainsKey("-1"))
			{
				if(stateProps != null)
				{
					// Merged into a copy: the config's own state entry must not gain the "-1" commands.
					stateProps = new Dictionary<string, object>(stateProps);
					foreach(KeyValuePair<string, object> kvp in props["-1"] as Dictionary<string, object>)
					{
						if(!stateProps.ContainsKey(kvp.Key))
						{
							stateProps.Add(kvp.Key, kvp.Value);
						}
					}
				}
				else
				{
					stateProps = props["-1"] as Dictionary<string, object>;
				}
			}

			

			if(stateProps != null)
			{
				foreach (string key in stateProps.Keys)
				{
                    ActionType actionType = ClassSingleton<LibProcessor>.get.GetActionType(key);

                    if (!result.Contains(key) && actionType != ActionType.auto && actionType != ActionType.server && ClassSingleton<LibProcessor>.get.CheckActionName(key)
                        && ClassSingleton<LibProcessor>.get.CheckAllowedId(ObjectId))
					{
						if(key != "boost" || Feature.Boost())
						{
							result.Add(key);
						}
					}
				}
			}
		}

		return result;
	}

	/// <summary>
	/// Adds base editing only for the command centre in Builder after the tutorial, when the
	/// command-centre level read from our model reaches the configured minimum and the feature is
	/// enabled.
	/// </summary>
	private void AddCommandCenterActions(List<string> actions)
	{
		MapObjectType type = GetObjectType();
		if(type != MapObjectType.CommandCenter
				|| !MonoSingleton<App>.isInstantinated
				|| !ClassSingleton<LibModel>.isInstantinated
				|| MonoSingleton<App>.get.AppState != AppState.Builder //#32851
				|| !ClassSingleton<LibModel>.get.TutorialCompleted())
		{
			return;
		}

        int base_level_code = ClassSingleton<LibModel>.get.GetUnitCodeByClass(40100);
        Dictionary<string, object> cfg = LibProcessor.GetConfigItemByCode(base_level_code);
        if(cfg == null)
        {
            return;
        }
        int level = (int)DictionaryUtils.GetValueOrDefault(cfg, "level", 0);
        if(level >= ConfigConstants.min_cc_lvl_base_edit && Feature.EditMode())
        {
            actions.Add("edit_base");
        }
    }

	private void AddMilitaryBaseActions(List<string> actions)
	{
        if ((this is MilitaryBaseBuilderMapObject) && ClassSingleton<LibModel>.isInstantinated && ClassSingleton<LibModel>.get.TutorialCompleted())
		{
			MilitaryBaseBuilderMapObject mbBuilder = this as MilitaryBaseBuilderMapObject;

            if (!(mbBuilder.ObjState is BuildingProcessState))
            {
            }
		}
	}

	/// <summary>
	/// Adds reinforce when there is anything to reinforce, then merges in the linked research
	/// centre's actions without duplicates.
	/// </summary>
	private void AddFactoryActions(List<string> actions)
	{
		FactoryBuilderMapObject fact = this as FactoryBuilderMapObject;
		if(fact != null)
		{
			if(fact.GetReinforce().Count > 0)
			{
				actions.Add("reinforce");
			}
			
			List<string> resActions = fact.ResearchCenter != null ? fact.ResearchCenter.GetAvailableActions() : new List<string>();
			
			for(int j = 0; j < resActions.Count; ++j)
			{
				if(actions.Contains(resActions[j]))
				{
					continue;
				}
				
				actions.Add(resActions[j]);
			}
		}
	}

	/// <summary>
	/// In Builder, after the tutorial and once a level-one squad base exists, request is always
	/// offered and squad only in a normal state.
	/// </summary>
	private void AddSquadActions(List<string> actions)
	{
        bool firstSquadLevelBuilt = SquadBuilderMapObject.AtLeastSquadLevelOneBuilt();
        if (firstSquadLevelBuilt && ClassSingleton<LibModel>.get.TutorialCompleted() && ClassId == 45200 && MonoSingleton<App>.get.AppState == AppState.Builder)
		{
            if (this.ObjState is NormalState || this.ObjState is WaitForNormalState)
			{
				actions.Add("squad");
			}

			actions.Add("request");
		}
	}

	/// <summary>
	/// Static and shared by every instance. The shader and its _Alpha property id are looked up
	/// once, on the first SetAlpha call.
	/// </summary>
	private static bool _alphaShaderIsInit = false;
	private static Shader _alphaShader;
    private static int _alphaShaderPropID = -1;
	private bool _materalInited = false;
	private Material _initialMaterial = null;
    private Material _alphaMaterial = null;

    private static void TryInitAlphaShader()
    {
        if (_alphaShaderIsInit)
        {
            return;
        }

        _alphaShaderIsInit = true;
        _alphaShader = Shader.Find("Mobile/Transparent/Unlit (Custom Alpha)");
        _alphaShaderPropID = Shader.PropertyToID("_Alpha");
    }
	
	/// <summary>
	/// The first call copies the first renderer's material as the original and builds an alpha copy
	/// of it with this alpha. Later calls reuse that copy with the same alpha. Each call then puts
	/// either the original or the alpha copy on every renderer of every LOD.
	/// </summary>
	public void SetAlpha(float alpha, bool setToDefault)
    {
        if (LODScript != null)
        {
            TryInitAlphaShader();
            HashSet<Renderer> allLodsRenderers = LODScript.GetRenderObjectsFromAllLods();

            if (!_materalInited)
            {
                _materalInited = true;
                using (HashSet<Renderer>.Enumerator enumerator = allLodsRenderers.GetEnumerator())
                {
                    enumerator.MoveNext();
                    _initialMaterial = enumerator.Current.material;
                }
                _alphaMaterial = new Material(_initialMaterial);
                _alphaMaterial.shader = _alphaShader;
                _alphaMaterial.SetFloat(_alphaShaderPropID, alpha);
            }

            Material mat = setToDefault ? _initialMaterial : _alphaMaterial;
            if (mat != null)
            {
                foreach (Renderer renderer in allLodsRenderers)
                {
                    renderer.material = mat;
                }
            }
        }
	}

    public bool m_underDroneBayBuff = false;
    /// <summary>
    /// Registers with or unregisters from the repair-plate renderer only when the value changes.
    /// ResetUnderDroneBayBuffFlag clears the field without unregistering.
    /// </summary>
    public bool UnderDroneBayBuff
    {
        get { return m_underDroneBayBuff; }
        set
        {
            if (m_underDroneBayBuff != value)
            {
                m_underDroneBayBuff = value;
                if (m_underDroneBayBuff)
                {
					SubsystemMgrBase<SelectRepairPlateRenderMgr>.instance.RegisterMapObject (this);
                }
				else
				{
					SubsystemMgrBase<SelectRepairPlateRenderMgr>.instance.UnegisterMapObject (this);
				}
            }
        }
    }

    public void ResetUnderDroneBayBuffFlag()
    {
        m_underDroneBayBuff = false;
    }

    public int DroneBayBuffRange
    {
        get
        {
            if (_droneBayBuffRange >= 0)
            {
                return _droneBayBuffRange;
            }

            _droneBayBuffRange = this.GetBuffedProperty("BuffRange", 0);

            return _droneBayBuffRange;
        }
    }

    public int HPBuffValue = 0;
    public int DroneBayBuffPercent = 0;

    /// <summary>
    /// Runs only for drone bays that are not deleted. Every other eligible object whose cell lies
    /// in the buff circle is marked buffed and gets its HP recomputed with this bay's HPBuff
    /// percent. Decor, statues, military bases, bombs, obstacles and the bay itself are skipped.
    /// </summary>
    public void RefreshBuff(MapObject[,] mapObjectsByPosition, int lowBorder, int highBorder, int mapOffset)
    {
        if (!(this is DronBayBuilderMapObject) && !(this is DronBayBattleMapObject))
        {
            return;
        }

        if (Deleted)
        {
            return;
        }

        int hpBuff = GetBuffedProperty("HPBuff", 0);

        List<Int2> coords = this.GetCircleCoords(lowBorder, highBorder, mapOffset);

        for (int i = 0; i < coords.Count; i++)
        {
            MapObject currentObj = mapObjectsByPosition[coords[i].x, coords[i].y];

            if (currentObj == null)
            {
                continue;
            }

            MapObjectType currentObjType = currentObj.GetObjectType();

            if (currentObjType == MapObjectType.Decor ||
                currentObjType == MapObjectType.Statue||
                currentObjType == MapObjectType.MilitaryBase ||
                currentObjType == MapObjectType.Bomb ||
                currentObjType == MapObjectType.Obstacle ||
                currentObj == this)
            {
                continue;
            }

            currentObj.UnderDroneBayBuff = true;
            currentObj.DroneBayBuffPercent = hpBuff;
            currentObj.SetHPBuff();
        }
    }

    /// <summary>
    /// Scans a square of side 2R+1 around the bay and keeps cells whose centre distance squared is
    /// below R*2R. With R 3 that is 18, so offset (3, 2), giving 13, is in, and (3, 3), giving 18,
    /// is out. Cells outside [lowBorder, highBorder) are skipped, and results are shifted by
    /// -mapOffset into array indices.
    /// </summary>
    List<Int2> GetCircleCoords(int lowBorder, int highBorder, int mapOffset)
    {
        List<Int2> result = new List<Int2>();
        Int2 leftCorner, rightCorner;
        int width = DroneBayBuffRange * 2;
        int height = width + 1; // We need odd count
        float centerX = Position.x + 0.5f;   // because of odd-count we'll get offset
        float centerY = Position.y + 0.5f;
        float droneBayBuffRadiusSqr = DroneBayBuffRange * width;

        GetRect(Position, out leftCorner, out rightCorner, height, height, true);

        for (int i = leftCorner.x; i <= rightCorner.x; i++)
        {
            if (i < lowBorder || i >= highBorder)
            {
                continue;
            }

            for (int j = leftCorner.y; j <= rightCorner.y; j++)
            {
                if (j < lowBorder || j >= highBorder)
                {
                    continue;
                }

                float deltaX = Mathf.Abs(i + 0.5f - centerX);
                float deltaY = Mathf.Abs(j + 0.5f - centerY);
                float deltaXSqrY = deltaX * deltaX + deltaY * deltaY;

                if (deltaXSqrY < droneBayBuffRadiusSqr)
                {
                    result.Add(new Int2(i - mapOffset, j - mapOffset));
                }
            }
        }

        return result;
    }

    public void UpdateHPBuff()
    {
        if (!this.UnderDroneBayBuff || !Feature.DroneBayBuff())
        {
            return;
        }

        SetHPBuff();
    }

    /// <summary>
    /// The base is HPMax, or during an upgrade the buffed Hitpoints of the UpgradeFrom config. HP =
    /// base + base * percent / 100 in integers: 1000 at 15% gives 1150 and a buff value of 150, and
    /// 999 at 15% gives 1148.
    /// </summary>
    void SetHPBuff()
    {
        int hpBase = HPMax;
		int upgradeFromCode = (int)DictionaryUtils.GetValueOrDefault(Properties, "UpgradeFrom", -1);
        if(ObjState is BuildingProcessState && upgradeFromCode != -1)
        {
            Dictionary<string, object> oldCfg = LibProcessor.GetConfigItemByCode(upgradeFromCode);
            if(oldCfg != null)
            {
                hpBase = Config.GetBuffedValueForItem(ClassId, "Hitpoints", oldCfg, IsOurWorldForProperty());
            }
        }
        HP = hpBase + hpBase * DroneBayBuffPercent / 100;
        HPBuffValue = HP - hpBase;
    }

	/// <summary>
	/// Seconds of boost left, read from our world, the visited world or, in battle, the opponent's
	/// world. Zero or negative means no active boost.
	/// </summary>
	public virtual int BoostTill
	{
		get
		{
			int boostTill = 0;
			
			Dictionary<string, object> headWorld = ClassSingleton<LibModel>.get.world;
			if(MonoSingleton<App>.get.AppState == AppState.Visit)
			{
				headWorld = ClassSingleton<LibModel>.get.visit_world;
			}
			if(MonoSingleton<App>.get.BattleOrReplay())
			{
				headWorld = ClassSingleton<LibModel>.get.opponent;
			}

            ClassSingleton<LibModel>.get.ExecuteOnWorld(headWorld, () =>
                {
			        boostTill = ClassSingleton<LibModel>.get.Get("map", this.ObjectId.ToString(), "boost_till");
                }
            );

			return boostTill - MonoSingleton<SyncQueue>.get.serverTimeSec;
		}
    }
    bool _boostChecked = false;
    bool _boostEnabled = true;

    /// <summary>
    /// The boost feature flag is read once per instance. No model, construction in progress or an
    /// active buildsite (except on factories) leaves the boost visual untouched. A boosted object
    /// drops its selection highlight before registering.
    /// </summary>
    public void CheckBoost(bool fade)
    {
        if (!_boostChecked)
        {
            _boostEnabled = Feature.Boost();
            _boostChecked = true;
        }
        
        if (_boostEnabled == false || 
			ObjectTransform == null ||
            GetObjStateBasedOnState(true) is BuildingProcessState ||
            (!(this is FactoryBuilderMapObject) && m_buildsiteIsExist))
        {
            return;
        }

        if (BoostTill > 0)
        {
			ResetHighlight();
            RegisterBoost(fade);
        }
        else
        {
            UnregisterBoost(fade);
        }
    }

    bool _collectChecked = false;
    public int RefreshCollectCounter = 0;

    public void UnregisterBoost(bool fade = false)
    {
        SubsystemMgrBase<BoostGameObjectRenderMgr>.instance.UnregisterMapObject(this, fade);
    }
    public void RegisterBoost(bool fade)
    {
        SubsystemMgrBase<BoostGameObjectRenderMgr>.instance.RegisterMapObject(this, fade);
    }

    public void UnregisterFreeze(bool fade)
    {
        SubsystemMgrBase<FreezeGameObjectRenderMgr>.instance.UnregisterMapObject(this, fade);
    }
    public void RegisterFreeze(bool fade)
    {
        SubsystemMgrBase<FreezeGameObjectRenderMgr>.instance.RegisterMapObject(this, fade);
    }

    /// <summary>
    /// The first call after a reset returns false. Later calls return true except when
    /// RefreshCollectCounter is a multiple of 6: counter 12 gives false, 13 gives true.
    /// </summary>
    public bool CollectChecked()
    {
        bool result = _collectChecked && RefreshCollectCounter % COLLECTCHECK_INTERVAL != 0;
        _collectChecked = true;
        return result;
    }
    public void ResetCollectChecked()
    {
        _collectChecked = false;
    }

    internal void SetDestroyed()
    {
        IsDestroyed = true;
    }

    /// <summary>
    /// Upgrade arrows are skipped for bombs, walls, decor, statues, obstacles, asteroids, units and
    /// the listed classes.
    /// </summary>
    public bool HasUpgradeArrow()
    {
        MapObjectType type = GetObjectType();
        bool noUpgade = type == MapObjectType.Bomb ||
                        type == MapObjectType.Wall ||
                        type == MapObjectType.Decor ||
                        type == MapObjectType.Statue ||
                        type == MapObjectType.Obstacle ||
                        ClassId == 90100 ||
                        ClassId == 90200 ||
                        ClassId == 50100 ||
                        type == MapObjectType.Asteroid ||
                        this is Unit;
        return !noUpgade;
    }

    private GameObject _upgradeBubble = null;
    private UpgradeArrowView m_upgradeArrowView = null;

    /// <summary>
    /// Shows the arrow only when a check run of UpgradeAction returns no error. For a research
    /// centre, the arrow is shown or removed on its factory instead.
    /// </summary>
    public void SetUpgradeBubble()
    {
        if (!HasUpgradeArrow())
        {
            return;
        }
        UpgradeAction upgradeAction = new UpgradeAction(Code, State, ObjectId);
        string result = upgradeAction.Execute(true, true, true, true);
        MapObject groundZeroUpgradable = null;
        if ((this is FactoryResearchCenter) && MonoSingleton<App>.isInstantinated && MonoSingleton<App>.get.CityMapView != null)
        {
            groundZeroUpgradable = MonoSingleton<App>.get.CityMapView.FindFactoryForResearchCenterId(this.ObjectId);
        }
        if (string.IsNullOrEmpty(result))
        {
            if (groundZeroUpgradable != null)
            {
                groundZeroUpgradable.RequestUpgradeBubble();
            }
            else
            {
                RequestUpgradeBubble();
            }
        }
        else
        {
            if (groundZeroUpgradable != null)
            {
                groundZeroUpgradable.ReturnUpgradeBubbleToPool();
            }
            else
            {
                ReturnUpgradeBubbleToPool();
            }
        }
    }
    /// <summary>
    /// Created once, started fully transparent and faded in. Later calls do nothing while an arrow
    /// exists.
    /// </summary>
    public void RequestUpgradeBubble()
    {
        if (GameObject != null && _upgradeBubble == null)
        {
            _upgradeBubble = ObjectsPool.instance.request_obj_instance("800006", "1", GetUpgradeBubblePosition(), Quaternion.identity, ObjectPrefabType.Bubble);
            if (_upgradeBubble == null)
            {
                return;
            }
            _upgradeBubble.SetActive(true);
            m_upgradeArrowView = _upgradeBubble.GetComponent<UpgradeArrowView>();
            if (m_upgradeArrowView == null)
            {
                return;
            }
            m_upgradeArrowView.SetFullTransparency();
            m_upgradeArrowView.FadeIn();
        }
    }

    /// <summary>
    /// Places the arrow over the last footprint cell. Width 3 at x 10 gives 10 + 1 = 11, and Width
    /// 4 gives 9.5 + 1.5 = 11, matching the footprint's last cell.
    /// </summary>
    protected virtual Vector3 GetUpgradeBubblePosition()
    {
        Vector3 position = GetFixedPosition(Position, Width, Height);
        position.x += Width / 2.0f - 0.5f;
		position.y = UPGRADE_BUBBLE_HEIGHT;
        position.z += Height / 2.0f - 0.5f;
        return position;
    }

    private void HideUpgradeBubble()
    {
        if (_upgradeBubble == null)
        {
            return;
        }
        m_upgradeArrowView.FadeOut();
    }

    private void ShowUpgradeBubble()
    {
        if (MonoSingleton<App>.isInstantinated && MonoSingleton<App>.get.AppState == AppState.BaseEditor)
        {
            return;
        }

        if (_upgradeBubble == null)
        {
            return;
        }
        _upgradeBubble.transform.position = GetUpgradeBubblePosition();
        m_upgradeArrowView.FadeIn();
    }

    private bool IsConsumingResourceWhileWorking()
    {
        return (ClassId == 90100 || ClassId == 50100 || ClassId == 70100 || IsHeroplace());
    }

    public ResourceType GetStoringResource()
    {
        ResourceType result;
        if (this is StorageBuilderMapObject && EnumUtils.TryParse(DictionaryUtils.GetValueOrDefault(this.Properties, "Resource", string.Empty), out result))
        {
            return result;
        }
        return ResourceType.none;
    }

    /// <summary>
    /// Under construction the build resource applies. While working, only the listed consumers
    /// report one: the first class uses its recharge resource, two delegate to the subclass, and
    /// heroplaces use gold ore.
    /// </summary>
    public ResourceType GetConsumingResource()
    {
        ResourceType result;
        if (this.ObjState is BuildingProcessState)
        {
            if (EnumUtils.TryParse(DictionaryUtils.GetValueOrDefault(this.Properties, "BuildResource", string.Empty), out result))
            {
                return result;
            }
        }
        else if (this.ObjState is WorkingProcessState)
        {
            if (IsConsumingResourceWhileWorking())
            {
                if (this.ClassId == 90100)
                {
                    if (EnumUtils.TryParse(DictionaryUtils.GetValueOrDefault(this.Properties, "recharge_res", string.Empty), out result))
                    {
                        return result;
                    }
                }
                else if (this.ClassId == 50100)
                {
                    return GetConsumingResourceInWorkingState();
                }
                else if (this.ClassId == 70100)
                {
                    return GetConsumingResourceInWorkingState();
                }
                else if (this.IsHeroplace())
                {
                    return ResourceType.gold_ore;
                }
            }
        }
        return ResourceType.none;
    }

    protected virtual ResourceType GetConsumingResourceInWorkingState()
    {
        return ResourceType.none;
    }

    /// <summary>
    /// Reads the building's out class from the current or visited world, maps it to its upgraded
    /// code and returns that unit config's Resource. Uranium is the fallback when the config is
    /// missing or does not parse.
    /// </summary>
    protected ResourceType GetConsumingResourceByUnitByParamName(string outParamName)
    {
        Dictionary<string, object> world = ClassSingleton<LibModel>.get.our_world;
        if (MonoSingleton<App>.get.AppState == AppState.Visit)
        {
            world = ClassSingleton<LibModel>.get.visit_world;
        }
        int buildingClass = 0;
        int code = 0;
        ClassSingleton<LibModel>.get.ExecuteOnWorld(world, () =>
        {
            buildingClass = ClassSingleton<LibModel>.get.Get("map", ObjectId.ToString(), outParamName);
            code = ClassSingleton<LibModel>.get.Get("user", "upgrades", buildingClass.ToString());
        });

        Dictionary<string, object> props = LibProcessor.GetConfigAllUnitsByCode(code);

        if (props == null)
        {
            return ResourceType.uranium;
        }
        ResourceType result = ResourceType.uranium;

        if (EnumUtils.TryParse(DictionaryUtils.GetValueOrDefault(props, "Resource", ResourceType.uranium), out result))
        {
            return result;
        }
        return ResourceType.uranium;
    }

    public bool ShowRadius()
    {
        MapObjectType type = GetObjectType();
        bool squadBase = ClassId == 45200;
        bool heroPlace = IsHeroplace();
        return type == MapObjectType.Military || type == MapObjectType.Bomb || IsDroneBay() || squadBase || heroPlace;
    }

    public bool IsDroneBay()
    {
        return ClassId == 80100 && Feature.DroneBayBuff();
    }

    public bool IsDecor()
    {
        return GetObjectType() == MapObjectType.Decor;
    }

    public bool IsStatue()
    {
        return Array.IndexOf(Classes, "statue") != -1;
    }

    public string GetEditTag()
    {
        if (IsDecor())
        {
            return ShopCategory.Decorations.ToString();
        }
        else if (IsStatue())
        {
            return "statue";
        }
        else
        {
            return Code.ToString();
        }
    }

    public bool PositionCanBeEdited()
    {
        return !(ClassId == 60100 ||
                 ClassId == 51100 ||
                 ClassId == 50100 ||
                 ClassId == 50200 ||
                 ClassId == 90100 ||
                 ClassId == 90200 ||
                 ClassId == 91100);
    }

    /// <summary>
    /// Compares the current cell with the x and y stored in our model's map entry for this object.
    /// </summary>
    public bool PositionHasChanged()
    {
        string objectIdString = ObjectId.ToString();
        int storedX = ClassSingleton<LibModel>.get.Get("map", objectIdString, "x");
        int storedY = ClassSingleton<LibModel>.get.Get("map", objectIdString, "y");
        return Position.x != storedX || Position.y != storedY;
    }

    /// <summary>
    /// Integer arithmetic before conversion: AttackRange 100 gives 200/40 = 5, and 110 also gives
    /// 5.
    /// </summary>
    public virtual float GetMaxDiameter()
    {
        return GetBuffedProperty("AttackRange", 0) * 2 / 40;
    }

    public virtual float GetMinDiameter()
    {
        return GetBuffedProperty("MinAttackRange", 0) * 2 / 40;
    }

    public bool IsHeroplace()
    {
        return GetObjectType() == MapObjectType.Heroplace;
    }

    public bool IsWall()
    {
        return GetObjectType() == MapObjectType.Wall;
    }

    public virtual bool ReleaseEvenBeforeFinishLastAction()
    {
        return false;
    }

    public virtual void SetStoppedState()
    {
        this.SetState(new BuilderSceneStoppedState(this));
    }

    public virtual int GetHeroLevel()
    {
        return 0;
    }

    List<Material> _materialsToHighlight = new List<Material>();

    /// <summary>
    /// Restores and re-collects the highlightable materials, switches them to the highlight shader
    /// and ramps the glow up at 12 per second. RemoveHighlight ramps it down at 2 per second, about
    /// half a second from full. Both share one job, so a running job simply follows the new
    /// direction.
    /// </summary>
    public void StartHighlight()
    {
        if (!ObjectHiglightOnSelect.HighlightResourcesPrepared)
        {
            return;
        }

        RestoreInitialShaders();
        if(_materialsToHighlight.Count == 0)
        {
            ObjectHiglightOnSelect.FindObjectsForHighlight(_materialsToHighlight, GameObject.transform, "FXGL/UnlitMain(s+4)");
        }

        if (_materialsToHighlight.Count == 0)
        {
            return;
        }

        ObjectHiglightOnSelect.SetupHighlightShader(_materialsToHighlight);

        _switchOn = true;

        if (_higlightJob == null || !_higlightJob.running)
        {
            _higlightJob = Job.make(Higlight());
        }
    }

    public void RemoveHighlight()
    {
        if (!ObjectHiglightOnSelect.HighlightResourcesPrepared)
        {
            return;
        }

        _switchOn = false;

        if (_higlightJob == null || !_higlightJob.running)
        {
            _higlightJob = Job.make(Higlight());
        }
    }

    /// <summary>
    /// The 0..1 progress maps to a shader value of 1.0..1.6. Once fully faded out, the original
    /// shaders are restored.
    /// </summary>
    IEnumerator Higlight()
    {
        if (_materialsToHighlight.Count == 0)
        {
            RestoreInitialShaders();
            yield break;
        }

        while (_switchOn ? m_currentHighlightValue < 1.0f : m_currentHighlightValue > 0.0f)
        {
            float dt = Time.deltaTime;
            m_currentHighlightValue += _switchOn ? dt * 12.0f : - dt * 2.0f;
            m_currentHighlightValue = Mathf.Clamp01(m_currentHighlightValue);

            float currentHiglightMaterialValue = 1.0f + m_currentHighlightValue * 0.6f;

            ObjectHiglightOnSelect.SetupHighlightColorForShader(_materialsToHighlight, currentHiglightMaterialValue);
            yield return null;
        }

        if (!_switchOn)
        {
            RestoreInitialShaders();
        }
    }

    void RestoreInitialShaders()
    {
        ObjectHiglightOnSelect.RestoreInitialShaders(_materialsToHighlight);
        _materialsToHighlight.Clear();
    }
 
    /// <summary>
    /// Stops any ramp and puts the original shaders back immediately.
    /// </summary>
    void ResetHighlight()
    {
        JobHelper.kill_job(_higlightJob);
        RestoreInitialShaders();
    }

    float m_currentHighlightValue = 0.0f;
    bool _switchOn = false;
    Job _higlightJob = null;
    
    public virtual bool IgnoreHighlight()
    {
        return BoostTill > 0;
    }
    public virtual bool ActiveInBattle()
	{
		return false;
    }

    /// <summary>
    /// Builds type group, shop sort id and code into one string: type 2, sort id 5 and code 30101
    /// give "2530101". Command centres get group 0.
    /// </summary>
    internal string GetSortAttribute()
    {
        int type;

        MapObjectType objType = GetObjectType();

        if (objType == MapObjectType.CommandCenter)
        {
            type = 0;
        }
        else if (objType == MapObjectType.Statue)
        {
            type = 7;
        }
        else if(objType == MapObjectType.Heroplace || ClassId == 45200 || 
            ClassId == 70100 || ClassId == 75100)
        {
            type = 3;
        }
        else if (this is DronBayBuilderMapObject)
        {
            type = 1;
        }
        else if (objType == MapObjectType.Resource)
        {
            type = 2;
        }
        else if (objType == MapObjectType.Military || objType == MapObjectType.Wall)
        {
            type = 4;
        }
        else if (objType == MapObjectType.Bomb)
        {
            type = 5;
        }
        else if (objType == MapObjectType.Decor)
        {
            type = 6;
        }
        else
        {
            type = 8;
        }

        int sort_id = (int)DictionaryUtils.GetValueOrDefault(Properties, "shop_sort_id", 0);
        return string.Format("{0}{1}{2}", type.ToString(), sort_id.ToString(), this.Code.ToString());
    }

    public virtual int GetAISortId()
    {
        return ObjectId + BUILDINGS_ID_ADD;
    }

    /// <summary>
    /// Moves the given cell, in place, to the row just past the footprint's centre. Height 3 and 4
    /// both add 1, and Height 1 adds 0 and then 1.
    /// </summary>
    public virtual void UpdateRallyPosition(Int2 rallyPosition, bool setWithinWalkableBorders)
    {
        rallyPosition.y += Height / 2 + Height % 2 - 1;

        if (Height == 1)
        {
            rallyPosition.y += 1;
        }
    }

    public virtual void UpdateRallyPositionForDrone(Int2 rallyPosition)
    { }


    internal virtual void EnterSwitchState()
    { }

    internal virtual void LeaveSwitchState()
    { }
	
	public virtual Vector3 DefaultBuildsiteOffset
	{
		get
		{
			return Vector3.zero;
		}
	}

	public virtual string GetStringLevel()
	{
		Dictionary<string, object> codeData = Properties;
		
		// While an upgrade is being built, the level comes from the UpgradeFrom config, matching
		// UpdateNameLevel. No level text is produced for the excluded class or for level 0.
		if(ObjState is BuildingProcessState && UpgradeOrUpgShipClass())
		{
			codeData = LibProcessor.GetConfigItemByCode((int)DictionaryUtils.GetValueOrDefault(Properties, "UpgradeFrom", 0));
		}

		int level = (int)DictionaryUtils.GetValueOrDefault(codeData, "level", 0);

		string levelString = ClassId != 60200 && level > 0 ? string.Format(" " + GlobalConstants.ShopStrings.LevelFormat, level.ToString()) : string.Empty;

		return levelString;
	}

	public virtual bool ShouldSkipDeployingBuildsite()
	{
		return false;
	}

	internal virtual int GetCodeForRendererInfo()
	{
		return Code;
	}

	internal virtual void SetDefenders(SortedDictionary<int, List<MapObject>> _defenders)
	{		
	}

	internal virtual bool IgnoreResChangedSound()
	{
		return false;
	}

	internal virtual bool IgnoreBrokenStateSoundOnEnter()
	{
		return false;
	}

	internal virtual bool IgnoreBrokenStateSoundOnLeave()
	{
		return false;
	}
}
