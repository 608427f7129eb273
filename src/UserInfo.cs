using System;

/// <summary>
/// The player's profile as the client shows it: the identity the server knows the player by, and the name,
/// stats, resources and limits copied from the model after each sync (App.FillUserInfo, MapView), plus the
/// profile of the base being visited.
/// </summary>
public class UserInfo : MonoSingleton<UserInfo>
{
	public const string PREFS_KEY_ALREADY_CHOSEN_ACCOUNT = "already_chosen_account";
	public const string LOCALE_SET_KEY = "locale_set";

	const string PREFS_KEY_PREFERED_USER_ID = "prefered_user_id";
	const string PREFS_KEY_HAD_SUCCESSFUL_GC_LOGIN = "had_successful_gc_login";

	/// <summary>
	/// The user id sent with every request; null until restorePreferedIdentifier has run.
	/// </summary>
	public string uniqueIdentifier;

	public string userName;
	public string admin_id;
	public string fb_id;
	public string gc_id;
	public bool global_chat_banned;

	//---Stats---
	public int level;
	public int fame;
	public int experience;
	public int win_attacks;

	//---Resources---
	public int energy;
	public int minerals;
	public int uranium;
	public int spice;
	public int gold_ore;
	public int builders;

	//---Limits---
	public int mineralsLimit;
	public int uraniumLimit;
	public int goldOreLimit;
	public int buildersLimit;

	//---Crystals---
	public int entity_fr;
	public int entity_sh;
	public int entity_cr;
	public int impulse_fr;
	public int impulse_sh;
	public int impulse_cr;
	public int spirit_fr;
	public int spirit_sh;
	public int spirit_cr;
	public int shadow_fr;
	public int shadow_sh;
	public int shadow_cr;
	public int statue_booster;

	//---Visited base---
	public string visitUserName;
	public int visitUserLevel;
	public string visitSquadName;
	public SyncData.Badge visitSquadBadge;

	/// <summary>
	/// Whether a Google Play Games sign-in has succeeded on this device; kept in PlayerPrefs, so the next
	/// start signs in again without asking.
	/// </summary>
	public bool had_successful_gc_login
	{
		get { return PlayerPrefsManager.GetInt(PREFS_KEY_HAD_SUCCESSFUL_GC_LOGIN) == 1; }
		set { PlayerPrefsManager.SetInt(PREFS_KEY_HAD_SUCCESSFUL_GC_LOGIN, value ? 1 : 0); }
	}

	/// <summary>
	/// Sets uniqueIdentifier to the account chosen earlier on this device (setPreferedUserId), or else to the
	/// device's own id, then calls cb.
	/// </summary>
	public void restorePreferedIdentifier(Action cb)
	{
		PlayerPrefsManager.GetStringEncrypted(PREFS_KEY_PREFERED_USER_ID, (string id) => {
			if (string.IsNullOrEmpty(id))
			{
				id = MonoSingleton<UIDHelper>.get.ODIN2();
			}
			uniqueIdentifier = id;
			fxLog.Debug(this, "User id: " + uniqueIdentifier);
			if (cb != null)
			{
				cb();
			}
		});
	}

	/// <summary>
	/// Makes id the account of this device from now on, then calls cb.
	/// </summary>
	public void setPreferedUserId(string id, Action cb)
	{
		uniqueIdentifier = id;
		PlayerPrefsManager.SetStringEncrypted(PREFS_KEY_PREFERED_USER_ID, id, cb);
	}
}
