public enum ActionType
{
    dry,
    auto,
    server,
    user
}
public enum AppState
{
    Loading,
    FatalError,
    Builder,
    Battle,
    Replay,
    Visit,
    SiegeBattle,
    SiegeReplay,
    BaseEditor
}

public enum BTN_VISUAL_GREY_STATE_ENUM
{
	DEFAULT_STATE,
	GREY_STATE
}

/// <summary>
/// Base editor categories.
/// </summary>
internal enum BaseEditorCategories
{
	CommandCenter,
	DroneBay,
	Resources,
	Army,
	Defence,
	Explosives,
	Decorations,
	Obelisks,
	Other
}
public enum BattleLogAction
{
    S,
    E
}

public enum BuildingLogAction
{
    A,
    De
}
/// <summary>
/// Lower modes keep their default values 0 to 4. MessageToRoom is pinned at 1000, so a mode added
/// before it takes 5 and does not collide.
/// </summary>
public enum ChatMessageMode
{
    Message,
    YesNoMessage,
    DonateMessage,
    ShareReplayMessage,
    GlobalChatMessage,
    MessageToRoom = 1000
}

/// <summary>
/// Used to compare numbers in conditions
/// </summary>
public enum CheckParamOperators
{
	_equal,
	_not_equal,
	_less,
	_more,
	_less_equal,
	_more_equal,
}

/// <summary>
/// None is last (5), so a default-initialized field reads as Red, not None.
/// </summary>
public enum ColorsValues
{
    Red,
    Green,
    Blue,
    Gray,
    Yellow,
    None
}
/// <summary>
/// Every value except none carries a plural localization key made of "crtpl_" plus the member name.
/// A new crystal needs its own key; none has no key.
/// </summary>
public enum CrystalType
{
	[LocalizablePluralEnum("crtpl_entity_fr")]
	entity_fr,
	[LocalizablePluralEnum("crtpl_entity_sh")]
	entity_sh,
	[LocalizablePluralEnum("crtpl_entity_cr")]
	entity_cr,
	[LocalizablePluralEnum("crtpl_shadow_fr")]
	shadow_fr,
	[LocalizablePluralEnum("crtpl_shadow_sh")]
	shadow_sh,
	[LocalizablePluralEnum("crtpl_shadow_cr")]
	shadow_cr,
	[LocalizablePluralEnum("crtpl_spirit_fr")]
	spirit_fr,
	[LocalizablePluralEnum("crtpl_spirit_sh")]
	spirit_sh,
	[LocalizablePluralEnum("crtpl_spirit_cr")]
	spirit_cr,
	[LocalizablePluralEnum("crtpl_impulse_fr")]
	impulse_fr,
	[LocalizablePluralEnum("crtpl_impulse_sh")]
	impulse_sh,
	[LocalizablePluralEnum("crtpl_impulse_cr")]
	impulse_cr,
	[LocalizablePluralEnum("crtpl_statue_booster")]
	statue_booster,
	none
}
public enum CursorMarkerDirection
{
    NoDirection,
    North,
    East,
    South,
    West
}
public enum DeployHeroControlResult
{
    Success,
    NoObjectsAtPosition,
    HeroIsBusy,
    HeroAlreadyAttackingThisTarget,
    NoMoreControls,
    Fail
}

public enum DeployWidgetState
{
    Normal,
    Selected,
    Locked
}
public enum EasingType
{
    Step,
    Linear,
    Sine,
    Quadratic,
    Cubic,
    Quartic,
    Quintic
}
public enum EFBRequestsTypes
{
    UNKNOWN,
    INVITE,
    SHARE_REPLAY
}
public enum EditWidgetState
{
    Normal,
    Selected
}
public enum FinishNowParam
{
    HeroplaceHealingFinish,
    None
}
public enum FontBundlePlatform
{
    Web,
    iOS,
    Android,
    Current,
    Unknown
}
public enum FontDownloadState
{
    Idle,
    InProgress,
    Failure,
    Success
}
public enum FormMessageBoxParams
{
    SaveAndExit,
    ExitWithoutSaving,
    RemoveAllObjects,
    ReturnLater
}
public enum GUIActionType
{
    click,
    screenshot,
    select,
    scroll
}
public enum HORIZONTAL_ALIGMENT_ENUM
{
	H_ALIGN_LEFT,
	H_ALIGN_MID,
	H_ALIGN_RIGHT,
	H_ALIGN_JUSTIFY
}

/// <summary>
/// EMPTY is 0, so a field that was never assigned reads as EMPTY.
/// </summary>
public enum LoadingStateEnum
{
	/// <summary>Empty, waiting for start loading.</summary>
	EMPTY,
	/// <summary>Loading in progress.</summary>
	LOADING,
	/// <summary>Data have been loaded and ready to use.</summary>
	LOADED,
}

/// <summary>
/// Structure kinds count up from 0 (Asteroid is 20), and a new one added after Asteroid takes 21.
/// Unit kinds start at 100 and step by 100, Imperator being 1000. Any is -1, outside both ranges.
/// </summary>
public enum MapObjectType
{
    Closed,
    Walkable,
    Resource,
    Military,
    OtherBuilding,
    Wall,
    Unit,
    CommandCenter,
    MilitaryBase,
    Unknown,
    Perk,
    AnyCell,
    Bomb,
    Obstacle,
    Decor,
    Drone,
    Squad,
    FactoryResearch,
    Statue,
    Heroplace,
    Asteroid,
    Marine = 100,
    Hawk = 200,
    Wasp = 300,
    Vulcan = 400,
    Roach = 500,
    Hornet = 600,
    Raptor = 700,
    Repair = 800,
    SS8 = 900,
    Imperator = 1000,
    Any = -1
}
public enum MessageDetailsType
{
    Normal,
    Critical
}
public enum NodeColor
{
    White,
    Red,
    Orange,
    Black,
    Yellow
}
public enum ObjectPrefabType
{
    Effect,
    Bullet,
    Bubble,
    DestroyEffect,
    SelfDestroyEffect,
    DamageEffect,
    MapObject,
    Asteroid,
    Obstacle,
    Decor,
    Unit,
    Destroyed,
    Backlayer,
    Shadow,
    BasicEffect,
    Unknown
}
