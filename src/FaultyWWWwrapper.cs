/*
 * Test double for WWWwrapper whose error and text come from setters instead of a real reply, and
 * which counts every read of error. The manager creates and configures one per Send, and PostData
 * gives back the body it was built with.
 */
using UnityEngine;

/// <summary>
/// Overrides error property of WWWwrapper, to test how application reacts on communication problems
/// </summary>
public class FaultyWWWwrapper : WWWwrapper
{
    public int ErrorCalls = 0;
    string _text = string.Empty;
    string _error = string.Empty;
    byte [] _postData;
    public FaultyWWWwrapper(string url, byte[] postData, System.Collections.Hashtable headers) : base(url, postData, headers)
    {
        _postData = postData;
    }

    public byte[] PostData
    {
        get { return _postData; }
    }

    public override string error
    {
        get
        {
            ErrorCalls++;
            return _error;
        }
    }

    public void SetError(string error)
    {
        _error = error;
    }

    public override string text
    {
        get
        {
            return _text;
        }
    }

    public void SetResponse(string text)
    {
        _text = text;
    }

    public override UnityEngine.WWW GetWaitObj()
    {
        return null;
    }
}
