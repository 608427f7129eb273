/*
 * Tests how the sync queue handles failed and successful server exchanges by replacing the network
 * manager with FaultyWWWNetworkManager. InitTestsRoutine registers five tests, each with a single
 * action whose delegate is called repeatedly. The first call installs a fresh faulty manager, sets
 * its errors and canned reply and queues a request. Later calls wait until the manager's latest
 * mock reports IsDone or Waiting, record the offline state or the posted body, advance _counter
 * and the manager's error index, and may queue the next request. Each delegate returns
 * TestResult(false, ...) until its last exchange, then clears the shared fields it used and
 * returns true with the value its comparer checks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.Text;

public class SyncQueueTestsPack : TestsPackBase 
{
    /// <summary>
    /// Set on a delegate's first call so its setup runs once, and cleared when that delegate
    /// finishes. All delegates share it, so the tests must run one at a time.
    /// </summary>
    private bool _testActionInited = false;
    /// <summary>
    /// Index of the current request or attempt, shared by all delegates. It is mirrored into the
    /// manager with SetIndex so the next Send takes errors[_counter].
    /// </summary>
    private int _counter = 0;
    /// <summary>
    /// Used only by SendServerCommandAfterResponseAction. It is set once the first posted body has
    /// been recorded and gates that method's final branch.
    /// </summary>
    private bool _responseReceived = false;
    /// <summary>
    /// Next free slot in that action's results array.
    /// </summary>
    private int _responsesCounter = 0;
    /// <summary>
    /// Canned reply text given to the mocks through SetResponse; this class never parses it.
    /// </summary>
    string _response = @"{""system"":{""user_id"":""f63471db7f488ffb75ad54a0a1f753ffb7155e78"",""download_time"":1370960085919,""errors"":[],""files"":{""config"":{""/shared_files/config_compiled.json"":""462d402a3197dc703c6cbee28952cefe""}}}}";
    //Constructor
    public SyncQueueTestsPack(Tester tester) : base(tester){}

    /// <summary>
    /// Initializes the test cases for the sync queue
    /// </summary>
    public override IEnumerator InitTestsRoutine()
    {
        // The faulty manager's posts are read and its canned replies given as plain JSON, which
        // only the insecure protocol sends and reads.
        MonoSingleton<SyncQueue>.get.UseInsecureProtocol = true;
        // Each test is keyed by the same string as its TestBase name.
        Tests.Add("Error in response", ErrorInResponse());
        Tests.Add("Errors in a row", ErrorsInARow());
        Tests.Add("Two errors, success, send all commands", SendCommandsAfterErrors());
        Tests.Add("Send server command after response", SendServerCommandAfterResponse());
        Tests.Add("Send server commands", SendServerCommands());
        Initialized = true;
        yield return null;
    }
        
    #region Test methods

    /// <summary>
    /// Expects true: with the error "error" on every reply, the queue reports itself offline once
    /// the first request is done.
    /// </summary>
    private TestBase ErrorInResponse()
    {
        TestBase result = new TestBase("Error in response",
                           new TestAction[] 
                           {
                               new TestAction("Error in response", 0.0f, 0.0f, ErrorResponse, true )
                           });
        return result;
    }

    private TestBase ErrorsInARow()
    {
        // Sizes both the number of polled exchanges and the results array, so it must match the
        // lengths of the errors array and the expected values. Expected {true, true, true, false}
        // means offline after each of three error replies and online again after the fourth, whose
        // error is empty.
        int testActionsCount = 4; 
        TestBase result = new TestBase("Errors in a row",
                           new TestAction[] 
                           {
                               new TestAction("Three errors in a row then success", 0.0f, 0.0f, ErrorsThenSuccess,
                                              new bool[] { true, true, true, false }, BoolArrayComparer, 
                                              new object[] { new string[] { "error", "error", "error", string.Empty }, 
                                                              testActionsCount, 
                                                              new bool[testActionsCount] } )
                           });
        return result;
    }


    /// <summary>
    /// Only the third send succeeds, and the body posted then must contain all three commands. The
    /// test therefore passes only if requests queued during the failures go out together with the
    /// last one.
    /// </summary>
    private TestBase SendCommandsAfterErrors()
    {
        List<SyncData.SystemRequest> requests = new List<SyncData.SystemRequest>();
        SyncData.SystemRequest request = new SyncData.SystemRequest();
        SyncData.SystemRequest request1 = new SyncData.SystemRequest();
        SyncData.SystemRequest request2 = new SyncData.SystemRequest();
        request.user_id = MonoSingleton<UserInfo>.get.uniqueIdentifier;
        request.actions = new List<Dictionary<string, object>>();
        request.actions.Add(new Dictionary<string, object> { {"cmd", "Request 1" } });
        request1.user_id = MonoSingleton<UserInfo>.get.uniqueIdentifier;
        request1.actions = new List<Dictionary<string, object>>();
        request1.actions.Add(new Dictionary<string, object> { {"cmd", "Request 2" } });
        request2.user_id = MonoSingleton<UserInfo>.get.uniqueIdentifier;
        request2.actions = new List<Dictionary<string, object>>();
        request2.actions.Add(new Dictionary<string, object> { {"cmd", "Request 3" } });
        requests = new List<SyncData.SystemRequest> { request, request1, request2 };
        TestBase result = new TestBase("Two errors, success, send all commands",
                           new TestAction[]
                           {
                               new TestAction("Two errors, success, send all commands", 0.0f, 0.0f, SendCommands,
                              new string[] {"Request 1", "Request 2", "Request 3"}, StringIncludeAllComparer, 
                              new object[] { requests, new string[] {"error", "error", string.Empty} })
                           });
        return result;
    }

    /// <summary>
    /// The second request is queued while the first is still Waiting. The first recorded body must
    /// contain "Request 1" and the second "Request 2".
    /// </summary>
    private TestBase SendServerCommandAfterResponse()
    {
        List<SyncData.SystemRequest> requests = new List<SyncData.SystemRequest>();
        SyncData.SystemRequest request = new SyncData.SystemRequest();
        SyncData.SystemRequest request1 = new SyncData.SystemRequest();
        request.user_id = MonoSingleton<UserInfo>.get.uniqueIdentifier;
        request.actions = new List<Dictionary<string, object>>();
        request.actions.Add(new Dictionary<string, object> { { "cmd", "Request 1" } });
        request1.user_id = MonoSingleton<UserInfo>.get.uniqueIdentifier;
        request1.actions = new List<Dictionary<string, object>>();
        request1.actions.Add(new Dictionary<string, object> { { "cmd", "Request 2" } });
        requests = new List<SyncData.SystemRequest> { request, request1};
        
        TestBase result = new TestBase("Send server command after response",
                           new TestAction[]
                           {
                               new TestAction("Send server command after response", 0.0f, 0.0f, SendServerCommandAfterResponseAction,
                              new string[] { "Request 1", "Request 2" }, StringArrayIncludeComparer,
                              new object[] { requests, new string[requests.Count] })
                           });
        return result;
    }

    /// <summary>
    /// Each request is queued only after the previous mock is done, and the i-th posted body must
    /// contain the i-th command.
    /// </summary>
    private TestBase SendServerCommands()
    {
        List<SyncData.SystemRequest> requests = new List<SyncData.SystemRequest>();
        SyncData.SystemRequest request = new SyncData.SystemRequest();
        SyncData.SystemRequest request1 = new SyncData.SystemRequest();
        SyncData.SystemRequest request2 = new SyncData.SystemRequest();
        request.user_id = MonoSingleton<UserInfo>.get.uniqueIdentifier;
        request.actions = new List<Dictionary<string, object>>();
        request.actions.Add(new Dictionary<string, object> { { "cmd", "Request 1" } });
        request1.user_id = MonoSingleton<UserInfo>.get.uniqueIdentifier;
        request1.actions = new List<Dictionary<string, object>>();
        request1.actions.Add(new Dictionary<string, object> { { "cmd", "Request 2" } });
        request2.user_id = MonoSingleton<UserInfo>.get.uniqueIdentifier;
        request2.actions = new List<Dictionary<string, object>>();
        request2.actions.Add(new Dictionary<string, object> { { "cmd", "Request 3" } });
        requests = new List<SyncData.SystemRequest> { request, request1, request2 };
        TestBase result = new TestBase("Send server commands",
                           new TestAction[]
                           {
                               new TestAction("Send server commands", 0.0f, 0.0f, SendServerCommandsAction,
                              new string[] {"Request 1", "Request 2", "Request 3"}, StringArrayIncludeComparer,
                              new object[] { requests, new string[requests.Count] })
                           });
        return result;
    }


    #endregion

    #region test action helpers and delegates


    /// <summary>
    /// Only one request is sent, and every mock gets the error "error". The result is the queue's
    /// offline flag, captured before StopAll.
    /// </summary>
    private TestResult ErrorResponse(params object[] list)
    {
        if (_testActionInited == false)
        {
            MonoSingleton<SyncQueue>.get.DoNotFlushActions = true;
            // A new manager per run, so errors, index and wwwMock from an earlier test never carry
            // over.
            NetworkManager myManager = FaultyWWWNetworkManager.GetManager();
            NetworkManager.TestInstanceSet(myManager);
            (myManager as FaultyWWWNetworkManager).SetError("error");
            SyncData.SystemRequest request = new SyncData.SystemRequest();
            request.need_world = 1;
            request.user_id = MonoSingleton<UserInfo>.get.uniqueIdentifier;
            MonoSingleton<SyncQueue>.get.SendAction(request, ActionType.server);
            fxLog.Debug(this, "ErrorResponse");
            _testActionInited = true;
        }
        FaultyWWWNetworkManager manager = NetworkManager.Instance() as FaultyWWWNetworkManager;
        // wwwMock stays null until the queue calls Send on the faulty manager, so early polls fall
        // through to the false result.
        if (manager.wwwMock != null && manager.wwwMock.IsDone == true)
        {
            bool offline = MonoSingleton<SyncQueue>.get.IsOffline;
            MonoSingleton<SyncQueue>.get.StopAll(true, false);
            _testActionInited = false;
            MonoSingleton<SyncQueue>.get.DoNotFlushActions = false;
            return new TestResult(true, offline);
        }
        return new TestResult(false, false);
    }

    /// <summary>
    /// Returns false when either value is not a bool[], when the lengths differ or when any
    /// position differs. For example, {true, true, true, false} against {true, true, true, true}
    /// fails at index 3.
    /// </summary>
    bool BoolArrayComparer(object actual, object expected)
    {
        bool result = true;
        bool[] actualArray = actual as bool[];
        bool[] expectedArray = expected as bool[];
        result = actualArray != null && expectedArray != null;
        if (!result)
        {
            return false;
        }
        result = actualArray.Length == expectedArray.Length;
        if (!result)
        {
            return false;
        }
        for (int i = 0; i < actualArray.Length; i++)
        {
            result = actualArray[i] == expectedArray[i];
            if (!result)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Substring test on the ToString forms; for example, a posted body containing "Request 2"
    /// matches the expected "Request 2".
    /// </summary>
    bool StringIncludeComparer(object actual, object expected)
    {
        fxLog.Debug(this, "actual:" + actual.ToString() + " expected:" + expected.ToString());
        return actual.ToString().Contains(expected.ToString());
    }

    /// <summary>
    /// Every expected string must appear somewhere in the single actual value; an empty expected
    /// array yields true.
    /// </summary>
    bool StringIncludeAllComparer(object actual, object expected)
    {
        bool result = true;
       
        string[] expecteds = expected as string[];
        foreach (string item in expecteds)
        {
            result &= StringIncludeComparer(actual, item);
        }
        return result;
    }


    /// <summary>
    /// Pairwise check: actuals[i] must contain expecteds[i], so order matters and a body for
    /// "Request 2" in slot 0 fails. Non-array inputs or unequal lengths give false.
    /// </summary>
    bool StringArrayIncludeComparer(object actual, object expected)
    {
        bool result = true;
        string[] actuals = actual as string[];
        string[] expecteds = expected as string[];
        if (actuals == null || expecteds == null)
        {
            return false;
        }
        if (actuals.Length != expecteds.Length)
        {
            return false;
        }
        for (int i = 0; i < actuals.Length; i++)
        {
            result &= StringIncludeComparer(actuals[i], expecteds[i]);
        }
        return result;
    }

    /// <summary>
    /// Sends a single request; later sends come from the queue itself, since this method never
    /// calls SendAction again. Trace with errors {"error", "error", "error", ""}: each done mock
    /// stores IsOffline in results[_counter], then _counter and the index move 0→1→2→3. The fourth
    /// Send therefore gets the empty error and the canned reply, and at _counter 3 the filled array
    /// is returned.
    /// </summary>
    private TestResult ErrorsThenSuccess(params object[] list)
    {
        string[] errors = list[0] as string[];
        int testsQuantity = (int)list[1];
        bool[] results = list[2] as bool[];
        if (_testActionInited == false)
        {
            MonoSingleton<SyncQueue>.get.DoNotFlushActions = true;
            NetworkManager myManager = FaultyWWWNetworkManager.GetManager();
            NetworkManager.TestInstanceSet(myManager);
            (myManager as FaultyWWWNetworkManager).SetErrors(errors);
            (myManager as FaultyWWWNetworkManager).SetResponse(_response);
            SyncData.SystemRequest request = new SyncData.SystemRequest();
            request.need_world = 1;
            request.user_id = MonoSingleton<UserInfo>.get.uniqueIdentifier;
            MonoSingleton<SyncQueue>.get.SendAction(request, ActionType.server);
            fxLog.Debug(this, "ErrorsThenSuccess");
            _testActionInited = true;
        }
        FaultyWWWNetworkManager manager = NetworkManager.Instance() as FaultyWWWNetworkManager;
        if (manager.wwwMock != null && manager.wwwMock.IsDone == true)
        {
            results[_counter] = MonoSingleton<SyncQueue>.get.IsOffline;
            if (testsQuantity-1 == _counter)
            {
                // Shared fields go back to their start values so the next delegate begins at index
                // 0.
                _testActionInited = false;
                _counter = 0;
                manager.SetIndex(_counter);
                MonoSingleton<SyncQueue>.get.StopAll(true, false);
                MonoSingleton<SyncQueue>.get.DoNotFlushActions = false;
                return new TestResult(true, results);
            }
            else
            {
                _counter++;
                manager.SetIndex(_counter);
                // Dropping the finished mock keeps the next poll from reading it again; the poll
                // waits for the queue's next Send.
                manager.wwwMock = null;
                return new TestResult(false, results);
            }
        }
        
        return new TestResult(false, results);
    }

    /// <summary>
    /// Trace with errors {"error", "error", ""}: request 1 goes out as a server action. After each
    /// done mock that is not the last, the next request is queued as a user action and the index
    /// advances, so the third Send gets no error. Only that last mock's posted body is decoded and
    /// returned, and the comparer expects all three commands in it.
    /// </summary>
    private TestResult SendCommands(params object[] list)
    {
        List<SyncData.SystemRequest> requests = list[0] as List<SyncData.SystemRequest>;
        string[] errors = list[1] as string[];
        // The error list length, not the request count, sets how many exchanges are awaited.
        int testsQuantity = errors.Length;
        if (_testActionInited == false)
        {
            MonoSingleton<SyncQueue>.get.DoNotFlushActions = true;
            NetworkManager myManager = FaultyWWWNetworkManager.GetManager();
            NetworkManager.TestInstanceSet(myManager);
            (myManager as FaultyWWWNetworkManager).SetErrors(errors);
            (myManager as FaultyWWWNetworkManager).SetResponse(_response);
            MonoSingleton<SyncQueue>.get.SendAction(requests[_counter], ActionType.server);
            fxLog.Debug(this, "SendCommands");
            _testActionInited = true;
        }
        FaultyWWWNetworkManager manager = NetworkManager.Instance() as FaultyWWWNetworkManager;
        if (manager.wwwMock != null && manager.wwwMock.IsDone == true)
        {
            if (testsQuantity - 1 == _counter)
            {
                // PostData holds the bytes the mock was built with; decoding them as UTF-8 gives
                // the text the queue posted.
                UTF8Encoding encoding = new UTF8Encoding();
                string result = encoding.GetString(manager.wwwMock.PostData);
                _testActionInited = false;
                _counter = 0;
                manager.SetIndex(_counter);
                MonoSingleton<SyncQueue>.get.StopAll(true, false);
                MonoSingleton<SyncQueue>.get.DoNotFlushActions = false;
                return new TestResult(true, result);
            }
            else
            {
                _counter++;
                MonoSingleton<SyncQueue>.get.SendAction(requests[_counter], ActionType.user);
                manager.SetIndex(_counter);
                manager.wwwMock = null;
                return new TestResult(false, null);
            }
        }
        return new TestResult(false, null);
    }

    /// <summary>
    /// No errors are set, so each mock has an empty error and the canned reply. Request i+1 is
    /// queued only after mock i is done, and body i is stored in results[i].
    /// </summary>
    private TestResult SendServerCommandsAction(params object[] list)
    {
        List<SyncData.SystemRequest> requests = list[0] as List<SyncData.SystemRequest>;
        string[] results = list[1] as string[];
        int testsQuantity = requests.Count;
        if (_testActionInited == false)
        {
            MonoSingleton<SyncQueue>.get.DoNotFlushActions = true;
            NetworkManager myManager = FaultyWWWNetworkManager.GetManager();
            NetworkManager.TestInstanceSet(myManager);
            (myManager as FaultyWWWNetworkManager).SetResponse(_response);
            MonoSingleton<SyncQueue>.get.SendAction(requests[_counter], ActionType.server);
            fxLog.Debug(this, "SendServerCommandsAction");
            _testActionInited = true;
        }
        FaultyWWWNetworkManager manager = NetworkManager.Instance() as FaultyWWWNetworkManager;
        if (manager.wwwMock != null && manager.wwwMock.IsDone == true)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            string result = encoding.GetString(manager.wwwMock.PostData);
            // Stored before the last-request check so the final body is kept too.
            results[_counter] = result;
            if (testsQuantity - 1 == _counter)
            {
                _testActionInited = false;
                _counter = 0;
                manager.SetIndex(_counter);
                MonoSingleton<SyncQueue>.get.StopAll(true, false);
                MonoSingleton<SyncQueue>.get.DoNotFlushActions = false;
                return new TestResult(true, results);
            }
            else
            {
                _counter++;
                MonoSingleton<SyncQueue>.get.SendAction(requests[_counter], ActionType.server);
                manager.SetIndex(_counter);
                // Clearing the mock makes the next poll wait for the reply to this request.
                manager.wwwMock = null;
            }
        }
        // Also reached right after queuing the next request, because each poll handles at most one
        // finished mock.
        return new TestResult(false, null);
    }

    /// <summary>
    /// Checks that a second request can be queued while the first is still Waiting. With two
    /// requests: the first poll that sees the mock Waiting at _counter 0 queues request 2. A later
    /// poll, still Waiting at _counter 1, stores the current mock's body in results[0] and sets
    /// _responseReceived. Once a new mock is done at the last _counter, its body goes to results[1]
    /// and the run completes.
    /// </summary>
    private TestResult SendServerCommandAfterResponseAction(params object[] list)
    {
        List<SyncData.SystemRequest> requests = list[0] as List<SyncData.SystemRequest>;
        string[] results = list[1] as string[];
        if (_testActionInited == false)
        {
            MonoSingleton<SyncQueue>.get.DoNotFlushActions = true;
            NetworkManager myManager = FaultyWWWNetworkManager.GetManager();
            NetworkManager.TestInstanceSet(myManager);
            (myManager as FaultyWWWNetworkManager).SetResponse(_response);
            MonoSingleton<SyncQueue>.get.SendAction(requests[_counter], ActionType.server);
            fxLog.Debug(this, "SendServerCommandAfterResponseAction");
            _testActionInited = true;
        }
        FaultyWWWNetworkManager manager = NetworkManager.Instance() as FaultyWWWNetworkManager;
        // Completion needs a body already recorded by the branch below, plus a new mock that is
        // done at the last request.
        if (_responseReceived && manager.wwwMock != null && manager.wwwMock.IsDone == true)
        {
            if (_counter == requests.Count - 1)
            {
                fxLog.Debug(this, string.Format("response received. counter {0}", _counter));
                UTF8Encoding encoding = new UTF8Encoding();
                string result = encoding.GetString(manager.wwwMock.PostData);
                results[_responsesCounter] = result;
                _responseReceived = false;
                _testActionInited = false;
                _counter = 0;
                _responsesCounter = 0;
                manager.SetIndex(_counter);
                MonoSingleton<SyncQueue>.get.StopAll(true, false);
                MonoSingleton<SyncQueue>.get.DoNotFlushActions = false;
                return new TestResult(true, results);
            }
        }

        // All three conditions are evaluated before condition3 increments _counter, so a request
        // queued in this poll is not recorded until a later poll.
        bool condition = !_responseReceived && manager.wwwMock != null && manager.wwwMock.IsDone == true;
        bool conidtion2 = !_responseReceived && manager.wwwMock != null && manager.wwwMock.Waiting && _counter > 0;
        bool condition3 = !_responseReceived && manager.wwwMock != null && manager.wwwMock.Waiting && _counter < requests.Count - 1;
        // Queues the next request while the current one is still Waiting, up to the last request
        // at most.
        if (condition3)
        {
            fxLog.Debug(this, "response not yet received. sending another request");
            _counter++;
            MonoSingleton<SyncQueue>.get.SendAction(requests[_counter], ActionType.server);
        }

        // Records whichever mock is current: one that is done, or, once a second request was
        // queued, one still Waiting. Only the first such body is taken, because _responseReceived
        // then blocks both conditions.
        if (condition || conidtion2)
        {
            UTF8Encoding encoding = new UTF8Encoding();
            string result = encoding.GetString(manager.wwwMock.PostData);  
            results[_responsesCounter] = result;
            _responseReceived = true;
            _responsesCounter++;
            // The next poll waits for the reply to the request queued behind this one.
            manager.wwwMock = null;
        }
        return new TestResult(false, null);
    }

    #endregion
}
