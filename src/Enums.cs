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
public enum OffsetControlType
{
    TargetHeightChanged,
    TargetOffsetControled
}
public enum OffsetType
{
    AsCurve,
    AtFirstPoint
}
public enum OverheatLevel
{
    no_over_heat,
    overheat1,
    overheat2
}
/// <summary>
/// Sent to the server as a number (get_client_platform), which the code does not show: the members
/// are numbered in the order of their first use in src/ (files in name order).
/// </summary>
public enum Platforms
{
    android,
    iphone,
    amazon,
    canvas,
    win8,
    editor,
    NONE
}
public enum PreloaderState
{
    Initializing,
    InitializingGUI,
    WaitingForServerData,
    UpdatingConfig,
    LoadingScene,
    Final
}
/// <summary>
/// The model's quest "status" number: 1 is an active (started) quest (LibModel.IsQuestActive).
/// The other numbers are not shown by the code and follow in this order.
/// </summary>
public enum QuestStatus
{
    NotAvailable = -1,
    NotStarted,
    Started,
    Finished
}
/// <summary>
/// Parsed by name from a quest's config "type"; undefined is the default.
/// </summary>
public enum QuestType
{
    undefined,
    quest,
    daily,
    achievement,
    campaign,
    earn_redmin,
    tutorial
}
public enum QueueStatus
{
    Executing,
    Completed,
    Failed
}
public enum RequestType
{
    GET,
    POST
}
public enum ResourceDownloadState
{
    Success,
    Failure
}
/// <summary>
/// Parsed by name from the config, so the names are the config's resource keys. The number is
/// stored in the model (map/&lt;id&gt;/resource_type) and is not shown by the code: none is 0 (the
/// default, MapView), the others are numbered in the order of their first use in src/.
/// </summary>
public enum ResourceType
{
    none,
    minerals,
    uranium,
    gold_ore,
    spice,
    builders,
    currency,
    energy
}
/// <summary>
/// Rounding names in config commands (percent_of_total "round").
/// </summary>
public enum RoundOperators
{
    _ceil,
    _floor
}
public enum RTT_POT_RENDER_TYPE
{
    POT_NONE,
    POT_TEXTURE_OBJECT_PERFECT_PIXEL
}
public enum ScanYesParam
{
    ApproveScan
}
public enum SelectMode
{
    Normal,
    Full,
    InfoOnly,
    EditBase
}
/// <summary>
/// Parsed by name from the config and the shop tiles; None is the default.
/// </summary>
public enum ShopCategory
{
    None,
    Supply,
    Resources,
    Army,
    Defences,
    Specials,
    Shield,
    Decorations,
    Drones,
    Req
}
/// <summary>
/// Sides of a wall rectangle in the test packs, combined with |.
/// </summary>
[System.Flags]
public enum Side
{
    Left = 1,
    Right = 2,
    Top = 4,
    Bottom = 8
}
public enum SocialProviderKey
{
    twitter
}
public enum SocialType
{
    fb,
    gc,
    fb_invite,
    gc_invite,
    twitter
}
/// <summary>
/// A squad member's "type" number from the server: 0 is the commander (SquadTool: role 0 edits the
/// squad), 3 an invitee; the ranks between follow in this order.
/// </summary>
public enum SquadMemberRole
{
    commander,
    sergeant,
    recruit,
    apprentice
}
/// <summary>
/// The role given when the member list does not name the player: the general, i.e. the commander.
/// </summary>
public enum SquadRole
{
    genereal = SquadMemberRole.commander
}
/// <summary>
/// A squad's "type" number: 2 is closed to joining (SquadInfoTool). 0 (join freely) and 1 (join by
/// request) have no name in the code.
/// </summary>
public enum SquadType
{
    closed = 2
}
public enum StatueType
{
    None,
    Entity,
    Shadow,
    Spirit,
    Impulse
}
public enum TimeMemberType
{
    day,
    hour,
    minute,
    second
}
/// <summary>
/// Unit codes used by the test packs.
/// </summary>
public enum UnitCodes
{
    Marine = 101,
    Thor = 401,
    Ghost = 701,
    Devastator = 901
}
/// <summary>
/// Short codes written to the battle log by name (BattleLog).
/// </summary>
public enum UnitLogAction
{
    A,
    D,
    De,
    M,
    Sq
}
public enum YesParam
{
    SkipTutorial
}
