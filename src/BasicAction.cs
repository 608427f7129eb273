/*
 * Generic command whose name and extra parameters come from the caller. The extras are added after
 * the base parameters, so matching keys override them.
 */
using System.Collections.Generic;

public class BasicAction : ActionBase
{
    string _actionName = string.Empty;
    /// <summary>
    /// The base constructor takes its arguments in the order code, state, id.
    /// </summary>
    public BasicAction(int code, int id,int state, Dictionary<string, object> params_, string actionName) : base(code, state, id)
    {
        _actionName = actionName;
        if (params_ != null)
        {
            foreach (KeyValuePair<string, object> kvp 
                     in params_)
            {
                AddParameter(kvp.Key, kvp.Value);
            }
        }
    }

    public override string ActionName
    {
        get
        {
            return _actionName;
        }
    }
}
