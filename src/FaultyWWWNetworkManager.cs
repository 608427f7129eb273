/// <summary>
/// Sets an error string on access to www field to simulate unstable connection problems and able to emulate a series of errors  
/// </summary>
public class FaultyWWWNetworkManager : NetworkManager
{
    public FaultyWWWwrapper wwwMock;
    private string[] _errors;
    /// <summary>
    /// This is the position in _errors that Send reads. Nothing here advances it; callers move it
    /// with SetIndex.
    /// </summary>
    private int _errorIndex;
    private string _error = string.Empty;
    private string _text = string.Empty;
    public FaultyWWWNetworkManager()
    {
    }

    public static NetworkManager GetManager()
    {
        return new FaultyWWWNetworkManager();
    }

    public void SetError(string error)
    {
        _error = error;
    }

    public void SetErrors(string[] errors)
    {
        _errors = errors;
    }

    public void SetResponse(string text)
    {
        _text = text;
    }

    public void SetIndex(int index)
    {
        _errorIndex = index;
    }
    public override WWWwrapper Send(string url, byte[] postData, System.Collections.Hashtable headers)
    {
        wwwMock = new FaultyWWWwrapper(url, postData, headers);
        // A non-null error list wins over the single error. With errors {"error", "error", ""} and
        // index 2, the new mock gets an empty error string.
        if (_errors != null)
        {
               wwwMock.SetError(_errors[_errorIndex]);
        }
        else
        if (!string.IsNullOrEmpty(_error))
        {
            wwwMock.SetError(_error);
        }
        if (!string.IsNullOrEmpty(_text))
        {
            wwwMock.SetResponse(_text);
        }
        return wwwMock;
    }

}
