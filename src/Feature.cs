/*
 * Decides per feature whether it is switched on, from a feature record fetched by name through
 * LibProcessor. FeatureAvailable rejects a missing record and a PerformanceMonitor status above
 * the record's performance_limit. It then reads a minimum build number stored under a key made of
 * the current platform and environment. The public accessors mostly wrap FeatureAvailable; some
 * first require a loaded Config or a given tutorial state, and a few skip the record entirely. Any
 * exception during the check is logged and the feature is treated as off.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Toggle features for build. Use Feature class for new features.
/// </summary>
public static class Feature {
    #region feauter keys
    /// <summary>
    /// The string values, not the constant names, must match the names in the feature records;
    /// DONT_FILL_GLYPHS_FOR_RESTORE's value differs from its name, so change values only together
    /// with the records.
    /// </summary>
    const string EARN_REDMINE = "earn_redmine";
    const string BEGINNERS_HELP_LIMIT_MESSAGE = "beginners_help_limit_message";
    const string DESKTOP_UI = "desktop_ui";
    const string BATTLE_SAVING = "battle_saving";
    const string CAMERA_HALT = "camera_halt";
    const string DRONE_BAY_BUFF = "drone_bay_buff";
    const string TUTORIAL_LESS_REQUESTS = "tutorial_less_requests";
    const string UNITS_RETURNED_BATTLE = "units_returned_battle";
    const string LOST_UNITS_SCROLL = "lost_units_scroll";
    const string BOOST = "boost";
    const string RATE_ME = "rate_me";
    const string SHADOWS = "shadows";
    const string DONT_FILL_GLYPHS_FOR_RESTORE = "dont_force_fill_glyphs_for_restote_font_texture";
    const string SF_DEBUG = "sf_debug";
    const string WALLS_FOR_URANIUM = "walls_for_uranium";
    const string LAST_TOUCH_CHECK = "last_touch_check";
    const string SMOOTH_MAP_BUILDINGS_INST = "smooth_map_objects_inst";
    const string ALLOW_TO_SAVE_MUTED_PLAYERS_FOR_CHAT = "save_muted_players_in_chat";
    const string USE_ANDROID_GAME_CREATION_FOR_INVITES = "use_android_game_creation_for_invites";
    const string WEBPLAYER_PUSHES_GENERATOR = "webplayer_pushes_generator";
    const string LOOT_IF_STARS = "loot_if_stars";
    const string GOLD_ORE_GUI = "gold_ore_gui";
    const string EDIT_MODE = "edit_mode";
    const string OUTBACK_HEIGHT = "outback_height";
    const string FX_SHARING = "fx_sharing";
    const string TWITTER = "twitter";
    const string SMOOTH_COUNTERS_ANIMATIONS = "smooth_counters_animations";
    const string MAPOBJECT_HIGHLIGHT_UNDER_MOUSE = "mapobject_highlight_under_mouse";
    #endregion
    #region API
    // 
    // Use for new features.
    // 
    // ALWAYS test server and all developers to avoid situation 
    // when someone disable some feature by "tuner" 
    // but it was crucial.
    // 
    // -1 to turn feature always off.
    const int ALWAYS_DISABLED = -1;

    // Tuner for performance.
    const int NO_PERFORMANCE_LIMIT = 999;

    #endregion API

    #region version check
    /// <summary>
    /// These suffixes form the second half of the per-platform key that a record's minimum build is
    /// stored under.
    /// </summary>
    const string PROD_SUFFIX = "prod";
    const string STAGE_SUFFIX = "stage";
    const string STAGE_URL = "http://stage-server.example";

    /// <summary>
    /// The key is the platform name, an underscore, then "prod" or "stage", so one record can hold
    /// a separate minimum build for every platform and environment pair.
    /// </summary>
    static string GetKey() {
        string server = Env();
        return string.Format("{0}_{1}", PlatformHelper.currentPlatform(), server);
    }

    public static string Env() {
        return IsItStage() ? STAGE_SUFFIX : PROD_SUFFIX;
    }

    /// <summary>
    /// Before App exists this answers false, so checks made that early use the prod key even on the
    /// stage server.
    /// </summary>
    public static bool IsItStage() {
        if(!App.isInstantinated) {
            return false;
        }
        return App.get.serverUrl == STAGE_URL;
    }

    /// <summary>
    /// Unlike IsItStage, this ignores the server URL and only checks whether the application's
    /// source value contains the stage app marker.
    /// </summary>
    public static bool IsItFBStageApp() {
        return UnityEngine.Application.srcValue.IndexOf("galaxycontrol_stage") != -1;
    }

    static bool FeatureAvailable(string featureName) {
        try {
			Dictionary<string, object> feature = LibProcessor.GetFeatureByName(featureName);
			if(feature == null) {
                return false;
            }
            // check performance restrictions
			int performanceLimit = (int)DictionaryUtils.GetValueOrDefault(feature, "performance_limit", NO_PERFORMANCE_LIMIT);
            if(!PerformanceMonitor.isInstantinated || PerformanceMonitor.get.CurrentStatus > performanceLimit) {
                return false;
            }
            // check platfrom \ build restrictions
            string key = GetKey();
			// A record with no entry for this platform and environment gets -1, which turns the
			// feature off.
			int version = (int)DictionaryUtils.GetValueOrDefault(feature, key, ALWAYS_DISABLED);
            // Example: an entry of 14900 exceeds 14878 and would disable the feature. But
            // VERSION_NUMBER equals ALWAYS_LATEST_BUILD (both 14878), so the second clause is
            // false and any entry other than -1 enables it.
            if(version == ALWAYS_DISABLED || (version > BuildSettings.VERSION_NUMBER && BuildSettings.VERSION_NUMBER != BuildSettings.ALWAYS_LATEST_BUILD) ) {
                return false;
            }
            return true;
        } catch (Exception e) {
            fxLog.Error(e);
        }
        return false;
    }
    #endregion

    #region public code
    public static bool EarnRedmine() {
        return FeatureAvailable(EARN_REDMINE);
    }

    /// <summary>
    /// Hide message "you have ultimate limit for beginners".
    /// </summary>
    public static bool BeginnersHelpLimitMessage() {
        return FeatureAvailable(BEGINNERS_HELP_LIMIT_MESSAGE);
    }

    /// <summary>
    /// Desktop 3d UI related things. Keeped here for history.
    /// </summary>
    public static bool DesktopUI() {
		return FeatureAvailable(DESKTOP_UI);
    }

    public static bool FxSharing() {
        return FeatureAvailable(FX_SHARING);

    }

    public static bool TwitterEnabled() {
		return FeatureAvailable(TWITTER);

    }

    /// <summary>
    /// Battle saving needs a loaded config and a completed tutorial before the record is consulted
    /// at all.
    /// </summary>
    public static bool BattleSaving() {
        if(!Config.isInstantinated || !Config.get.ConfigLoaded) {
            return false;
        }
        if(!LibModel.isInstantinated || !LibModel.get.TutorialCompleted()) {
            return false;
        }
        return FeatureAvailable(BATTLE_SAVING);
    }

    public static bool CameraHalt() {
        return FeatureAvailable(CAMERA_HALT);
    }

    public static bool DroneBayBuff() {
        return FeatureAvailable(DRONE_BAY_BUFF);
    }

    public static bool OutbackHeight() {
        if(!Config.isInstantinated || !Config.get.ConfigLoaded) {
            return false;
        }
        return FeatureAvailable(OUTBACK_HEIGHT);
    }

    /// <summary>
    /// This is the reverse of BattleSaving: it can only be on while the tutorial is not yet
    /// completed.
    /// </summary>
    public static bool TutorialLessRequests() {
        if(!Config.isInstantinated || !Config.get.ConfigLoaded) {
            return false;
        }
        if(!LibModel.isInstantinated || LibModel.get.TutorialCompleted()) {
            return false;
        }
        return FeatureAvailable(TUTORIAL_LESS_REQUESTS);
    }

    /// <summary>
    /// You unit body will stay at same place if you attack. 
    /// Creators of this game think it is a feature. 
    /// Ie repare when you cannot click on broken unit to repair it.
    /// Not used any more
    /// </summary>
    public static bool UnitsReturnedBattle() {
        // The answer is fixed and the record is never read, so no server setting can switch this
        // off.
        return true;
    }

    public static bool LostUnitsScroll() {
        return FeatureAvailable(LOST_UNITS_SCROLL);
    }

    public static bool Boost() {
        return FeatureAvailable(BOOST);
    }

    public static bool RateMe() {
        return FeatureAvailable(RATE_ME);
    }

    public static bool ShadowsEnabled() {
        return FeatureAvailable(SHADOWS);
    }

    public static bool DontFillGlyphsAfterPauseEnabled() {
        if(!Config.isInstantinated || !Config.get.ConfigLoaded) {
            return false;
        }
        return FeatureAvailable(DONT_FILL_GLYPHS_FOR_RESTORE);
    }

    public static bool SFDebug() {
        return FeatureAvailable(SF_DEBUG);
    }

    public static bool WallsForUranium() {
        return FeatureAvailable(WALLS_FOR_URANIUM);
    }

    public static bool LastTouchCheck() {
        return FeatureAvailable(LAST_TOUCH_CHECK);
    }

    public static bool SmoothMapObjectsInst() {
        return FeatureAvailable(SMOOTH_MAP_BUILDINGS_INST);
    }

    public static bool SaveToPrefMutedPlayersInChat() {
        return FeatureAvailable(ALLOW_TO_SAVE_MUTED_PLAYERS_FOR_CHAT);
    }

    public static bool WebplayerPushesGenerator() {
        if(!Config.isInstantinated || !Config.get.ConfigLoaded) {
            return false;
        }
        return FeatureAvailable(WEBPLAYER_PUSHES_GENERATOR);
    }

    /// <summary>
    /// No feature record is read here. The result is true only with a loaded config, an existing
    /// LibModel, no streaming defence and an unfinished tutorial.
    /// </summary>
    public static bool LeaveUnitsBodies() {
        if(!Config.isInstantinated || !Config.get.ConfigLoaded) {
            return false;
        }
        if(!LibModel.isInstantinated) {
            return false;
        }
        if(LibModel.get.StreamingDefence || LibModel.get.TutorialCompleted()) {
            return false;
        }
        return true;
    }

    public static bool LootIfStars() {
        return FeatureAvailable(LOOT_IF_STARS);
    }

    public static bool SmoothCountersAnimations() {
        return FeatureAvailable(SMOOTH_COUNTERS_ANIMATIONS);
    }

    public static bool GoldOreGUI() {
        if(!LibModel.isInstantinated || !App.isInstantinated) {
            return false;
        }
		// The user's upgrade entry gives a config item code, whose item then supplies the current
		// storage level.
		int uraniumStorageCode = LibModel.get.Get("user", "upgrades", 40100.ToString());
		Dictionary<string, object> uraniumStorageItem = LibProcessor.GetConfigItemByCode(uraniumStorageCode);
		// When no config item matches the code, the method returns true without consulting the
		// feature record or the level.
		if(uraniumStorageItem == null) {
            return true;
        }
		// A missing level counts as 0, so the feature stays off unless the configured gold ore
		// storage level is 0 or lower.
		int currentLevel = (int)DictionaryUtils.GetValueOrDefault(uraniumStorageItem, "level", 0);
        return FeatureAvailable(GOLD_ORE_GUI) && 
            currentLevel >= ConfigConstants.gold_ore_storage_cc_level;
    }

    public static bool MapObjectHighlightUnderMouse() {
        if(!Config.isInstantinated || !Config.get.ConfigLoaded) {
            return false;
        }
        return FeatureAvailable(MAPOBJECT_HIGHLIGHT_UNDER_MOUSE);
    }

    public static bool EditMode() {
        return FeatureAvailable(EDIT_MODE);
    }

    /// <summary>
    /// These two keys are passed inline rather than through the constants above, so the same
    /// string-matching rule applies to the literals.
    /// </summary>
    public static bool AsteroidCampaign() {
        return FeatureAvailable("asteroid_campaign");
    }

    public static bool Intro() {
        return FeatureAvailable("intro");
    }
	#endregion
}
