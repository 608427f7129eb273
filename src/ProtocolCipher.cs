using System.Collections;
using System.Security.Cryptography;
using System.Text;
using System.Linq;
using System;

using UnityEngine;

public class ProtocolCipher : MonoSingleton<ProtocolCipher> {
    private static byte[] _key = null;
    private static byte[] _iv;
    public static bool initialized = false;

    private IEnumerator GetKey(char radix, char mask, Action<string> cb) {
        string key = null;

#if UNITY_ANDROID
		fxLog.Debug(this, "UNITY_ANDROID");
		TextAsset bindata = Resources.Load("PTextureA") as TextAsset;
		fxLog.Debug(this, "Asset bundle loaded");
		AssetBundleCreateRequest request = AssetBundle.CreateFromMemory (bindata.bytes);
		request.priority = 2147483547;
		bool done = request.isDone;
		while (!done) {
			done = request.isDone;
			yield return null;
		}
		AssetBundle bundle = request.assetBundle;
		TextAsset text = (TextAsset)bundle.Load("Crypt", typeof(TextAsset));
		UTF8Encoding enc = new UTF8Encoding ();
		key = enc.GetString (text.bytes, 0, 96);
		int w = (mask - 89);
		var res = string.Join (string.Empty,
			Enumerable
				.Range (0, key.Length)
				.Where (x => x % (w >> 4) == 0)
				.Select (x => (Convert.ToInt32 (key.Substring (x, w << (radix - 8) >> 12), radix) ^ mask).ToString (new string (Convert.ToChar (88), 1)))
				.ToArray ());
		cb(res);
#endif
        yield return null;
    }

    private IEnumerator Init() {
        bool wait = true;
        string data = null;
        while (wait) {
            yield return StartCoroutine(GetKey ('\x10', 'y', (string res) => {
                data = res;
                wait = false;
            }));
        }
        if (data == null || data.Length < 96) {
            fxLog.Fatal(this, "Can't get key");
            yield break;
        }
        _key = StringUtils.HexToByteArray (data.Substring (0, 64));
        _iv = StringUtils.HexToByteArray (data.Substring (64, 32));
        initialized = true;
    }

    private void Awake() {
        StartCoroutine (Init ());
    }

    private IEnumerator waitForProtocolInitialization(Action cb)
    {
        fxLog.Debug(this, "Wating for secure protocol to initialize");
        bool protocolInitialized = initialized;
        while (!protocolInitialized)
        {
            protocolInitialized = initialized;
            yield return null;
        }

        cb();
    }

    public void waitForProtocolOrExecuteImmediately(Action cb)
    {
        if (initialized) 
        {
            cb();
        }
        else
        {
            fxLog.Debug(this, "Waiting for cipher to initialze");
            StartCoroutine (waitForProtocolInitialization(cb));
        }
    }

    public void Encrypt(string plaintext, Action<byte[]> ciphertext)
    {
        try{
            ciphertext(CryptoUtils.EncryptStringToBytes_Aes(plaintext, _key, _iv));
        } catch(Exception ex) {
            fxLog.Error(ex);
            ciphertext(null);
        }
    }

    public void Encrypt(byte[] plaintext, Action<byte[]> ciphertext)
    {
        try{
            ciphertext (CryptoUtils.EncryptBytesToBytes_Aes(plaintext, _key, _iv));
        } catch(Exception ex) {
            fxLog.Error(ex);
            ciphertext (null);
        }
    }

    public void Decrypt(byte[] data, Action<string> cb)
    {
        try
        {
            cb(CryptoUtils.DecryptStringFromBytes_Aes (data, _key, _iv));
        }
        catch (Exception ex) 
        {
            fxLog.Error (ex);
            cb(null);
        }
    }

    public void Decrypt(byte[] data, Action<byte[]> cb) 
    {
        try {
            cb(CryptoUtils.DecryptBytesFromBytes_Aes (data, _key, _iv));
        } catch(Exception ex) {
            fxLog.Error(ex);
            cb(null);
        }
    }
}
