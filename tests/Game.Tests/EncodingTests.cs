/*
 * Checks the two encodings the client's links rest on: standard base64 turned url-safe and back,
 * and the data parameter of a URL-scheme link, which is UTF-8 JSON encrypted with the test key and
 * then url-safe encoded. The link tests pass URLSchemeManager.update a whole link, then read what
 * it left on App, UserInfo and the manager.
 */
using System;
using System.Text;
using UnityEngine;
using Xunit;

/// <summary>
/// The encodings the protocol rests on: url-safe base64 and the URL scheme's encrypted data param.
/// </summary>
public class EncodingTests : IDisposable
{
    public EncodingTests()
    {
        // Every test runs with the test key set, since the data parameter is encrypted with it;
        // Dispose ends it again.
        TestCipher.Start();
    }

    public void Dispose()
    {
        TestCipher.End();
    }

    [Theory]
    [InlineData(new byte[] { 0xff }, "_w")]
    [InlineData(new byte[] { 0xfb, 0xff }, "-_8")]
    [InlineData(new byte[] { 0xfb, 0xff, 0xbf }, "-_-_")]
    public void UrlSafeBase64RoundTrips(byte[] data, string urlSafe)
    {
        // The expected forms hold '-' and '_' and no '=' padding, so this checks both the alphabet
        // swap and the dropped padding.
        Assert.Equal(urlSafe, CryptoUtils.ConvertBase64ToUrlFriendly(Convert.ToBase64String(data)));
        Assert.Equal(data, CryptoUtils.ConvertFromBase64Safely(CryptoUtils.ConvertBase64FromUrlFriendly(urlSafe)));
    }

    static string DataParam(string json)
    {
        // The same steps as a link's sender: JSON to UTF-8, encrypted with the test key, base64,
        // then url-safe.
        return CryptoUtils.ConvertBase64ToUrlFriendly(Convert.ToBase64String(TestCipher.Encrypt(Encoding.UTF8.GetBytes(json))));
    }

    [Fact]
    public void TheUrlSchemeDataParamPointsTheClientAtAnotherServer()
    {
        // A disabled App component, so that App.get exists without Start running the game.
        new GameObject("App").AddComponent<App>().enabled = false;
        UserInfo.get.uniqueIdentifier = "abcdef0123456789";
        string data = DataParam("{\"server\":\"http%3A%2F%2Fgame.test%3A8080\",\"admin_uid\":\"admin42\",\"flags\":{\"stage_pay\":true}}");

        URLSchemeManager.get.update(URLSchemeManager.APP_URL_SCHEME + "://open?data=" + data + "&js_assets=7");

        Assert.Equal("http://game.test:8080", App.get.serverUrl);
        Assert.Equal("admin42", UserInfo.get.admin_id);
        Assert.True(URLSchemeManager.get.RealPaymentsOnStage);
        Assert.Equal("7", URLSchemeManager.get.WebJSAssetsVersion);
    }

    /// <summary>A link with the dip flag, in the game started as its user runs it: the debug panel's edge swipe gets
    /// its handler; also when the link names another parameter twice.</summary>
    [Theory]
    [InlineData("")]
    [InlineData("ref=a&ref=b&")]
    public void TheUrlSchemeDipFlagTurnsOnTheDebugPanelsSwipe(string otherParameters)
    {
        using (GameServer.Start("{\"user\":{\"tutor\":{\"completed\":1}},\"map\":{}}"))
        {
            // With "ref=a&ref=b&" the data parameter follows a parameter that is named twice.
            URLSchemeManager.get.update(URLSchemeManager.APP_URL_SCHEME + "://open?" + otherParameters + "data=" + DataParam("{\"flags\":{\"dip\":true}}"));

            Assert.NotNull(((DebugInfoInitializer)UnityEngine.Object.FindObjectOfType(typeof(DebugInfoInitializer))).OpenFormCallback);
        }
    }

    [Theory]
    [InlineData("%%%")]
    [InlineData("AAAAAAAAAAAAAAAAAAAAAA")]
    public void AnUnreadableDataParamChangesNothing(string data)
    {
        URLSchemeManager.get.update(URLSchemeManager.APP_URL_SCHEME + "://open?data=" + data);

        Assert.Null(App.customServerUrlFromURLSCHEME);
    }
}
