/*
 * Saves objects as JSON through EncryptedFile and loads them back, handing the result to a
 * callback.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Collections;
using UnityEngine;

using Pathfinding.Serialization.JsonFx;

public class fxStorage : MonoBehaviour
{
    public static IEnumerator SerializeJSONToStorage(string path, object data)
    {
        string dataJSON = JsonWriter.Serialize(data);

        bool waiting = true;
        // EncryptedFile reports completion through the callback, so the coroutine polls once per
        // frame until it clears waiting.
        EncryptedFile.SaveData(path, dataJSON, () => { waiting = false; });
        while(waiting) yield return null;

        fxLog.Debug ("fxStorage -> SerializeJSONToStorage", "===DATA SAVED TO DISC===");
    }

    public static void DeserializaJSONFromStorage<T>(string path, Action<T> cb) where T : class
    {
        // A missing file reports null right away, without calling EncryptedFile.
        if(!File.Exists(path))
        {
            cb(null);
            return;
        }

        EncryptedFile.LoadData (path, (string dataStr) => {
            T data = null;
            try
            {
                // Empty content or a JSON error also gives null, and the callback still runs once.
                if (!String.IsNullOrEmpty(dataStr))
                    data = JsonReader.Deserialize<T>(dataStr);
            }
            catch(Exception ex)
            {
                fxLog.Error (ex);
            }

            fxLog.Debug ("fxStorage -> DeserializaJSONFromStorage", "===DATA LOADED FROM DISC===");
            cb(data);
        });
    }
}
