/*
 * Gathers the game's fixed values into the static class GlobalConstants and its nested static
 * classes, so other code reads them by name instead of repeating literals. These values include
 * prefab and icon codes, class ids, key strings, format patterns, colours, offset tables and
 * default interface text. Most members are plain const or static fields with no logic. The few
 * methods cache a frame-time budget (TargetFrameTime, cleared by ResetTargetFrameTime, and
 * InstantiateMaxTime), pick a string by platform, pick preloader text by locale with an "en"
 * fallback, or shift a button label by visual state. No static initializer here reads another
 * non-const field of these classes, so reordering declarations changes no value.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A static class can't be instantiated, and every member is reached through the type name, nested
/// classes included, as in GlobalConstants.UnitCLassIds.Marine. A member declared const is compiled
/// into every place that uses it. A member declared static but not readonly is an ordinary shared
/// field: any code may assign it at run time, and every later reader sees the new value.
/// </summary>
public static class GlobalConstants
{
    /// <summary>
    /// Each postfix here begins with a dot, so it can be appended straight to a code. Appending
    /// DESTROY_EFFECT_POSTFIX to "X" gives "X.destroy". ".destroyed" does not end with ".destroy",
    /// so an EndsWith test keeps DESTROY_EFFECT_POSTFIX and DESTROYED_EFFECT_POSTFIX apart even
    /// though one spelling contains the other.
    /// </summary>
    public const string DESTROY_EFFECT_POSTFIX = ".destroy";
    public const string DESTROYED_EFFECT_POSTFIX = ".destroyed";
    public const string DAMAGE_EFFECT_POSTFIX = ".damage";
    public const string SELF_DESTROY_EFFECT_POSTFIX = ".selfdestroy";
    public const string BACKLAYER_POSTFIX = ".backlayer";
    /// <summary>
    /// This is a string, not a number, so comparisons are by text: "1" and "01" are different
    /// values, and "10" sorts before "9" in an ordinal string sort.
    /// </summary>
    public const string DEFAULT_ASSET_VERSION = "1";
    public const string DEPLOY_EFFECT_SUFFIX = ".deploy";
    /// <summary>
    /// Both effect codes are digit strings that differ only in their last character. They compare
    /// as text, so they must be parsed before any numeric ordering or arithmetic.
    /// </summary>
    public const string DEPLOY_EFFECT_CODE = "4000000";
    public const string RETREAT_EFFECT_CODE = "4000001";
    
    /// <summary>
    /// A bare "{0}" pattern: string.Format(EmptyTimerStringsFxfLabel, 42) returns "42", the same
    /// text as calling ToString on the argument. FormatOneParameterNoColor further down holds the
    /// identical pattern.
    /// </summary>
    public const string EmptyTimerStringsFxfLabel = "{0}";
    public const string Percentage = "%";
    /// <summary>
    /// The leading space, brackets and minus sign are literal.
    /// string.Format(RoundBracketsMinusValue, 30) gives " (-30)", ready to append after another
    /// value. Passing -30 gives " (--30)", because the argument's own sign is kept.
    /// </summary>
    public const string RoundBracketsMinusValue = " (-{0})";
    public const string Error503FromWWWHeaders = "503_error_from_www_headers";
    
    public const float TopPreladerWaitTime = 5f;
    
    /// <summary>
    /// These are relative paths with forward slashes. The two manifest file paths repeat the text
    /// of WP8BuildDirectoryName rather than being built from it, so renaming the build directory
    /// means editing all three strings. The key-files, shader-source and temp-move directories all
    /// sit under "WP8KeyFiles".
    /// </summary>
    public const string WP8KeyFilesDirectoryName = "WP8KeyFiles/Project";
    public const string WP8BuildDirectoryName = "build/WP8";
    public const string WP8BuildWMAppManifestFilePath = "build/WP8/GI0_0_0/Properties/WMAppManifest.xml";
    public const string WP8BuildPackageManifestFilePath = "build/WP8/GI0_0_0/Package.appxmanifest";
    public const string WP8ShadersSourceDirectoryName = "WP8KeyFiles/Shaders";
    public const string WP8ShadersTargetDirectoryName = "Assets/Resources/Shaders";
    public const string WP8ShadersTargetTempMoveDirectoryName = "WP8KeyFiles/Temp/Shaders";
    public const string WP8_LAST_RECEIPTS_DIC_KEY = "WP8LastReceipts";
    
    public const int DEFAULT_WAVE_DEPTH = 400;
    public const int MaxWeightOccupied = 300;
    
    public const float WALL_HEIGHT = 1.5f;
    
    public const int SquadButtonCounterMaxDisplayValueRestriction = 19;
    public const int InboxButtonCounterMaxDisplayValueRestriction = 19;
    public const float TaskItemWidgetRecommendedAchievementOffset = -30f;
    public const int MaxSquadItemWidgetDisplayNameSymbolsCount = 20;
    
    /// <summary>
    /// CellSizeUnit is an int, so integer division by it truncates: 100 / 40 is 2, and the result
    /// is 2.5 only when one operand is a float.
    /// </summary>
    public const int CellSizeUnit = 40;
    /// <summary>
    /// The float and the int version hold the same value, 100, so either float or int arithmetic
    /// can use it without a cast. Keep them equal when changing one.
    /// </summary>
    public const float DistanceAStarMultiplierFloat = 100f;
    public const int DistanceAStarMultiplierInt = 100;
    
    //Field item id generator constants
    public const int BIG_PRIME = 16769023;
    /// <summary>
    /// BIG_PRIME above is an int. 16769023 × 128 = 2,146,434,944 still fits under Int32.MaxValue
    /// (2,147,483,647), but 16769023 × 129 = 2,163,203,967 does not. An unchecked int product with
    /// any factor above 128 therefore wraps around; widen to long first when larger factors are
    /// possible.
    /// </summary>
    public const int DRONE_CODE = 1;
    public const int UNITPATH_INDEX_TWO_POINTS = 100000;
    public const int BOT_CODE = 15;
    /// <summary>
    /// ItemsNamesLocalizationPrefix is itself a prefix of ItemsShotNamesLocalizationPrefix. A key
    /// such as "shop_item_short_7" therefore passes StartsWith for both, so a test that must tell
    /// the two apart has to check the longer prefix first.
    /// </summary>
    public const string ItemsNamesLocalizationPrefix = "shop_item_";
    public const string ItemsShotNamesLocalizationPrefix = "shop_item_short_";
    public const string FormPreloaderCode = "FormPreloader";

    /// <summary>
    /// Timestamps of last messages for send to unity analytics
    /// </summary>
    public const string CHAT_LAST_MSG_TIMESTAMP_KEY = "chat_last_msg"; 
    /// <summary>
    /// These key strings must stay distinct from one another and from the key strings in other
    /// classes. Renaming one means anything stored under the old spelling is no longer found under
    /// the new one.
    /// </summary>
    public const string INBOX_LAST_MSG_TIMESTAMP_KEY = "inbox_last_msg";
    public const string MESSAGE_INPUT_BOX_LAST_ENTERED_MESSAGE = "message_input_box_last_message";
    public const string REPLAY_SHARED_TIMESTAMP_KEY = "replay_shared_time";
    public const string REPLAY_WAS_SHARED = "replay_was_shared";
    public const string CHAT_MUTED_PLAYERS_KEY = "chat_muted_players";
 
    //StatusInt with unit upgrade code
    public const int AttackSpeedUnit = 1000;
    
    public const int MovementSpeedMultiplier = 100;
    
    /// <summary>
    /// CommandCenterCode (40101) and ObjectsClassIds.CommandCenter (40100) differ by one. They are
    /// separate values and can't stand in for each other in equality tests.
    /// </summary>
    public const int CommandCenterCode = 40101;
    
    /// <summary>
    /// These are sprite names, not numeric codes. Both begin with "bbl_", the same prefix as the
    /// names in SwitchButtonIcons and the Rearm entry of LineScaleWidgetConstants.IconsMapping.
    /// </summary>
    public const string FinishNowButtonDefaultIconName = "bbl_ruby";
    public const string FinishNowButtonHealIconName = "bbl_heroes_heal";
    
    /// <summary>
    /// The yellow variant is the normal name with "_yellow" appended, so a variant name can be
    /// built by concatenation, but only the two names written here are guaranteed to exist.
    /// </summary>
    public const string DeployBackPlateNormalStateIconName = "back_standart_unit";
    public const string DeployBackPlateNormalStateIconNameYellow = "back_standart_unit_yellow";
    //Hightlight constants
    public const string HIGLIGHT_SHADER_NAME = "DRATEVEX/UnlitMainColored(s+4)";
    /// <summary>
    /// TARGET_HIGLIGHT_SHADER_NAME is HIGLIGHT_SHADER_NAME without "Colored". If either is looked
    /// up with Unity's Shader.Find, the name must match exactly, and Shader.Find returns null when
    /// no shader has that name.
    /// </summary>
    public const string TARGET_HIGLIGHT_SHADER_NAME = "DRATEVEX/UnlitMain(s+4)";
    /// <summary>
    /// "_Color" is the conventional main-colour property name in Unity shaders, so both shader
    /// names above must expose a property with exactly this name for a colour set through it to
    /// show.
    /// </summary>
    public const string HIGHLIGHT_LEVEL_SHADER_PROPETRY_NAME = "_Color";
    public const string SHIP_SELECT_PREFAB_NAME = "SelectHiglightEffectHelper";
    
    /// <summary>
    /// The six token fields and the two id fields below are static but neither const nor readonly,
    /// so any code can overwrite them at run time, and every later reader gets the new text. Each
    /// platform has a _STAGE field and a plain field, and nothing in this class chooses between
    /// them.
    /// </summary>
    public static string UPSIGHT_ANDROID_TOKEN_STAGE = "UPSIGHT_ANDROID_TOKEN_STAGE_PLACEHOLDER";
    public static string UPSIGHT_ANDROID_TOKEN = "UPSIGHT_ANDROID_TOKEN_PLACEHOLDER";
    public static string UPSIGHT_IOS_TOKEN_STAGE = "UPSIGHT_IOS_TOKEN_STAGE_PLACEHOLDER";
    public static string UPSIGHT_IOS_TOKEN = "UPSIGHT_IOS_TOKEN_PLACEHOLDER";
    public static string UPSIGHT_WEB_TOKEN_STAGE = "UPSIGHT_WEB_TOKEN_STAGE_PLACEHOLDER";
    public static string UPSIGHT_WEB_TOKEN = "UPSIGHT_WEB_TOKEN_PLACEHOLDER";
    
    public static string FB_ID_PROD = "FB_APP_ID_PROD_PLACEHOLDER";
    public static string FB_ID_STAGE = "FB_APP_ID_STAGE_PLACEHOLDER";

    /// <summary>
    /// The value ends with '/', so a relative path can be appended directly. Appending a path that
    /// also begins with '/' produces a doubled slash. Like the tokens, this is a writable static
    /// field.
    /// </summary>
    public static string staticsUrl = "https://statics.example/";
  
    
    /// <summary>
    /// Exactly two space characters (Length 2). An equality test against it matches neither a
    /// single space nor a tab.
    /// </summary>
    public const string DoubleSpace = "  ";
    
    /// <summary>
    /// If these strings are used as Unity tags, each must be defined in the project's tag list:
    /// GameObject.FindWithTag throws a UnityException for a tag that is not defined.
    /// </summary>
    public const string LandMineralTag = "LandMineral";
    public const string LandUraniumTag = "LandUranium";
    public const string CampaignAsteroidTag = "CampaignAsteroid";

    /// <summary>
    /// TickTime agrees with TargetFrameRate below: 1000 / 50 = 20. If TargetFrameRate becomes 60,
    /// one frame lasts about 16.7 ms and the two values no longer match unless TickTime changes
    /// too.
    /// </summary>
    public const int TickTime = 20;       //  in ms
    /// <summary>
    /// A float reference density. Dividing a device density by it gives a scale, for example 450 /
    /// 300 = 1.5. Unity's Screen.dpi reports 0 when the density is unknown, so such a ratio needs a
    /// guard.
    /// </summary>
    public const float TargetDPI = 300f;
    /// <summary>
    /// TargetFrameTime does not read this constant; it divides by Application.targetFrameRate. The
    /// two agree only after that property has been set to 50, which gives 0.02.
    /// </summary>
    public const int TargetFrameRate = 50;
    /// <summary>
    /// Shared cache for TargetFrameTime. The value 0 means "not yet computed", and
    /// ResetTargetFrameTime writes 0 back to force a recompute.
    /// </summary>
    private static float _targetFrameTime = 0f;

    /// <summary>
    /// Call this after changing Application.targetFrameRate, because TargetFrameTime fills its
    /// cache only once. With 0.02 cached at 50, switching to 30 without a reset still returns 0.02;
    /// after a reset the next call returns about 0.0333.
    /// </summary>
    public static void ResetTargetFrameTime()
    {
        _targetFrameTime = 0f;
    }

    //максимальное время, за которое должен обработаться кадр. рассчитывается как время, в течение которого должен отристься кадр, при задании requestAnim           
    public static float TargetFrameTime()
    {
        // Computes 1 / Application.targetFrameRate on the first call after a reset. At 50 the
        // result is 0.02, one fiftieth of a second. Float division never throws: a rate of 0 gives
        // +Infinity and a rate of -1 gives -1. Neither result is 0, so either is cached and
        // returned as is.
        if (_targetFrameTime == 0)
            _targetFrameTime = 1f / Application.targetFrameRate;
        // Every later call returns the cached value, even if Application.targetFrameRate has
        // changed since, until ResetTargetFrameTime runs.
        return _targetFrameTime;
    }

    /// <summary>
    /// A separate cache for InstantiateMaxTime. ResetTargetFrameTime does not clear it, and no
    /// method here sets it back to 0.
    /// </summary>
    private static float _instantiateMaxTime = 0f;
    /// <summary>
    /// Returns a time budget that depends on tutorial state. While
    /// ClassSingleton&lt;LibModel&gt;.get.TutorialCompleted() is false it returns float.MaxValue,
    /// so a comparison of elapsed time against the result never exceeds it. Once the tutorial is
    /// complete it returns 1/15, about 0.0667. The method needs the LibModel singleton on every
    /// call.
    /// </summary>
    public static float InstantiateMaxTime()
    {
        // The tutorial check runs on every call, before the cache is read, so the budget switches
        // from unlimited to 1/15 on the first call after TutorialCompleted starts returning true.
        if (ClassSingleton<LibModel>.get.TutorialCompleted())
        {
            // 1f / 15 is never 0, so after the first completed-tutorial call the cache is filled
            // and the division is skipped on later calls.
            if (_instantiateMaxTime == 0)
                _instantiateMaxTime = 1f / 15;
        }
        else
            return float.MaxValue;
        // Reached only on the completed-tutorial path; the incomplete path has already returned
        // float.MaxValue and never touches the cache.
        return _instantiateMaxTime;
    }

    /// <summary>
    /// Hands FormUtility.ChooseCrystalObject the crystal type and the four crystal prefab codes in
    /// the order small, middle, big, boost ("800007" to "800010"), and returns whichever string
    /// that helper selects. The helper is generic, so the same selection can pick other objects
    /// when given other candidates in the same order.
    /// </summary>
    public static string GetCrystalPrefabCode(CrystalType type)
    {
        return FormUtility.ChooseCrystalObject<string>(type, CrystalSmallPrefabCode, CrystalMiddlePrefabCode, CrystalBigPrefabCode, CrystalBoostPrefabCode);
    }


    /// <summary>
    /// Here one second is 1000 ticks (1 * 1000L keeps the value a long). .NET TimeSpan ticks are
    /// 10,000,000 per second, so TimeSpan.FromTicks(OneSecondTicks) would give 0.1 ms, not one
    /// second.
    /// </summary>
    public const long OneSecondTicks = 1 * 1000L;
    public const int OneSecond = 1;
    /// <summary>
    /// Of the three heights in this class, this one (0.05) is the highest; RadiusPrefabYAddition is
    /// 0.012 and SelectionPrefabHeight is 0.01.
    /// </summary>
    public const float MeshHeight = 0.05f;  //высота, на которой все объекты рендерятся

    public const int MessageOnScreenTime = 3; // в секундах

    /// <summary>
    /// Colours for hit-point bubbles. The fields are static but not readonly. Color is a struct, so
    /// changing a channel on a value read from a field leaves the field untouched; only assigning a
    /// new Color to the field changes what later readers get.
    /// </summary>
    public static class HitpointsBubbleColors
    {
        /// <summary>
        /// Unity's Color(r, g, b) constructor sets alpha to 1, so all five colours are opaque.
        /// Channels run from 0 to 1, so 0.89 corresponds to about 227 of 255.
        /// </summary>
        public static Color UnitsSpriteColor            = new Color(0f, 0.89f, 0f);
        public static Color ObjectsSpriteColor          = new Color(0.824f, 0.39f, 0.94f);
        public static Color HerculesSpriteColor         = new Color(0f, 0.5f, 1f);
        public static Color NotMyHeroSpriteColor        = new Color(0.584f, 0.286f, 0.721f);
        public static Color MyHeroSpriteColor           = new Color(0.992f, 0.965f, 0.011f);
    }

    /// <summary>
    /// InactiveTimeout (240) is twice InactiveLastTouchTimeout (120), so when both are measured
    /// from the same moment the shorter one always runs out first.
    /// </summary>
    public const float InactiveTimeout = 240f;
    public const float InactiveLastTouchTimeout = 120f;
    public const float LastTouchPrecision = 5f;

    public const int SearchObjectRadius = 1;

    /// <summary>
    /// Each sale-type string is matched by position with an icon name below it: "fb" with
    /// ShopItemIconSaleTypeFB and "halloween" with ShopItemIconSaleTypeHallowen. No dictionary
    /// links them, so adding a sale type means adding both strings.
    /// </summary>
    public const string SaleTypeFB = "fb";
    public const string SaleTypeHallowen = "halloween";
    public const string ShopItemIconSaleTypeFB = "fb_sale_sml";
    public const string ShopItemIconSaleTypeHallowen = "icon_shop_sale_helloween";

    /// <summary>
    /// The numeric prefab codes in this block and the bubble codes further down are all distinct
    /// strings, so any one of them identifies one prefab. The Default*PrefabCode group further down
    /// is the exception: its six members share a single value.
    /// </summary>
    public const string CursorPrefabCode = "999990";
    public const string SelectedObjectPlanePrefabCode = "999992";
    public const string ObjectSelectionPrefabCode = "999996";
    public const string MineralForBotPrefabCode = "999981";
    public const string UraniumForBotPrefabCode = "999982";
    public const string GoldOreForBotPrefabCode = "999983";
    public const string MineralsToCollectPrefabCode = "999994";
    public const string UraniumToCollectPrefabCode = "999995";
    public const string MineralsUnableToCollectPrefabCode = "999997";
    public const string UraniumUnableToCollectPrefabCode = "999998";
    public const string GoldOreToCollectPrefabCode = "999984";
    public const string GoldOreUnableToCollectPrefabCode = "999985";
    public const string RadiusPrefabCode = "999999";
    public const string NameAndLevelPrefabCode = "800003";
    public const string TargetPrefabCode = "800004";
    /// <summary>
    /// Not every code here is a digit string: HeroTargetPrefabCode, RadiusHeroTargetPrefabCode,
    /// BuildSitePrefabCode, CrystalDropEffectPrefabCode and GiftEffectPrefabCode are names.
    /// int.Parse would throw a FormatException on them.
    /// </summary>
    public const string HeroTargetPrefabCode = "HeroControlBubble";
    public const string RadiusHeroTargetPrefabCode = "ground_circles";
    public const string ResourcesCountPrefabCode = "800005";
    /// <summary>
    /// The four crystal codes are consecutive ("800007" to "800010") and are passed in this order
    /// to FormUtility.ChooseCrystalObject by GetCrystalPrefabCode.
    /// </summary>
    public const string CrystalSmallPrefabCode = "800007";
    public const string CrystalMiddlePrefabCode = "800008";
    public const string CrystalBigPrefabCode = "800009";
    public const string CrystalBoostPrefabCode = "800010";
    public const string BuildSitePrefabCode = "buildsite";
    public const string CrystalDropEffectPrefabCode = "crystal_drop";
    public const string GiftEffectPrefabCode = "gift_explosion";

    /// <summary>
    /// DragObjectHeight (2) is lower than BubbleHeight (2.5), which is declared a few lines below.
    /// </summary>
    public const float DragObjectHeight = 2f;
    public const float ObjectsMovingTime = 0.2f;

    /// <summary>
    /// HitpointsBubbleCode, ProgressBubbleCode and HintBubbleCode are consecutive ("800000" to
    /// "800002"). UpgradeBubbleCode and AsteroidBubbleCode sit outside that run, at "800006" and
    /// "800100".
    /// </summary>
    public const string HitpointsBubbleCode = "800000";
    public const int HitpointsBubblesPool = 30;
    public const int TargetBubblesPool = 5;
    public const string ProgressBubbleCode = "800001";
    public const string HintBubbleCode = "800002";
    public const string UpgradeBubbleCode = "800006";
    public const string AsteroidBubbleCode = "800100";
    public const string EnergyPlusOneIconCode = "energy_plus_one";
    public const float BubbleHeight = 2.5f;

    public const float SelectionBorderScaleAddMultiplier = 0.05f;
    /// <summary>
    /// RadiusPrefabYAddition (0.012) is 0.002 above SelectionPrefabHeight (0.01). SelectionGridY
    /// further down is 0, below both.
    /// </summary>
    public const float SelectionPrefabHeight = 0.01f;
    public const float SelectionPrefabYScale = 0.01f;
    public const float RadiusPrefabYAddition = 0.012f;
    public const int BorderUvsFrequencyMultiplication = 10;
    public const int InboxWidgetOffsetBetwennTitleTextAndMessageText = 10;
    public const float SelectionGridY = 0f;
    /// <summary>
    /// Both collider additions are 30, so the widened area grows by the same amount in X and in Y.
    /// </summary>
    public const float FormSelectedObjectFirstAndLastObjectsCollidersXAddition = 30f;
    public const float FormSelectedObjectFirstAndLastObjectsCollidersYAddition = 30f;

    /// <summary>
    /// The popup colour names are keys into PopupButtonInAtlasColoredSpriteNames, but only "green"
    /// and "red" have entries there. Looking up PopupButtonColorGray with the indexer throws
    /// KeyNotFoundException; TryGetValue returns false instead.
    /// </summary>
    public const string PopupTypeCustom = "custom";
    public const string PopupTypeInfo = "info";
    public const string PopupTypeWarning = "warning";
    public const string PopupButtonColorGreen = "green";
    public const string PopupButtonColorRed = "red";
    public const string PopupButtonColorGray = "gray";

    /// <summary>
    /// With a 0.6 delay before the first deletion and 0.05 between later ones, a held key deletes
    /// at a rate of 1 / 0.05 = 20 symbols per second once the first deletion has happened.
    /// </summary>
    public const float BackspaceInStandaloneInputDelayBeforeFirstSymbolDeleting = 0.6f;
    public const float BackspaceInStandaloneDeletingInterval = 0.05f;

    public const string LocalizedPopupKey = "localized";
    /// <summary>
    /// A single non-ASCII character (U+2605), so any font used to draw it must contain that glyph.
    /// </summary>
    public const string StarSymbol = "★";

    /// <summary>
    /// The same "{0}" pattern as EmptyTimerStringsFxfLabel.
    /// </summary>
    public const string FormatOneParameterNoColor = "{0}";
    public const string FormatTwoParametersWithBracketForSecondNoColor = "{0} ({1})";
    /// <summary>
    /// string.Format(FormatTwoParametersGreen, 10, 5) gives "10#G+5##". The "#G" and "##" around
    /// the second value are literal text that string.Format passes through unchanged.
    /// </summary>
    public const string FormatTwoParametersGreen = "{0}#G+{1}##";
    /// <summary>
    /// Three slots despite the name: string.Format(this, 10, 12, 5) gives "10 (12)#G+5##". Passing
    /// only two arguments makes string.Format throw a FormatException.
    /// </summary>
    public const string FormatTwoParametersWithBracketForSecondAndBuffGreen = "{0} ({1})#G+{2}##";
    /// <summary>
    /// Same shape as FormatTwoParametersGreen with "#B" in place of "#G": arguments 10 and 5 give
    /// "10#B+5##".
    /// </summary>
    public const string FormatTwoParametersBlue = "{0}#B+{1}##";
    /// <summary>
    /// Arguments 10, 2 and 3 give "10#G+2+3##": both extra values go inside the same "#G" … "##"
    /// wrapping, each preceded by '+'.
    /// </summary>
    public const string FormatThreeParametersGreen = "{0}#G+{1}+{2}##";
    /// <summary>
    /// Four slots: arguments 10, 12, 2 and 3 give "10 (12)#G+2+3##". Fewer than four arguments
    /// throw a FormatException.
    /// </summary>
    public const string FormatTwoParametersWithBracketForSecondAndTwoBuffGreen = "{0} ({1})#G+{2}+{3}##";
    public const string FormatThreeParametersBlue = "{0}#B+{1}+{2}##";
    /// <summary>
    /// Arguments 3 and 10 give "3/10". TwoParamsMinus below gives "5 - 9" for 5 and 9, with spaces
    /// around the dash.
    /// </summary>
    public const string TwoParamsSlash = "{0}/{1}";
    public const string TwoParamsMinus = "{0} - {1}";
    /// <summary>
    /// Argument 7 gives "7r8"; the letters after the slot are literal.
    /// </summary>
    public const string OneParamsR8 = "{0}r8";
    /// <summary>
    /// The custom format "0.#" keeps one optional decimal place: 2.0 gives "2" and 1.54 gives
    /// "1.5". The result follows the current culture, so some cultures show "1,5".
    /// </summary>
    public const string MillisecondsFormatOneParam = "{0:0.#}";
    /// <summary>
    /// The second slot is appended with no separator: arguments 1.54 and "s" give "1.5s".
    /// </summary>
    public const string MillisecondsFormatTwoParams = "{0:0.#}{1}";

    /// <summary>
    /// A long, so arithmetic with OneSecondTicks stays in 64 bits. 500 is half of OneSecondTicks.
    /// </summary>
    public const long CameraWaypointInterval = 500L;

    /// <summary>
    /// Filler text in one line with no line breaks.
    /// </summary>
    public const string LoremIpsumString = "Lorem ipsum dolor sit amet, consectetur adipisicing elit, sed do eiusmod tempor incididunt ut labore et dolore magna aliqua. Ut enim ad minim veniam, quis nostrud exercitation ullamco laboris nisi ut aliquip ex ea commodo consequat. Duis aute irure dolor in reprehenderit in voluptate velit esse cillum dolore eu fugiat nulla pariatur. Excepteur sint occaecat cupidatat non proident, sunt in culpa qui officia deserunt mollit anim id est laborum.";
    /// <summary>
    /// The same words as LoremIpsumString, with '\n' in place of fourteen of its spaces. The two
    /// strings have equal length, and splitting on '\n' gives 15 lines of about 30 characters. Only
    /// '\n' is used, never "\r\n".
    /// </summary>
    public const string LoremIpsumStringWithNewlines = "Lorem ipsum dolor sit amet,\nconsectetur adipisicing elit,\nsed do eiusmod tempor incididunt\nut labore et dolore magna aliqua.\nUt enim ad minim veniam, quis\nnostrud exercitation ullamco\nlaboris nisi ut aliquip ex ea\ncommodo consequat. Duis aute\nirure dolor in reprehenderit in\nvoluptate velit esse cillum\ndolore eu fugiat nulla pariatur.\nExcepteur sint occaecat cupidatat\nnon proident, sunt in culpa qui\nofficia deserunt mollit anim id\nest laborum.";

    public const string ResponseDecriptionError = "Response decription error!";

    public const int SquareRoot = 141;
    /// <summary>
    /// Base for percentages: in integer arithmetic 25 * OneHundredPercent / 200 gives 12, because
    /// 2500 / 200 = 12.5 is truncated. Multiply before dividing, or the result is 0 for any part
    /// smaller than the whole.
    /// </summary>
    public const int OneHundredPercent = 100;

    /// <summary>
    /// All six default codes share the single value "7777777", so a code equal to it does not tell
    /// which kind of default was used.
    /// </summary>
    public const string DefaultObjectPrefabCode = "7777777";
    public const string DefaultUnitPrefabCode = "7777777";
    public const string DefaultIconPrefabCode = "7777777";
    public const string DefaultEffectPrefabCode = "7777777";
    public const string DefaultBulletPrefabCode = "7777777";
    public const string DefaultOtherObjPrefabCode = "7777777";

    /// <summary>
    /// Scale colours come in pairs: a base colour and an *IncreaseColor companion. In the red,
    /// green and yellow pairs the companion has the higher green channel (0.29 to 0.67, 0.64 to
    /// 0.96, 0.62 to 0.96). All are opaque, since this constructor sets alpha to 1.
    /// </summary>
    public static Color RedScaleColor = new Color(0.95f, 0.29f, 0f);
    public static Color RedScaleIncreaseColor = new Color(0.95f, 0.67f, 0f);

    public static Color GreenScaleColor = new Color(0.007f, 0.64f, 0.007f);
    public static Color GreenScaleIncreaseColor = new Color(0.48f, 0.96f, 0.05f);

    public static Color BlueScaleColor = new Color(0.06f, 0.27f, 0.8f);
    public static Color BlueScaleIncreaseColor = new Color(0.47f, 0.46f, 0.91f);

    public static Color PurpleScaleColor = new Color(0.63f, 0.27f, 0.97f);
    public static Color PurpleScaleIncreaseColor = new Color(0.84f, 0.45f, 0.92f);

    public static Color MineralsScaleColor = new Color(0.76f, 0.93f, 0.93f);
    public static Color MineralsScaleIncreaseColor = new Color(0.47f, 0.68f, 0.9f);

    public static Color YellowScaleColor = new Color(0.82f, 0.62f, 0f);
    public static Color YellowScaleIncreaseColor = new Color(0.99f, 0.96f, 0.01f);

    /// <summary>
    /// Both lists are single shared List instances. Adding to or removing from either through any
    /// reference changes it for every user. Both contain "accept", and only AcceptRefuseActions
    /// also holds "refuse".
    /// </summary>
    public static List<string> AcceptRefuseActions = new List<string> {ActionNames.Accept, ActionNames.Refuse};
    public static List<string> AcceptAction = new List<string> {ActionNames.Accept};

    /// <summary>
    /// Each value is a two-element array: index 0 is the plain sprite name and index 1 the same
    /// name with "_press". Only the green and red colour keys have entries.
    /// </summary>
    public static Dictionary<string, string[]> PopupButtonInAtlasColoredSpriteNames
        = new Dictionary<string, string[]>
        {
            {PopupButtonColorGreen, new[] {"btn_middle_green", "btn_middle_green_press"}},
            {PopupButtonColorRed, new[] {"btn_middle_red", "btn_middle_red_press"}}
        };

    /// <summary>
    /// Keyed by ColorsValues, with the same two-element layout (plain name, then "_press"). Gray
    /// maps to the uncoloured "btn_leave" names, while the other three carry their colour in the
    /// name.
    /// </summary>
    public static Dictionary<ColorsValues, string[]> LeaveButtonInAtlasColoredSpriteNames
        = new Dictionary<ColorsValues, string[]>
        {
            {ColorsValues.Green, new[] {"btn_leave_green", "btn_leave_green_press"}},
            {ColorsValues.Red, new[] {"btn_leave_red", "btn_leave_red_press"}},
            {ColorsValues.Blue, new[] {"btn_leave_blue", "btn_leave_blue_press"}},
            {ColorsValues.Gray, new[] {"btn_leave", "btn_leave_press"}}
        };

    /// <summary>
    /// Thirteen entries: three sizes (small, medium, max) for each of four crystal families, plus
    /// statue_booster. A CrystalType missing from the map makes the indexer throw
    /// KeyNotFoundException.
    /// </summary>
    public static Dictionary<CrystalType, string> CrystallsIcons
        = new Dictionary<CrystalType, string>
        {
            {CrystalType.entity_fr, "icon_crisltall_obelisk_green_small"},
            {CrystalType.entity_sh, "icon_crisltall_obelisk_green_medium"},
            {CrystalType.entity_cr, "icon_crisltall_obelisk_greent_max"},
            {CrystalType.shadow_fr, "icon_crisltall_obelisk_magent_small"},
            {CrystalType.shadow_sh, "icon_crisltall_obelisk_magent_medium"},
            {CrystalType.shadow_cr, "icon_crisltall_obelisk_magent_max"},
            {CrystalType.spirit_fr, "icon_crisltall_obelisk_blue_small"},
            {CrystalType.spirit_sh, "icon_crisltall_obelisk_blue_medium"},
            {CrystalType.spirit_cr, "icon_crisltall_obelisk_blue_max"},
            {CrystalType.impulse_fr, "icon_crisltall_obelisk_orange_small"},
            {CrystalType.impulse_sh, "icon_crisltall_obelisk_orange_medium"},
            {CrystalType.impulse_cr, "icon_crisltall_obelisk_orange_max"},
            {CrystalType.statue_booster, "icon_boost_obelisk_small"}
        };

    /// <summary>
    /// Only three resource types are mapped. gold_ore uses "icon_minerals_yellow", the same sprite
    /// name LineScaleWidgetConstants.IconsMapping gives IconType.GoldOre, so changing one leaves
    /// the other as it was.
    /// </summary>
    public static Dictionary<ResourceType, string> ResourceTypeIconsMapping
        = new Dictionary<ResourceType, string>
        {
            {ResourceType.minerals, "icon_minerals"},
            {ResourceType.uranium, "icon_uranium"},
            {ResourceType.gold_ore, "icon_minerals_yellow"}
        };

    /// <summary>
    /// Icon codes in the range 1000000 to 1000019, all distinct. They are static int fields rather
    /// than const, so they can be reassigned at run time.
    /// </summary>
    public static int BombDamageFormIconCode = 1000009;
    public static int BombDamageRadiusFormIconCode = 1000010;
    public static int BombRearmCostFormIconCode = 1000011;
    public static int BombHitpointsScaleIconCode = 1000000;
    public static int BombDurationScaleIconCode = 1000018;
    public static int ShipEnergyScaleIconCode = 1000019;
    public static int BombTriggerRadiusIconCode = 1000012;
    public static int BombDamageRadiusIconCode = 1000013;
    public static int BombDamageTypeIconCode = 1000014;
    public static int BombTargetsIconCode = 1000015;
    public static int BombFavouriteTargetIconCode = 1000016;
    public static int BombEnergyCostIconCode = 1000017;

    public static int PerkEffectCodeOffset = 10000000;

    public static string Redmin = "Redmin";

    /// <summary>
    /// Accepts either the name of a Unity SystemLanguage value ("English", "Portuguese") or an
    /// already-mapped code ("en", "ptbr"), and returns the code. Looking up a code therefore
    /// returns itself. Portuguese maps to "ptbr", not "pt". Languages not listed have no entry, so
    /// the indexer throws KeyNotFoundException; use TryGetValue. The ten codes match the keys of
    /// HintsStrings.PreloaderMessages, HintsStrings.Hints and LanguageFlagIcons.LanguageToIconsMap.
    /// </summary>
    public static Dictionary<string, string> languageMap = new Dictionary<string, string>
    {
        {SystemLanguage.English.ToString(), "en"},
        {"en", "en"},
        {SystemLanguage.Russian.ToString(), "ru"},
        {"ru", "ru"},
        {SystemLanguage.Korean.ToString(), "ko"},
        {"ko", "ko"},
        {SystemLanguage.German.ToString(), "de"},
        {"de", "de"},
        {SystemLanguage.French.ToString(), "fr"},
        {"fr", "fr"},
        {SystemLanguage.Japanese.ToString(), "ja"},
        {"ja", "ja"},
        {SystemLanguage.Spanish.ToString(), "es"},
        {"es", "es"},
        {SystemLanguage.Italian.ToString(), "it"},
        {"it", "it"},
        {SystemLanguage.Portuguese.ToString(), "ptbr"},
        {"ptbr", "ptbr"},
        {SystemLanguage.Chinese.ToString(), "zh"},
        {"zh", "zh"}
    };

    /// <summary>
    /// Holds three unit ids: SS8Thunder 900, Berserk 1200 and Hercules 1300. Contains performs a
    /// linear scan, which is cheap at this size.
    /// </summary>
    public static List<int> ClassesShouldBeTeleportedInFactory = new List<int>
    {
        UnitCLassIds.SS8Thunder, UnitCLassIds.Berserk, UnitCLassIds.Hercules
    };

    /// <summary>
    /// One int list mixing building, unit and hero ids: six building ids, four unit ids and two
    /// hero ids. This works because the values in ObjectsClassIds, UnitCLassIds and HeroesClassIds
    /// don't collide, so Contains can't confuse, say, a hero with a tower.
    /// </summary>
    public static List<int> ClassesWithBullets = new List<int>
    {
        ObjectsClassIds.SiegeCannon, ObjectsClassIds.MissileTurret, ObjectsClassIds.IonCannon, ObjectsClassIds.SentryCannon,
        ObjectsClassIds.RocketCharge, ObjectsClassIds.BallisticMissile,
        UnitCLassIds.Hawk, UnitCLassIds.Hornet, UnitCLassIds.Imperator, UnitCLassIds.Seeres,
        HeroesClassIds.Atlas, HeroesClassIds.Kratos
    };

    /// <summary>
    /// Twelve entries built from one three-offset pattern repeated four times, so entry i equals
    /// entry i % 3. Index 0 is the cell itself, index 1 steps -1 on X and index 2 steps +1 on X; Y
    /// is always 0.
    /// </summary>
    public static Vector3[] CellsHorizontal =
    {
        Vector3.zero, new Vector3(-1f, 0f, 0f), new Vector3(1f, 0f, 0f),
        Vector3.zero, new Vector3(-1f, 0f, 0f), new Vector3(1f, 0f, 0f),
        Vector3.zero, new Vector3(-1f, 0f, 0f), new Vector3(1f, 0f, 0f),
        Vector3.zero, new Vector3(-1f, 0f, 0f), new Vector3(1f, 0f, 0f)
    };

    /// <summary>
    /// The same layout as CellsHorizontal, on Z instead of X: index 1 steps -1 on Z and index 2
    /// steps +1 on Z, repeated four times.
    /// </summary>
    public static Vector3[] CellsVertical =
    {
        Vector3.zero, new Vector3(0f, 0f, -1f), new Vector3(0f, 0f, 1f),
        Vector3.zero, new Vector3(0f, 0f, -1f), new Vector3(0f, 0f, 1f),
        Vector3.zero, new Vector3(0f, 0f, -1f), new Vector3(0f, 0f, 1f),
        Vector3.zero, new Vector3(0f, 0f, -1f), new Vector3(0f, 0f, 1f)
    };

    /// <summary>
    /// Index 1 steps -1 on X and index 2 steps +1 on Z. Since the pattern repeats, indices 4, 7 and
    /// 10 equal index 1.
    /// </summary>
    public static Vector3[] CellsDiagonalNE =
    {
        Vector3.zero, new Vector3(-1f, 0f, 0f), new Vector3(0f, 0f, 1f),
        Vector3.zero, new Vector3(-1f, 0f, 0f), new Vector3(0f, 0f, 1f),
        Vector3.zero, new Vector3(-1f, 0f, 0f), new Vector3(0f, 0f, 1f),
        Vector3.zero, new Vector3(-1f, 0f, 0f), new Vector3(0f, 0f, 1f)
    };

    /// <summary>
    /// Index 1 steps -1 on Z and index 2 steps +1 on X. Negating both offsets of CellsDiagonalNE
    /// gives these two offsets in swapped index order.
    /// </summary>
    public static Vector3[] CellsDiagonalSW =
    {
        Vector3.zero, new Vector3(0f, 0f, -1f), new Vector3(1f, 0f, 0f),
        Vector3.zero, new Vector3(0f, 0f, -1f), new Vector3(1f, 0f, 0f),
        Vector3.zero, new Vector3(0f, 0f, -1f), new Vector3(1f, 0f, 0f),
        Vector3.zero, new Vector3(0f, 0f, -1f), new Vector3(1f, 0f, 0f)
    };

    /// <summary>
    /// Index 1 steps +1 on Z and index 2 steps +1 on X. Negated, they are CellsDiagonalSE's offsets
    /// in swapped order.
    /// </summary>
    public static Vector3[] CellsDiagonalNW =
    {
        Vector3.zero, new Vector3(0f, 0f, 1f), new Vector3(1f, 0f, 0f),
        Vector3.zero, new Vector3(0f, 0f, 1f), new Vector3(1f, 0f, 0f),
        Vector3.zero, new Vector3(0f, 0f, 1f), new Vector3(1f, 0f, 0f),
        Vector3.zero, new Vector3(0f, 0f, 1f), new Vector3(1f, 0f, 0f)
    };

    /// <summary>
    /// Index 1 steps -1 on X and index 2 steps -1 on Z, repeated four times like the other cell
    /// tables.
    /// </summary>
    public static Vector3[] CellsDiagonalSE =
    {
        Vector3.zero, new Vector3(-1f, 0f, 0f), new Vector3(0f, 0f, -1f),
        Vector3.zero, new Vector3(-1f, 0f, 0f), new Vector3(0f, 0f, -1f),
        Vector3.zero, new Vector3(-1f, 0f, 0f), new Vector3(0f, 0f, -1f),
        Vector3.zero, new Vector3(-1f, 0f, 0f), new Vector3(0f, 0f, -1f)
    };

    /// <summary>
    /// Nine X–Z offsets with Y always 0. Entry 0 is the origin and every other component lies
    /// between -1.5 and 1.5. An index of 9 or more throws IndexOutOfRangeException, so a larger
    /// count must wrap, for example i % BulletsSpreadingOut.Length.
    /// </summary>
    public static Vector3[] BulletsSpreadingOut =
    {
        new Vector3(0f, 0f, 0f),
        new Vector3(1.4f, 0f, 0.4f),
        new Vector3(-1.1f, 0f, 1.4f),
        new Vector3(0.4f, 0f, 1.2f),
        new Vector3(-1.3f, 0f, -1.2f),
        new Vector3(0.4f, 0f, -0.5f),
        new Vector3(1.5f, 0f, 1.5f),
        new Vector3(-1.4f, 0f, -0.4f),
        new Vector3(1.4f, 0f, -1.5f)
    };

    /// <summary>
    /// Fourteen X–Z offsets with Y always 0 and every component between -0.45 and 0.45; entry 0 is
    /// the centre. Indices 14 and above are out of range, so more objects than entries need a
    /// wrapped index such as i % PositionsWithinCell.Length.
    /// </summary>
    public static Vector3[] PositionsWithinCell =
    {
        new Vector3(0f, 0f, 0f),
        new Vector3(0.4f, 0f, 0.4f),
        new Vector3(-0.1f, 0f, 0.4f),
        new Vector3(-0.4f, 0f, 0.2f),
        new Vector3(0.3f, 0f, -0.2f),
        new Vector3(-0.15f, 0f, -0.35f),
        new Vector3(0.45f, 0f, 0.35f),
        new Vector3(0.25f, 0f, 0.15f),
        new Vector3(-0.3f, 0f, -0.25f),
        new Vector3(-0.2f, 0f, 0.1f),
        new Vector3(0.1f, 0f, 0.4f),
        new Vector3(-0.35f, 0f, -0.45f),
        new Vector3(0.15f, 0f, -0.3f),
        new Vector3(-0.45f, 0f, 0.45f)
    };

    /// <summary>
    /// Five offsets, none at the origin. Every Z is between 0.1 and 0.2, so all five sit on the
    /// positive-Z side; X ranges from -0.15 to 0.2.
    /// </summary>
    public static Vector3[] PositionsWithinCellDrones =
    {
        new Vector3(0f, 0f, 0.1f),
        new Vector3(-0.15f, 0f, 0.15f),
        new Vector3(0.15f, 0f, 0.2f),
        new Vector3(-0.1f, 0f, 0.15f),
        new Vector3(0.2f, 0f, 0.15f)
    };

    /// <summary>
    /// Five vertical offsets with X and Z at 0. The heights are 0, 0.5, 1, 1.5 and 0.75, so they
    /// are not in ascending order: the last entry falls between the second and third.
    /// </summary>
    public static Vector3[] PositionsWithinCellHeight =
    {
        new Vector3(0f, 0f, 0f),
        new Vector3(0f, 0.5f, 0f),
        new Vector3(0f, 1f, 0f),
        new Vector3(0f, 1.5f, 0f),
        new Vector3(0f, 0.75f, 0f)
    };

    /// <summary>
    /// Writable static flags. The three test-prefab switches start false and ShowShopIcons starts
    /// true, and any assignment changes them for every later reader.
    /// </summary>
    public static bool UseTestBuildingsPrefabs = false;
    public static bool UseTestUnitsPrefabs = false;
    public static bool UseTestOtherPrefabs = false;
    public static bool ShowShopIcons = true;

    /// <summary>
    /// Only Atlas (6000) maps to Tank and Kratos (6100) to Damager, matching
    /// HeroesClassIds.IdsList. Indexing with any other class id throws KeyNotFoundException, so use
    /// TryGetValue for ids that may not belong to a hero.
    /// </summary>
    public static Dictionary<int, HeroType> HeroClassToHeroType = new Dictionary<int, HeroType>
    {
        {HeroesClassIds.Atlas, HeroType.Tank},
        {HeroesClassIds.Kratos, HeroType.Damager}
    };


    /// <summary>
    /// Lookup tables for line-scale widgets. Both dictionaries are writable static fields keyed by
    /// enums of LineScaleInfoData.
    /// </summary>
    public static class LineScaleWidgetConstants
    {
        /// <summary>
        /// Long (515) is about 2.55 times Short (202). Only these two width types have entries.
        /// </summary>
        public static Dictionary<LineScaleInfoData.WidthType, int> WidthTypes
            = new Dictionary<LineScaleInfoData.WidthType, int>
            {
                {LineScaleInfoData.WidthType.Short, 202},
                {LineScaleInfoData.WidthType.Long, 515}
            };

        /// <summary>
        /// Uranium, Minerals and GoldOre use the same sprite names as ResourceTypeIconsMapping.
        /// Rearm is the one entry using a "bbl_" bubble name instead of an "icon_" name. An
        /// IconType without an entry makes the indexer throw KeyNotFoundException.
        /// </summary>
        public static Dictionary<LineScaleInfoData.IconType, string> IconsMapping
            = new Dictionary<LineScaleInfoData.IconType, string>
                {
                    {LineScaleInfoData.IconType.Damage, "icon_damage"},
                    {LineScaleInfoData.IconType.DamageIncrease, "icon_increase_damage"},
                    {LineScaleInfoData.IconType.DamagePerShotOrSeconds, "icon_dps"},
                    {LineScaleInfoData.IconType.DamageRadius, "icon_damage_area"},
                    {LineScaleInfoData.IconType.Hitpoints, "icon_hitpoints"},
                    {LineScaleInfoData.IconType.Uranium, "icon_uranium"},
                    {LineScaleInfoData.IconType.Minerals, "icon_minerals"},
                    {LineScaleInfoData.IconType.GoldOre, "icon_minerals_yellow"},
                    {LineScaleInfoData.IconType.Energy, "icon_energy_capacity"},
                    {LineScaleInfoData.IconType.OnlineUnitsLimit, "icon_radar_big"},
                    {LineScaleInfoData.IconType.ProductionRateMinerals, "icon_pr_cristal"},
                    {LineScaleInfoData.IconType.ProductionRateGoldOre, "icon_pr_ore"},
                    {LineScaleInfoData.IconType.ProductionRateUranium, "icon_pr_uran"},
                    {LineScaleInfoData.IconType.Rearm, "bbl_rearm"},
                    {LineScaleInfoData.IconType.Units, "icon_troops_capacity"},
                    {LineScaleInfoData.IconType.Statue, "icon_max_obelisk"},
                    {LineScaleInfoData.IconType.Duration, "icon_duration"},
                    {LineScaleInfoData.IconType.HeroRegenTime, "icon_time_heal"},
                    {LineScaleInfoData.IconType.HeroPerkMoveSpeedIncrease, "icon_speed_boost"},
                    {LineScaleInfoData.IconType.HeroPerkDeployedUnits, "icon_combat_units"},
                    {LineScaleInfoData.IconType.HeroPerkDeployedUnitsKratos, "icon_combat_units_kratos"},
                    {LineScaleInfoData.IconType.DeathDamage, "icon_death_damage"},
                    {LineScaleInfoData.IconType.HeroControlUseCount, "icon_hero_control_scale"},
                    {LineScaleInfoData.IconType.SeeresSpheres, "icon_siris_scale"}
                };
    }

    public static class FieldInfoConstants
    {
        /// <summary>
        /// Nine icon names keyed by FieldInfoData.IconType. As with the other icon maps, only the
        /// listed types are present.
        /// </summary>
        public static Dictionary<FieldInfoData.IconType, string> IconsMapping
            = new Dictionary<FieldInfoData.IconType, string>
                {
                    {FieldInfoData.IconType.FavoriteTarget, "icon_favorite_target"},
                    {FieldInfoData.IconType.Target, "icon_target"},
                    {FieldInfoData.IconType.DamageArea, "icon_damage_area_pictogramm"},
                    {FieldInfoData.IconType.DamageType, "icon_damage_type"},
                    {FieldInfoData.IconType.Energy, "icon_energy_cost_lite"},
                    {FieldInfoData.IconType.HousingSpace, "icon_housing_space"},
                    {FieldInfoData.IconType.MovementSpeed, "icon_moovment_speed"},
                    {FieldInfoData.IconType.TrainingTime, "icon_training_time"},
                    {FieldInfoData.IconType.Unit, "icon_units"}
                };
    }

    /// <summary>
    /// Each field pairs a bubble_ key with a default text and is a writable static string, so any
    /// assignment replaces the default for all readers. Formats with slots must be filled with
    /// string.Format.
    /// </summary>
    public static class BubblesStrings
    {
        /// <summary>
        /// string.Format(DronBayBuff, 15) gives "#G+15%## Hitpoints"; the '%' is literal, not a
        /// format specifier.
        /// </summary>
        [Localizable("bubble_dron_bay_buff")]
        public static string DronBayBuff = "#G+{0}%## Hitpoints";

        [Localizable("bubble_create")]
        public static string Create = "Create";

        [Localizable("bubble_deploy")]
        public static string Deploy = "Deploy}";

        /// <summary>
        /// Arguments 3 and 5 give "Ready: 3/5".
        /// </summary>
        [Localizable("bubble_energy")]
        public static string BubbleEnergyProgress = "Ready: {0}/{1}";

        /// <summary>
        /// Argument "1h 20m" gives "Total: 1h 20m"; the slot takes any text already formatted by
        /// the caller.
        /// </summary>
        [Localizable("bubble_time")]
        public static string TotalTimeFormat = "Total: {0}";

        [Localizable("bubble_recharge")]
        public static string Recharge = "Recharge";

        [Localizable("bubble_reload")]
        public static string Reload = "Reload";

        [Localizable("bubble_ready")]
        public static string Ready = "Ready!";

        [Localizable("bubble_full")]
        public static string Full = "Full!";

        [Localizable("bubble_stopped")]
        public static string Stopped = "Stopped";

        [Localizable("bubble_produce")]
        public static string Produce = "Produce";

        [Localizable("bubble_repair")]
        public static string Repair = "Repair";

        [Localizable("bubble_research")]
        public static string Research = "Research";

        [Localizable("bubble_request")]
        public static string Request = "Request!";

        [Localizable("bubble_rearm")]
        public static string Rearm = "Re-arm";

        [Localizable("bubble_activate")]
		public static string Activate = "Activate";

        [Localizable("bubble_not_activated")]
		public static string NotActivated = "Not Activated";
    }

    /// <summary>
    /// Lower-case action strings kept as static fields, not const. AcceptInvite ("accept") and
    /// Create ("create") equal ActionNames.Accept and ActionNames.Create, so the string alone does
    /// not show which table it came from.
    /// </summary>
    public static class SquadUserActions
    {
        public static string Leave = "leave";
        public static string Create = "create";
        public static string Join = "join";
        public static string View = "view";
        public static string Promote = "promote";
        public static string AcceptInvite = "accept";
        public static string AcceptAll = "accept_all";
        public static string RejectApplication = "reject";
        public static string RejectAll = "reject_all";
        public static string Demote = "demote";
        public static string Kick = "kick";
        public static string Save = "save";
    }

    /// <summary>
    /// Flag icon codes, locale codes and the map between them. The ten locale codes here are the
    /// same ten that languageMap produces.
    /// </summary>
    public static class LanguageFlagIcons
    {
        /// <summary>
        /// Codes run consecutively from 80001 (Russian) to 80010 (Chinese) in the order they are
        /// declared.
        /// </summary>
        public const int RussianFlag = 80001;
        public const int EnglishFlag = 80002;
        public const int FrenchFlag = 80003;
        public const int GermanFlag = 80004;
        public const int JapaneseFlag = 80005;
        public const int KoreanFlag = 80006;
        public const int ItalianFlag = 80007;
        public const int SpainFlag = 80008;
        public const int PtBrFlag = 80009;
        public const int ChineseFlag = 80010;

        /// <summary>
        /// Lists the ten codes in declaration order, Russian first. An index into this list does
        /// not match an index into LanguageToIconsMap, because a dictionary has no guaranteed
        /// order.
        /// </summary>
        public static List<int> FlagsIconCodesList = new List<int>
        {
            RussianFlag,
            EnglishFlag,
            FrenchFlag,
            GermanFlag,
            JapaneseFlag,
            KoreanFlag,
            ItalianFlag,
            SpainFlag,
            PtBrFlag,
            ChineseFlag
        };

        /// <summary>
        /// Each locale equals a value of languageMap: "ptbr" for Portuguese and "es" for
        /// SpainLocale.
        /// </summary>
        public const string RussianLocale = "ru";
        public const string EnglishLocale = "en";
        public const string FrenchLocale = "fr";
        public const string GermanLocale = "de";
        public const string JapaneseLocale = "ja";
        public const string KoreanLocale = "ko";
        public const string ItalianLocale = "it";
        public const string SpainLocale = "es";
        public const string PtBrLocale = "ptbr";
        public const string ChineseLocale = "zh";

        /// <summary>
        /// Looking up "ptbr" returns 80009 (PtBrFlag). A locale outside the ten keys makes the
        /// indexer throw KeyNotFoundException.
        /// </summary>
        public static Dictionary<string, int> LanguageToIconsMap = new Dictionary<string, int>
        {
            {RussianLocale, RussianFlag},
            {EnglishLocale, EnglishFlag},
            {FrenchLocale, FrenchFlag},
            {GermanLocale, GermanFlag},
            {JapaneseLocale, JapaneseFlag},
            {KoreanLocale, KoreanFlag},
            {ItalianLocale, ItalianFlag},
            {SpainLocale, SpainFlag},
            {PtBrLocale, PtBrFlag},
            {ChineseLocale, ChineseFlag}
        };
    }

    /// <summary>
    /// Building and object class ids as int constants, grouped by kind, with IdsList as one
    /// combined list.
    /// </summary>
    public static class ObjectsClassIds
    {
        //buildings
        public const int CommandCenter = 40100;
        /// <summary>
        /// Squad (45200) and BrokenSquad (45100), MilitaryBase (60100) and BrokenMilitaryBase
        /// (60200), and Ship (90100) and BrokenShip (90200) are separate ids, so a check for one
        /// state never matches the other.
        /// </summary>
        public const int Squad = 45200;
        public const int AtlasHero = 46200;
        public const int RaynorHero = 46300;
        public const int BrokenSquad = 45100;
        /// <summary>
        /// The six resource buildings run from 30100 to 30600 in steps of 100.
        /// </summary>
        public const int UraniumReactor = 30100;
        public const int UraniumCollector = 30200;
        public const int MineralExtractor = 30300;
        public const int MineralStorage = 30400;
        public const int GoldOreExtractor = 30500;
        public const int GoldOreStorage = 30600;
        public const int Wall = 20100;
        public const int MilitaryBase = 60100;
        public const int BrokenMilitaryBase = 60200;
        public const int Factory = 50100;
        public const int UnitsLab = 50200;
        public const int FactoryResearchCenter = 51100;
        public const int Laboratory = 70100;
        public const int DroneBay = 80100;
        public const int Ship = 90100;
        public const int BrokenShip = 90200;
        //offense buildings
        public const int Cannon = 10100;
        /// <summary>
        /// With Cannon (10100) above, the eight offense towers run from 10100 to 10800 in steps of
        /// 100.
        /// </summary>
        public const int LaserTower = 10200;
        public const int GatlingTower = 10300;
        public const int MissileTurret = 10400;
        public const int SiegeCannon = 10500;
        public const int SentryCannon = 10600;
        public const int Prismatic = 10700;
        public const int IonCannon = 10800;

        //Explosive

        public const int Mine = 12100;
        /// <summary>
        /// With Mine (12100) above, the explosives step by 1000, from 12100 to TrapWithUnits at
        /// 18100. UnitCLassIds.TrapGroundSpecial and TrapAirSpecial continue the trap range at
        /// 18200 and 18300.
        /// </summary>
        public const int Bombshell = 13100;
        public const int RocketCharge = 14100;
        public const int BallisticMissile = 15100;
        public const int ElectronicWarfare = 16100;
        public const int HalloweenBomb = 17100;
        public const int TrapWithUnits = 18100;

        //decorations
        public const int MarineStatue       = 95001;
        /// <summary>
        /// SS4Statue follows MarineStatue (95001) at 95002. The twelve flags run consecutively from
        /// 95201 to 95212.
        /// </summary>
        public const int SS4Statue          = 95002;
        public const int UsaFlag            = 95201;
        public const int AustraliaFlag      = 95202;
        public const int JapanFlag          = 95203;
        public const int KoreaFlag          = 95204;
        public const int BritainFlag        = 95205;
        public const int FranceFlag         = 95206;
        public const int SpainFlag          = 95207;
        public const int GermanyFlag        = 95208;
        public const int ItalyFlag          = 95209;
        public const int CanadaFlag         = 95210;
        public const int ChinaFlag          = 95211;
        public const int RussiaFlag         = 95212;
        //decorations
        
        public const int EntityStatue       = 5000;
        /// <summary>
        /// With EntityStatue (5000) above, the four statues step by 100 up to 5300. These four
        /// numbers are also the Localizable keys "5000" to "5300" used in FormTechLabConstants.
        /// </summary>
        public const int ImpulseStatue      = 5100;
        public const int SpiritStatue       = 5200;
        public const int ShadowStatue       = 5300;

        public const int TechLab            = 75100;
        //obstacles
        public const int Obstacle = 91100;
        
        /// <summary>
        /// IdsList holds only some of the ids above. BrokenSquad, MilitaryBase, BrokenMilitaryBase,
        /// FactoryResearchCenter, BrokenShip and the four statues (5000 to 5300) are not in it, so
        /// IdsList.Contains is false for them.
        /// </summary>
        public static List<int> IdsList = new List<int> 
        {
            CommandCenter, Squad, AtlasHero, RaynorHero,
            UraniumReactor, UraniumCollector, MineralExtractor, MineralStorage, GoldOreExtractor, GoldOreStorage, Wall,
            Factory, UnitsLab, Laboratory, TechLab, DroneBay, Ship, Cannon, LaserTower, GatlingTower,MissileTurret,
            SiegeCannon, SentryCannon, Prismatic, IonCannon, Mine,Bombshell,RocketCharge,BallisticMissile,ElectronicWarfare,HalloweenBomb,TrapWithUnits,
            MarineStatue,SS4Statue,UsaFlag,AustraliaFlag,JapanFlag, KoreaFlag, BritainFlag, FranceFlag, SpainFlag, GermanyFlag, ItalyFlag, CanadaFlag, ChinaFlag, RussiaFlag,
            Obstacle
        };
    }

    /// <summary>
    /// Unit class ids, plus the special trap units and a list of the regular units.
    /// </summary>
    public static class UnitCLassIds
    {
        /// <summary>
        /// Regular units step by 100 from 100 to 1400. Maverick sits between at 1150, and the two
        /// special variants add 50 to their base unit (Hercules 1300 and HerculesSpecial 1350,
        /// Seeres 1400 and SeeresSpecial 1450).
        /// </summary>
        public const int Marine = 100;
        public const int Hawk = 200;
        public const int Wasp = 300;
        public const int Vulcan = 400;
        public const int C4Roach = 500;
        public const int Hornet = 600;
        public const int Raptor = 700;
        public const int Healer = 800;
        public const int SS8Thunder = 900;
        public const int Imperator = 1000;
        public const int Dragonfly = 1100;
        public const int Maverick = 1150;
        public const int Berserk = 1200;
        public const int Hercules = 1300;
        public const int HerculesSpecial = 1350;
        public const int Seeres = 1400;
        public const int SeeresSpecial = 1450;

        //Special units
        public const int TrapGroundSpecial = 18200;
        /// <summary>
        /// With TrapGroundSpecial (18200) above, these continue after ObjectsClassIds.TrapWithUnits
        /// (18100).
        /// </summary>
        public const int TrapAirSpecial = 18300;
        

        /// <summary>
        /// Fifteen ids, Marine to Seeres. HerculesSpecial, SeeresSpecial, TrapGroundSpecial and
        /// TrapAirSpecial are not in the list.
        /// </summary>
        public static List<int> IdsList = new List<int>
        {
            Marine,
            Hawk,
            Wasp,
            Vulcan,
            C4Roach,
            Hornet,
            Raptor,
            Healer,
            SS8Thunder,
            Imperator,
            Dragonfly,
            Maverick,
            Berserk,
            Hercules,
            Seeres
        };
    }

    /// <summary>
    /// Hero class ids. Atlas here (6000) and ObjectsClassIds.AtlasHero (46200) are different
    /// numbers and can't be swapped.
    /// </summary>
    public static class HeroesClassIds
    {
        public const int Atlas      = 6000;
        public const int Kratos     = 6100;

        public static List<int> IdsList = new List<int>
        {
            Atlas, Kratos
        };
    }

    /// <summary>
    /// ResourceAsteroid (500000) is the lowest value but is listed last in IdsList, so list order
    /// does not follow numeric order.
    /// </summary>
    public static class AsteroidClassIds
    {
        public const int PlayerAsteroid = 500100;
        public const int EmptyAsteroid = 500200;
        public const int ResourceAsteroid = 500000;
        public static List<int> IdsList = new List<int>
        {
            PlayerAsteroid, EmptyAsteroid, ResourceAsteroid
        };
    }

    /// <summary>
    /// The six perk ids run from 2000 to 2500 in steps of 100, and IdsList holds all six in that
    /// order.
    /// </summary>
    public static class PerksClassIds
    {
        public const int AirStrikePerk = 2000;
        public const int AreaHealingPerk = 2100;
        public const int AirSpotPerk = 2200;
        public const int MapSensingPerk = 2300;
        public const int FreezeBombPerk = 2400;
        public const int StimpackPerk = 2500;
        public static List<int> IdsList = new List<int> 
        {
            AirStrikePerk, AreaHealingPerk, AirSpotPerk, MapSensingPerk, FreezeBombPerk, StimpackPerk
        };
    }
    
    /// <summary>
    /// IdsList holds only RagePerk (7000). DefencePerk (7100) is declared but not in the list, so
    /// IdsList.Contains(7100) is false.
    /// </summary>
    public static class HeroesPerksClassIds
    {
        public const int RagePerk = 7000;
        public const int DefencePerk = 7100;
        
        public static List<int> IdsList = new List<int> 
        {
            RagePerk
        };
    }
    
    /// <summary>
    /// Error texts and codes as const strings, each tagged with an err_aec_ key. Const values are
    /// compiled into every use, so their text can't be replaced at run time. Some values are
    /// English sentences and others are snake_case codes such as "insufficient_resource".
    /// </summary>
    public static class ActionsErrorsCodes
    {
        [Localizable ("err_aec_build_uranium_collector")]
        public const string
            BuildUraniumCollector = "Build uranium collector!";

        [Localizable ("err_aec_build_mineral_storage")]
        public const string BuildMineralsStorages = "Build mineral storage!";
        [Localizable ("err_aec_build_gold_ore_storage")]
        public const string BuildGoldOreStorages = "Build gold ore storage!";

        /// <summary>
        /// string.Format(BuildMoreStoragesFormat, "storages") gives "Build more or upgrade existing
        /// storages!".
        /// </summary>
        [Localizable ("err_aec_build_more_storages")]
        public const string BuildMoreStoragesFormat =
            "Build more or upgrade existing {0}!";

        [Localizable ("err_aec_limit_has_been_reached_new")]
        public const string StoragesLimit = "storage or collector limit reached";
     
        [Localizable ("err_aec_you_have_no_army")]
        public const string YouHaveNoArmy = "you have no army";
      
        [Localizable ("err_aec_statues_limit_has_been_reached")]
        public const string StatuesLimitHasBeenReached = "statues limit has been reached";
       
        [Localizable ("err_aec_cant_build_two_obelisks_with_the_same_buff")]
        public const string CantBuildTwoObelisksWithTheSameBuff = "cant build two obelisks with the same buff";
       
        [Localizable ("err_aec_changes_does_not_match")]
        public const string ChangesDoesNotMatch = "changes_does_not_match";
       
        [Localizable ("err_aec_user_level_mismatch")]
        public const string UserLevelMismatch = "building is not available on this level";

        [Localizable ("err_aec_out_of_sync")] 
        public const string OutOfSync = "You are out of synchronization with server";

        [Localizable ("err_aec_insufficient_resource")]
        public const string InsufficientResource = "insufficient_resource";

        /// <summary>
        /// InsufficientResources and InsufficientResourceFormat each hold their own Localizable key
        /// as their value.
        /// </summary>
        [Localizable ("err_aec_insufficient_resources")]
        public const string InsufficientResources = "err_aec_insufficient_resources";

        [Localizable ("err_aec_insufficient_resource_format")]
        public const string InsufficientResourceFormat = "err_aec_insufficient_resource_format";

        [Localizable ("err_aec_insufficient_resource_minerals")]
        public const string InsufficientResourceMinerals = "insufficient_resource_minerals";

        [Localizable ("err_aec_insufficient_resource_gold_ore")]
        public const string InsufficientResourceGoldOre = "insufficient_resource_gold_ore";

        [Localizable ("err_aec_insufficient_resource_uranium")]
        public const string InsufficientResourceUranium = "insufficient_resource_uranium";

        [Localizable ("err_aec_insufficient_resource_spice")]
        public const string InsufficientResourceSpice = "insufficient_resource_spice";

        [Localizable ("err_aec_insufficient_resource_currency")]
        public const string InsufficientResourceCurrency = "insufficient_resource_currency";

        [Localizable("err_aec_insufficient_resource_builders")]
        public const string InsufficientResourceBuilders = "insufficient_resource_builders";

        [Localizable("err_aec_map_id_already_exists")]
        public const string MapIdAlreadyExists = "map_id_already_exists";

        [Localizable ("err_aec_cant_get_more_than_limit")]
        public const string CantGetMoreThanLimit = "can't get more than limit";

        [Localizable("err_aec_no_factories_without_data_center")]
        public const string NoFactoryWithoutUnitsLab = "You have no factories without data center";

        [Localizable("err_aec_too_early_to_finish")]
        public const string TooEarlyToFinish = "too_early_to_finish";

        [Localizable("err_aec_bad_action")]
        public const string BadAction = "bad action";

        [Localizable("err_aec_no_data")]
        public const string NoData = "nodata";

        [Localizable("err_aec_no_replays")]
        public const string NoReplays = "no replays";

        [Localizable("err_aec_opponent_world_not_loaded")]
        public const string OpponentWorldNotLoaded = "opponent's world was not loaded";

        [Localizable("err_aec_scan_failure_returning_home")]
        public const string ScanFailureReturningHome = "Scan failure. Returning home ...";

        [Localizable("err_aec_wrong_format")]
        public const string WrongFormat = "wrong format";

        [Localizable("err_aec_should_be_above")]
        public const string ShouldBeAbove = "should be above, but it's less or equal";
        
        [Localizable("err_aec_should_be_above_or_equal")]
        public const string ShouldBeAboveOrEqual = "should be above or equal, but it's less";
        
        [Localizable("err_aec_should_be_below_or_equal")]
        public const string ShouldBeBelowOrEqual = "should be below or equal, but it's more";

        [Localizable("err_aec_should_be_equal")]
        public const string ShouldBeEqual = "should be equal, but it's not";

        [Localizable("err_aec_null_previous_action")]
        public const string NullPreviousAction = "null previous action";

        [Localizable("err_aec_command_unlike")]
        public const string CommandUnlike = "command_unlike";

        [Localizable("err_aec_no_cmd")]
        public const string NoCmd = "no cmd";

        [Localizable("err_aec_factory_is_not_in_production_state")]
        public const string FactoryIsNotInProductionState = "factory is not in production state";

        [Localizable("err_aec_ship_is_not_recharging")]
        public const string ShipIsNotInRechargingState = "ship is not in recharging state";

        [Localizable("err_aec_no_units_reinforce")]
        public const string NoUnitsForReinforce = "no units to add to reinforce";

        [Localizable("err_aec_can_not_finish_production")]
        public const string CanNotFinishProduction = "can not finish production";

        [Localizable("err_aec_incorrect_index")]
        public const string IncorrectIndex = "incorrect index";
       
        [Localizable("err_aec_active_shield")]
        public const string ActiveShield = "you have active shield";

        [Localizable("err_aec_shield_is_not_available")]
        public const string ShieldIsNotAvailable = "shield is not available now";

        [Localizable("err_aec_military_base_is_full")]
        public const string MilitaryBaseIsFull = "military base is full";
     
        [Localizable("err_aec_production_line_is_busy")]
        public const string ProductionLineIsBusy = "production line is busy";
     
        [Localizable("err_aec_can_not_build_unit_of_this_type")]
        public const string CanNotBuildUnitOfThisType = "can not build unit of this type";
     
        [Localizable("err_aec_factory_is_in_stopped_state")]
        public const string FactoryIsInStoppedState = "factory is in stopped state";
     
        [Localizable("err_aec_factory_is_not_in_stopped_state")]
        public const string FactoryIsNotInStoppedState = "factory is not in stopped state";

        [Localizable("err_aec_you_have_active_request")]
        public const string YouHaveActiveRequest = "you have active request";

        [Localizable("err_aec_your_squad_is_full")]
        public const string YourSquadIsFull = "Your squad is full";

        [Localizable("err_aec_limit_has_been_reached_new")]
        public const string LimitHasBeenReached = "limit has been reached";
     
        [Localizable("err_aec_limit_has_been_reached_no_format")]
        public const string LimitHasBeenReachedNoFormat = "limit_has_been_reached_no_format";
     
        [Localizable("err_aec_limit_has_been_reached_uranium")]
        public const string LimitHasBeenReachedCollectorsUranium =
            "Upgrade collectors to increase maximum capacity of uraniums";
     
        [Localizable("err_aec_limit_has_been_reached_minerals")]
        public const string LimitHasBeenReachedStoragesMinerals =
            "Upgrade storages to increase maximum capacity of minerals";
     
        [Localizable("err_aec_limit_has_been_reached_gold_ore")]
        public const string LimitHasBeenReachedStoragesGoldOre =
            "Upgrade storages to increase maximum capacity of gold ore";
     
        [Localizable("err_aec_quest_is_not_available")]
        public const string QuestIsNotAvailable = "quest is not available";
      
        [Localizable("err_aec_max_experience_gained")]
        public const string MaxExperienceGained = "max experience gained";
      
        [Localizable("err_aec_not_enough_experience")]
        public const string NotEnoughExperience = "not enough experience";
    
        [Localizable("err_aec_can_not_upgrade_unit_of_this_type")]
        public const string CanNotUpgradeUnitOfThisType = "can not upgrade unit of this type";
     
        [Localizable("err_aec_incorrect_laboratory_level")]
        public const string IncorrectLaboratoryLevel = "incorrect laboratory level";
    
        [Localizable("err_aec_type_of_unit_has_been_upgraded_to_max_level")]
        public const string TypeOfUnitHasBeenUpgradedToMaxLevel = "this type of unit has already been upgraded to max level";
    
        [Localizable("err_aec_command_center_upgrade_level_mismatch")]
        public const string CommandCenterUpgradeLevelMismatch = "command center upgrade level mismatch";
    
        [Localizable("err_aec_upgrade_code_mismatch")]
        public const string UpgradeCodeMismatch = "upgrade code mismatch";
    
        [Localizable("err_aec_no_battle_trophies")]
        public const string NoBattleTrophies = "no battle trophies";

        /// <summary>
        /// string.Format(ActionIsNotAllowedFormat, "sell") gives "Action sell is not allowed now".
        /// ActionIsNotAllowed below is the same sentence with no slot.
        /// </summary>
        [Localizable("err_aec_action_is_not_allowed_format")]
        public const string ActionIsNotAllowedFormat = "Action {0} is not allowed now";
        
        [Localizable("err_aec_action_is_not_allowed")]
        public const string ActionIsNotAllowed = "Action is not allowed now";
        
        [Localizable("err_aec_wrong_action_parameters")]
        public const string WrongActionParameters = "Wrong action parameters";
    
        [Localizable("err_aec_campaign_is_not_available_now")]
        public const string CampaignIsNotAvailableNow = "Campaign is not available now";

        [Localizable("err_aec_can_not_use_perk")]
        public const string YouCanNotUseThisPerk = "you can not use this perk yet";

        [Localizable ("err_aec_perks_unavailable")]
        public const string PerksUnavailable = "Perks are not available as you have no ship built";

        [Localizable("err_aec_cant_build_obelisk_with_same_buff")]
        public const string CantBuildObeliskWithSameBuff = "cant build two obelisks with the same buff";

        [Localizable("err_aec_not_enough_space_for_reward")]
        public const string NotEnoughSpaceForReward = "not enough space for reward";
	
        /// <summary>
        /// Starts empty: nothing in this class adds to it, and it is a writable static field shared
        /// by all readers.
        /// </summary>
        public static Dictionary<string, string> LocalizationCodes = new Dictionary<string, string>();
    }

    /// <summary>
    /// Each of the six classes from here to DeployHeroControlResultLocalizationValues pairs an enum
    /// type with a distinct key prefix ending in '_' through LocalizationCodePref. Each has its own
    /// dictionary that starts empty.
    /// </summary>
    public static class MapObjectTypeLocalizationValues
    {
        [LocalizationCodePref(typeof(MapObjectType), "mot_")] 
        public static Dictionary<string, string> LocalizationCodes = new Dictionary<string, string>();
    }

    public static class ResourceTypeLocalizationValues
    {
        [LocalizationCodePref(typeof(ResourceType), "rtlv_")] 
        public static Dictionary<string, string> LocalizationCodes = new Dictionary<string, string>();
    }

    public static class SquadTypeLocalizationValues
    {
        [LocalizationCodePref(typeof(SquadType), "sqtlv_")] 
        public static Dictionary<string, string> LocalizationCodes = new Dictionary<string, string>();
    }

    public static class SquadMemberRoleLocalizationValues
    {
        [LocalizationCodePref(typeof(SquadMemberRole), "sqmrlv_")] 
        public static Dictionary<string, string> LocalizationCodes = new Dictionary<string, string>();
    }

    public static class ShopCategoryLocalizationValues
    {
        [LocalizationCodePref(typeof(ShopCategory), "sclv_")] 
        public static Dictionary<string, string> LocalizationCodes = new Dictionary<string, string>();
    }

    public static class DeployHeroControlResultLocalizationValues
    {
        [LocalizationCodePref(typeof(DeployHeroControlResult), "dhcr_")]
        public static Dictionary<string, string> LocalizationCodes = new Dictionary<string, string>();
    }

    /// <summary>
    /// Scanning and ReturningHome have no initializer and stay null until assigned. Only Loading
    /// has a default, "Loading...".
    /// </summary>
    public static class LoadingTextStrings
    {
        [Localizable("hint_lts_scanning")]
        public static string Scanning;

        [Localizable("hint_lts_returning_home")]
        public static string ReturningHome;

        [Localizable("hint_lts_loading")]
        public static string Loading = "Loading...";
    }

    /// <summary>
    /// Preloader message keys, the per-locale preloader texts, the per-locale tips, and
    /// GetPreloaderMessages, which picks one locale's texts.
    /// </summary>
    public static class HintsStrings
    {
        /// <summary>
        /// These are keys into the inner dictionaries of PreloaderMessages, not display text.
        /// HelpText maps to string.Empty in every locale table.
        /// </summary>
        public const string MaintenanceTitleKey = "maintenance_title";
        public const string MaintenanceMessageKey = "maintenance_message";
        public const string TryAgainKey = "try_again";
        public const string NetworkErrorTitleKey = "network_error_title";
        public const string NetworkErrorMessageKey = "network_error_message";
        public const string RestartKey = "restart";
        public const string HelpText = "help_text";

        /// <summary>
        /// The PopupMaintenance* keys are separate from MaintenanceTitleKey and
        /// MaintenanceMessageKey and have their own texts in each table, so editing one pair leaves
        /// the other unchanged.
        /// </summary>
        public const string PopupMaintenanceTitleKey = "server_popup_world_is_under_maintenance_title";
        public const string PopupMaintenanceMessageKey = "server_popup_world_is_under_maintenance_desc";

        public const string PopupYouAreUnderAttackTitleKey = "server_popup_you_are_under_attack_title";
        public const string PopupYouAreUnderAttackMessageKey = "server_popup_you_are_under_attack_desc";

        public const string PopupGameIsRunningOnAnotherDeviceTitleKey =
            "server_popup_game_is_running_on_another_device_title";

        public const string PopupGameIsRunningOnAnotherDeviceMessageKey =
            "server_popup_game_is_running_on_another_device_desc";


        /// <summary>
        /// Only the "ru" and "en" tables built by InitMessages contain these three keys. The other
        /// eight locale tables end at PopupGameIsRunningOnAnotherDeviceMessageKey, so indexing them
        /// with these keys throws KeyNotFoundException.
        /// </summary>
        public const string LowDiskSpacePopupTitle = "low_disk_space_popup_title";
        public const string LowDiskSpacePopupWarning = "low_disk_space_popup_warning";
        public const string LowDiskSpacePupupButtonText = "low_disk_space_popup_button_text";

        /// <summary>
        /// Filled by InitMessages when HintsStrings is first initialized. The keys it uses are
        /// const, so declaration order in this class does not matter. The field is writable, and
        /// replacing it changes what GetPreloaderMessages returns.
        /// </summary>
        public static Dictionary<string, Dictionary<string, string>> PreloaderMessages =
            InitMessages();

        /// <summary>
        /// Builds the preloader text table once: one inner dictionary per locale code, each mapping
        /// a message key to text. Six keys are literal strings ("init", "gui", "data", "config",
        /// "scene", "done") and the rest are the const keys above. Collection initializers call
        /// Add, so a repeated key within one locale would throw ArgumentException during static
        /// initialization, which surfaces as a TypeInitializationException on first use of
        /// HintsStrings.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> InitMessages()
        {
            // Locales are stored through the indexer, so assigning the same locale twice would
            // replace the earlier table rather than throw.
            var res = new Dictionary<string, Dictionary<string, string>>();
            res["ru"] = new Dictionary<string, string>()
            {
                {"init", "Инициализация..."},
                {"gui","Инициализация графического интерфейса..."},
                {"data","Ожидание серверных данных..."},
                {"config","Обновление конфигурации..."},
                {"scene","Загрузка сцены..."},
                {"done","Готово"},
                {MaintenanceTitleKey,"Техническое обслуживание"},
                {MaintenanceMessageKey,"Игра на техническом обслуживании. Пожалуйста, повторите попытку позже."},
                {TryAgainKey,"Повторить"},
                {NetworkErrorTitleKey, "Ошибка соединения"},
                {NetworkErrorMessageKey,"Подключение потеряно. Необходимо перезапустить игру."},
                {RestartKey, "Перезагрузка"},
                {HelpText, string.Empty},
                {PopupMaintenanceTitleKey, "Технические работы"},
                {PopupMaintenanceMessageKey, "Над вашим миром проводятся работы. Попробуйте зайти снова через несколько секунд!"},
                {PopupYouAreUnderAttackTitleKey, "Внимание"},
                {PopupYouAreUnderAttackMessageKey, "Вас атакуют! Пожалуйста, подождите, ваша база загрузится автоматически!"},
                {PopupGameIsRunningOnAnotherDeviceTitleKey, "Внимание"},
                {PopupGameIsRunningOnAnotherDeviceMessageKey, "Игра запущена на другом устройстве!"},
                {LowDiskSpacePopupTitle, "Недостаточно места на диске"},
                {LowDiskSpacePopupWarning, "Недостаточно места на диске. Игра может работать нестабильно."},
                {LowDiskSpacePupupButtonText, "Закрыть"}
            };
            // The "en" table is the one GetPreloaderMessages falls back to. It holds all 22 keys,
            // the same set as "ru"; the other eight tables hold 19.
            res["en"] = new Dictionary<string, string>()
            {
                {"init", "Initializing..."},
                {"gui","Initializing GUI..."},
                {"data","Waiting for server data..."},
                {"config","Updating config..."},
                {"scene", "Loading scene..."},
                {"done","Done"},
                {MaintenanceTitleKey, "Maintenance"},
                {MaintenanceMessageKey, "Sorry, the game is under maintenance. Please try again later."},
                {TryAgainKey, "Try Again"},
                {NetworkErrorTitleKey, "Network Error"},
                {NetworkErrorMessageKey, "Connection lost. The game must be restarted."},
                {RestartKey, "Reload"},
                {HelpText,string.Empty},
                {PopupMaintenanceTitleKey, "You world is under maintenance"},
                {PopupMaintenanceMessageKey, "You world is under maintenance. Check again in few seconds!"},
                {PopupYouAreUnderAttackTitleKey, "Warning"},
                {PopupYouAreUnderAttackMessageKey, "You are under attack! Please wait, your base will load automatically!"},
                {PopupGameIsRunningOnAnotherDeviceTitleKey, "Warning"},
                {PopupGameIsRunningOnAnotherDeviceMessageKey, "Game is running on another device!"},
                {LowDiskSpacePopupTitle, "Not enough disk space."},
                {LowDiskSpacePopupWarning, "Not enough disk space. Errors can occur during the game."},
                {LowDiskSpacePupupButtonText, "Close"},
            };
            res["ko"] = new Dictionary<string, string>()
            {
                {"init", "시작 중"},
                {"gui","GUI 시작 중"},
                {"data","서버 데이터 대기 중"},
                {"config","구성 업데이트 중"},
                {"scene", "장면 로드 중"},
                {"done","완료"},
                {MaintenanceTitleKey, "유지보수"},
                {MaintenanceMessageKey, "죄송합니다. 게임을 유지보수하고 있습니다. 나중에 다시 시도하십시오."},
                {TryAgainKey, "다시 시도"},
                {NetworkErrorTitleKey, "네트워크 오류"},
                {NetworkErrorMessageKey, "연결이 끊어졌습니다. 게임을 다시 시작해야 합니다."},
                {RestartKey, "다시 로드"},
                {HelpText,string.Empty},
                {PopupMaintenanceTitleKey, "세계가 유지보수 중입니다."},
                {PopupMaintenanceMessageKey, "세계가 유지보수 중입니다. 잠시 후 다시 확인하세요!"},
                {PopupYouAreUnderAttackTitleKey, "경고"},
                {PopupYouAreUnderAttackMessageKey, "공격을 받고 있습니다! 기다리세요. 기지가 자동으로 로드됩니다!"},
                {PopupGameIsRunningOnAnotherDeviceTitleKey, "경고"},
                {PopupGameIsRunningOnAnotherDeviceMessageKey, "게임이 다른 장치에서 작동 중입니다!"}
            };
            res["de"] = new Dictionary<string, string>()
            {
                {"init", "Initialisieren ..."},
                {"gui","Initialisieren der GBO ..."},
                {"data","Warten auf Serverdaten ..."},
                {"config","Konfig. aktualisieren ..."},
                {"scene", "Szene lädt ..."},
                {"done","Erledigt"},
                {MaintenanceTitleKey, "Wartung"},
                {MaintenanceMessageKey, "Leider wird das Spiel derzeit gewartet. Versuche es später bitte erneut."},
                {TryAgainKey, "Erneut vers."},
                {NetworkErrorTitleKey, "Netzwerkfehler"},
                {NetworkErrorMessageKey, "Verbindungsfehler. Neustart des Spiels erforderlich."},
                {RestartKey, "Nachladen"},
                {HelpText,string.Empty},
                {PopupMaintenanceTitleKey, "In deiner Welt werden technische Arbeiten vorgenommen"},
                {PopupMaintenanceMessageKey, "In deiner Welt werden technische Arbeiten vorgenommen. Versuche es ein wenig später noch einmal!"},
                {PopupYouAreUnderAttackTitleKey, "Warnung"},
                {PopupYouAreUnderAttackMessageKey, "Du wirst angegriffen! Warte bitte, deine Basis ladet sich automatisch!"},
                {PopupGameIsRunningOnAnotherDeviceTitleKey, "Warnung"},
                {PopupGameIsRunningOnAnotherDeviceMessageKey, "Das Spiel läuft auf einem anderen Gerät!"}
            };
            res["fr"] = new Dictionary<string, string>()
            {
                {"init", "Initialisation..."},
                {"gui","Initialisation de l'interface graphique..."},
                {"data","En attente des données du serveur..."},
                {"config","Mise à jour des paramètres..."},
                {"scene", "Chargement de la scène..."},
                {"done","Terminé"},
                {MaintenanceTitleKey, "Maintenance"},
                {MaintenanceMessageKey, "Désolé, le jeu est en maintenance. Veuillez réessayer plus tard."},
                {TryAgainKey, "Réessayez"},
                {NetworkErrorTitleKey, "Erreur de réseau"},
                {NetworkErrorMessageKey, "Connexion perdue. Le jeu doit être redémarré."},
                {RestartKey, "Recharger"},
                {HelpText,string.Empty},
                {PopupMaintenanceTitleKey, "Votre monde est en maintenance"},
                {PopupMaintenanceMessageKey, "Votre monde est en maintenance. Revenez dans quelques secondes!"},
                {PopupYouAreUnderAttackTitleKey, "Attention"},
                {PopupYouAreUnderAttackMessageKey, "Vous êtes attaqué! Veuillez patienter le temps que votre base se charge automatiquement!"},
                {PopupGameIsRunningOnAnotherDeviceTitleKey, "Attention"},
                {PopupGameIsRunningOnAnotherDeviceMessageKey, "Le jeu est lancé sur un autre appareil!"}
            };
            res["ja"] = new Dictionary<string, string>()
            {
                {"init", "初期化中…"},
                {"gui","GUI 初期化中…"},
                {"data","サーバーデータを待っています…"},
                {"config","設定の更新中…"},
                {"scene", "シーンのロード中…"},
                {"done","完了"},
                {MaintenanceTitleKey, "メンテナンス"},
                {MaintenanceMessageKey, "申し訳ありません、ゲームは現在メンテナンス中です。また後ほどお試しください。"},
                {TryAgainKey, "再試行"},
                {NetworkErrorTitleKey, "ネットワーク エラー"},
                {NetworkErrorMessageKey, "接続が切断されました。ゲームを再起動してください。"},
                {RestartKey, "更新"},
                {HelpText,string.Empty},
                {PopupMaintenanceTitleKey, "あなたのワールドはメンテナンス中です"},
                {PopupMaintenanceMessageKey, "あなたのワールドはメンテナンス中です。数秒後に改めてご確認ください!"},
                {PopupYouAreUnderAttackTitleKey, "警告"},
                {PopupYouAreUnderAttackMessageKey, "攻撃を受けています! お待ちください、あなたの基地が自動的にロードされます!"},
                {PopupGameIsRunningOnAnotherDeviceTitleKey, "警告"},
                {PopupGameIsRunningOnAnotherDeviceMessageKey, "ゲームが別デバイス上で起動中です!"}
            };
            res["es"] = new Dictionary<string, string>()
            {
                {"init", "Inicializando..."},
                {"gui","Inicializando interfaz gráfico"},
                {"data","Esperando datos del servidor..."},
                {"config","Configuración de actualización..."},
                {"scene", "Cargando escena..."},
                {"done","Listo"},
                {MaintenanceTitleKey, "Mantenimiento"},
                {MaintenanceMessageKey, "Lo sentimos, el juego se encuentra en mantenimiento. Vuelve a intentarlo más tarde."},
                {TryAgainKey, "Inténtalo de nuevo"},
                {NetworkErrorTitleKey, "Error de red"},
                {NetworkErrorMessageKey, "Conexión perdida. El juego debe ser reiniciado."},
                {RestartKey, "Recargar"},
                {HelpText,string.Empty},
                {PopupMaintenanceTitleKey, "Trabajos de mantenimiento"},
                {PopupMaintenanceMessageKey, "Tu mundo se encuentra en mantenimiento. ¡Vuelve a comprobar dentro de algunos segundos!"},
                {PopupYouAreUnderAttackTitleKey, "Advertencia"},
                {PopupYouAreUnderAttackMessageKey, "¡Estás siendo atacado! ¡Por favor espera, tu base se cargará automáticamente!"},
                {PopupGameIsRunningOnAnotherDeviceTitleKey, "Advertencia"},
                {PopupGameIsRunningOnAnotherDeviceMessageKey, "¡El juego se está ejecutando en otro dispositivo!"}
            };
            res["it"] = new Dictionary<string, string>()
            {
                {"init", "Inizializzazione..."},
                {"gui","Inizializzazione interfaccia..."},
                {"data","In attesa dei dati dal server..."},
                {"config","Aggiornamento configurazione..."},
                {"scene", "Caricamento della scena..."},
                {"done","Finito"},
                {MaintenanceTitleKey, "Manutenzione"},
                {MaintenanceMessageKey, "Siamo spiacenti, il gioco è in manutenzione. Riprova più tardi."},
                {TryAgainKey, "Riprova"},
                {NetworkErrorTitleKey, "Errore di rete"},
                {NetworkErrorMessageKey, "Nessun collegamento. Riavvia il gioco."},
                {RestartKey, "Ricarica"},
                {HelpText, string.Empty},
                {PopupMaintenanceTitleKey, "Il tuo mondo è in manutenzione"},
                {PopupMaintenanceMessageKey, "Il tuo mondo è in manutenzione. Riprova tra qualche secondo!"},
                {PopupYouAreUnderAttackTitleKey, "Avvertimento"},
                {PopupYouAreUnderAttackMessageKey, "Sei sotto attacco! Attendi, la tua base verrà caricata automaticamente!"},
                {PopupGameIsRunningOnAnotherDeviceTitleKey, "Avvertimento"},
                {PopupGameIsRunningOnAnotherDeviceMessageKey, "Il gioco è attivo su un altro dispositivo!"}
            };
            res["ptbr"] = new Dictionary<string, string>()
            {
                {"init", "Inicializando..."},
                {"gui","Inicializando GUI..."},
                {"data","Aguardando dados do servidor..."},
                {"config","Atualizando configurações..."},
                {"scene", "Carregando cena..."},
                {"done","Pronto"},
                {MaintenanceTitleKey, "Manutenção"},
                {MaintenanceMessageKey, "Lamentamos, mas o jogo está em manutenção. Tente mais tarde."},
                {TryAgainKey, "Tente outra vez"},
                {NetworkErrorTitleKey, "Erro de rede"},
                {NetworkErrorMessageKey, "Conexão perdida. O jogo precisa ser reiniciado."},
                {RestartKey, "Recarregar" },
                {HelpText,string.Empty},
                {PopupMaintenanceTitleKey, "Seu mundo está em manutenção"},
                {PopupMaintenanceMessageKey, "Seu mundo está em manutenção. Verifique novamente em alguns segundos!"},
                {PopupYouAreUnderAttackTitleKey, "Aviso"},
                {PopupYouAreUnderAttackMessageKey, "Você está sob ataque! Aguarde, sua base será carregada automaticamente!"},
                {PopupGameIsRunningOnAnotherDeviceTitleKey, "Aviso"},
                {PopupGameIsRunningOnAnotherDeviceMessageKey, "O jogo está sendo executado em outro dispositivo!"}
            };
            res["zh"] = new Dictionary<string, string>()
            {
                {"init", "正在初始化..."},
                {"gui","正在初始化图形用户界面..."},
                {"data","正在等候服务器数据..."},
                {"config","正在更新配置..."},
                {"scene", "正在加载场景..."},
                {"done","完成"},
                {MaintenanceTitleKey, "维护"},
                {MaintenanceMessageKey, "对不起，游戏正在维护中，请稍后再试。"},
                {TryAgainKey, "请再试一次"},
                {NetworkErrorTitleKey, "网络错误"},
                {NetworkErrorMessageKey, "连接丢失，必须重新启动游戏。"},
                {RestartKey, "重新加载"},
                {HelpText,string.Empty},
                {PopupMaintenanceTitleKey, "你的世界正在维护中"},
                {PopupMaintenanceMessageKey, "你的世界正在维护中，请稍后再来查看！"},
                {PopupYouAreUnderAttackTitleKey, "警告"},
                {PopupYouAreUnderAttackMessageKey, "你被攻击了！请稍候，你的基地将自动加载！"},
                {PopupGameIsRunningOnAnotherDeviceTitleKey, "警告"},
                {PopupGameIsRunningOnAnotherDeviceMessageKey, "游戏正在其它设备上运行！"}
            };

            // The table now has ten locales: ru, en, ko, de, fr, ja, es, it, ptbr and zh.
            return res;
        }


        /// <summary>
        /// Keyed by the same ten locale codes as PreloaderMessages. Each value is a shared, mutable
        /// List&lt;string&gt; of tips, and the "ru" and "en" lists each hold 18 tips in matching
        /// order. There is no fallback method for this dictionary, so a reader must handle a locale
        /// missing from the ten keys, for example with TryGetValue.
        /// </summary>
        public static Dictionary<string, List<string>> Hints
            = new Dictionary<string, List<string>>
              {
                  {
                      "ru",
                      new List<string>
                      {
                         "Боевые единицы из КОСМОПОРТА используются только для нападения. Они не защищают вашу базу.",
                         "Активный ЩИТ защищает вашу базу от нападения соперников.",
                         "Если вы совершите нападение на базу других игроков во время активного ЩИТА, вы теряете его.",
                         "Вы не теряете ЩИТ когда проходите миссии кампании.",
                         "Все МИНЫ скрыты от нападающего на вас противника и обнаруживают себя только при приближении к ним вражеских боевых единиц.",
                         "ШТОРМ очень крепкий боец. Используйте их для отвлечения обороны соперника.",
                         "C4 ПАУК невероятно эффективен для уничтожения стен.",
                         "ОСА наносит двойной урон по всем ресурсным зданиям.",
                         "Вы можете завершать битву досрочно и остаться победителем, если заработали хотя бы одну звезду.",
                         "РЕВАНШ недоступен против игроков на которых вы нападали первым.",
                         "Очищая базу от обломков, вы можете найти РЕДМИН.",
                         "Новые уровни КОМАНДНОГО ЦЕНТРА открывают доступ к новым технологиям и улучшению уже доступных вам строений.",
                         "Вы автоматически получите активный ЩИТ если соперник уничтожит вашу базу.",
                         "РЕМОНТНЫЙ КОРАБЛЬ возвращает поврежденные наземные боевые единицы в строй. Но сам не атакует соперника.",
                         "SS8 ГРОМ настолько мощный, что ему не страшна, смертельная для всех остальных бойцов, ЭЛЕКТРОННАЯ МИНА.",
                         "Расходуя РЕДМИН вы можете моментально завершать производство боевых единиц или строительство зданий.",
                         "Вы можете получить до 3 миллионов минералов и урана в одиночной кампании",
                         "Приложите и держите 4 пальца на экране, чтобы сразу отправить сообщение в службу поддержки."
                      }
                  },
                  {
                      "en",
                      new List<string>
                      {
                          "Units from the SPACEPORT can be used for attack only. They do not defend your base.",
                          "An active SHIELD protects your base against all attacks.",
                          "If you attack another players' base while your SHIELD is active, you lose it.",
                          "You do not lose your SHIELD during campaign missions.",
                          "All MINES are hidden from the attacking player and become visible only when combat units approach them.",
                          "STORM is quite the hardy solder. Use it to distract enemy defenses.",
                          "The C4 ROACH is incredibly efficient for destroying walls.",
                          "The WASP deals double damage to all resource buildings.",
                          "You can end a battle early and win if you have earned at least one star.",
                          "You cannot use REVENGE against players that you have attacked first.",
                          "One way to find REDMIN is to clear debris from your base.",
                          "The COMMAND CENTER upgrade unlocks new technologies and upgrades for already available buildings.",
                          "You will receive an active SHIELD for free if an enemy destroys your base.",
                          "The REPAIR SHIP brings damaged ground combat units back to the battlefield. But it does not attack the enemy.",
                          "The SS8 THUNDER is so powerful that it is not afraid of the ELECTRONIC WARFARE mine, which is deadly to all other combat units.",
                          "Spend REDMIN to build units or buildings instantly.",
                          "You can loot up to 3 million minerals and uranium in the single campaign.",
                          "Place 4 fingers on screen for 4 seconds to send instant support email."
                      }
                  },
                  {
                      "ko",
                      new List<string>
                      {
                          "우주 공항의 유닛은 공격에만 사용할 수 있습니다. 기지를 방어할 수 없습니다.",
                          "능동 보호막은 모든 적으로부터 기지를 보호합니다.",
                          "보호막이 활성화된 상태에서 다른 플레이어의 기지를 공격하면 보호막을 잃게 됩니다.",
                          "캠페인 미션 중 보호막을 잃지 않습니다.",
                          "모든 지뢰는 공격 플레이어가 볼 수 없으며 전투 유닛이 접근할 때만 보입니다.",
                          "벌컨은 매우 강력한 전투 유닛입니다. 벌컨을 사용하여 적의 방어를 교란하세요.",
                          "C4 로치는 벽을 파괴하는 데 매우 효율적입니다.",
                          "와스프는 모든 자원 건물에 두 배의 피해를 줍니다.",
                          "최소한 별 하나를 받으면 전투를 빨리 이길 수 있습니다.",
                          "자신이 먼저 공격한 플레이어를 복수할 수 없습니다.",
                          "레드민을 찾는 한 가지 방법은 기지에서 잔해를 치우는 것입니다. ",
                          "지휘 센터 업그레이드는 기존 건물에 대한 새로운 기술과 업그레이드를 잠금 해제합니다.",
                          "적이 기지를 파괴하면 무료로 활성 보호막을 받습니다.",
                          "수리선이 피해를 입은 지상 전투 유닛을 전장으로 돌려보냅니다. 하지만 적을 공격하지 않습니다.",
                          "SS8 썬더는 매우 강력하여 다른 전투 유닛에 치명적인 전자전 지뢰를 두려워하지 않습니다.",
                          "레드민을 사용하여 유닛이나 건물을 신속히 만드세요.",
                          "단일 캠페인에서 최대 300만 미네랄 및 우라늄을 약탈할 수 있습니다.",
                          "화면에 손가락 네 개를 4초 동안 누르고 바로 지원 이메일을 보내세요."
                      }
                  },
                  {
                      "de",
                      new List<string>
                      {
                          "Einheiten des RAUMFAHRTZENTRUMS können nur für Angriffe genutzt werden. Sie verteidigen deine Basis nicht.",
                          "Ein aktiver SCHILD beschützt deine Basis vor allen Angriffen.",
                          "Wenn du die Basis eines anderen Spielers angreifst, während dein SCHILD aktiv ist, verlierst du ihn.",
                          "Während Einsatzmissionen verlierst du deinen SCHILD nicht.",
                          "Alle MINEN bleiben vor Angreifern verborgen und werden erst sichtbar, wenn sich Kampfeinheiten nähern.",
                          "STURM ist eine ziemlich widerstandsfähige Lötmaschine. Nutze sie, um feindliche Verteidigungen abzulenken.",
                          "Die C4-SPINNE ist bei der Zerstörung von Mauern unglaublich effizient.",
                          "Die WESPE fügt allen Ressourcengebäuden doppelten Schaden zu.",
                          "Du kannst einen Kampf schon frühzeitig beenden, wenn du dir mindestens einen Stern verdient hast.",
                          "Du kannst bei Spielern, die du zuerst angegriffen hast, keine REVANCHE verwenden.",
                          "Wenn du Trümmer von deiner Basis entfernst, kannst du REDMIN finden.",
                          "Das Aufrüsten der KOMMANDOZENTRALE schaltet neue Technologien und Upgrades für bereits verfügbare Gebäude frei.",
                          "Du erhältst kostenlos einen aktiven SCHILD, wenn ein Feind deine Basis zerstört.",
                          "Das REPARATURSCHIFF sorgt dafür, dass beschädigte Bodenkampfeinheiten wieder auf das Schlachtfeld zurückkehren. Es greift allerdings keine Feinde an.",
                          "Der SS8-DONNER ist so stark, dass er sich nicht vor der Mine zur ELEKTRONISCHEN KAMPFFÜHRUNG fürchtet, die für jede andere Kampfeinheit tödlich wäre.",
                          "Gib REDMIN aus, um sofort Einheiten oder Gebäude zu bauen.",
                          "Vous pouvez récolter jusqu'à 3 millions de minéraux et d'uranium dans la campagne en solo.",
                          "Lege 4 Sekunden lang 4 Finger auf den Bildschirm, um eine sofortige Support-E-Mail zu senden"
                      }
                  },
                  {
                      "fr",
                      new List<string>
                      {
                          "Les unités en provenance du CENTRE SPATIAL ne peuvent être utilisées qu'en attaque. Elles ne défendent pas votre base.",
                          "Un BOUCLIER actif protège votre base de toutes les attaques.",
                          "Si vous attaquez la base d'un autre joueur alors que votre BOUCLIER est actif, vous le perdez.",
                          "Vous ne perdez pas votre BOUCLIER lors des missions de la campagne.",
                          "Toutes les MINES sont cachées du joueur attaquant et deviennent visibles seulement lorsque des unités de combat s'en approchent.",
                          "STORM est un soldat tout aussi résistant qu'intrépide ! Faites appel à lui pour créer une diversion parmi les défenses ennemies.",
                          "Le CAFARD C4 est incroyablement efficace pour détruire des murs.",
                          "La GUÊPE inflige le double de dégâts à tous les bâtiments de ressources.",
                          "Vous pouvez mettre fin à une bataille rapidement et l'emporter si vous avez gagné au moins une étoile.",
                          "Vous ne pouvez pas utiliser la VENGEANCE contre les joueurs que vous avez attaqués en premier.",
                          "Vous pouvez trouver des REDMINS en nettoyant les débris autour de votre base.",
                          "L'amélioration du CENTRE DE COMMANDEMENT déverrouille de nouvelles technologies et améliorations pour les bâtiments déjà disponibles.",
                          "Vous recevrez gratuitement un BOUCLIER actif si un ennemi détruit votre base.",
                          "Le VAISSEAU RÉPARATEUR ramène les unités de combat de terrain endommagées sur le champ de bataille. Mais il n'attaque pas l'ennemi.",
                          "Le TONNERRE SS8 est si puissant qu'il ne craint pas la MINE DE GUERRE ÉLECTRONIQUE, qui est mortelle pour toutes les autres unités de combat.",
                          "Dépensez des REDMINS pour construire des unités ou bâtiments instantanément.",
                          "Vous pouvez récolter jusqu'à 3 millions de minéraux et d'uranium dans la campagne en solo.",
                          "Placez 4 doigts sur l'écran pendant 4 secondes pour envoyer un email de support instantanément."
                      }
                  },
                  {
                      "ja",
                      new List<string>
                      {
                          "「宇宙港」からのユニットは攻撃にのみ使用されます。基地の防衛には参加しません。",
                          "起動している「シールド」は基地を全ての攻撃から守ってくれます。",
                          "「シールド」起動中に他のプレイヤーの基地を攻撃すると、シールドが消えてしまいます。",
                          "キャンペーンミッション中は「シールド」は消えません。",
                          "どの「地雷」も攻撃してくるプレイヤーからは隠れており、戦闘ユニットが接近しないと相手には見えません。",
                          "「ストーム」は中々耐久力の高い兵士です。敵の防衛力の注意の引き付け役に使用しましょう。",
                          "「C4 ローチ」は防壁の破壊に非常に有効です。",
                          "「ワスプ」は資源関連の建物に対し2倍のダメージを与えます。",
                          "星を最低 1 つ獲得すれば、戦闘を早めに終了させて勝利を確定できます。",
                          "あなたが先制攻撃したプレイヤーに対して「リベンジ」する事はできません。",
                          "「レドミン」は基地からガレキを取り除く事でしか入手できません。",
                          "「司令本部」のアップグレードは、新たな技術や既存の建物のアップグレードをアンロックしてくれます。",
                          "あなたの基地を敵に破壊されると、有効な「シールド」が贈られます。",
                          "「リペアシップ」はダメージを受けた地上の戦闘ユニットを、再び戦場へと送り出します。ただしこのユニット自体は攻撃を行いません。",
                          "「SS8 サンダー」は非常に強力です。他の戦闘ユニットならば致命傷になってしまう「電子戦地雷」ですら物ともしません。",
                          "「レドミン」を使ってユニットや建物を一瞬で完成させる事が可能です。",
                          "一回のキャンペーンで最大 300 万ユニットの鉱物とウランを強奪できます",
                          "指 4 本を画面上に 4 秒間置くと素早くサポートメールを送る事ができます"
                      }
                  },
                  {
                      "es",
                      new List<string>
                      {
                          "Las unidades del CENTRO ESPACIAL se pueden utilizar por tan solo ataque. No defienden tu base.",
                          "Un ESCUDO activo protege tu base contra todos los ataques.",
                          "Si atacas la base de otro jugador mientras tu escudo está activo, lo perderás.",
                          "No perderás tu ESCUDO durante las misiones de la campaña.",
                          "Todas las MINAS permanecen ocultas para el jugador que te ataca y se hacen visibles sólo cuando las unidades de combate se acercan.",
                          "TORMENTA es un soldado robusto. Úsalo para distraer a las defensas enemigas.",
                          "CUCARACHA C4 es increíblemente eficiente destruyendo murallas.",
                          "AVISPA ocasiona doble daño a todos los edificios de recursos.",
                          "Puedes poner fin a una batalla por anticipado y salir victorioso si has ganado al menos una estrella.",
                          "No puedes utilizar la REVANCHA contra los jugadores a quienes tú has atacado primero.",
                          "Una forma de encontrar REDMINS es despejar los escombros de tu base.",
                          "La mejora del CENTRO DE COMANDO desbloquea nuevas tecnologías y mejoras para los edificios disponibles.",
                          "Recibirás un ESCUDO activo gratis si un enemigo destruye tu base.",
                          "La NAVE DE REPARACIÓN devuelve al campo de batalla las unidades de combate terrestres dañadas. Pero no ataca al enemigo.",
                          "TRUENO SS8 es tan poderoso que no tiene miedo de las MINAS ELECTRÓNICAS, mortal para todas las demás unidades de combate.",
                          "Gasta REDMINS para completar instantáneamente la construcción de unidades o edificios.",
                          "Puedes obtener hasta 3 millones de minerales y uranio en una sola campaña.",
                          "Coloca 4 dedos en la pantalla durante 4 segundos para enviar instantáneamente un email al servicio de soporte."
                      }
                  },
                  {
                      "it",
                      new List<string>
                      {
                          "Le unità dello SPAZIOPORTO non difendono la tua base e possono essere utilizzate solo negli attacchi.",
                          "Uno SCUDO attivo protegge la tua base da qualsiasi attacco.",
                          "Se attacchi la base di un altro giocatore mentre il tuo SCUDO è attivo, lo perdi.",
                          "Le missioni della campagna non ti fanno perdere lo SCUDO.",
                          "Il giocatore che attacca non è in grado di vedere le MINE finché le sue unità di combattimento non si avvicinano ad esse.",
                          "TEMPESTA è un soldato piuttosto resistente. Usalo per distrarre le difese nemiche.",
                          "Il RAGNO C4 è efficientissimo nella distruzione delle mura.",
                          "La VESPA infligge danni doppi a tutte le strutture di produzione e stoccaggio.",
                          "Puoi vincere e terminare anticipatamente una battaglia se hai ottenuto almeno una stella.",
                          "Non puoi utilizzare VENDETTA contro i giocatori che hai attaccato per primo.",
                          "È possibile trovare REDMIN rimuovendo i detriti nella tua base.",
                          "Potenziando il CENTRO DI COMANDO sblocchi nuove tecnologie e potenziamenti per gli edifici già disponibili.",
                          "Se un nemico distrugge la tua base ricevi uno SCUDO gratuit.",
                          "La NAVE OFFICINA ripara e rimette in funzione le unità terrestri danneggiate, ma non attacca il nemico.",
                          "Il TUONO SS8 è tanto potente da non temere la mina CONTROMISURE ELETTRONICHE che è letale per tutte le altre unità di combattimento.",
                          "Spendi REDMIN per portare a termine la costruzione di unità o strutture.",
                          "Nella campagna giocatore singolo puoi sottrarre fino a 3 milioni di minerali e uranio.",
                          "Per inviare immediatamente una e-mail al supporto posiziona 4 dita sullo schermo per 4 secondi."
                      }
                  },
                  {
                      "ptbr",
                      new List<string>
                      {
                          "Unidades do ESPAÇOPORTO só podem ser usadas para atacar. Elas não defender a sua base.",
                          "Um ESCUDO ativo protege sua base contra todos os ataques.",
                          "Se você atacar a base de outros jogadores enquanto o seu ESCUDO estiver ativo, você o perderá.",
                          "Você não perde o seu ESCUDO durante missões de campanha.",
                          "Todas as MINAS ficam escondidas do jogador atacante e se tornam visíveis somente quando as unidades de combate se aproximam deles.",
                          "TEMPESTADE é um soldado duro na queda. Use-o para distrair as defesas inimigas.",
                          "O C4 BARATA é incrivelmente eficiente para destruir muros.",
                          "O ZANGÃO causa dano duplo a todos os prédios de recursos.",
                          "Você pode encerrar uma batalha cedo e vencer se tiver ganhado pelo menos uma estrela.",
                          "Você não pode usar VINGANÇA contra jogadores que atacaram primeiro.",
                          "Uma maneira de encontrar RUBRATITA é limpando os escombros da sua base.",
                          "O aprimoramento do CENTRO DE COMANDO desbloqueia novas tecnologias e melhorias para os prédios já existentes.",
                          "Você receberá um ESCUDO ativo de graça se um inimigo destruir sua base.",
                          "A NAVE DE REPAROS coloca unidades de combate terrestres danificadas de volta ao campo de batalha. Mas não ataca o inimigo.",
                          "O SS8 TROVÃO é tão poderoso que não tem medo da minas de GUERRA ELETRÔNICA, o que é mortal para todas as outras unidades de combate.",
                          "Gaste RUBRATITA para construir unidades ou prédios instantaneamente.",
                          "Você pode saquear até 3 milhões de minérios e de urânio em uma única campanha",
                          "Coloque quatro dedos na tela por 4 segundos para enviar um e-mail de suporte instantâneo"
                      }
                  },
                  {
                      "zh",
                      new List<string>
                      {
                          "空间站中的作战单位只能用于发动攻击，不能防御基地。",
                          "启用护盾可保护基地免受任何攻击。",
                          "如果在启用护盾时攻击其他玩家的基地，那么你就会失去这个护盾。",
                          "执行战斗任务时不会失去护盾。",
                          "对于进攻的玩家，所有地雷都是隐蔽的，只有在作战单位接近时它们才可见。",
                          "风暴是一种非常顽强的士兵，利用它来分散敌人的防御。",
                          "C4 ROACH 在摧毁城墙方面非常高效。",
                          "WASP 可对所有物资建筑物造成双倍伤害。",
                          "如果你已经获得至少一颗星，就可以提早结束战斗并获胜。",
                          "不能使用“复仇”对抗被你先发动攻击的玩家。",
                          "其中一种找到红宝石的方法是清除基地杂物。",
                          "升级指挥中心可解锁新的技术，并能使已有建筑物升级。",
                          "如果敌人把你的基地摧毁，你就会免费收到一个启用的护盾。",
                          "修理舰可把受损的地面作战单位带回战场，但它不能攻击敌人。",
                          "SS8 THUNDER 威力非常强大，连对其它所有作战单位致命的电子对抗地雷它都不惧怕。",
                          "花费红宝石可立即建成作战单位或建筑物。",
                          "在单次战役中玩家最多可抢夺 3 百万单位的矿物和铀",
                          "把 4 根手指在屏幕上放置 4 秒钟，发送即时支持电邮"
                      }
                  }
              };

        /// <summary>
        /// Returns the whole key-to-text table for the current locale, or the "en" table when
        /// PreloaderMessages has no entry for it, so "pl" yields English. The returned dictionary
        /// is the shared instance, not a copy, so any change a caller makes to it is seen by every
        /// later caller.
        /// </summary>
        public static Dictionary<string, string> GetPreloaderMessages()
        {
            // The locale comes from App's GetCurrentLocaleNotSafe. A null locale would make
            // ContainsKey throw ArgumentNullException, so this method needs a non-null value.
            var locale = MonoSingleton<App>.get.GetCurrentLocaleNotSafe();

            // The default string comparer is case-sensitive: "EN" or "Ru" are not found and fall
            // back to the "en" table.
            return PreloaderMessages.ContainsKey(locale) ? PreloaderMessages[locale] : PreloaderMessages["en"];
        }
    }


    /// <summary>
    /// Dialog texts, each tagged with a ds_ key. The fields from TapToDeployOnFreeArea through
    /// NeedExperienceLevel have no initializer and are null until assigned, while the rest carry a
    /// default. The three methods at the end pick between fields by platform.
    /// </summary>
    public static class DialogStrings
    {
        /// <summary>
        /// string.Format with a null format string throws ArgumentNullException, while string
        /// concatenation treats null as empty. This matters for every field in this class that has
        /// no initializer.
        /// </summary>
        [Localizable ("ds_tap_to_deploy_on_free_area")]
        public static string TapToDeployOnFreeArea;

        [Localizable ("ds_skip_tutor_and_enter_social_net")]
        public static string SkipTutorAndEnterSocialNet;

        [Localizable ("ds_skip_tutor_and_enter_social_net_canvas")]
        public static string SkipTutorAndEnterSocialNetCanvas;

        [Localizable ("ds_select_language")]
        public static string SelectLanguageButtonText;

        [Localizable ("ds_change_locale_title")]
        public static string ChangeLocaleTitle;

        [Localizable ("ds_change_locale_prompt")]
        public static string ChangeLocalePrompt;

        [Localizable ("ds_energy_count")]
        public static string EnergyCounter;

        [Localizable ("ds_report_player_dialog_title")]
        public static string ReportPlayerDialogTitle;

        [Localizable ("ds_report_player_dialog_message")]
        public static string ReportPlayerDialogMessage;

        [Localizable ("ds_not_logged_to_gc_title")]
        public static string NotLoggedToGCTitle;

        [Localizable ("ds_not_logged_to_gc_message")]
        public static string NotLoggedToGCMessage;

        [Localizable ("ds_not_logged_to_gc_button_text")]
        public static string NotLoggedToGCButtonText;

        [Localizable ("ds_upgrade_hero_title")]
        public static string UpgradeHeroTitle;

        [Localizable ("ds_increase_hero_level_up_to_format")]
        public static string IncreaseHeroLevelUpToFormat;

        [Localizable ("ds_delete_military_units")]
        public static string DeleteMilitaryUnits;

        [Localizable ("ds_delete_military_units_question")]
        public static string DeleteMilitaryUnitsQuestion;

        [Localizable ("ds_purchase_process_title")]
        public static string PurchaseProcessTitle;

        [Localizable ("ds_purchase_process_message")]
        public static string PurchaseProcessMessage;

        [Localizable ("ds_purchase_process_error")]
        public static string PurchaseProcessErrorMessage;

        [Localizable ("ds_replay_shared_to_twitter")]
        public static string ReplaySharedToTwitter;

        [Localizable ("ds_twitter_sharing_replay_error")]
        public static string TwitterSharingReplayError;

        [Localizable ("ds_twitter_login_error")]
        public static string TwitterLoginError;

        [Localizable ("ds_need_experience_level")]
        public static string NeedExperienceLevel;
	
		/// <summary>
		/// string.Format(RecommendAchJimMessage, "Build 3 walls") appends the argument inside the
		/// "#O…##" wrapping after the fixed "#BJim:##" opening.
		/// </summary>
		[Localizable ("ds_recommend_ach_jim_message")]
        public static string RecommendAchJimMessage = "#BJim:##Captain, I have a job for you. #O{0}##";

		[Localizable ("ds_switch_singletarget_question")]
        public static string SwitchSingletargetQuestion = "Turn prismatic to attack 1 target?";

		[Localizable ("ds_switch_singletarget_message")]
        public static string SwitchSingletargetMessage = "Turn prismatic to attack 1 target?";

		[Localizable ("ds_switch_multitarget_question")]
        public static string SwitchMultitargetQuestion = "Turn prismatic defend up to 5 targets?";

		[Localizable ("ds_switch_multitarget_message")]
        public static string SwitchMultitargetMessage = "Turn prismatic attack up to 5 targets?";

		[Localizable ("ds_nothing_to_save")]
        public static string NothingToSave = "Nothing to save";

		[Localizable ("ds_return_later_title")]
        public static string ReturnLaterTitle = "Save and return?";

		[Localizable ("ds_return_later_message")]
        public static string ReturnLaterMessage = "Save current state and return home? You will be able to continue editing";

		[Localizable ("ds_cancel_hero_upg_title")]
        public static string CancelHeroUpgradeTitle = "Cancel hero upgrade?";

		/// <summary>
		/// Argument 3 gives "x3".
		/// </summary>
		[Localizable ("ds_x_count")]
        public static string XCountFormat = "x{0}";
		
		[Localizable ("ds_cancel_hero_upg_msg_format")]
        public static string CancelHeroUpgradeMessageFormat = "Cancel {0} upgrade?";

		[Localizable ("ds_switch_on_question")]
        public static string SwitchOnQuestion = "Turn defend on?";

		[Localizable ("ds_switch_off_question")]
        public static string SwitchOffQuestion = "Turn defend off?";

		[Localizable ("ds_switch_on_message")]
        public static string SwitchOnMessage = "Do you want to switch defend on so your hero will defend the base?";

		[Localizable ("ds_switch_off_message")]
        public static string SwitchOffMessage = "Do you want to switch defend off so your hero will not defend the base?";

		[Localizable ("ds_switch_ground_targets_question")]
        public static string SwitchGroundTargetsQuestion = "Turn defend ground targets only?";
		
		[Localizable ("ds_switch_all_targets_question")]
        public static string SwitchAllTargetsQuestion = "Turn defend all targets?";

		[Localizable ("ds_switch_trap_air_targets_question")]
        public static string SwitchTrapAirTargetsQuestion = "Turn defend air targets?";

		[Localizable ("ds_switch_trap_ground_targets_question")]
        public static string SwitchTrapGroundTargetsQuestion = "Turn defend ground targets?";

		[Localizable ("ds_switch_ground_targets_message")]
        public static string SwitchGroundTargetsMessage = "Do you want to switch cannon to ground targets only?";
		
		[Localizable ("ds_switch_all_targets_message")]
        public static string SwitchAllTargetsMessage = "Do you want to switch cannon to all targets?";

		[Localizable ("ds_switch_trap_air_targets_message")]
        public static string SwitchTrapAirTargetsMessage = "Do you want to switch trap to air targets?";

		[Localizable ("ds_switch_trap_ground_targets_message")]
        public static string SwitchTrapGroundTargetsMessage = "Do you want to switch trap to ground targets?";

		[Localizable ("ds_upgrade_now_and_dont_ask")]
        public static string UpgradeNowAndDontAsk = "Do you want to upgrade now and do not ask anymore?";

		[Localizable ("ds_complete_tutorial")]
        public static string CompleteTutorial = "You have to complete tutorial";

		[Localizable ("ds_all_missions")]
        public static string AllMissions = "All missions";

		[Localizable ("ds_reclaim_title")]
        public static string ReclaimTitle = "Reclaim Statue?";
		
		[Localizable ("ds_reclaim_message_format")]
        public static string ReclaimMessageFormat = "Reclaim statue with buff {0}? It will give you:";

		[Localizable ("ds_activation")]
        public static string Activation = "Activation";

		[Localizable ("ds_tech_lab")]
        public static string TechLabHeader = "Technology module";

		/// <summary>
		/// Two slots, filled in order as required level then current level: arguments 5 and 3 give
		/// "... Command center level 5 requied. Current level is 3".
		/// </summary>
		[Localizable ("ds_ship_not_available")]
        public static string ShipNotAvailableYetFormat = "Command ship not available yet. Command center level {0} requied. Current level is {1}";
		
		[Localizable ("ds_tech_lab_not_available")]
        public static string TechLabNotAvailableYet = "Technology module not available yet";

		[Localizable ("ds_ship_not_available")]
        public static string ShipNotAvailableYet = "Ship not available yet";

		[Localizable ("ds_ship_activated")]
        public static string CommandShipActivated = "Command Ship has been activated";

		[Localizable ("ds_command_ship")]
        public static string CommandShip = "Command Ship";

		[Localizable ("ds_nothing_to_reinforce")]
        public static string NothingToReinforce = "No units to reinforce";

		[Localizable ("ds_multiplayer_title")]
        public static string MultiplayerTitle = "Multiplayer";

		[Localizable ("ds_exclamation")]
        public static string SignExclamation = "!";

		[Localizable ("ds_pvp_cc_lvl_mismatch")]
        public static string PVPCCLvlMismatch = "Command Center level 3 is required to open PvP battles!";
		
		/// <summary>
		/// Three slots, filled in order as unit, level and sender: ("Hawk", 4, "Rex") gives "You
		/// have received Hawk level 4 from Rex".
		/// </summary>
		[Localizable ("ds_unit_donated_format")]
        public static string UnitDonatedFormat = "You have received {0} level {1} from {2}";
	
		[Localizable ("ds_reconnect")]
        public static string Reconnect = "Reconnect";

		[Localizable ("ds_note")]
        public static string Note = "Note!";

		[Localizable ("ds_accept_all")]
        public static string AcceptAllInvitees = "Accept all applications?";

		[Localizable ("ds_boost_healing_rate")]
        public static string BoostHealingRateTitle = "Boost healing rate?";

		[Localizable ("ds_reject_all")]
        public static string RejectAllInvitees = "Reject all applications?";

		[Localizable ("ds_reject_format")]
        public static string RejectPlayerFormat = "Reject player {0}'s application?";

		[Localizable ("ds_accept_format")]
        public static string AcceptPlayerFormat = "Accept player {0}'s application?";

		/// <summary>
		/// PromotePlayerFormat and DemotePlayerFormat both take the player in {0} and the rank in
		/// {1}: ("Rex", "Sergeant") gives "Promote player Rex to Sergeant?".
		/// </summary>
		[Localizable ("ds_promote_player_format")]
        public static string PromotePlayerFormat = "Promote player {0} to {1}?";

		[Localizable ("ds_demote_player_format")]
        public static string DemotePlayerFormat = "Demote player {0} to {1}?";

		[Localizable ("ds_kick_from_squad_format")]
        public static string KickPlayerFormat = "Kick player {0} from squad?";

		[Localizable ("ds_type_in_english")]
        public static string TypeInEnglish = "Type in English";

		[Localizable ("ds_yes")]
        public static string Yes = "Yes";

		[Localizable ("ds_no")]
        public static string No = "No";
	
		[Localizable ("ds_create_squad_question_format")]
        public static string CreateSquadQuestionFormat = "You are about to create squad with name \"{0}\". Are you sure?";
		
		[Localizable ("ds_join_squad_question_format")]
        public static string JoinSquadQuestionFormat = "You are about to leave squad \"{0}\". Are you sure?";

		[Localizable ("ds_creating_squad")]
        public static string CreatingSquad = "creating squad...";

		[Localizable ("ds_joining_squad")]
        public static string JoiningSquad = "Joining squad...";

		[Localizable ("ds_leave_squad_question_format")]
        public static string LeaveSquadQuestionFormat = "You are about to leave squad \"{0}\". Are you sure?";

		[Localizable ("ds_start_boosting")]
        public static string StartBoosting = "Start boosting!";

		[Localizable ("ds_share_replay_button")]
        public static string ShareReplay = "SHARE REPLAY";
		
		[Localizable ("ds_cannot_join_closed_squad")]
        public static string SquadIsClosedForJoining = "Squad is closed for joining";

		[Localizable ("ds_join_request_sent")]
        public static string JoinRequestSent = "Join request sent";

		/// <summary>
		/// The first slot takes the resource name and the second the duration or price text, both
		/// already formatted: ("minerals", "1h") gives "Double minerals production for 1h?".
		/// </summary>
		[Localizable ("ds_boost_extractor_question_format")]
        public static string ExtractorBoostQuestionFormat = "Double {0} production for {1}?";
	
		[Localizable ("ds_boost_factory_question_format")]
        public static string FactoryBoostQuestionFormat = "Increase production speed by {0} increase for {1}?";

		[Localizable ("ds_fight_other_players")]
        public static string FightOtherPlayers = "FIGHT OTHER PLAYERS";

		[Localizable ("ds_boost_heroplace_question_format")]
        public static string HeroplaceBoostQuestionFormat = "Increase regeneration speed by {0} increase for {1}?";
	
		/// <summary>
		/// The "100%" is literal text, not a format item: the only slot is {0}, so one argument
		/// fills it.
		/// </summary>
		[Localizable ("ds_statue_boost_format")]
        public static string StatueBoostFormat = "Increase buff value by 100% for {0}?";

		[Localizable ("ds_statue_boost_title")]
        public static string StatueBoostTitle = "Statue boost";

		[Localizable ("ds_all_builders_are_busy")]
        public static string AllBuildersAreBusy = "All drones are busy";

		[Localizable ("ds_want_finish_building_for_spice_question")]
        public static string WantFinishBuildingForSpiceQuestion = "Do you want to finish building for spice?";
	
		[Localizable ("ds_please_wait_for_free_builder")]
        public static string PleaseWaitForFreeBuilder = "Please wait for free builder";

		[Localizable ("ds_finish_now_question")]
        public static string FinishNowQuestion = "Finish now?";

		[Localizable ("ds_are_you_sure")]
        public static string AreYouSure = "Are you sure?";
	
		[Localizable ("ds_exit_app")]
        public static string ExitApplication = "Exit application";

		[Localizable ("ds_connecting")]
        public static string Connecting = "Connecting";

		[Localizable ("ds_process_reinforce")]
        public static string ProcessReinforce = "Process reinforce...";
	
		[Localizable ("ds_reinforce_title")]
        public static string ReinforceTitle = "Reinforce";

		[Localizable ("ds_process_finish_production")]
        public static string ProcessFinishProduction = "Process finish production...";

		[Localizable ("ds_finish_production")]
        public static string FinishProductionTitle = "Finish production";

		[Localizable ("ds_connecting_fail")]
        public static string ConnectingFail = "Connection failed";
	
		[Localizable ("ds_buy_shield_for_spice")]
        public static string BuyShieldForSpice = "Buy Shield For Spice";
		
		/// <summary>
		/// Two slots in BuyResourceForSpiceFormat: (500, "minerals") gives "Buy 500 minerals For
		/// Spice". The R8 variant below has a single slot.
		/// </summary>
		[Localizable ("ds_buy_resource_for_spice_format")]
        public static string BuyResourceForSpiceFormat = "Buy {0} {1} For Spice";
		
		[Localizable ("ds_buy_resource_for_spice_format_r8")]
        public static string BuyResourceForSpiceFormatR8 = "Buy {0} For Redmins";
		
		[Localizable ("ds_want_to_buy_resource_question_format")]
        public static string WantToBuyResourceQuestionFormat = "Do you want to buy {0} {1}?";
	
		[Localizable ("ds_want_to_buy_resource_question_format_r7")]
        public static string WantToBuyResourceQuestionFormatR7 = "Do you want to buy {0}?";

		[Localizable ("ds_not_enough_format")]
        public static string NotEnoughFormat = "Not enough {0}";

		[Localizable ("ds_enter_shop")]
        public static string EnterShop = "Enter shop";

		[Localizable ("ds_lose_active_shield")]
        public static string LoseActiveShield = "You have active shield! It will be lost!";

		[Localizable ("ds_connecting_to_facebook")]
        public static string ConnectingToFacebook = "Connecting to Facebook right now!";

		[Localizable ("ds_connect_to_fb_title")]
        public static string ConnectToFBTitle = "Connect to Facebook";

		[Localizable ("ds_fb_permissions_title")]
        public static string FbPermissionsTitle = "Connect to Facebook";

		[Localizable ("ds_connect_to_gp_title")]
        public static string connectToGPTitle = "Connect to Google+";

		[Localizable ("ds_no_connection")]
        public static string NoConnection = "No connection";
	
		[Localizable ("ds_connect_to_gc_title")]
        public static string connectToGCTitle = "Connect to Game Center";

		[Localizable ("ds_connect_to_game_circle_title")]
        public static string connectToGameCircleTitle = "Connect to Game Circle";
	
		[Localizable ("ds_needs_reinforcement_units")]
        public static string NeedsReinforcementUnits = "I needs reinforcement units";

		[Localizable ("ds_mute_player_dialog_title")]
        public static string MutePlayerDialogTitle = "Mute";

		/// <summary>
		/// The '\n' escapes split the message into three lines. The player name goes into {0} on
		/// the first line.
		/// </summary>
		[Localizable ("ds_mute_player_dialog_message")]
        public static string MutePlayerDialogMessage = "You are going to mute player {0}.\nYou will never see player's messages.\nAre you shure?";

		[Localizable ("ds_mute_player_this_session_dialog_message")]
        public static string MutePlayerThisSessionDialogMessage = "You are going to mute player {0}.\nYou won't see player's messages in current session.\nAre you shure?";
	
		/// <summary>
		/// Holds the same default as GlobalConstants.FormatTwoParametersGreen, "{0}#G+{1}##". This
		/// one is a writable static field with a key, so it can differ from the const after
		/// assignment.
		/// </summary>
		[Localizable ("ds_param_to_green_style_param")]
        public static string ParamToGreenStyleParam = "{0}#G+{1}##";

		[Localizable ("ds_fb_connection_needed")]
        public static string FBConnectionNeeded = "You are not connected to Facebook.";

		[Localizable ("ds_fb_connect_invite")]
        public static string FBConnectInvite = "To save your game progress across devices and to share your progress connect to Facebook!";

		[Localizable ("ds_fb_permissions_needed")]
        public static string FBPermissionsNeeded = "Would you like to give write permission, it will allow you divided achievements and hi scores.";

		[Localizable ("ds_gp_connection_needed")]
        public static string gpConnectionNeeded = "You are not connected to Google+.";

		[Localizable ("ds_gamecircle_connection_needed")]
        public static string gamecircleConnectionNeeded = "You are not connected to Game Circle. ";

		[Localizable ("ds_gc_connection_needed")]
        public static string gcConnectionNeeded = "You are not connected to Game Center.";
	
		[Localizable ("ds_connect")]
        public static string Connect = "Connect";

		[Localizable ("ds_ability")]
        public static string Ability = "Ability";

		[Localizable ("ds_trap_units")]
        public static string TrapUnits = "Unit";

		[Localizable ("ds_spheres")]
        public static string Spheres = "Spheres";

		[Localizable ("ds_without_shield")]
        public static string WithoutShield = "Without Shield";

		[Localizable ("ds_later")]
        public static string Later = "Later";

		[Localizable ("ds_connecting_to_google")]
        public static string ConnectingToGoogle = "Connecting to Google right now!";

		[Localizable ("ds_error_connecting_to_facebook")]
        public static string ErrorConnectingToFacebook = "There was an error while trying to connect to Facebook. Please try again later.";

		[Localizable ("ds_error_connecting_to_google")]
        public static string ErrorConnectingToGoogle = "There was an error while trying to connect to Google. Please try again later.";

		[Localizable ("ds_error_connecting_to_gamecenter")]
        public static string ErrorConnectingToGameCenter = "There was an error while trying to connect to Game Center. Please try again later.";

		[Localizable ("ds_error_connecting_to_gamecircle")]
        public static string ErrorConnectingToGameCircle = "There was an error while trying to connect to Game Circle. Please try again later.";
	
		[Localizable ("ds_end_battle_title")]
        public static string EndBattleTitle = "End Battle";

		[Localizable ("ds_skip_tutorial_title")]
        public static string SkipTutorialTitle = "SkipTutorial";

		[Localizable ("ds_retreat_battle_question")]
        public static string RetreatBattleQuestion = "Captain, are you sure to retreat? You should earn at least 1 star to get loot!";

		[Localizable ("ds_end_battle_question")]
        public static string EndBattleQuestion = "Do you really want to end battle?";

		[Localizable ("ds_skip_tutorial_question")]
        public static string SkipTutorialQuestion = "Do you really want to skip tutorial?";

		[Localizable ("ds_connection_lost")]
        public static string ConnectionLost = "Connection lost. The game must be restarted.";

		[Localizable ("ds_maintenance_mode")]
        public static string MaintenanceMode = "Maintenance";

		[Localizable ("ds_maintenance_mode_desc")]
        public static string MaintenanceModeDesc = "Game is on maintenance. We wiil be back shortly.";

		[Localizable ("ds_network_error")]
        public static string NetworkError = "Network Error";

		[Localizable ("ds_try_again")]
        public static string TryAgain = "Try Again";

		[Localizable ("ds_no_new_messages_text")]
        public static string NoNewMessagesText = "No new messages";

		[Localizable ("ds_maybe_out_of_sync")]
        public static string MaybeOutOfSync = "The game may be out of sync and must be restarted";

		[Localizable ("ds_warning")]
        public static string Warning = "Warning";

		[Localizable ("ds_restart")]
        public static string Restart = "Restart";

		[Localizable ("ds_ok")]
        public static string Ok = "Ok";

		[Localizable ("ds_continue")]
        public static string Continue = "CONTINUE";
		
		[Localizable ("ds_go")]
        public static string GO = "GO";

		[Localizable ("ds_attack_mission")]
        public static string AttackMission = "Attack";

		[Localizable ("ds_attack")]
        public static string ATTACK = "ATTACK";

		[Localizable ("ds_shop")]
        public static string SHOP = "SHOP";

		[Localizable ("ds_cancel")]
        public static string Cancel = "Cancel";

		[Localizable ("ds_remove")]
        public static string Remove = "Remove";

		[Localizable ("ds_next")]
        public static string Next = "Next";

		[Localizable ("ds_scan_error")]
        public static string ScanError = "Scan Error";

		[Localizable ("ds_error")]
        public static string Error = "Error";
	
		/// <summary>
		/// The "50%" is literal text. The one slot takes the target name, and '\n' puts the refund
		/// note on a second line.
		/// </summary>
		[Localizable ("ds_cancel_upgrade_warning_format")]
        public static string CancelUpgradeWarningFormat = "You are about to cancel upgrade to {0}.\nOnly 50% of the cost will be refunded.";
		
		[Localizable ("ds_cancel_building_warning_format")]
        public static string CancelBuildingWarningFormat = "You are about to cancel building to {0}.\nOnly 50% of the cost will be refunded.";

		[Localizable ("ds_cancel_gatheringing_warning")]
        public static string CancelGatheringingWarning = "You are about to cancel gathering.";

		[Localizable ("ds_cancel_gathering_question")]
        public static string CancelGatheringQuestion = "Cancel gathering?";

		[Localizable ("ds_cancel_upgrade_question")]
        public static string CancelUpgradeQuestion = "Cancel upgrade?";

		[Localizable ("ds_cancel_building_question")]
        public static string CancelBuildingQuestion = "Cancel building?";	
		
		/// <summary>
		/// Three slots, filled in order as item, amount and resource: ("Cannon", 250, "minerals")
		/// gives a first line "You are about to sell Cannon." and a second "Only 250 minerals will
		/// be refunded.".
		/// </summary>
		[Localizable ("ds_sell_format")]
        public static string SellFormat = "You are about to sell {0}.\nOnly {1} {2} will be refunded.";

		[Localizable ("ds_sell_question")]
        public static string SellQuestion = "Sell?";

		[Localizable ("ds_rearm")]
        public static string Rearm = "Re-arm";

		[Localizable ("ds_rearm_format")]
        public static string RearmFormat = "Do you want to spend {0} {1} to re-arm {2}?";
	
		[Localizable ("ds_reload")]
        public static string Reload = "Reload";
		
		[Localizable ("ds_reload_format")]
        public static string ReloadFormat = "Do you want to spend {0} {1} to reload {2}?";
	
		[Localizable ("ds_recharge")]
        public static string Recharge = "Recharge";
		
		/// <summary>
		/// Four slots: (10, "energy", 50, "redmins") gives "Do you want to recharge 10 energy for
		/// 50 redmins?". Passing fewer than four arguments makes string.Format throw a
		/// FormatException.
		/// </summary>
		[Localizable ("ds_recharge_format")]
        public static string RechargeFormat = "Do you want to recharge {0} {1} for {2} {3}?";
		
		[Localizable ("ds_rechargeall_format")]
        public static string RechargeAllFormat = "Do you want to completely recharge ship for {0} {1}?";

		[Localizable ("ds_charge")]
        public static string Charge = "CHARGE";
		
		[Localizable ("ds_activation_caps")]
        public static string ActivationCaps = "ACTIVATION";

		[Localizable ("ds_reinforce")]
        public static string Reinforce = "Reinforce";
	
		[Localizable ("ds_reinforce_format")]
        public static string ReinforceFormat = "Do you want to spend {0} {1} to reinforce {2}?";
	
		[Localizable ("ds_rearmall_format")]
        public static string RearmAllormat = "Do you want to spend {0} {1} to re-arm all explosives?";

		[Localizable ("ds_are_you_here_title")]
        public static string AreYouHereTitle = "Missing you";

		[Localizable ("ds_are_you_here_question")]
        public static string AreYouHereQuestion = "Are you here commander?";

		[Localizable ("ds_yes_i_am_answer")]
        public static string YesIAmAnswer = "Yes, of course.";

		[Localizable ("ds_show")]
        public static string Show = "Show";

		[Localizable ("ds_help")]
        public static string Help = "Help";

		[Localizable ("ds_speed_up")]
        public static string SpeedUp = "SPEED UP";

		[Localizable ("ds_loading")]
        public static string Loading = "Loading ...";

		[Localizable ("ds_synchronizing")]
        public static string Synchronizing = "Synchronizing ...";

		[Localizable ("ds_live")]
        public static string Live = "LIVE";

		[Localizable ("ds_replay_shared_to_squad")]
        public static string ReplaySharedToSquad = "Replay shared to squad";

		[Localizable ("ds_wait_share_replay")]
        public static string WaitShareReplay = "You can share another replay after {0}";

		[Localizable ("ds_new_unit")]
        public static string NewUnit = "New";

		[Localizable ("ds_you_will_earn")]
        public static string YouWillEarn = "You will earn";

		[Localizable ("ds_write_story_wp")]
        public static string WriteStoryWP = "Write story:";

		/// <summary>
		/// TimeInPastFormat and TimeInFutureFormat wrap an already-formatted duration: "5m" gives
		/// "5m ago" or "in 5m".
		/// </summary>
		[Localizable ("ds_time_in_past_format")]
        public static string TimeInPastFormat = "{0} ago";

		[Localizable ("ds_time_in_future_format")]
        public static string TimeInFutureFormat = "in {0}";

		[Localizable ("ds_exit_without_saving_title")]
        public static string ExitWithouSavingTitle = "Exit without saving?";

		[Localizable ("ds_exit_without_saving_message")]
        public static string ExitWithouSavingMessage = "All changes will be lost. Are you sure to exit without saving?";

		[Localizable ("ds_save_and_exit_title")]
        public static string SaveAndExitTitle = "Save and exit";

		[Localizable ("ds_save_and_exit_message")]
        public static string SaveAndExitMessage = "Save all and exit?";

		[Localizable ("ds_remove_objects_title")]
        public static string RemoveAllObjectsTitle = "Remove all objects";

		[Localizable ("ds_remove_objects_message")]
        public static string RemoveAllObjectsMessage = "Remove all objects";

		[Localizable ("ds_not_all_objects_placed")]
        public static string NotAllObjectsPlaced = "all objects must be placed";

		[Localizable ("ds_nothing_to_remove")]
        public static string NothingToRemove = "nothing to remove";
	
		[Localizable ("ds_enter_edit_mode_question")]
        public static string EnterEditQuestion = "Enter edit mode?";
		
		[Localizable ("ds_enter_edit_mode_message")]
        public static string EnterEditMessage = "You can be attacked";
	
		[Localizable ("ds_load_saved_edit_state_question")]
        public static string LoadSavedEditStateQuestion = "Load saved edit state?";
		
		[Localizable("ds_load_saved_edit_state_message")]
        public static string LoadSavedEditStateMessage = "Load last saved edit state?";

		[Localizable ("ds_your_squad_is_not_in_top")]
        public static string YourSquadIsNotInTop = "Your squad is not ranked in the top";

		/// <summary>
		/// Picks the sign-in title by platform. iphone returns connectToGCTitle, amazon returns
		/// connectToGameCircleTitle, and every other platform, android included, falls through to
		/// connectToGPTitle. GCConnectionNeeded and ErrorConnectingToGC follow the same three-way
		/// order, so adding a platform means changing all three methods.
		/// </summary>
		public static string ConnectToGCTitle()
        {
            // currentPlatform() is called once per comparison, so on the fall-through path it runs
            // twice.
            if (PlatformHelper.currentPlatform() == Platforms.iphone)
                return connectToGCTitle;
            if (PlatformHelper.currentPlatform() == Platforms.amazon)
                return connectToGameCircleTitle;
            return connectToGPTitle;
        }

        /// <summary>
        /// Same platform order as ConnectToGCTitle: iphone returns gcConnectionNeeded, amazon
        /// returns gamecircleConnectionNeeded, and all others return gpConnectionNeeded.
        /// </summary>
        public static string GCConnectionNeeded()
        {
            if (PlatformHelper.currentPlatform() == Platforms.iphone)
                return gcConnectionNeeded;
            if (PlatformHelper.currentPlatform() == Platforms.amazon)
                return gamecircleConnectionNeeded;
            return gpConnectionNeeded;
        }

        /// <summary>
        /// Same order again, choosing among the three ErrorConnectingTo* texts; a platform that is
        /// neither iphone nor amazon gets ErrorConnectingToGoogle.
        /// </summary>
        public static string ErrorConnectingToGC()
        {
            if (PlatformHelper.currentPlatform() == Platforms.iphone)
                return ErrorConnectingToGameCenter;
            if (PlatformHelper.currentPlatform() == Platforms.amazon)
                return ErrorConnectingToGameCircle;
            return ErrorConnectingToGoogle;
        }
    }

    /// <summary>
    /// Notification texts with pmm_ keys. UnitUpgradedToLevel and PerkUpgradedToLevel take two
    /// slots: ("Hawk", 3) gives "Unit Hawk is upgraded to level 3".
    /// </summary>
    public static class PushManagerMessages
    {
        [Localizable("pmm_ship_is_recharged")]
        public static string ShipIsRecharged = "Ship's energy is recharged!";
        [Localizable("pmm_shield_is_about_to_run_out")]
        public static string ShieldIsAboutToRunOut = "Our shield is about to run out!";
        [Localizable("pmm_upgrade_completed")]
        public static string UpgradeCompleted = "Upgrade of {0} has been completed";
        [Localizable("pmm_construction_completed")]
        public static string ConstructionCompleted = "Construction of {0} has been completed";
        [Localizable("pmm_unit_upgraded_to_level")]
        public static string UnitUpgradedToLevel = "Unit {0} is upgraded to level {1}";
        [Localizable("pmm_perk_upgraded_to_level")]
        public static string PerkUpgradedToLevel = "Perk {0} is upgraded to level {1}";
        [Localizable("pmm_army_is_ready_for_attack")]
        public static string ArmyIsReadyForAttack = "Our army is ready for attack!";
        [Localizable("pmm_come_back")]
        public static string ComeBack = "Hey commander, your army need a leader!";

        /// <summary>
        /// ComeBack1 to ComeBack5 share ComeBack's default text but each has its own key, so they
        /// differ only once assigned separately.
        /// </summary>
        [Localizable("pmm_come_back_1")]
        public static string ComeBack1 = "Hey commander, your army need a leader!";
        [Localizable("pmm_come_back_2")]
        public static string ComeBack2 = "Hey commander, your army need a leader!";
        [Localizable("pmm_come_back_3")]
        public static string ComeBack3 = "Hey commander, your army need a leader!";
        [Localizable("pmm_come_back_4")]
        public static string ComeBack4 = "Hey commander, your army need a leader!";
        [Localizable("pmm_come_back_5")]
        public static string ComeBack5 = "Hey commander, your army need a leader!";

        [Localizable("pmm_tutor_not_completed_message")]
        public static string TutorNotCompletedMessage = "Hey, it's Jim. I need your help!";
        [Localizable("pmm_resources_need_to_be_collected")]
        public static string ResourcesNeedToBeCollectedMessage = "Commander, it's time to gather resources!";
    }

    /// <summary>
    /// {0} goes in front of a literal "/fb_product?product_id=", so a base that already ends with
    /// '/' yields a doubled slash. string.Format inserts the product id in {1} without URL
    /// escaping.
    /// </summary>
    public static class PaymentsStrings
    {
        [Localizable("pay_fb_product_og_url")]
        public static string FbProductOgUrl = "{0}/fb_product?product_id={1}";
    }

    /// <summary>
    /// Same shape as FbProductOgUrl, with "/fb_achievement_og?id=" between base and id.
    /// </summary>
    public static class FBAchievementsStrings
    {
        [Localizable ("fb_achievements_url")]
        public static string FbAchievementsUrl = "{0}/fb_achievement_og?id={1}";
    }

    /// <summary>
    /// The first twelve fields, GPSInviteGiftMessage through GPlusShareReplay, are null until
    /// assigned. The rest have defaults, and the last field's key uses the gp_ prefix instead of
    /// shs_.
    /// </summary>
    public static class ShareStrings
    {
        [Localizable("shs_gps_invite_gift_message")]
        public static string GPSInviteGiftMessage;
	
		[Localizable ("shs_you_can_share_only_your_replays")]
        public static string YouCanShareOnlyYourReplays;
	
		[Localizable ("shs_cannot_share_this_replay")]
        public static string CannotShareThisReplay;
	
		[Localizable ("shs_replay_share_attack")]
        public static string ReplayAttackAgainst;
	
		[Localizable ("shs_replay_share_defence")]
        public static string ReplayDefenceAgainst;

		[Localizable ("shs_replay_share_format")]
        public static string ReplayShareFormat;
		
		[Localizable ("shs_replay_share_withIdent_format")]
        public static string ReplayShareWithIdentFormat;
		
		[Localizable ("shs_replay_share_dialog_title")]
        public static string ReplayShareDialogTitle;
	
		[Localizable ("shs_send_issue_email_dialog_title")]
        public static string SendIssueEmailDialogTitle;

		[Localizable ("shs_send_issue_email_dialog_body")]
        public static string SendIssueEmailDialogBody;
	
		[Localizable ("shs_fb_invite_friends_message")]
        public static string FBInviteFriendsMessage;

		[Localizable ("shs_fb_invite_title")]
        public static string FBInviteTitle;

		[Localizable ("shs_gplus_share_desc")]
        public static string GPlusShareReplay;
	
		[Localizable ("shs_fb_share_replay_message")]
        public static string FBShareReplayMessage = "Share replay";

		/// <summary>
		/// This field has no Localizable key: it is a key string, and renaming it means entries
		/// stored under the old name are not found.
		/// </summary>
		public static string FBInvitedFriendsIDs_PrefKey = "FB_InvitedIDs";
	
		/// <summary>
		/// FBShareURL, GCShareURL and GPShareURL hold the same default, with one {0} slot at the
		/// end of the query. string.Format inserts the value unescaped, so text containing '&amp;',
		/// '#' or spaces must be escaped first, for example with Uri.EscapeDataString.
		/// </summary>
		[Localizable ("shs_fb_share_url")]
        public static string FBShareURL = "https://play.google.com/store/apps/details?id=com.example.galaxycontrol&data={0}";

		[Localizable ("shs_fb_messenger_android_url")]
        public static string FBMessenger_Android_URL = "https://play.google.com/store/apps/details?id=com.facebook.orca";

		[Localizable ("shs_fb_messenger_ios_url")]
        public static string FBMessenger_Ios_URL = "https://itunes.apple.com/us/app/facebook-messenger/id454638411?mt=8";

		[Localizable ("shs_gc_share_url")]
        public static string GCShareURL = "https://play.google.com/store/apps/details?id=com.example.galaxycontrol&data={0}";

		[Localizable ("shs_gp_share_url")]
        public static string GPShareURL = "https://play.google.com/store/apps/details?id=com.example.galaxycontrol&data={0}";

		/// <summary>
		/// The three in-game addresses have no slot, so string.Format returns them unchanged; any
		/// literal brace added later would have to be doubled.
		/// </summary>
		[Localizable ("shs_fb_ingame_url")]
        public static string FBInGameURL = "https://play.google.com/store/apps/details?id=com.example.galaxycontrol";

		[Localizable ("shs_gc_ingame_url")]
        public static string GCInGameURL = "https://play.google.com/store/apps/details?id=com.example.galaxycontrol";

		[Localizable ("shs_gp_ingame_url")]
        public static string GPInGameURL = "https://play.google.com/store/apps/details?id=com.example.galaxycontrol";

		[Localizable ("shs_fb_share_pic_url")]
        public static string FBSharePicURL = "http://media.example/img/fb_pic.png";

		[Localizable ("shs_fb_ingame_pic_url")]
        public static string FBInGamePicURL = "http://media.example/img/fb_pic.png";

		
		/// <summary>
		/// FBShareTitle and FBInGameTitle are a bare "{0}" and return their one argument as text.
		/// </summary>
		[Localizable ("shs_fb_share_title")]
        public static string FBShareTitle = "{0}";

		[Localizable ("shs_fb_ingame_title")]
        public static string FBInGameTitle = "{0}";

		[Localizable ("shs_fb_share_caption")]
        public static string FBShareCaption = "Galaxy Control";
		
		/// <summary>
		/// Two slots joined by one space: ("Watch", "X") gives "Watch X".
		/// </summary>
		[Localizable ("shs_share_twitter_format")]
        public static string ShareTwitterFormat = "{0} {1}";

		[Localizable ("shs_fb_ingame_caption")]
        public static string FBInGameCaption = "Galaxy Control";

		[Localizable ("shs_fb_share_description")]
        public static string FBShareDescription = "Build your base and battle with other players to control the galaxy!";

		[Localizable ("shs_fb_ingame_description")]
        public static string FBInGameDescription = "Build your base and battle with other players to control the galaxy!";

		[Localizable ("shs_fb_share_action_name")]
        public static string FBShareActionName = "Watch Now!";

		/// <summary>
		/// Three slots, filled in order as opponent, fame gain, then a third value; fewer than
		/// three arguments throw a FormatException.
		/// </summary>
		[Localizable ("gp_save_game_name")]
        public static string GPSaveGameName = "Victory over {0} +{1} fame {2}";

		/// <summary>
		/// Android gets FBMessenger_Android_URL. Every other platform, amazon included, gets
		/// FBMessenger_Ios_URL.
		/// </summary>
		public static string FBMessengerURL()
        {
            if (PlatformHelper.currentPlatform() == Platforms.android)
                return FBMessenger_Android_URL;
            return FBMessenger_Ios_URL;
        }
    }

    /// <summary>
    /// Factory form texts, fou_ keys, all with defaults.
    /// </summary>
    public static class FormOrderUnitsConstants
    {
        [Localizable ("fou_show_spaceport_button")]
        public static string ShowSpaceportButtonText = "Show";

        [Localizable ("fou_show_spaceport_text")]
        public static string ShowSpaceportText = "Upgrade Spaceport";

        [Localizable ("fou_order_units_tutorial_message")]
        public static string OrderUnitsTutorialMessage = "Tap and hold";

        [Localizable ("fou_form_title")]
        public static string Title = "Factory";

        /// <summary>
        /// One slot after "SPEED UP ": an argument of "50" gives "SPEED UP 50". ReinforceButtonText
        /// below is a bare "{0}".
        /// </summary>
        [Localizable ("fou_speed_up_button_text")]
        public static string SpeedUpButtonText = "SPEED UP {0}";

        [Localizable ("fou_reinforce_button_text")]
        public static string ReinforceButtonText = "{0}";

        /// <summary>
        /// Arguments 12 and 20 give "Units limit: 12/20".
        /// </summary>
        [Localizable ("fou_units_limit")]
        public static string UnitsLimit = "Units limit: {0}/{1}";

        [Localizable ("fou_total_producing_time")]
        public static string TotalProducingTime = "Total producing time";

        [Localizable ("fou_reinforce_title_text")]
        public static string ReinforceTitleText = "Reinforce units";
    }

    /// <summary>
    /// YouAreNotInSquad and CannotShareReplayToSquad are null until assigned; only
    /// ReplayIsNotAvailable has a default.
    /// </summary>
    public static class SquadErrorCodes
    {
        [Localizable("squad_not_in_squad_msg")]
        public static string YouAreNotInSquad;

        [Localizable("squad_cannot_share_replay")]
        public static string CannotShareReplayToSquad;

        [Localizable ("squad_replay_is_not_available")]
        public static string ReplayIsNotAvailable = "Replay is not available";
    }

    /// <summary>
    /// Squad form texts. Every field down to DonateThankYou is null until assigned, and only the
    /// two *BtnTextSquadItemWidget fields have defaults.
    /// </summary>
    public static class FormSquadControlConstants
    {
        [Localizable("fsqc_fame_counter_format_loss")]
        public static string ShareReplayFameCounterLossFormat;
	
		[Localizable ("fsqc_fame_counter_format_win")]
        public static string ShareReplayFameCounterWinFormat;

		[Localizable ("fsqc_just_now")]
        public static string JustNow;

		[Localizable ("fsqc_chat_connection_error")]
        public static string ChatConnectionError;
	
		[Localizable ("fsqc_applications_header")]
        public static string ApplicationsHeader;
	
		[Localizable ("fsqc_accept_menu")]
        public static string AcceptMenu;

		[Localizable ("fsqc_reject_menu")]
        public static string RejectMenu;

		[Localizable ("fsqc_saving_squad")]
        public static string SquadSaving;

		[Localizable ("fsqc_squad_saving_error")]
        public static string SquadSavingError;

		[Localizable ("fsqc_squad_name_error")]
        public static string SquadNameValidationError;

		[Localizable ("fsqc_squad_description_error")]
        public static string SquadDescriptionValidationError;
	
		[Localizable ("fsqc_save_squad_settings")]
        public static string SaveSquadSettings;

		[Localizable ("fsqc_view_squad_title")]
        public static string ViewSquadTitle;

		[Localizable ("fsqc_edit_squad_title")]
        public static string EditSquadTitle;
	
		[Localizable ("fsqc_visit")]
        public static string VisitTitle;

		[Localizable ("fsqc_reconnect")]
        public static string Reconnect;
	
		[Localizable ("fsqc_titles_members")]
        public static string SquadInfoTitlesMembers;
	
		[Localizable ("fsqc_titles_required_fame")]
        public static string SquadInfoTitlesRequiredFame;

		[Localizable ("fsqc_titles_type")]
        public static string SquadInfoTitlesType;
	
		[Localizable ("fsqc_leave_button")]
        public static string SquadInfoLeaveButton;
	
		[Localizable ("fsqc_join_request_button")]
        public static string SquadJoinRequestButton;

		[Localizable ("fscq_request_button")]
        public static string SquadRequestButton;

		[Localizable ("fscq_reinforcement")]
        public static string Reinforcement;
	
		[Localizable ("fsqc_join_button")]
        public static string SquadInfoJoinButton;
	
		[Localizable ("fsqc_back_button")]
        public static string SquadInfoBackButton;
	
		[Localizable ("fsqc_loading_squad_info")]
        public static string LoadingSquadInfo;

		[Localizable ("fsqc_loading_messages_history")]
        public static string LoadingMessagesHistory;

		[Localizable ("fsqc_loading_error")]
        public static string LoadingError;
	
		[Localizable ("fsqc_squad_name_lable")]
        public static string SquadNameLable;

		[Localizable ("fsqc_squad_description_lable")]
        public static string SquadDescriptionLable;
	
		[Localizable ("fsqc_squad_type_lable")]
        public static string SquadTypeLable;
	
		[Localizable ("fsqc_squad_min_fame_lable")]
        public static string SquadMinFameLable;

		[Localizable ("fsqc_badge_lable")]
        public static string BadgeLable;
	
		[Localizable ("fsqc_save_changes_button_text")]
        public static string SaveChangesButtonText;

		[Localizable ("fsqc_click_to_type_message")]
        public static string ClickToTypeMessage;

		[Localizable ("fsqc_promote_to_commander")]
        public static string PromoteToCommander;

		[Localizable ("fsqc_promote_to_sergeant")]
        public static string PromoteToSergeant;

		[Localizable ("fsqc_demote_to_recruit")]
        public static string DemoteToRecruit;

		[Localizable ("fsqc_kick_from_squad")]
        public static string KickFromSquad;

		[Localizable ("fsqc_visit_command")]
        public static string Visit;

		[Localizable ("fsqc_chat_yes_button_text")]
        public static string ChatYesButtonText;

		[Localizable ("fsqc_chat_no_button_text")]
        public static string ChatNoButtonText;

		[Localizable ("fsqc_chat_donate_button_text")]
        public static string ChatDonateButtonText;

		[Localizable ("fsqc_no_squad")]
        public static string NoSquad;

		[Localizable ("fsqc_new_applicants_counter_button_text")]
        public static string NewApplicantsCounterButtonText;
	
		[Localizable ("fsqc_new_text_squad_item_widget")]
        public static string NewTextSquadItemWidget;
	
		[Localizable ("fsqc_na_text_squad_item_widget")]
        public static string NATextSquadItemWidget;

		[Localizable ("fsqc_dialog_title_attention")]
        public static string DialogTitleAttention;

		[Localizable ("fsqc_dialog_title_promote")]
        public static string DialogTitlePromote;

		[Localizable ("fsqc_dialog_title_kick_out")]
        public static string DialogTitleKickOut;

		[Localizable ("fsqc_dialog_title_demote")]
        public static string DialogTitleDemote;
	
		[Localizable ("fsqc_promote_to_commander_dialog_text")]
        public static string PromoteToCommanderDialogText;
	
		[Localizable ("fsqc_promote_to_sergeant_dialog_text")]
        public static string PromoteToSergeantDialogText;
	
		[Localizable ("fsqc_kick_out_dialog_text")]
        public static string KickOutDialogText;
	
		[Localizable ("fsqc_demote_to_recruit_dialog_text")]
        public static string DemoteToRecruitDialogText;

		[Localizable ("fsqc_view_info")]
        public static string SquadInfoViewInfo;

		[Localizable ("fsqc_donate_thank_you")]
        public static string DonateThankYou;

		/// <summary>
		/// The only two fields in this class with defaults, "Accept All" and "Reject All".
		/// </summary>
		[Localizable ("fsqc_accept_all_button_text_squad_item_widget")]
        public static string AcceptAllBtnTextSquadItemWidget = "Accept All";

		[Localizable ("fsqc_reject_all_button_text_squad_item_widget")]
        public static string RejectAllBtnTextSquadItemWidget = "Reject All";
    }

    /// <summary>
    /// TitleText, GlobalChatLabelText and BannedLabelText are null until assigned. TimeLeftForQuest
    /// has a default with one slot.
    /// </summary>
    public static class FormInboxConstants
    {
        [Localizable ("fi_title_text")]
        public static string TitleText;

        [Localizable ("fi_global_chat_label_text")]
        public static string GlobalChatLabelText;

        [Localizable ("fi_banned_label_text")]
        public static string BannedLabelText;

        /// <summary>
        /// MuteAction and ReportAction carry no Localizable key and hold the same text as
        /// SelectedItemMenuConstants.Mute and Report. Changing one does not change the others.
        /// </summary>
        public static string MuteAction = "Mute";

        public static string ReportAction = "Report";

        [Localizable ("fi_time_left_for_quest")]
        public static string TimeLeftForQuest = "About {0} left";
    }

    /// <summary>
    /// The four fas_ fields are null until assigned. The four service labels below carry no key and
    /// keep their written text unless reassigned.
    /// </summary>
    public static class FormAccountSelectConstants
    {
        [Localizable ("fas_title")]
        public static string TitleText;

        [Localizable ("fas_change")]
        public static string ChangeText;

        [Localizable ("fas_guest")]
        public static string GuestText;

        [Localizable ("fas_player")]
        public static string PlayerText;

        public static string GameCenterText = "Game Center";

        public static string GameCircleText = "Game Circle";

        public static string GooglePlusText = "Google plus";

        public static string FacebookText = "Facebook";
    }

    /// <summary>
    /// Upper-case variants such as VisitUpCase and ShareReplayUpCase have their own keys and
    /// defaults, so each is separate text rather than a ToUpper of the other. InviteToSquad alone
    /// has no default.
    /// </summary>
    public static class SelectedItemMenuConstants
    {
        [Localizable("sim_invite_to_squad")]
        public static string InviteToSquad;
        [Localizable("sim_visit")]
        public static string Visit = "Visit";
        [Localizable ("sim_visit_up_case")]
        public static string VisitUpCase = "VISIT";

        [Localizable ("sim_view")]
        public static string View = "View";

        [Localizable("sim_share_replay")]
        public static string ShareReplay = "Share Replay";
        [Localizable("sim_share_replay_up_case")]
        public static string ShareReplayUpCase = "SHARE REPLAY";

        [Localizable("sim_attack")]
        public static string Attack = "Attack";

        [Localizable("sim_view_squad")]
        public static string ViewSquad = "View Squad";
        [Localizable("sim_mute")]
        public static string Mute = "Mute";
        [Localizable("sim_report")]
        public static string Report = "Report";
        [Localizable("sim_view_squad_up_case")]
        public static string ViewSquadUpCase = "VIEW SQUAD";
        /// <summary>
        /// No Localizable key: a content key string compared as written.
        /// </summary>
        public static string FacebookIconContentStringKey = "facebook";
    }

    /// <summary>
    /// The first seven fields are null until assigned. From ScanButtonText on, each has a default.
    /// </summary>
    public static class FormScanAndHistoryConstants
    {
        [Localizable("fsh_no_attack_text")]
        public static string NoAttackText;

        [Localizable ("fsh_no_attack_by_us_text")]
        public static string NoAttackByUsText;

        [Localizable ("fsh_loading_text")]
        public static string LoadingText;

        [Localizable ("fsh_defence_log_button_text")]
        public static string DefenceLogButtonText;

        [Localizable ("fsh_attack_log_button_text")]
        public static string AttackLogButtonText;

        [Localizable ("fsh_match_cost_text")]
        public static string MatchCostText;

        [Localizable ("fsh_your_trophies_text")]
        public static string YourTrophiesText;
	
		[Localizable ("fsh_title_frame_text")]
        public static string TitleFrameText;
	
		[Localizable ("fsh_scan_button_text")]
        public static string ScanButtonText = "SCAN";

		[Localizable ("fsh_you_won_text")]
        public static string YouWonText = "You won";

		[Localizable ("fsh_you_lost_text")]
        public static string YouLostText = "You lost";

		[Localizable ("fsh_replay_button_text")]
        public static string ReplayButtonText = "Replay";

		[Localizable ("fsh_revenge_button_text")]
        public static string RevengeButtonText = "Revenge";
    }

    /// <summary>
    /// Review-prompt texts and settings. The five afr_ fields are null until assigned; the const
    /// and array members below hold fixed values.
    /// </summary>
    public static class AskForReviewConstants
    {
        [Localizable ("afr_title")]
        public static string DialogTitle;

        [Localizable ("afr_description")]
        public static string DialogDescription;

        [Localizable ("afr_never_button_text")]
        public static string NeverButtonText;

        [Localizable ("afr_later_button_text")]
        public static string LaterButtonText;

        [Localizable ("afr_open_button_text")]
        public static string OpenButtonText;
        /// <summary>
        /// The four Key* strings mirror, by name, the three Min* constants and
        /// RateMeDaysIntervalToShow below, and UserPrefsKey is a separate key. Renaming any of them
        /// means values stored under the old names are no longer found.
        /// </summary>
        public const string UserPrefsKey = "ask_for_review_data";
        public const string KeyMinDaysDifferenceAfterGameFirstStartTime = "min_days_difference_after_game_first_start_time";
        public const string KeyMinFameCount = "min_fame_count";
        public const string KeyMinUnactiveSecondsInterval = "min_unactive_seconds_interval";
        public const string KeyRateMeDaysIntervalToShow = "rate_me_days_interval_to_show";
        /// <summary>
        /// The defaults are 5, 500 and 5. The first and last are equal numbers but, by their names,
        /// count days and seconds.
        /// </summary>
        public const int MinDaysDifferenceAfterGameFirstStartTime = 5;
        public const int MinFameCount = 500;
        public const int MinUnactiveSecondsInterval = 5;

        /// <summary>
        /// Strings, not ints, so a reader needing numbers must parse them: int.Parse gives 2, 4, 8
        /// and 14. The gaps grow from 2 to 6. The array is shared and writable, so changing an
        /// element affects every reader.
        /// </summary>
        public static string[] RateMeDaysIntervalToShow = new string[] {"2", "4", "8", "14"} ;
    }

    /// <summary>
    /// The three fla_ labels at the top are null until assigned; the three formats below have
    /// defaults.
    /// </summary>
    public static class FormLastAttacksConstants
    {
        [Localizable("fla_title")]
        public static string TitleText;

        [Localizable ("fla_total_label_text")]
        public static string TotalLabelText;

        [Localizable ("fla_you_ve_been_attacked")]
        public static string YouHaveBeenAttackedText;
	
		/// <summary>
		/// The two slots sit next to each other with no separator: ("-", 120) gives "You lost
		/// (-120)". YouWonFormat has the same shape.
		/// </summary>
		[Localizable ("fla_you_lost_format")]
        public static string YouLostFormat = "You lost ({0}{1})";
		
		[Localizable ("fla_you_won_format")]
        public static string YouWonFormat = "You won ({0}{1})";

		[Localizable ("fla_time_format")]
        public static string TimeFormat = "{0} ago";
    }

    /// <summary>
    /// OptionalButtonText is null until assigned; MembersText and SupportRankText have defaults.
    /// </summary>
    public static class SquadItemWidgetConstants
    {
        [Localizable("sqitw_optional_button_text")]
        public static string OptionalButtonText;
        [Localizable("sqitw_members")]
        public static string MembersText = "Members";
        [Localizable("sqitw_support_rank")]
        public static string SupportRankText = "Support rank";
    }

    /// <summary>
    /// The first six fplr_ fields are null until assigned; AvailableLootText and LootGainedText
    /// have defaults.
    /// </summary>
    public static class FormPlayingReplayConstants
    {
        [Localizable("fplr_replay_label_text")]
        public static string ReplayLabelText;

        [Localizable ("fplr_vs_text")]
        public static string VsText;

        [Localizable ("fplr_return_home_button_text")]
        public static string ReturnHomeButtonText;

        [Localizable ("fplr_play_again_text")]
        public static string PlayAgainButtonText;

        [Localizable ("fplr_attacker_label_text")]
        public static string AttackerLabelText;

        [Localizable ("fplr_defender_label_text")]
        public static string DefenderLabelText;
	
		[Localizable ("fplr_available_loot_text")]
        public static string AvailableLootText = "Available loot";

		[Localizable ("fplr_loot_gained_text")]
        public static string LootGainedText = "Loot gained";
    }

    /// <summary>
    /// Every field except EnemyGotLabelText is null until assigned.
    /// </summary>
    public static class FormBattleResultConstants
    {
        [Localizable("fbr_got_nothing")]
        public static string GotNothing;

        [Localizable("fbr_got_nothing_reason")]
        public static string GotNothingReason;

        [Localizable ("fbr_victory_title_text")]
        public static string VictoryTitleText;

        [Localizable ("fbr_defeat_title_text")]
        public static string DefeatTitleText;

        [Localizable ("fbr_str_got_nothing_reason")]
        public static string StreamingReplayGotNothingReason;

        [Localizable ("fbr_str_units_expended_label_text")]
        public static string StreamingReplayUnitsExpendedLabelText;

        [Localizable ("fbr_units_expended_label_text")]
        public static string UnitsExpendedLabelText;

        [Localizable ("fbr_no_units_expended_label_text")]
        public static string NoUnitsExpendedLabelText;

        [Localizable ("fbr_overal_damage_label_text")]
        public static string OveralDamageLabelText;

        [Localizable ("fbr_you_got_label_text")]
        public static string YouGotLabelText;

        [Localizable ("fbr_continue_button_text")]
        public static string ContinueButtonText;

        [Localizable ("fbr_player_text")]
        public static string PlayerText;
        
        [Localizable ("fbr_build_laboratory_hint")]
        public static string BuildLaboratoryHint;
        [Localizable ("fbr_str_enemy_got_label_text")]
        public static string EnemyGotLabelText = "Противник получил";
    }

    /// <summary>
    /// Button label texts (gbc_ keys, all null until assigned), the shared pressed offset, and two
    /// helpers that place a label according to a widget's visual state.
    /// </summary>
    public static class GuiButtons
    {
        /// <summary>
        /// A writable static that both helpers read at call time, so assigning it changes the
        /// offset for every later call.
        /// </summary>
        public static float ButtonPressedOffsetY = 1f;

        [Localizable("gbc_activate")]
        public static string Activate;

        [Localizable ("gbc_finish_production")]
        public static string FinishProductionText;

        [Localizable ("gbc_earn")]
        public static string EarnText;

        [Localizable ("gbc_chart")]
        public static string ChartText;

        [Localizable ("gbc_missions")]
        public static string MissionsText;

        [Localizable ("gbc_settings")]
        public static string SettingsText;

        [Localizable ("gbc_goals")]
        public static string GoalsText;

        [Localizable ("gbc_friends")]
        public static string FriendsText;

        [Localizable ("gbc_squad")]
        public static string SquadText;

        [Localizable ("gbc_inbox")]
        public static string InboxText;

        [Localizable ("gbc_battle")]
        public static string BattleText;

        [Localizable ("gbc_build")]
        public static string BuildText;

        [Localizable ("gbc_shield")]
        public static string ShieldText;

        [Localizable ("gbc_shield_none")]
        public static string ShieldNoneText;

        [Localizable ("gbc_army")]
        public static string ArmyText;

        [Localizable ("gbc_drones")]
        public static string DronesText;

        [Localizable ("gbc_max")]
        public static string MaxText;

        [Localizable ("gbc_no_name_text")]
        public static string NoNameText;
	
		[Localizable ("gbc_level_text_new")]
        public static string LevelText;

		[Localizable ("gbc_fame_text")]
        public static string FameText;
	
		[Localizable ("gbc_minerals_text")]
        public static string MineralsText;
	
		[Localizable ("gbc_uranium_text")]
        public static string UraniumText;
	
		[Localizable ("gbc_gold_ore_text")]
        public static string GoldOreText;

		[Localizable ("gbc_redmins_text")]
        public static string RedminsText;

		[Localizable ("gbc_reinforce_all")]
        public static string ReinforceAllText;

		[Localizable ("gbc_ship")]
        public static string ShipText;
	
		[Localizable ("gbc_incoming")]
        public static string IncomingText;

		[Localizable ("gbc_asteroids_home")]
        public static string AsteroidsHome;

		[Localizable ("gbc_asteroids_battlelog")]
        public static string AsteroidsBattlelog;

        /// <summary>
        /// Sets the label's Transform.Y from initialButtonTextY and the state, then calls
        /// UpdateTransform. Active and Disable add ButtonPressedOffsetY; Normal and any other state
        /// use the initial Y. From an initial Y of 10 with the default offset of 1, Active gives 11
        /// and Normal gives 10 again. Since Y is always rebuilt from the initial value, repeated
        /// calls never accumulate. buttonText must not be null.
        /// </summary>
        public static void SetupButtonTextYPosition(PureGUI.PureFXFLabelWidget buttonText, float initialButtonTextY, PureGUI.WIDGET_VISUAL_STATE_ENUM state)
        {
            switch (state)
            {
                // Active and Disable share one placement, so a disabled button's label sits where
                // a pressed one does.
                case PureGUI.WIDGET_VISUAL_STATE_ENUM.Active:
                    buttonText.Transform.Y = initialButtonTextY + ButtonPressedOffsetY;
                    break;
                case PureGUI.WIDGET_VISUAL_STATE_ENUM.Disable:
                    buttonText.Transform.Y = initialButtonTextY + ButtonPressedOffsetY;
                    break;

                // Normal and the default branch both restore the initial Y, so any state added to
                // the enum later also returns the label to its rest position.
                case PureGUI.WIDGET_VISUAL_STATE_ENUM.Normal:
                    buttonText.Transform.Y = initialButtonTextY;
                    break;
                default:
                    buttonText.Transform.Y = initialButtonTextY;
                    break;
            }

            // UpdateTransform runs once, after whichever branch set Y.
            buttonText.Transform.UpdateTransform();
        }

        /// <summary>
        /// Places a label and a counter group together by state, like SetupButtonTextYPosition, but
        /// tolerates either widget being null, and takes an optional offset that replaces
        /// ButtonPressedOffsetY. Both positions come from the initial values passed in, never from
        /// the widgets' current Y.
        /// </summary>
        public static void SetupButtonTextYPositionAndCounterGroup(PureGUI.PureFXFLabelWidget buttonText, float initialButtonTextY,
            PureGUI.PureWidget counterGroup, float initialCounterGroupY,
            PureGUI.WIDGET_VISUAL_STATE_ENUM state, float? customOffset = null)
        {
            // These reads only give the locals a starting value: every branch below overwrites
            // both, so the result depends on the initial values, the state and the offset alone.
            var buttonTextY = buttonText != null ? buttonText.Transform.Y : 0f;
            var counterGroupY = counterGroup != null ? counterGroup.Transform.Y : 0f;

            // A supplied customOffset replaces ButtonPressedOffsetY entirely, including 0 or a
            // negative value. With customOffset -2 and initial Y values of 5 and 20, Disable gives
            // 3 and 18; with customOffset 0, every state leaves both at their initial Y.
            var biasOffset = !customOffset.HasValue ? ButtonPressedOffsetY : customOffset.Value;

            // Active and Disable shift both widgets by the same offset; Normal and any other state
            // restore both initial values.
            switch (state)
            {
                case PureGUI.WIDGET_VISUAL_STATE_ENUM.Active:
                    buttonTextY = initialButtonTextY + biasOffset;
                    counterGroupY = initialCounterGroupY + biasOffset;
                    break;

                case PureGUI.WIDGET_VISUAL_STATE_ENUM.Disable:
                    buttonTextY = initialButtonTextY + biasOffset;
                    counterGroupY = initialCounterGroupY + biasOffset;
                    break;

                case PureGUI.WIDGET_VISUAL_STATE_ENUM.Normal:
                    buttonTextY = initialButtonTextY;
                    counterGroupY = initialCounterGroupY;
                    break;

                default:
                    buttonTextY = initialButtonTextY;
                    counterGroupY = initialCounterGroupY;
                    break;
            }

            // Each widget is written and updated only when present, so passing null for the label
            // or the group moves just the other one.
            if (buttonText != null)
            {
                buttonText.Transform.Y = buttonTextY;
                buttonText.Transform.UpdateTransform();
            }

            // The counter group gets its own UpdateTransform call, independent of the label's.
            if (counterGroup != null)
            {
                counterGroup.Transform.Y = counterGroupY;
                counterGroup.Transform.UpdateTransform();
            }
        }
    }


    /// <summary>
    /// Top-list form texts. Every field except ProcessingTimeText is null until assigned, and all
    /// keys begin with ftc_.
    /// </summary>
    public static class FormTopConstants
    {
        [Localizable("ftc_button_top_squads")]
        public static string ButtonTopSquadsText;

        [Localizable ("ftc_button_top_players")]
        public static string ButtonTopPlayersText;

        [Localizable ("ftc_button_top_friends")]
        public static string ButtonTopFriendsText;

        [Localizable ("ftc_find_me_button_text")]
        public static string FindMeButtonText;

        [Localizable ("ftc_find_my_squad_button_text")]
        public static string FindMySquadButtonText;

        [Localizable ("ftc_leaderboard_button_text")]
        public static string LeaderboardButtonText;

        [Localizable ("ftc_gc_leaderboard_button_text")]
        public static string GCLeaderboardButtonText;

        [Localizable ("ftc_sing_in_button_text")]
        public static string SingInButtonText;

        [Localizable ("ftc_sing_in_gc_button_text")]
        public static string SingInGCButtonText;

        [Localizable ("ftc_loading")]
        public static string LoadingText;

        [Localizable ("ftc_error_loading")]
        public static string DataNotReceivedLoadingText;

        [Localizable ("ftc_squad_competition_title")]
        public static string SquadCompetitionTitle;

        [Localizable ("ftc_ends_in")]
        public static string EndsIn;

        [Localizable ("ftc_lable1")]
        public static string SquadCompetitionLabel;

        [Localizable ("ftc_squads_coming_soon")]
        public static string SquadAreComingSoonLabel;
	
		/// <summary>
		/// The one default in this class, "Processing".
		/// </summary>
		[Localizable ("ftc_processing")]
        public static string ProcessingTimeText = "Processing";
    }

    /// <summary>
    /// Action identifiers in lower snake case. They are unique within this class only: Accept and
    /// Create equal SquadUserActions.AcceptInvite and Create, and Squad, Upgrade and Reinforce
    /// equal values in ObjectClasses or WorldSections.
    /// </summary>
    public static class ActionNames
    {
        public const string Build = "build";
        public const string Collect = "collect";
        public const string Order = "order";
        public const string Upgrade = "upgrade";
        public const string Move = "move";
        public const string Cancel = "cancel";
        public const string Sell = "sell";
        public const string FinishNow = "finish_now";
        public const string FinishProductionNow = "finish_production_now";
        public const string Gather = "gather";
        public const string Repair = "repair";
        public const string Rearm = "rearm";
        public const string RearmAll = "rearm_all";
        public const string Boost = "boost";
        /// <summary>
        /// Research holds "upgrade_unit", not a word matching its name, so compare against the
        /// constant rather than the member name.
        /// </summary>
        public const string Research = "upgrade_unit";
        public const string Recharge = "recharge";
        public const string RechargeAll = "recharge_all";
        public const string Reload = "reload";
        public const string Create = "create";
        public const string StatueReclaim = "statue_reclaim";
        public const string StatueBoost = "statue_boost";
        public const string Switch = "switch";
        /// <summary>
        /// Accept and Refuse are the two values in AcceptRefuseActions; Accept alone fills
        /// AcceptAction.
        /// </summary>
        public const string Accept = "accept";
        public const string Refuse = "refuse";
        public const string SelectRow = "select_row";
        public const string RotateRow = "rotate_row";
        public const string UpgradeNow = "upgrade_now";
        public const string Info = "info";
        public const string Squad = "squad";
        public const string Request = "request";
        public const string Reinforce = "reinforce";
        public const string EditBase = "edit_base";
        public const string Delete = "delete";
    }

    /// <summary>
    /// OpponentShiledActivatedForHours is null until assigned.
    /// </summary>
    public static class BattleString
    {
        [Localizable("bs_opponent_shiled_activated_for_hours")]
        public static string OpponentShiledActivatedForHours;
    }

    /// <summary>
    /// A bare name. FilesPaths.Config, a separate full file name, contains "config" but is not
    /// built from this constant.
    /// </summary>
    public static class ConfigsNames
    {
        public const string MainConfig = "config";
    }

    /// <summary>
    /// Factory messages with fs_ keys, all null until assigned. FactoryLevelRequiredFormat and
    /// ShipLevelRequiredFormat are formats by name and must not be passed to string.Format while
    /// still null.
    /// </summary>
    public static class FactoryStrings
    {
        [Localizable("fs_unlock_perk_to_upgrade")]
        public static string
            UnlockPerkToUpgrade;

        [Localizable("fs_unlock_unit_to_upgrade")]
        public static string UnlockUnitToUpgrade;

        [Localizable("fs_build_science_facility")]
        public static string BuildScienceFacility;

        [Localizable("fs_build_factory")]
        public static string BuildFactory;

        [Localizable ("fs_military_base_is_full")]
        public static string MilitaryBaseIsFull;

        [Localizable ("fs_science_facility_is_full")]
        public static string ScienceFacilityIsFull;

        [Localizable ("fs_factory_building_name")]
        public static string FactoryBuildingName;

        [Localizable ("fs_science_facility_building_name")]
        public static string ScienceFacilityBuildingName;

        [Localizable ("fs_factory_level_required_format")]
        public static string FactoryLevelRequiredFormat;

        [Localizable ("fs_ship_level_required_format")]
        public static string ShipLevelRequiredFormat;

        [Localizable ("fs_factory_required")]
        public static string FactoryRequired;

        [Localizable ("fs_science_facility_required")]
        public static string ScienceFacilityRequired;

        [Localizable ("fs_laboratory_required")]
        public static string LaboratoryRequired;

        [Localizable ("fs_units_laboratory_required")]
        public static string UnitsLaboratoryRequired;

        [Localizable ("fs_factory_stopped")]
        public static string FactoryStopped;

        [Localizable ("fs_buildingIs_under_construction")]
        public static string
            BuildingIsUnderConstruction;

        [Localizable ("fs_line_is_full")]
        public static string LineIsFull;

        [Localizable ("fs_limit_reached")]
        public static string LimitReached;
    }

    /// <summary>
    /// File names and patterns. Each begins with '/', so it must be appended to a directory path
    /// that does not already end with '/'.
    /// </summary>
    public static class FilesPaths
    {
        /// <summary>
        /// GeneralPostfix ("v4") is not used to build the names below: Config spells "v4" itself
        /// and ActionsFormat spells "v3", so changing the postfix changes neither name.
        /// </summary>
        public const string GeneralPostfix = "v4";

        public const string Config = "/cached_config_v4.json";

        /// <summary>
        /// One slot: string.Format(ActionsFormat, 42) gives "/actions_v3.42.json". BattleFormat
        /// below gives "/battle.42.json" for the same argument.
        /// </summary>
        public const string ActionsFormat = "/actions_v3.{0}.json";

        public const string BattleFormat = "/battle.{0}.json";
    }

    /// <summary>
    /// Timer labels with fat_ keys, all null until assigned.
    /// </summary>
    public static class FormAttackTimerConstants
    {
        [Localizable("fat_start_in")]
        public static string BattleStartInText;

        [Localizable ("fat_end_in")]
        public static string BattleEndInText;

        [Localizable ("fat_retreat_end_in")]
        public static string RetreatEndInText;

        [Localizable ("fat_replay_start_in")]
        public static string ReplayStartInText;

        [Localizable ("fat_replay_end_in")]
        public static string ReplayEndInText;
    }

    /// <summary>
    /// Base editor texts with fbec_ keys, all null until assigned.
    /// </summary>
    public static class FormBaseEditorConstants
    {
        [Localizable("fbec_lev")]
        public static string LevShot;

        [Localizable ("fbec_home_button_text")]
        public static string HomeButtonTextText;

        [Localizable ("fbec_save_button_text")]
        public static string SaveButtonTextText;

        [Localizable ("fbec_return_later_button_text")]
        public static string ReturnLaterButtonText;

        [Localizable ("fbec_remove_all_button_text")]
        public static string RemoveAllButtonTextText;

        [Localizable ("fbec_erase_mode_switched_on_button_text")]
        public static string EraseModeButtonSwitchedOnText;

        [Localizable ("fbec_erase_mode_switched_off_button_text")]
        public static string EraseModeButtonSwitchedOffText;

        [Localizable ("fbec_editor_mode_text")]
        public static string EditorModeText;

        [Localizable ("fbec_tap_here_text")]
        public static string TapHereText;

        [Localizable ("fbec_select_object_text")]
        public static string SelectObjectText;
    }

    /// <summary>
    /// RetreatText, EndBattleText and ScanText are null until assigned.
    /// </summary>
    public static class FormBattleButtonsConstants
    {
        [Localizable("fbb_retreat")]
        public static string RetreatText;

        [Localizable ("fbb_end_battle_text")]
        public static string EndBattleText;

        [Localizable ("fbb_scan_text")]
        public static string ScanText;
    }

    /// <summary>
    /// Upgrade form labels with fbu_ keys, all null until assigned, so format-named members such as
    /// NextLevelPerkFormat and ExperienceCounterFormat can't be used with string.Format before
    /// assignment.
    /// </summary>
    public static class FormBuildingUpgradeConstants
    {
        [Localizable("fbu_next_level_perk")]
        public static string NextLevelPerkFormat;

        [Localizable ("fbu_experience_counter_format")]
        public static string ExperienceCounterFormat;

        [Localizable ("fbu_upgrade_button_text")]
        public static string UpgradeButtonText;

        [Localizable ("fbu_upgrade_time_label_text")]
        public static string UpgradeTimeLabelText;

        [Localizable ("fbu_effect_type_text")]
        public static string EffectTypeLabelText;

        [Localizable ("fbu_time_to_create_text")]
        public static string TimeToCreateLabelText;

        [Localizable ("fbu_affects_targets_text")]
        public static string AffectsTargetsLabelText;

        [Localizable ("fbu_hitpoints_label_text")]
        public static string HitpointsLabelText;

        [Localizable ("fbu_range_label_text")]
        public static string RangeLabelText;

        [Localizable ("fbu_buff_label_text")]
        public static string BuffLabelText;

        [Localizable ("fbu_available_technology_label_text")]
        public static string AvailableTechnologyLabelText;

        [Localizable ("fbu_new_technology_label_text")]
        public static string NewTechnologyLabelText;

        [Localizable ("fbu_units_built_label_text")]
        public static string UnitsBuiltLabelText;

        [Localizable ("fbu_units_inside_label_text")]
        public static string UnitsInsideLabelText;

        [Localizable ("fbu_max_statues_label_text")]
        public static string MaxStatuesLabelText;

        [Localizable ("fbu_loading_cost_label_text")]
        public static string LoadingCostLabelText;

        [Localizable ("fbu_units_capacity_label_text")]
        public static string UnitsCapacityLabelText;

        [Localizable ("fbu_perks_capacity_label_text")]
        public static string PerksCapacityLabelText;

        [Localizable ("fbu_capacity_label_text")]
        public static string CapacityLabelText;

        [Localizable ("fbu_top_label_text")]
        public static string TopLabelText;

        [Localizable ("fbu_middle_label_text")]
        public static string MiddleLabelText;

        [Localizable ("fbu_bottom_label_text")]
        public static string BottomLabelText;

        [Localizable ("fbu_units_ready_label_text")]
        public static string UnitsReadyLabelText;

        [Localizable ("fbu_energy_capacity_label_text")]
        public static string EnergyCapacityLabelText;

        [Localizable ("fbu_production_rate_label_text")]
        public static string ProductionRateLabelText;

        [Localizable ("fbu_online_units_limit_label_text")]
        public static string OnlineUnitsLimitLabelText;

        [Localizable ("fbu_upgrade_to_title")]
        public static string UpgradeToTitleText;

        [Localizable ("fbu_build_to_title")]
        public static string BuildToTitleText;

        [Localizable ("fbu_perk_upgrade_to_title")]
        public static string PerkUpgradeToTitleText;

        [Localizable ("fbu_instant_label_text")]
        public static string InstantLabelText;

        [Localizable ("fbu_counter_level_text")]
        public static string CounterLevelText;
    
        [Localizable ("fbu_trigger_radius_text")]
        public static string TriggerRadiusText;
    
        [Localizable ("fbu_damage_radius_text")]
        public static string DamageRadiusText;

        [Localizable ("fbu_hero_perk_unit_type_text")]
        public static string HeroPerkUnitTypeText;

        [Localizable ("fbu_hero_perk_duration_text")]
        public static string HeroPerkDurationText;
        
        [Localizable ("fbu_damage_radius_without_double_points_text")]
        public static string DamageRadiusWithoutDoublePointsText;

        [Localizable ("fbu_damage_type_text")]
        public static string DamageTypeText;

        [Localizable ("fbu_movement_speed_text")]
        public static string MovementSpeedText;

        [Localizable ("fbu_housing_space_text")]
        public static string HousingSpaceText;

        [Localizable ("fbu_target_type_text")]
        public static string TargetTypeText;

        [Localizable ("fbu_targets_text")]
        public static string TargetsText;

        [Localizable ("fbu_favourite_target_text")]
        public static string FavouriteTargetText;

        [Localizable ("fbu_damage_text")]
        public static string DamageText;

        [Localizable ("fbu_re_arm_cost_text")]
        public static string ReArmCostText;

        [Localizable ("fbu_cost_text")]
        public static string CostText;

        [Localizable ("fbu_single_text")]
        public static string SingleText;

        [Localizable ("fbu_multiple_text")]
        public static string MultipleText;

        [Localizable ("fbu_splash_text")]
        public static string SplashText;

        [Localizable ("fbu_air_text")]
        public static string AirText;

        [Localizable ("fbu_ground_text")]
        public static string GroundText;
        
        [Localizable ("fbu_airborne_text")]
        public static string AirborneText;

        [Localizable ("fbu_all_text")]
        public static string AllText;

        [Localizable ("fbu_any_text")]
        public static string AnyText;

        /// <summary>
        /// TwoParamsFormat and XParamFormat have no default, unlike GlobalConstants.TwoParamsSlash
        /// and DialogStrings.XCountFormat.
        /// </summary>
        [Localizable ("fbu_two_params_format")]
        public static string TwoParamsFormat;

        [Localizable ("fbu_x_param_format")]
        public static string XParamFormat;

        [Localizable ("fbu_ground_and_air_text")]
        public static string GroundAndAirText;

        [Localizable("fbu_damage_per_shot_label_text")]
        public static string DamagePerShotLabelText;

        [Localizable ("fbu_damage_per_seconds_label_text")]
        public static string DamagePerSecondsLabelText;

        [Localizable ("fbu_repairs_per_operation")]
        public static string RepairsPerOperationLabelText;

        [Localizable ("fbu_repairs_per_second")]
        public static string RepairsPerSecondLabelText;

        [Localizable ("fbu_squad_hq_is_full_text")]
        public static string SquadHQIsFullText;

        [Localizable ("fbu_statue_bonus_label")]
        public static string StatueBonusLabel;

        [Localizable ("fbu_total_time_label_text")]
        public static string TotalTimeLabelText;

        [Localizable ("fbu_traning_time_text")]
        public static string TraningTimeText;

        [Localizable ("fbu_healer_text")]
        public static string HealerText;

        [Localizable ("fbu_total_repairs_text")]
        public static string TotalRepairsLabelText;

        [Localizable ("fbu_total_damage_text")]
        public static string TotalDamageLabelText;

        [Localizable ("fbu_duration_text")]
        public static string PerkDurationText;

        [Localizable ("fbu_radius_text")]
        public static string PerkRadiusText;

        [Localizable ("fbu_energy_cost_label_text")]
        public static string PerkEnergyCostText;

        [Localizable ("fbu_affects_explosives_text")]
        public static string PerkAffectsExplosivesText;

        [Localizable ("fbu_hero_regen_time_text")]
        public static string HeroRegenTimeText;
    
    
        [Localizable ("fbu_hero_perk_dps_increase_text")]
        public static string HeroPerkDPSIncreaseText;

        [Localizable ("fbu_hero_perk_heal_text")]
        public static string HeroPerkHealText;

        [Localizable ("fbu_hero_perk_speed_increase_text")]
        public static string HeroPerkMoveSpeedIncreaseText;

        [Localizable ("fbu_hero_perk_deployed_units_text")]
        public static string HeroPerkDeployedUnitsText;

        [Localizable ("fbu_defence_perk_duration_text")]
        public static string DefencePerkDurationText;
    
    
        [Localizable ("fbu_damage_after_death_text")]
        public static string DamageAfterDeathText;
    
    
        [Localizable ("fbu_max_spheres_text")]
        public static string MaxSpheres;
     
        [Localizable ("fbu_hero_control_use_count")]
        public static string HeroControlUseCount;
    }

    /// <summary>
    /// Campaign form texts with fcmp_ keys, all null until assigned.
    /// </summary>
    public static class FormCampaignConstants
    {
        [Localizable("fcmp_title")]
        public static string TitleText;

        [Localizable ("fcmp_total_available_loot")]
        public static string TotalAvailableLootText;

        [Localizable ("fcmp_available_loot")]
        public static string AvailableLootText;

        [Localizable ("fcmp_campaign_label_text")]
        public static string CampaignText;

        [Localizable ("fcmp_attack_button_text")]
        public static string AttackButtonText;
    }

    /// <summary>
    /// Title, Message and ButtonText are null until assigned.
    /// </summary>
    public static class FormConnectMessageStrings
    {
        [Localizable("fcm_title")]
        public static string Title;

        [Localizable ("fcm_message")]
        public static string Message;

        [Localizable ("fcm_button_text")]
        public static string ButtonText;
    }

    /// <summary>
    /// Both deploy-form texts are null until assigned.
    /// </summary>
    public static class FormDeployUnitsConstants
    {
        [Localizable("fdepl_online_units_text")]
        public static string OnlineUnitsText;

        /// <summary>
        /// A format by name with no default. DialogStrings.EnergyCounter is a separate field with
        /// its own key.
        /// </summary>
        [Localizable ("fdepl_energy_count_format")]
        public static string EnergyCountFormat;
    }

    /// <summary>
    /// Donate-form texts with fdu_ keys, all null until assigned.
    /// </summary>
    public static class FormDonateUnitsConstants
    {
        [Localizable("fdu_left_text")]
        public static string LeftText;

        [Localizable ("fdu_donate_units_label")]
        public static string DonateUnitsLabelText;

        [Localizable ("fdu_sending")]
        public static string SendingText;
    }

    /// <summary>
    /// Earn-form texts with fer_ keys, all null until assigned.
    /// </summary>
    public static class FormEarnRedminsConstants
    {
        [Localizable("fer_form_title")]
        public static string Title;

        [Localizable ("fer_refresh_in")]
        public static string RefreshIn;

        [Localizable ("fer_achievement_completed")]
        public static string AchievementCompleted;

        [Localizable ("fer_completed")]
        public static string Completed;

        [Localizable ("fer_rewards")]
        public static string Rewards;

        [Localizable ("fer_claim_button_text")]
        public static string ClaimButtonText;

        [Localizable ("fer_loading_text")]
        public static string LoadingText;
    }

    /// <summary>
    /// Friends-form texts with ffr_ keys, all null until assigned.
    /// </summary>
    public static class FormFriendsStrings
    {
        [Localizable("ffr_invitation_sent")]
        public static string InvitationHasBeenSent;

        [Localizable ("ffr_gamecenter")]
        public static string GameCenter;

        [Localizable ("ffr_googleplus")]
        public static string GooglePlus;

        [Localizable ("ffr_gpfalse")]
        public static string gpFailed;

        [Localizable ("ffr_gcfalse")]
        public static string gcFailed;

        [Localizable ("ffr_title_text")]
        public static string TitleText;

        [Localizable ("ffr_invite_friends_button_text")]
        public static string InviteFriendsButtonText;

        [Localizable ("ffr_android_text")]
        public static string AndroidText;

        [Localizable ("ffr_ios_text")]
        public static string IosText;
    }

    /// <summary>
    /// Later and Connect here have no default, while DialogStrings.Later and DialogStrings.Connect
    /// hold "Later" and "Connect". They are separate fields with separate keys.
    /// </summary>
    public static class FormGPConnectConstants
    {
        [Localizable("fgpc_later")]
        public static string Later;

        [Localizable ("fgpc_connect")]
        public static string Connect;

        [Localizable ("fpgc_title")]
        public static string Title;

        [Localizable ("fpgc_message")]
        public static string Message;
    }

    /// <summary>
    /// Laboratory-form texts with flr_ keys, all null until assigned.
    /// </summary>
    public static class FormLaboratoryResearchConstants
    {
        [Localizable("flr_title_text")]
        public static string TitleText;

        [Localizable ("flr_order_items_title_text")]
        public static string OrderItemsTitleText;

        [Localizable ("flr_time_remaining_label_text")]
        public static string TimeRemainingLabelText;

        [Localizable ("flr_max_level_text")]
        public static string MaxLevelText;
    }

    /// <summary>
    /// Login texts with fli_ keys, null until assigned, followed by fixed limits for login input.
    /// </summary>
    public static class FormLoginInputConstants
    {
        [Localizable("fli_form_title")]
        public static string Title;

        [Localizable ("fli_input_text_box_label")]
        public static string InputTextBoxLabel;

        [Localizable ("fli_info_text_above_input_box")]
        public static string InfoTextAboveInputBox;

        [Localizable ("fli_button_text")]
        public static string ButtonText;

        [Localizable ("fli_later_button_text")]
        public static string LaterButtonText;

        [Localizable ("fli_login_was_accepted")]
        public static string LoginWasSuccessfulyAccepted;

        [Localizable ("fli_wait_message")]
        public static string WaitMessage;

        [Localizable ("fli_error_login_already_exists")]
        public static string ErrorLoginAlreadyExists;

        [Localizable ("fli_error_less_then_min_symbols_count")]
        public static string ErrorLessThenMinSymbolsCount;

        [Localizable ("fli_error_unknown")]
        public static string ErrorUnknownError;

        [Localizable ("fli_connection_lost")]
        public static string ConnectionLostError;

        [Localizable ("fli_type_in_english")]
        public static string TypeInEnglish;

        [Localizable ("fli_choose_another_login_title")]
        public static string ChooseAnotherLoginTitle;

        [Localizable ("fli_error_title")]
        public static string ErrorTitle;

        [Localizable ("fli_success_title")]
        public static string SuccessTitle;

        [Localizable ("fli_prompt_text")]
        public static string PromptText;

        /// <summary>
        /// A 2-character login falls below MinLoginSymbolsCount and a 16-character one above
        /// MaxLoginSymbolsCount. Whether the bounds themselves are allowed depends on the
        /// comparison that reads them.
        /// </summary>
        public const int MinLoginSymbolsCount = 3;
        public const int MaxLoginSymbolsCount = 15;
        /// <summary>
        /// A negated character class: Regex.IsMatch returns true once the input holds a character
        /// outside A–Z, a–z, digits and . &amp; @ $ &lt; &gt; = ^ * - + _. "Pilot_7" has no match,
        /// while "Pilot 7" matches on the space, and Regex.Replace with an empty replacement turns
        /// it into "Pilot7". In .NET, \d matches any Unicode decimal digit unless
        /// RegexOptions.ECMAScript is set.
        /// </summary>
        public const string RegexLoginFilter = "[^A-Za-z\\d\\.&\\@\\$\\<\\>\\=\\^\\*\\-\\+_]";

        /// <summary>
        /// A float in seconds by its name; 0.2 is one fifth of a second.
        /// </summary>
        public const float RestartDelayInSeconds = 0.2f;
        public const int SplitErrorStrCount = 1;
        public const int MaxErrorStrSymbolsCountForSplit = 70;
    }

    /// <summary>
    /// Problem-report texts with fprr_ keys, all null until assigned.
    /// </summary>
    public static class FormProblemReportRefreshConstants
    {
        [Localizable("fprr_form_title")]
        public static string Title;

        [Localizable ("fprr_message")]
        public static string Message;

        [Localizable ("fprr_report_button_text")]
        public static string ReportButtonText;

        [Localizable ("fprr_refresh_button_text")]
        public static string RefreshButtonText;
    }

    /// <summary>
    /// Reinforce-confirmation texts with frc_ keys, all null until assigned.
    /// </summary>
    public static class FormReinforceConfirmationConstants
    {
        [Localizable("frc_finish_title")]
        public static string FinishTitle;

        [Localizable ("frc_title_text")]
        public static string TitleText;

        [Localizable ("frc_reinforce_question_text")]
        public static string ReinforceQuestionText;

        [Localizable ("frc_ship_finish_title")]
        public static string ShipFinishTitle;

        [Localizable ("frc_ship_title_text")]
        public static string ShipTitleText;

        [Localizable ("frc_reinforce_button_text")]
        public static string ReinforceButtonText;

        [Localizable ("frc_change_button_text")]
        public static string ChangeButtonText;
    }

    /// <summary>
    /// Loot texts with frib_ keys, all null until assigned. ChanceToGetText and ChanceToGetTextOld
    /// read different keys.
    /// </summary>
    public static class FormResourcesInBattleConstants
    {
        [Localizable("frib_available_loot_text")]
        public static string AvailableLootText;

        [Localizable ("frib_defeat_text")]
        public static string DefeatText;

        [Localizable ("frib_chance_to_get_50_percents")]
        public static string ChanceToGetText;

        [Localizable ("frib_chance_to_get_text")]
        public static string ChanceToGetTextOld;

        [Localizable ("frib_damage_text")]
        public static string DamageText;

        [Localizable ("frib_loot_reason_text")]
        public static string LootReasonLabelText;
    }

    /// <summary>
    /// Science-facility texts with fsf_ keys, all null until assigned.
    /// </summary>
    public static class FormScienceFacilityConstants
    {
        [Localizable("fsf_title_text")]
        public static string TitleText;

        [Localizable ("fsf_powerups_ready_label_text")]
        public static string PowerupsReadyLabelText;

        [Localizable ("fsf_capacity_label_text")]
        public static string CapacityLabelText;

        [Localizable ("fsf_total_time_label_text")]
        public static string TotalTimeLabelText;
    }

    /// <summary>
    /// SquadNameLable, SquadDescriptionLable, SquadTypeLable, SquadMinFameLable and BadgeLable also
    /// exist in FormSquadControlConstants under fsqc_ keys, so the two classes' labels are separate
    /// fields. All fields here are null until assigned.
    /// </summary>
    public static class FormSearchJoinCreateSquadConstants
    {
        [Localizable("fsjcs_request_sent")]
        public static string RequestSent;

        [Localizable ("fsjcs_squad_info")]
        public static string SquadInformation;

        [Localizable ("fsjcs_kicked_out")]
        public static string KickedOut;

        [Localizable ("fsjcs_accepted")]
        public static string Accepted;

        [Localizable ("fsjcs_join_squad_button_text")]
        public static string JoinSquadButtonText;

        [Localizable ("fsjcs_create_squad_button_text")]
        public static string CreateSquadButtonText;

        [Localizable ("fsjcs_search_squad_button_text")]
        public static string SearchSquadButtonText;

        [Localizable ("fsjcs_search_sheet_search_button_text")]
        public static string SearchSquadSearchSheetSearchButtonText;

        [Localizable ("fsjcs_search_sheet_message_panel_accept_text")]
        public static string SearchSquadSearchSheetMessagePanelAcceptText;

        [Localizable ("fsjcs_search_sheet_message_panel_search_squad_text")]
        public static string SearchSquadSearchSheetMessagePanelSearchSquadText;

        [Localizable ("fsjcs_search_sheet_message_panel_searching")]
        public static string SearchSquadSearchSheetMessagePanelSearching;

        [Localizable ("fsjcs_search_sheet_message_panel_not_found")]
        public static string SearchSquadSearchSheetMessagePanelSquadsNotFound;

        [Localizable ("fsjcs_squad_name_lable")]
        public static string SquadNameLable;

        [Localizable ("fsjcs_squad_description_lable")]
        public static string SquadDescriptionLable;

        [Localizable ("fsjcs_squad_type_lable")]
        public static string SquadTypeLable;

        [Localizable ("fsjcs_squad_min_fame_lable")]
        public static string SquadMinFameLable;

        [Localizable ("fsjcs_badge_lable")]
        public static string BadgeLable;

        [Localizable ("fsjcs_click_to_type_name")]
        public static string ClickToTypeName;

        [Localizable ("fsjcs_click_to_type_description")]
        public static string ClickToTypeDescription;

        [Localizable ("fsjcs_click_to_type_squad_name_to_search")]
        public static string ClickToTypeSquadNameToSearch;

        [Localizable ("fsjcs_min_squad_name_symbols")]
        public static string MinSquadNameSymbols;

        [Localizable ("fsjcs_squad_name_in_english_please")]
        public static string SquadNameInEnglishPlease;
    }

    /// <summary>
    /// Button and state texts with fso_ keys, all null until assigned. ButtonTextRearm,
    /// ButtonTextRearmAll, ButtonTextRecharge and ButtonTextRechargeAll match by name the
    /// ActionNames values Rearm, RearmAll, Recharge and RechargeAll.
    /// </summary>
    public static class FormSelectedObjectConstants
    {
        [Localizable("fso_build")]
        public static string ButtonTextBuild;

        [Localizable ("fso_switching_on")]
        public static string SwitchOn;

        [Localizable ("fso_switching_off")]
        public static string SwitchOff;

        [Localizable ("fso_can_attack_all")]
        public static string CanAttackAll;

        [Localizable ("fso_can_attack_ground")]
        public static string CanAttackGround;

        [Localizable ("fso_can_attack_air")]
        public static string CanAttackAir;

        [Localizable ("fso_multitarget")]
        public static string Multitarget;

        [Localizable ("fso_singletarget")]
        public static string SingleTarget;

        [Localizable ("fso_donate_request_send")]
        public static string DonateRequestSent;

        [Localizable ("fso_accept")]
        public static string ButtonTextAccept;

        [Localizable ("fso_burst")]
        public static string ButtonTextBurst;

        [Localizable ("fso_boost_left")]
        public static string ButtonTextBoostLeft;

        [Localizable ("fso_cancel")]
        public static string ButtonTextCancel;

        [Localizable ("fso_collect")]
        public static string ButtonTextCollect;

        [Localizable ("fso_finish_now")]
        public static string ButtonTextFinishNow;

        [Localizable ("fso_gather")]
        public static string ButtonTextGather;

        [Localizable ("fso_info")]
        public static string ButtonTextInfo;

        [Localizable ("fso_move")]
        public static string ButtonTextMove;

        [Localizable ("fso_order")]
        public static string ButtonTextOrder;
        
        [Localizable ("fso_refuse")]
        public static string ButtonTextRefuse;

        [Localizable ("fso_repair")]
        public static string ButtonTextRepair;

        [Localizable ("fso_rearm")]
        public static string ButtonTextRearm;

        [Localizable ("fso_rearm_all")]
        public static string ButtonTextRearmAll;

        [Localizable ("fso_recharge")]
        public static string ButtonTextRecharge;

        [Localizable ("fso_recharge_all")]
        public static string ButtonTextRechargeAll;

        [Localizable ("fso_research")]
        public static string ButtonTextResearch;

        [Localizable ("fso_rotate_row")]
        public static string ButtonTextRotateRow;

        [Localizable ("fso_select_row")]
        public static string ButtonTextSelectRow;
    
        [Localizable ("fso_sell")]
        public static string ButtonTextSell;
        
        [Localizable ("fso_upgrade")]
        public static string ButtonTextUpgrade;

        [Localizable ("fso_upgrade_now")]
        public static string ButtonTextUpgradeNow;

        [Localizable("fso_request")]
        public static string ButtonRequest;

        [Localizable("fso_request_now")]
        public static string ButtonRequestNow;

        [Localizable("fso_full")]
        public static string ButtonFull;

        [Localizable("fso_request_now_title")]
        public static string RequestNowTitle;

        [Localizable("fso_request_now_msg")]
        public static string RequestNowMsg;
        
        [Localizable ("fso_reinforce")]
        public static string ButtonTextReinforce;

        [Localizable("fso_squad")]
        public static string ButtonTextSquad;
        [Localizable("fso_walls")]
        public static string WallsText;

        [Localizable ("fso_reload")]
        public static string ButtonTextReload;
        
        [Localizable("fso_create")]
        public static string ButtonTextCreate;
        
        [Localizable("fso_deploy")]
        public static string ButtonTextDeploy;
        
        [Localizable("fso_reclaim")]
        public static string ButtonTextReclaim;
  
        [Localizable("fso_statue_boost")]
        public static string ButtonTextStatueBoost;  
	
        [Localizable("fso_fully_loaded")]
        public static string ButtonTextFullyLoaded;

        [Localizable ("fso_heal")]
        public static string ButtonTextHeal;

        [Localizable ("fso_edit_base")]
        public static string EditBase;

        [Localizable ("fso_delete")]
        public static string Delete;
    }

    /// <summary>
    /// Settings-form texts with fsc_ keys, all null until assigned.
    /// </summary>
    public static class FormSettingsConstants
    {
        [Localizable("fsc_you_are_playing_galaxy_control")]
        public static string YouArePlayingGalaxyControl;

        [Localizable ("fsc_change_your_language")]
        public static string ChangeYourLanguage;

        [Localizable ("fsc_ios_message")]
        public static string IosMessage;

        [Localizable ("fsc_android_message")]
        public static string AndroidMessage;

        [Localizable ("fsc_music_and_sounds_label")]
        public static string MusicAndSoundLabel;

        [Localizable ("fsc_music_label")]
        public static string MusicLabel;

        [Localizable ("fsc_sfx_label")]
        public static string SfxLabel;

        [Localizable ("fsc_support_button_text")]
        public static string SupportButtonText;

        [Localizable ("fsc_faq_button_text")]
        public static string FaqButtonText;

        [Localizable ("fsc_about_button_text")]
        public static string AboutButtonText;

        [Localizable ("fsc_title_text")]
        public static string TitleText;

        [Localizable ("fsc_connect_to_facebook_button_text")]
        public static string ConnectToFacebookButtonText;

        [Localizable ("fsc_sign_in_with_google_button_text")]
        public static string SignInWithGoogleButtonText;

        [Localizable ("fsc_logout_button_text")]
        public static string LogoutButtonText;

        [Localizable ("fsc_disconnect_button_text")]
        public static string DisconnectButtonText;
    }

    /// <summary>
    /// Replay-sharing texts with fshr_ keys, all null until assigned.
    /// </summary>
    public static class FormSharingReplayConstants
    {
        [Localizable("fshr_title")]
        public static string TitleText;

        [Localizable ("fshr_share_to_squad")]
        public static string ShareToSquadText;

        [Localizable ("fshr_share_to_google")]
        public static string ShareToGoogleText;

        [Localizable ("fshr_share_to_twitter")]
        public static string ShareToTwitterText;

        [Localizable ("fshr_share_to_facebook")]
        public static string ShareToFacebookText;
    }

    /// <summary>
    /// SkipTutorial is null until assigned. DialogStrings.SkipTutorialTitle and
    /// SkipTutorialQuestion are separate fields with defaults.
    /// </summary>
    public static class FormSkipTutorialConstants
    {
        [Localizable("fstut_skip_text")]
        public static string SkipTutorial;
    }

    /// <summary>
    /// Task-manager texts with ftm_ keys, all null until assigned.
    /// </summary>
    public static class FormTaskManagerConstants
    {
        [Localizable("ftm_title")]
        public static string TitleText;

        [Localizable ("ftm_loading")]
        public static string LoadingText;

        [Localizable ("ftm_optional_button_text")]
        public static string OptionalButtonText;

        [Localizable ("ftm_achievements_text")]
        public static string AchievementsText;

        [Localizable ("ftm_recommended_achievements_text")]
        public static string RecommendedAchievementText;

        [Localizable ("ftm_rewards_label_text")]
        public static string RewardsLabelText;

        [Localizable ("ftm_campaign_label_text")]
        public static string CampaignLabelText;

        [Localizable ("ftm_start_button_text")]
        public static string StartButtonText;

        [Localizable ("ftm_offer_challenge_button_text")]
        public static string OfferChallengeButtonText;

        [Localizable ("ftm_offer_challenge_text")]
        public static string OfferChallengeText;
    }

    /// <summary>
    /// Technology-module texts, all null until assigned. Most keys begin with ftech_; the four
    /// statue reason texts use numeric keys.
    /// </summary>
    public static class FormTechLabConstants
    {
        [Localizable("ftech_title")]
        public static string TitleText;

        [Localizable ("ftech_enity_button_text")]
        public static string EnityButtonText;

        [Localizable ("ftech_shadow_button_text")]
        public static string ShadowButtonText;

        [Localizable ("ftech_spirit_button_text")]
        public static string SpiritButtonText;

        [Localizable ("ftech_impulse_button_text")]
        public static string ImpulseButtonText;

        [Localizable ("ftech_you_have_counter_text")]
        public static string YouHaveCounterText;

        [Localizable ("ftech_statue_placed_counter_text")]
        public static string StatuePlacedCounterText;

        /// <summary>
        /// The keys "5000", "5100", "5200" and "5300" equal ObjectsClassIds.EntityStatue,
        /// ImpulseStatue, SpiritStatue and ShadowStatue. These keys are literal strings, not built
        /// from those constants, so a changed id does not change the key.
        /// </summary>
        [Localizable ("5000")]
        public static string EnityStatuesReasonText;

        [Localizable ("5100")]
        public static string ImpulseStatuesReasonText;

        [Localizable ("5200")]
        public static string SpiritStatuesReasonText;

        [Localizable ("5300")]
        public static string ShadowStatuesReasonText;

        [Localizable ("ftech_time_counter_total_time_title_text")]
        public static string TimeCounterTotalTimeTitleText;

        [Localizable ("ftech_finish_sculpting_text")]
        public static string FinishSculptingText;

        [Localizable ("ftech_deploy_statue_button_text")]
        public static string DeployStatueButtonText;

        [Localizable ("ftech_reclaim_statue_button_text")]
        public static string ReclaimStatueButtonText;

        [Localizable ("ftech_deploy_to_get_bonus_text")]
        public static string DeployToGetBonusText;

        [Localizable ("ftech_reclaim_to_receive_text")]
        public static string ReclaimToReceiveText;

        [Localizable ("ftech_buff_description_text")]
        public static string BuffDescriptionCounterText;

        [Localizable ("ftech_statue_widget_error_description")]
        public static string StatueWidgetErrorDescription;

        [Localizable("ftech_research_time_estimate_label_text")]
        public static string ResearchTimeEstimateLabelText;

        [Localizable("ftech_research_reason_text")]
        public static string ResearchReasonText;
    }

    /// <summary>
    /// Except IconNotFoundText, each key is "fu_" followed by the field's own name, as in "fu_B"
    /// and "fu_days". M and m carry keys that differ only in letter case, which the default
    /// case-sensitive string comparer keeps apart. All fields are null until assigned.
    /// </summary>
    public static class FormUtilityConstants
    {
        [Localizable("fu_icon_not_found")]
        public static string IconNotFoundText;

        [Localizable("fu_B")]
        public static string B;

        [Localizable("fu_M")]
        public static string M;

        [Localizable("fu_K")]
        public static string K;

        [Localizable("fu_w")]
        public static string w;

        [Localizable("fu_d")]
        public static string d;

        [Localizable("fu_h")]
        public static string h;

        [Localizable("fu_m")]
        public static string m;

        [Localizable("fu_s")]
        public static string s;

        [Localizable("fu_day")]
        public static string day;

        [Localizable("fu_days")]
        public static string days;

        [Localizable("fu_hour")]
        public static string hour;

        [Localizable("fu_hrsp")]
        public static string hrsp;

        [Localizable("fu_minp")]
        public static string minp;

        [Localizable("fu_secp")]
        public static string secp;

        [Localizable("fu_ago")]
        public static string ago;
    }

    /// <summary>
    /// ReturnHome is null until assigned.
    /// </summary>
    public static class FormVisitConstants
    {
        [Localizable("fv_home_text")]
        public static string ReturnHome;
    }

    /// <summary>
    /// Hint texts with gui_hint_ keys, all null until assigned.
    /// </summary>
    public static class GuiHintsButtons
    {
        [Localizable("gui_hint_shield")]
        public static string HintShield;

        [Localizable ("gui_hint_redmin")]
        public static string HintRedmin;

        [Localizable ("gui_hint_minerals")]
        public static string HintMinerals;

        [Localizable ("gui_hint_uran")]
        public static string HintUranium;

        [Localizable ("gui_hint_drons")]
        public static string HintDrons;

        [Localizable ("gui_hint_level_new")]
        public static string HintLevel;

        [Localizable ("gui_hint_fame")]
        public static string HintFame;

        [Localizable ("gui_hint_gold_ore")]
        public static string HintGoldOre;

        [Localizable ("gui_hint_ship")]
        public static string HintShip;

        [Localizable ("gui_hint_army")]
        public static string HintArmy;
    }

    /// <summary>
    /// With no explicit values, Tank is 0 and Damager is 1. Because 0 is also default(HeroType), an
    /// unset HeroType reads as Tank. Inserting a member before Damager would renumber it.
    /// </summary>
    public enum HeroType
    {
        Tank,
        Damager
    }

    /// <summary>
    /// Lower-case words. An == comparison is case-sensitive, so "Divide" matches neither.
    /// </summary>
    public static class MathOperations
    {
        public const string Divide = "divide";
        public const string Multiply = "multiply";
    }

    /// <summary>
    /// Lower-case class names. Some repeat values used elsewhere: Perks and Units equal
    /// ProductionTypes.Perks and Units, Squad and Upgrade equal ActionNames.Squad and Upgrade. The
    /// string alone therefore does not show which table it came from.
    /// </summary>
    public static class ObjectClasses
    {
        public const string Collector = "collector";
        public const string Storage = "storage";
        public const string Upgradeable = "upgradeable";
        public const string Buildable = "buildable";
        public const string CommandCenter = "command_center";
        public const string Factory = "factory";
        public const string NewFactory = "new_factory";
        public const string UnitsLab = "units_lab";
        public const string Ship = "ship";
        public const string BrokenShip = "broken_ship";
        public const string MilitaryBase = "military_base";
        public const string BrokenMilitaryBase = "broken_mil_base";
        public const string RepairedMilitaryBase = "repaired_mil_base";
        public const string Wall = "wall";
        public const string Bomb = "bomb";
        public const string BombNew = "bomb_new";
        public const string Upgrade = "upgrade";
        public const string UpgShip = "upg_ship";
        public const string DronBay = "dron_bay";
        public const string Laboratory = "laboratory";
        public const string Obstacle = "obstacle";
        public const string Decor = "decor";
        public const string Factory_Upgradeable = "factory_upg";
        public const string Pirates = "pirates";
        public const string ResearchCenter = "research_center";
        public const string Statue = "statue";
        public const string TechLab = "tech_lab";
        public const string Heroplace = "heroplace";
        public const string Squad = "squad";
        public const string Asteroid = "asteroid";
        public const string PlayerAsteroid = "player_asteroid";
        public const string Healer = "healer";
        public const string Perks = "perks";
        public const string HeroPerks = "hero_perks";
        public const string Hero = "hero";
        public const string Units = "units";
        public const string LabUnit = "lab_unit";
        public const string Mine = "mine";
        public const string Bombshell = "bombshell";
        public const string RocketCharge = "rocket_charge";
        public const string BallisticMissile = "ballistic_missile";
        public const string ElectronicWarfare = "electronic_warfare";
    }

    /// <summary>
    /// Placement and deploy errors, all null until assigned. Most keys begin with err_oms_.
    /// </summary>
    public static class ObjectsManipulationStrings
    {
        [Localizable("err_oms_can_not_move_here")]
        public static string CanNotMoveHere;

        [Localizable ("err_oms_out_of_bounds")]
        public static string OutOfBounds;

        [Localizable ("err_oms_can_not_deploy_here")]
        public static string CanNotDeployHere;

        [Localizable ("err_oms_max_deployed_units_limit")]
        public static string MaxDeployedUnitsLimit;

        [Localizable ("err_oms_not_enough_energy")]
        public static string NotEnoughEnergy;

        [Localizable ("err_oms_perk_cooldown_active")]
        public static string PerkCooldownActive;

        [Localizable ("err_oms_select_unit_to_deploy")]
        public static string SelectUnitToDeploy;

        [Localizable ("err_oms_no_more_units_of_type")]
        public static string NoMoreUnitsOfType;
       
        [Localizable ("err_oms_no_more_units")]
        public static string NoMoreUnits;

        [Localizable ("err_oms_can_not_build_here")]
        public static string CanNotBuildHere;
    
    
        [Localizable ("err_oms_no_army")]
        public static string NoArmy;

        [Localizable ("err_select_hero_ability")]
        public static string SelectHeroAbility;
    }

    /// <summary>
    /// Two key strings. Renaming either means a value stored under the old text is no longer found.
    /// </summary>
    public static class PlayerKeys
    {
        public const string LAST_PERFORMANCE_STATUS_KEY = "last_performance_status";

        public const string FPS_COUNTER_KEY = "GI_DebugInfo_FPSInfo";
    }

    /// <summary>
    /// Both values also appear in ObjectClasses ("perks", "units").
    /// </summary>
    public static class ProductionTypes
    {
        public const string Perks = "perks";
        public const string Units = "units";
    }

    /// <summary>
    /// The keys here share no single prefix (campaign_name, quests_titles_*, quests_no_name,
    /// quests_undefined). Every field is null until assigned.
    /// </summary>
    public static class QuestsTitles
    {
        [Localizable ("campaign_name")]
        public static string CampaignName;

        [Localizable ("quests_titles_recommended_quest")]
        public static string RecommendedQuest;

        [Localizable ("quests_titles_quest")]
        public static string Quest;

        [Localizable ("quests_titles_campaign")]
        public static string Campaign;

        [Localizable ("quests_titles_achievement")]
        public static string Achievement;

        [Localizable ("quests_no_name")]
        public static string NoName;

        [Localizable ("quests_undefined")]
        public static string Undefined;
    }

    /// <summary>
    /// Shop texts, all null until assigned. Keys use shop_string_ up to RiseUserLevelFormat and
    /// shiw_ from MineralsCount on.
    /// </summary>
    public static class ShopStrings
    {
        [Localizable("shop_string_units_lab_more_factories")]
        public static string NeedMoreFactories;

        [Localizable ("shop_string_units_lab_more_factories_text")]
        public static string NeedMoreFactoriesText;

        [Localizable ("shop_string_shop_title")]
        public static string ShopTitle;

        [Localizable ("shop_string_level_format")]
        public static string LevelFormat;

        [Localizable ("shop_string_user_level_format")]
        public static string UserLevelFormat;

        [Localizable ("shop_string_build_more_com_cen_lev_format")]
        public static string BuildMoreCommandCenterLevelFormat;

        [Localizable ("shop_string_limit_reached_full")]
        public static string LimitReachedFull;

        [Localizable ("shop_string_limit_reached")]
        public static string LimitReached;

        [Localizable ("shop_string_wait_for_cooldown")]
        public static string WaitForCooldown;

        [Localizable ("shop_string_cant_get_more_than_limit")]
        public static string CantGetMoreThanLimit;

        [Localizable ("shop_string_collectors_are_filled")]
        public static string CollectorsAreFilled;

        [Localizable ("shop_string_storages_are_filled")]
        public static string StoragesAreFilled;

        [Localizable ("shop_string_unlock_com_cen_lev_format")]
        public static string UnlockCommandCenterLevelFormat;

        [Localizable ("shop_string_shop_category_disabled_format")]
        public static string ShopCategoryDisabledFormat;

        [Localizable ("shop_string_not_available")]
        public static string NotAvailable;

        [Localizable ("shop_string_item_is_locked_now")]
        public static string ItemIsLockedNow;

        [Localizable ("shop_string_rise_user_level_format")]
        public static string RiseUserLevelFormat;

        /// <summary>
        /// From here on the keys switch to the shiw_ prefix.
        /// </summary>
        [Localizable ("shiw_minerals_count")]
        public static string MineralsCount;

        [Localizable ("shiw_uraniums_count")]
        public static string UraniumsCount;

        [Localizable ("shiw_new_text")]
        public static string NewText;

        [Localizable ("shiw_cooldown_text")]
        public static string CooldownText;

        [Localizable ("shiw_available_text")]
        public static string AvailableText;

        [Localizable ("shiw_none_text")]
        public static string NoneText;

        [Localizable ("shiw_back_button_text")]
        public static string BackText;

        [Localizable ("shiw_ore_storage_needed_text")]
        public static string OreStorageNeededText;
    }


    public static class StatsFlags
    {
        public const string AppsFlyer = "appsflyer";
    }

    /// <summary>
    /// Switch-state sprite names, all starting with "bbl_". The heroplace and prismatic pairs use
    /// different names per state, while both ion cannon entries hold "bbl_air_ground".
    /// </summary>
    public static class SwitchButtonIcons
    {
        public const string HeroplaceIconIdSwitchOn = "bbl_heroes_defence";
        public const string HeroplaceIconIdSwitchOff = "bbl_heroes_sleep";
        public const string IonCannonIconIdSwitchOn = "bbl_air_ground";
        public const string IonCannonIconIdSwitchOff = "bbl_air_ground";
        public const string PrismaticIconIdMultitarget = "bbl_prismatic_massive_attack";
        public const string PrismaticIconIdSingletarget = "bbl_prismatic_attack";
    }

    /// <summary>
    /// MissionIdFormat is null until assigned, so passing it to string.Format before then throws
    /// ArgumentNullException.
    /// </summary>
    public static class TaskNames
    {
        [Localizable ("tn_mission_id_format")]
        public static string MissionIdFormat;
    }

    /// <summary>
    /// Section names in lower case. Reinforce ("reinforce") equals ActionNames.Reinforce, and
    /// SquadArmy differs from Army only by its "squad_" prefix.
    /// </summary>
    public static class WorldSections
    {
        public const string Map = "map";
        public const string Army = "army";
        public const string SquadArmy = "squad_army";
        public const string User = "user";
        public const string Quests = "quests";
        public const string Pve = "pve";
        public const string Tokens = "tokens";
        public const string FactoryUnits = "factory_units";
        public const string Reinforce = "reinforce";
        public const string Buffs = "buffs";
        public const string Heroes = "heroes";
    }
}
