using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Ionic.Zlib;

/// <summary>
/// A protocol key and IV made by the test itself, put where ProtocolCipher keeps the key it would have loaded
/// (its private static _key and _iv), and the same AES-CBC + gzip encodings for the test server's side.
/// </summary>
public static class TestCipher
{
    public static readonly byte[] Key = RandomNumberGenerator.GetBytes(32);
    public static readonly byte[] IV = RandomNumberGenerator.GetBytes(16);

    /// <summary>Makes ProtocolCipher ready with the test key, as its Init does with the loaded one.</summary>
    public static void Use()
    {
        Set("_key", Key);
        Set("_iv", IV);
        ProtocolCipher.initialized = true;
    }

    /// <summary>A new scene with the test key, and no stats posts to the build's server.</summary>
    public static void Start()
    {
        TestHost.NewScene();
        Use();
        StatUtils.DisableStats = true;
    }

    /// <summary>Undoes Start and a test server's URL.</summary>
    public static void End()
    {
        App.customServerUrlFromURLSCHEME = null;
        StatUtils.DisableStats = false;
        Clear();
    }

    /// <summary>No key yet: callers wait for the protocol, as on a device before Init ends.</summary>
    public static void Clear()
    {
        Set("_key", null);
        Set("_iv", null);
        ProtocolCipher.initialized = false;
    }

    public static byte[] Encrypt(byte[] plain)
    {
        return CryptoUtils.EncryptBytesToBytes_Aes(plain, Key, IV);
    }

    public static byte[] Decrypt(byte[] cipher)
    {
        return CryptoUtils.DecryptBytesFromBytes_Aes(cipher, Key, IV);
    }

    /// <summary>The ZSecure body: gzip, then AES.</summary>
    public static byte[] Seal(string json)
    {
        return Encrypt(GZipStream.CompressString(json));
    }

    public static string Open(byte[] body)
    {
        return GZipStream.UncompressString(Decrypt(body));
    }

    static void Set(string field, byte[] value)
    {
        typeof(ProtocolCipher).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
    }
}
