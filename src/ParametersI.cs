using System.Collections.Generic;

/// <summary>
/// Named integer parameters of the world's user block (resources, limits and other counters),
/// keyed by name as the server sends them.
/// </summary>
public class ParametersI : Dictionary<string, int>
{
}
