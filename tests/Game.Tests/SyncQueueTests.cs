/*
 * Drives SyncQueue, its HTTP transports and StatUtils against a local TestServer whose handler
 * plays the server, with App's URL pointed at it and TestCipher's key on both ends. Each test
 * queues actions and pumps frames until the ServerResponse hook collects a reply or a queue
 * counter moves. It then checks what the server received: route, content type and decoded JSON.
 * The paths covered are the normal send, the stats route, plain and AES-only encodings, ZSecure
 * transport errors, retry backoff, a mismatched request number, the 503 maintenance prompt and
 * server errors.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;
using Xunit;

/// <summary>
/// The main sync: SyncQueue batches the queued actions, sends them through the transport its flags pick to
/// App.serverUrl + "/v1" + suffix + "?" + uid6, and takes in the server's reply.
/// </summary>
public class SyncQueueTests : IDisposable
{
    /// <summary>
    /// Its first six characters, "abcdef", are the uid6 every asserted route ends with.
    /// </summary>
    const string Uid = "abcdef0123456789";
    readonly List<SyncData> responses = new List<SyncData>();

    /// <summary>
    /// TestCipher.Start goes first, so App is created in the fresh scene and the queue finds the
    /// test key ready.
    /// </summary>
    public SyncQueueTests()
    {
        TestCipher.Start();
        // App is the singleton Send reads serverUrl and AppState from; disabled, so its Start (the real start-up
        // with its own first sync) stays out of these tests.
        new GameObject("App").AddComponent<App>().enabled = false;
        UserInfo.get.uniqueIdentifier = Uid;
        // Every reply the queue passes on lands in responses, which most tests wait on.
        SyncQueue.get.ServerResponse = OnResponse;
    }

    // The forms, as App's Start sets them up, for the paths that show one.
    static void InitForms()
    {
        ResourcesManager.Create();
        // The forms come up in a job over several frames, so the test steps until Initialized is
        // set rather than checking at once.
        Job.make(GUIBehaviour.get.InitializeForms(), true);
        Assert.True(TestHost.StepUntil(() => GUIBehaviour.get.Initialized));
    }

    public void Dispose()
    {
        // Clears the server URL, the stats flag and the key, so the next test starts, like
        // StartTests expects, with the protocol not yet initialized.
        TestCipher.End();
    }

    IEnumerator OnResponse(SyncData data, QueueStatus status)
    {
        responses.Add(data);
        yield break;
    }

    /// <summary>
    /// Immediate requests go out on the next send; with immediate false the action waits in the
    /// queue, as the errors test relies on.
    /// </summary>
    static SyncData.SystemRequest Action(string cmd, bool immediate = true)
    {
        return new SyncData.SystemRequest
        {
            immediate_request = immediate,
            actions = new List<Dictionary<string, object>> { new Dictionary<string, object> { { "cmd", cmd }, { "object_code", 40101 }, { "changes", "user/stats/exp=5" } } },
        };
    }

    // The server's reply to a request JSON: it echoes request_num; root adds top-level fields.
    static string Reply(string requestJson, string root = "")
    {
        Dictionary<string, object> request = JsonReader.Deserialize<Dictionary<string, object>>(requestJson);
        // The reply must carry the request's own request_num for the queue to accept it;
        // 1700000000000 ms becomes serverTimeSec 1700000000 when the clock is taken.
        return "{\"system\":{\"request_num\":" + request["request_num"] + ",\"download_time\":1700000000000}" + root + "}";
    }

    // The server's side of ZSecure: the body is gzip then AES, both ways.
    static Tuple<int, byte[]> Echo(TestServer.Received r, string root = "")
    {
        return Tuple.Create(200, TestCipher.Seal(Reply(TestCipher.Open(r.Body), root)));
    }

    static Dictionary<string, object> Sent(TestServer.Received r)
    {
        return JsonReader.Deserialize<Dictionary<string, object>>(TestCipher.Open(r.Body));
    }

    // The server clock is taken from replies that carry a world (or in Builder, or for need_world requests).
    [Theory]
    [InlineData(",\"world\":{}", true)]
    [InlineData("", false)]
    public void SendsTheQueuedActionsAndTakesTheReply(string root, bool clockSet)
    {
        using (TestServer server = new TestServer(r => Echo(r, root)))
        {
            App.customServerUrlFromURLSCHEME = server.Url;
            SyncQueue.get.SendAction(Action("build"));

            Assert.True(TestServer.Pump(() => responses.Count > 0));

            TestServer.Received sent = Assert.Single(server.Requests);
            // Default flags pick ZSecure, so the route is "/v1" + "g" + "?" + "abcdef".
            Assert.Equal("/v1g?abcdef", sent.PathAndQuery);
            Assert.Equal("application/octet-stream", sent.ContentType);
            Dictionary<string, object> request = Sent(sent);
            Assert.Equal(Uid, request["user_id"]);
            Assert.Equal(true, request["immediate_request"]);
            Assert.Equal("1.48.78", request["game_version"]);
            // JsonFx hands the actions back as a Dictionary array, hence the cast.
            Dictionary<string, object> action = Assert.Single((Dictionary<string, object>[])request["actions"]);
            Assert.Equal("build", action["cmd"]);
            // A reply accepted removes the batch from the queue.
            Assert.Equal(0, SyncQueue.get.actionQueueCount());
            Assert.Equal(clockSet, SyncQueue.get.serverTimeSec == 1700000000);
        }
    }

    [Fact]
    public void StatsArePostedOnTheirOwnRoute()
    {
        using (TestServer server = new TestServer(r => Tuple.Create(200, TestCipher.Seal("{}"))))
        {
            App.customServerUrlFromURLSCHEME = server.Url;
            // Start turned stats off; this test needs them posted, and End sets the flag back.
            StatUtils.DisableStats = false;
            StatUtils.get.sendOneImmediately(new Stat("app", "launch", "first", "start", 1));

            Assert.True(TestServer.Pump(() => server.Requests.Count > 0));
            TestServer.Received sent = server.Requests[0];
            Assert.Equal("/statsg?abcdef", sent.PathAndQuery);
            Dictionary<string, object> request = Sent(sent);
            Assert.Equal(Uid, request["uid"]);
            // The build number 14878 is the game version 1.48.78 asserted in the sync test,
            // without its dots.
            Assert.Equal(14878, request["build"]);
            Assert.Equal("start", ((Dictionary<string, object>[])request["stats"])[0]["name"]);
        }
    }

    [Theory]
    [InlineData(true, "/v1?abcdef", "application/json")]
    [InlineData(false, "/v1x?abcdef", "application/octet-stream")]
    public void PlainAndSecureTransportsCarryTheirOwnEncoding(bool insecure, string route, string contentType)
    {
        // Insecure bodies are plain UTF-8 JSON; the secure transport without ZSecure is AES alone,
        // with no gzip.
        Func<byte[], string> open = body => insecure ? Encoding.UTF8.GetString(body) : Encoding.UTF8.GetString(TestCipher.Decrypt(body));
        Func<string, byte[]> seal = json => insecure ? Encoding.UTF8.GetBytes(json) : TestCipher.Encrypt(Encoding.UTF8.GetBytes(json));
        using (TestServer server = new TestServer(r => Tuple.Create(200, seal(Reply(open(r.Body))))))
        {
            App.customServerUrlFromURLSCHEME = server.Url;
            SyncQueue.get.UseInsecureProtocol = insecure;
            // With ZSecure off, UseInsecureProtocol alone picks between "/v1" with JSON and "/v1x"
            // with octet-stream.
            SyncQueue.get.UseZSecureProtocol = false;
            SyncQueue.get.SendAction(Action("build"));

            Assert.True(TestServer.Pump(() => responses.Count > 0));

            TestServer.Received sent = Assert.Single(server.Requests);
            Assert.Equal(route, sent.PathAndQuery);
            Assert.Equal(contentType, sent.ContentType);
            Assert.Contains("\"cmd\":\"build\"", open(sent.Body));
            Assert.NotNull(responses[0]);
            Assert.Equal(0, SyncQueue.get.actionQueueCount());
        }
    }

    [Theory]
    [InlineData(200, "Server is busy", "Server is busy")]
    [InlineData(200, "", "Response decription error!")]
    [InlineData(503, "", "503_error_from_www_headers")]
    public void ZSecureTransportErrors(int status, string body, string expected)
    {
        using (TestServer server = new TestServer(r => Tuple.Create(status, Encoding.UTF8.GetBytes(body))))
        {
            // Calls the ZSecure transport directly, without SyncQueue, to see the error text it
            // reports for each server answer.
            HttpRequest request = new HttpRequest(RequestType.POST, new Uri(server.Url + "/v1g"));
            request.post_data = Encoding.UTF8.GetBytes("{}");
            // error starts null so the pump can wait for the callback; text starts non-null so the
            // Null check proves the callback cleared it.
            string error = null, text = "unset";
            new ZSecureHttpTransport().sendRest(request, (e, t) => { error = e; text = t; });

            Assert.True(TestServer.Pump(() => error != null));
            // Plain text with status 200 comes back as the error itself, an empty 200 body fails
            // decryption, and a 503 is reported from the headers.
            Assert.Equal(expected, error);
            Assert.Null(text);
        }
    }

    [Fact]
    public void FailedSendsRetryAfterTheBackoffAndKeepTheActions()
    {
        int calls = 0;
        // The first two sends get an empty 500 and the third an echo, so the queue fails twice
        // before it succeeds.
        using (TestServer server = new TestServer(r => ++calls <= 2 ? Tuple.Create(500, new byte[0]) : Echo(r)))
        {
            App.customServerUrlFromURLSCHEME = server.Url;
            SyncQueue.get.SendAction(Action("build"));

            // Virtual seconds from each failure taken in to the next send.
            List<float> waits = new List<float>();
            float failedAt = 0;
            // The request counter rises on each send, so the first send, with no failure yet,
            // records no wait, and each of the two resends records one.
            int failures = 0, sends = SyncQueue.get.CurrentRequestNumber;
            Assert.True(TestServer.Pump(() =>
            {
                if (SyncQueue.get.FailedAttempts > failures)
                {
                    failures = SyncQueue.get.FailedAttempts;
                    failedAt = Time.realtimeSinceStartup;
                    // Any failure marks the queue offline until a send succeeds.
                    Assert.True(SyncQueue.get.IsOffline);
                }
                if (SyncQueue.get.CurrentRequestNumber > sends)
                {
                    sends = SyncQueue.get.CurrentRequestNumber;
                    if (failures > 0) waits.Add(Time.realtimeSinceStartup - failedAt);
                }
                return responses.Count > 0;
            }, 0.25f));

            Assert.Equal(3, server.Requests.Count);
            Assert.All(server.Requests, r => Assert.Contains("\"cmd\":\"build\"", TestCipher.Open(r.Body)));
            Assert.Equal(2, waits.Count);
            // The backoff grows from 5 s to 8 s; each half-second window leaves room for the wait
            // being measured in whole frames.
            Assert.InRange(waits[0], 5f, 5.5f);
            Assert.InRange(waits[1], 8f, 8.5f);
            // Success resets the failure count and the offline flag and empties the queue.
            Assert.Equal(0, SyncQueue.get.FailedAttempts);
            Assert.False(SyncQueue.get.IsOffline);
            Assert.Equal(0, SyncQueue.get.actionQueueCount());
        }
    }

    [Theory]
    [InlineData(503, true)]
    [InlineData(500, false)]
    public void In503TheBuilderShowsTheMaintenancePrompt(int status, bool prompt)
    {
        using (TestServer server = new TestServer(r => Tuple.Create(status, new byte[0])))
        {
            App.customServerUrlFromURLSCHEME = server.Url;
            // The maintenance prompt is only shown in Builder; InitForms then creates the form
            // FindForm looks up.
            App.get.AppState = AppState.Builder;
            InitForms();
            SyncQueue.get.SendAction(Action("build"));

            // Waiting for one failure is enough: the prompt, if any, is already decided.
            Assert.True(TestServer.Pump(() => SyncQueue.get.FailedAttempts == 1));

            FormRestartApp form = GUIBehaviour.get.FindForm<FormRestartApp>();
            Assert.Equal(prompt, form.Widget.Active);
            if (prompt) Assert.Equal(GlobalConstants.HintsStrings.GetPreloaderMessages()["maintenance_title"], form.Title);
        }
    }

    [Fact]
    public void AReplyToAnotherRequestNumberIsResent()
    {
        int calls = 0;
        // The first reply carries request_num 99, not the one sent, so the queue discards it and
        // sends the same batch again.
        using (TestServer server = new TestServer(r => ++calls == 1 ? Tuple.Create(200, TestCipher.Seal("{\"system\":{\"request_num\":99}}")) : Echo(r)))
        {
            App.customServerUrlFromURLSCHEME = server.Url;
            SyncQueue.get.SendAction(Action("build"));

            Assert.True(TestServer.Pump(() => responses.Count > 0));

            Assert.Equal(2, server.Requests.Count);
            // The resend takes the next request number, and only its matching reply reaches
            // ServerResponse.
            Assert.Equal((int)Sent(server.Requests[0])["request_num"] + 1, (int)Sent(server.Requests[1])["request_num"]);
            Assert.All(server.Requests, r => Assert.Contains("\"cmd\":\"build\"", TestCipher.Open(r.Body)));
            Assert.Single(responses);
            Assert.Equal(0, SyncQueue.get.actionQueueCount());
        }
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ServerErrorsDropTheWholeQueueAndRestartUnlessNotifyOnly(bool notifyOnly)
    {
        int calls = 0;
        // Reply with no root ends in "}}", so the Replace puts errors inside system:
        // ...1700000000000,"errors":[{...}]}}.
        string errors = ",\"errors\":[{\"code\":\"changes_does_not_match\",\"notify_only\":" + (notifyOnly ? "true" : "false") + "}]}";
        using (ManualResetEventSlim answer = new ManualResetEventSlim())
        using (TestServer server = new TestServer(r => ++calls == 1 && answer.Wait(5000)
            ? Tuple.Create(200, TestCipher.Seal(Reply(TestCipher.Open(r.Body)).Replace("}}", errors + "}")))
            : Tuple.Create(500, new byte[0])))
        {
            InitForms();
            App.customServerUrlFromURLSCHEME = server.Url;
            SyncQueue.get.SendAction(Action("build"));
            Assert.True(TestServer.Pump(() => server.Requests.Count == 1));
            // queued while the first batch is on its way: held back by the 60 s timer
            SyncQueue.get.SendAction(Action("move", false));
            // The batch in flight still counts, so the move action brings the count to two.
            Assert.Equal(2, SyncQueue.get.actionQueueCount());
            answer.Set();

            // The errors come in a reply that still counts as a success, so one successful request
            // marks when they were handled.
            Assert.True(TestServer.Pump(() => SyncQueue.get.SuccessfulRequests == 1));

            // a restart starts over with a need_world request (request_num -1 after StopAll), without the dropped
            // actions
            Func<TestServer.Received, bool> restart = r => (int)Sent(r)["request_num"] == -1;
            // The result is not asserted: with notify_only no restart request comes, so the pump
            // is expected to run out its 100 steps.
            TestServer.Pump(() => server.Requests.Exists(r => restart(r)), 0.1f, 100);
            if (notifyOnly)
            {
                Assert.Single(server.Requests);
                // Nothing more was sent and the queue is empty, so the held move action was
                // dropped too.
                Assert.Equal(0, SyncQueue.get.actionQueueCount());
            }
            else
            {
                Dictionary<string, object> request = Sent(server.Requests.Find(r => restart(r)));
                Assert.Equal(1, request["need_world"]);
                // The restart asks for the world again and carries none of the queued actions, the
                // move one included.
                Assert.Empty((Array)request["actions"]);
            }
        }
    }
}
