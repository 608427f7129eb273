using System.Collections.Generic;

/// <summary>
/// LibModel's change log: the key is "class,object,name" and the value holds the value from before
/// the first change since the last commit or rollback.
/// </summary>
public class TLog : Dictionary<string, LogValue>
{
}
