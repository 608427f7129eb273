/*
 * Tests what the client keeps between runs by driving the real singletons against a local
 * TestServer, whose request bodies and served files are sealed and opened with TestCipher. Each
 * test runs between TestCipher.Start in the constructor and TestCipher.End in Dispose. The actions
 * test saves queued commands, calls Host.Reset to stand for a restart, and then checks that the
 * commands ride on the next need_world request. The config test checks the cache file and the MD5
 * match, and the preference tests check encrypted values and unreadable input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;
using Xunit;

/// <summary>
/// What the client keeps on the device: unsent actions (fxStorage over EncryptedFile), the config file cache, and
/// the encrypted PlayerPrefs values.
/// </summary>
public class PersistenceTests : IDisposable
{
    /// <summary>
    /// A fixed identifier, so the actions file name built from its MD5 is the same before and after
    /// the restart.
    /// </summary>
    const string Uid = "abcdef0123456789";

    public PersistenceTests()
    {
        TestCipher.Start();
    }

    public void Dispose()
    {
        TestCipher.End();
    }

    /// <summary>
    /// Called again after Host.Reset, so the restarted app reads the same identifier.
    /// </summary>
    static void StartApp()
    {
        // App disabled: its Start (the real first sync) stays out; the singletons it reads are set by hand.
        new GameObject("App").AddComponent<App>().enabled = false;
        UserInfo.get.uniqueIdentifier = Uid;
    }

    [Fact]
    public void UnsentActionsAreSavedAndSentWithTheNextNeedWorldRequest()
    {
        StartApp();
        // server-type commands are not kept
        Config.get.LoadFromJSON("{\"configs\":{\"action_types\":{\"server\":[\"scan\"]}}}");
        SyncQueue.get.SendAction(new SyncData.SystemRequest
        {
            actions = new List<Dictionary<string, object>>
            {
                new Dictionary<string, object> { { "cmd", "build" }, { "x", 3 } },
                new Dictionary<string, object> { { "cmd", "scan" } },
            },
        });
        SyncQueue.get.FlushActions();
        // The file name holds the MD5 of Uid, and the check below shows that "build" is not
        // written in readable text.
        string saved = Application.persistentDataPath + "/actions_v3." + StringUtils.GetMD5FromString(Uid) + ".json";
        Assert.True(TestServer.Pump(() => File.Exists(saved)));
        Assert.DoesNotContain("build", Encoding.UTF8.GetString(File.ReadAllBytes(saved)));

        // the app starts again on the same device
        Host.Reset();
        StartApp();
        string sent = null;
        // The server answers 500 with an empty body; the test only needs the request body, which
        // it opens with TestCipher.
        using (TestServer server = new TestServer(r => { sent = TestCipher.Open(r.Body); return Tuple.Create(500, new byte[0]); }))
        {
            App.customServerUrlFromURLSCHEME = server.Url;
            App.get.SendNeedWorldRequest(true);

            Assert.True(TestServer.Pump(() => sent != null));
        }
        Dictionary<string, object> request = JsonReader.Deserialize<Dictionary<string, object>>(sent);
        Assert.Equal(1, request["need_world"]);
        Assert.Equal(true, request["saved_commands"]);
        // Only "build" comes back, because the config listed "scan" as a server action type, so it
        // was never saved.
        Assert.Equal(-1, request["request_num"]);
        Dictionary<string, object> action = Assert.Single((Dictionary<string, object>[])request["actions"]);
        Assert.Equal("build", action["cmd"]);
        Assert.Equal(3, action["x"]);
    }

    [Fact]
    public void TheConfigIsDownloadedOnceThenReadFromTheCacheWhileTheMd5Matches()
    {
        byte[] file = TestCipher.Seal("{\"configs\":{\"items\":{\"40101\":{\"code\":40101,\"classes\":[\"command_center\"]}}}}");
        // Lowercase hex MD5 of the sealed bytes as served; the second load passes it as the
        // expected hash.
        string md5 = Convert.ToHexString(MD5.HashData(file)).ToLowerInvariant();
        using (TestServer server = new TestServer(r => Tuple.Create(200, file)))
        {
            // The hash "stale" does not match, so the config is downloaded and written
            // byte-for-byte to the cache file checked below.
            Job first = Job.make(Config.get.LoadMainConfig(server.Url, "/config/main", "stale"), true);
            Assert.True(TestServer.Pump(() => !first.running));
            Assert.True(Config.get.ConfigLoaded);
            Assert.Equal(new List<string> { "40101" }, Config.get.classToCode["command_center"]);
            Assert.Equal(file, File.ReadAllBytes(Application.persistentDataPath + "/cached_config_v4.json"));

            // Clearing the flag forces a second load, and since the hash now matches, it is read
            // from the cache, so the server sees one request.
            Config.get.ConfigLoaded = false;
            Job second = Job.make(Config.get.LoadMainConfig(server.Url, "/config/main", md5), true);
            Assert.True(TestServer.Pump(() => !second.running));

            Assert.True(Config.get.ConfigLoaded);
            Assert.Equal(md5, Config.get.ConfigHash);
            Assert.Single(server.Requests);
        }
    }

    [Fact]
    public void EncryptedPreferencesRoundTrip()
    {
        PlayerPrefsManager.SetStringEncrypted("token", "secret value", null);
        // The stored PlayerPrefs string must not contain the plain text.
        Assert.DoesNotContain("secret", PlayerPrefs.GetString("token"));

        string value = null;
        PlayerPrefsManager.GetStringEncrypted("token", v => value = v);
        Assert.Equal("secret value", value);
    }

    [Theory]
    [InlineData("not-base64!", null)]
    [InlineData("AAAAAAAAAAAAAAAAAAAAAA==", null)]
    [InlineData("", "")]
    public void UnreadablePreferencesGiveNull(string stored, string expected)
    {
        // A non-base64 string and a base64 string the manager cannot read both give null, while an
        // empty stored string gives an empty string; the "unset" start shows the callback ran.
        PlayerPrefs.SetString("token", stored);
        string value = "unset";
        PlayerPrefsManager.GetStringEncrypted("token", v => value = v);
        Assert.Equal(expected, value);
    }
}
