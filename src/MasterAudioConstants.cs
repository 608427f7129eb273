/*
 * Central table of audio names and global sound switches. The enum's member names double as
 * playlist names: AvailablePlaylistsEnumStr turns a member into its identifier text, which
 * MusicManager passes to MasterAudio.ChangePlaylistByName. The string constants hold sound names
 * and name fragments as text. A static flag, toggled by EnableSounds and DisableSounds, gates
 * MasterAudioHelper's playback. SetGlobalSFXValue and the pause and resume methods reach
 * MasterAudio's master volume and PrismaticRayViewController's sound directly, without reading
 * that flag.
 */
using UnityEngine;
using System;

public static class MasterAudioConstants
{
	/// <summary>
	/// Member names are the playlist names themselves, so renaming a member changes which playlist
	/// is requested; for example, battle yields the text "battle".
	/// </summary>
	public enum AvailablePlaylistsEnum
	{
		ambient,
		victory,
		defeat,
		builder,
		battle,
		scan
	}

	/// <summary>
	/// Returns the member's name through Enum.GetName. It starts from "ambient" so that if the call
	/// throws, the warning and error are logged and ambient's name is returned instead.
	/// </summary>
	public static string AvailablePlaylistsEnumStr( AvailablePlaylistsEnum e )
	{
		string value = "ambient";
		try
		{
			value = Enum.GetName( typeof( AvailablePlaylistsEnum ), e );
		}
		catch( Exception ex )
		{
			fxLog.Warn( "MasterAudioConstants -> AvailablePlaylistsEnumStr", "Failed to cast " + e + " to AvailablePlaylistsEnum" );
			fxLog.Error( ex );
		}
		return value;
	}
	
	/// <summary>
	/// Sound and event names stored as lowercase snake_case text. An identifier and its text do not
	/// always match: TapUraniumCollector holds "tap_uranium_storage" and TapResourse holds
	/// "tap_resource", so search by value when tracing a sound.
	/// </summary>
	public const string Activation 					= "activation";

	public const string Triggered 					= "triggered";

	public const string AmbiencePlanet 				= "ambience_planet";

	public const string BuildingProcessComplete 	= "building_complete";

	public const string BuildingProcessStart 		= "building_start";

	public const string ButtonClick 				= "button_click";

	public const string BuyRubin 					= "buy_rubin";

	public const string ChangeResources 			= "change_resources";

	public const string Close 						= "close";

	public const string Collect 					= "collect";

	public const string CleanOver 					= "clean_over";

	public const string CleanStarted 				= "clean_started";

	public const string CleanSpiceFound 			= "clean_spice";

	public const string Destroy 					= "destroy";

	public const string Death 						= "death";

	public const string Defeat 						= "defeat";

	public const string Explosion 					= "explosion";

	public const string LevelUp 					= "level_up";

	public const string Open 						= "open";
	
	public const string NpcDialog 					= "npc_dialog";

	public const string Over 						= "over";

	public const string Placed 						= "placed";

	public const string Jump 						= "jump";

	public const string PlacedDenied 				= "placed_denied";

	public const string Repair 						= "repair";

	public const string Ready 						= "ready";

	public const string Rubin 						= "rubin";

	public const string SelfDestroy 				= "self_destroy";

	public const string ShotAir 					= "shot_air";

	public const string Shot 						= "shot";

	public const string Star 						= "star";
public const string Start 			= "start";

	public const string Steal 						= "steal";

	public const string Take 						= "take";

	public const string TapCasual 					= "tap_casual";

	public const string TapMilitary 				= "tap_military";

	public const string TapResourse 				= "tap_resource";

	public const string TapObstacle 				= "tap_obstacle";

	public const string TapUniversal 				= "tap_universal";

	public const string TapWall 					= "tap_wall";

	public const string ProcessComplete 			= "process_complete";

	public const string DissectionStatue 			= "dissection_statue";

	public const string Healing 					= "healing";

	public const string Deploy 						= "deploy";

	public const string AchievedMission     		= "achieved_mission";

	public const string AccelerationCrystals     	= "acceleration_crystals";

	public const string TapCommandCenter     		= "tap_command_center";

	public const string TapSquadBase     			= "tap_squad_base";

	public const string TapFactory     				= "tap_factory";

	public const string TapDataCenter     			= "tap_data_center";

	public const string TapLaboratory     			= "tap_laboratory";

	public const string TapLaboratoryResearch     	= "tap_laboratory_research";

    public const string TapShip                     = "tap_ship";

	public const string TapAtlasHeroplace     		= "tap_atlas_heroplace";

    public const string TapKratosHeroplace          = "tap_kratos_heroplace";

	public const string TapDroneBay     			= "tap_drone_bay";

	public const string TapMine     				= "tap_mine";

	public const string TapUraniumCollector     	= "tap_uranium_storage";

	public const string TapUraniumReactor     		= "tap_uranium_reactor";

	public const string TapMineralStorage     		= "tap_minerals_storage";

	public const string TapGoldOreStorage     		= "tap_gold_ore_storage";
	
	public const string TapHeroplace     			= "tap_heroplace";	

	public const string Victory						= "victory";

	public const string MessageRecd					= "message_recd";

	public const string MessageSent					= "message_sent";

	public const string MessageHelp					= "message_help";

	public const string TextOutput					= "text_output";

	/// <summary>
	/// These five hold single group words rather than full sound names, as does
	/// BULLET_SOUND_POSTFIX below.
	/// </summary>
	public const string GuiPostPref					= "gui";

	public const string BuildingsPostPref			= "buildings";

	public const string UnitsPref					= "units";

	public const string ObstaclesPref				= "obstacles";

	public const string PerksPref					= "perks";

	public const string ControlHero					= "control_hero";

	public const string BULLET_SOUND_POSTFIX			= "bullet";

    public const string UseSpecialAbility           = "use_special_ability";

    /// <summary>
    /// Static switch, on by default. MasterAudioHelper checks it through SoundsEnabled before each
    /// play and returns silently when it is off.
    /// </summary>
    private static bool _soundsEnabled = true;

    public static bool SoundsEnabled()  { return _soundsEnabled; }

    public static void EnableSounds()   { _soundsEnabled = true; }

    public static void DisableSounds()  { _soundsEnabled = false; }

    /// <summary>
    /// Applies one value in two places, MasterAudio's master volume and
    /// PrismaticRayViewController's global sound volume, so both stay at the same level.
    /// </summary>
    public static void SetGlobalSFXValue( float in_value )
    {
        MasterAudio.MasterVolumeLevel   = in_value;

        PrismaticRayViewController.SetGlobalSoundVolume( in_value );
    }

    /// <summary>
    /// Pause and resume here only fade PrismaticRayViewController's sound out or in; MasterAudio
    /// playback and the _soundsEnabled flag are left as they are.
    /// </summary>
    public static void PauseGlobalSFX()
    {
        PrismaticRayViewController.FadeinFadeoutPrismaticsSound( false );
    }

    public static void ResumeGlobalSFX()
    {
        PrismaticRayViewController.FadeinFadeoutPrismaticsSound( true );
    }
}
