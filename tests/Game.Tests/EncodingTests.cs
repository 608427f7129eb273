using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Xunit;

/// <summary>
/// The encodings and parsing rules the protocol rests on: url-safe base64, the URL scheme's encrypted data param,
/// the JSON shapes the model reads, and the null-dictionary rule of GetValueOrDefault.
/// </summary>
public class EncodingTests : IDisposable
{
    public EncodingTests()
    {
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
        Assert.Equal(urlSafe, CryptoUtils.ConvertBase64ToUrlFriendly(Convert.ToBase64String(data)));
        Assert.Equal(data, CryptoUtils.ConvertFromBase64Safely(CryptoUtils.ConvertBase64FromUrlFriendly(urlSafe)));
    }

    static string DataParam(string json)
    {
        return CryptoUtils.ConvertBase64ToUrlFriendly(Convert.ToBase64String(TestCipher.Encrypt(Encoding.UTF8.GetBytes(json))));
    }

    [Fact]
    public void TheUrlSchemeDataParamPointsTheClientAtAnotherServer()
    {
        new GameObject("App").AddComponent<App>().enabled = false;
        UserInfo.get.uniqueIdentifier = "abcdef0123456789";
        string data = DataParam("{\"server\":\"http%3A%2F%2Fgame.test%3A8080\",\"admin_uid\":\"admin42\",\"flags\":{\"stage_pay\":true}}");

        URLSchemeManager.get.update(URLSchemeManager.APP_URL_SCHEME + "://open?data=" + data + "&js_assets=7");

        Assert.Equal("http://game.test:8080", App.get.serverUrl);
        Assert.Equal("admin42", UserInfo.get.admin_id);
        Assert.True(URLSchemeManager.get.RealPaymentsOnStage);
        Assert.Equal("7", URLSchemeManager.get.WebJSAssetsVersion);
    }

    [Theory]
    [InlineData("%%%")]
    [InlineData("AAAAAAAAAAAAAAAAAAAAAA")]
    public void AnUnreadableDataParamChangesNothing(string data)
    {
        URLSchemeManager.get.update(URLSchemeManager.APP_URL_SCHEME + "://open?data=" + data);

        Assert.Null(App.customServerUrlFromURLSCHEME);
    }

    [Fact]
    public void ConfigJsonKeepsTheShapesTheModelReads()
    {
        Config.get.LoadFromJSON("{\"configs\":{"
            + "\"items\":{\"40101\":{\"code\":40101,\"classes\":[\"command_center\",\"building\"]}},"
            + "\"actions\":{\"command_center\":{\"-1\":{\"upgrade\":[{\"modifier\":\"check_param\",\"if\":0,\"a\":1},{\"modifier\":\"add\"}]}}}}}");

        Dictionary<string, object> item = Config.get.Value<Dictionary<string, object>>("items", "40101");
        Assert.IsType<int>(item["code"]);
        Assert.Equal(new[] { "command_center", "building" }, item["classes"] as string[]);
        Assert.Equal(new List<string> { "40101" }, Config.get.classToCode["building"]);
        Dictionary<string, object>[] steps = Config.get.Value<Dictionary<string, object>[]>("actions", "command_center", "-1", "upgrade");
        Assert.Equal(2, steps.Length);
        Assert.Equal(new[] { "modifier", "if", "a" }, new List<string>(steps[0].Keys));
    }

    [Fact]
    public void GetValueOrDefaultOnANullDictionaryGivesTheDefault()
    {
        Dictionary<string, object> none = null;
        Dictionary<string, object> some = new Dictionary<string, object> { { "set", null } };

        Assert.Equal(5, none.GetValueOrDefault("k", 5));
        Assert.Equal(5, some.GetValueOrDefault("missing", 5));
        Assert.Null(some.GetValueOrDefault("set", 5));
    }
}
