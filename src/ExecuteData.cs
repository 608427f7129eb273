/*
 * Pairs a method name with its named arguments, both stored exactly as passed in.
 */
using System.Collections.Generic;

public class ExecuteData
{
    public string       MethodName;
    public Dictionary<string, object> Params;

    public ExecuteData(string method, Dictionary<string, object> params_)
    {
        MethodName = method;
        Params = params_;
    }
}
