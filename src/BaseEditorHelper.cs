/*
 * Keeps the base editor state as a JSON string in PlayerPrefsManager. The key is the user name
 * plus a shared suffix when UserInfo exists and has a name, and the plain shared key otherwise.
 * Reads prefer the per-user key and fall back to the shared key. Saving and resetting blank the
 * shared key first, so older shared state is not picked up again. An empty string stands for no
 * saved state.
 */
using System;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;

public class BaseEditorHelper
{
    public const string HAS_SAVED_STATE_PARAM = "has_saved_state";
    public const string BASE_EDITOR_STATE_KEY = "base_editor_state";
    private const string AT_KEY = "base_edit_started_at";

    private static bool HasSavedStateOldKey()
    {
        return !string.IsNullOrEmpty(PlayerPrefsManager.GetString(BASE_EDITOR_STATE_KEY));
    }

    private static bool HasSavedStateNewKey()
    {
        return !string.IsNullOrEmpty(PlayerPrefsManager.GetString(GetBaseEditorStateKey()));
    }

    public static bool HasSavedState()
    {
        if (HasSavedStateNewKey())
        {
            return true;
        }
        else
        {
            return HasSavedStateOldKey();
        }

    }

    public static string GetBaseEditorStateKey()
    {
        // Without a user, both keys are the same entry, so the new-key and old-key checks read the
        // same value.
        if (!MonoSingleton<UserInfo>.isInstantinated || string.IsNullOrEmpty(MonoSingleton<UserInfo>.get.userName))
        {
            return BASE_EDITOR_STATE_KEY;
        }
        return MonoSingleton<UserInfo>.get.userName + BASE_EDITOR_STATE_KEY;
    }

    internal static void SaveBaseEditState(Dictionary<string, object> state)
    {
        ResetSavedStateWithOldKey();

        PlayerPrefsManager.SetString(GetBaseEditorStateKey(), JsonWriter.Serialize(state));
    }

    internal static Dictionary<string, object> GetBaseEditState()
    {
        if (!HasSavedState())
        {
            return null;
        }

        // A failed deserialization is logged and returns null, the same result as having no saved
        // state.
        try
        {
            if (HasSavedStateNewKey())
            {
                return JsonReader.Deserialize<Dictionary<string, object>>(PlayerPrefsManager.GetString(GetBaseEditorStateKey()));
            }
            return JsonReader.Deserialize<Dictionary<string, object>>(PlayerPrefsManager.GetString(BASE_EDITOR_STATE_KEY));
        }
        catch (Exception e)
        {
            fxLog.Error("BaseEditorHelper -> GetBaseEditState", "Error during editor saved state deserialization. e.Message = " + e.Message);
            return null;
        }
    }

    private static void ResetSavedStateWithOldKey()
    {
        PlayerPrefsManager.SetString(BaseEditorHelper.BASE_EDITOR_STATE_KEY, string.Empty);
    }

    internal static void ResetSavedState()
    {
        ResetSavedStateWithOldKey();

        PlayerPrefsManager.SetString(GetBaseEditorStateKey(), string.Empty);
    }
}
