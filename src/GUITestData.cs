/*
 * Plain data classes for GUI test scripts: a set of named tests, each a list of actions. String
 * fields default to empty and timeout to 1. The lists have no initializer, so they stay null until
 * assigned.
 */
using System.Collections.Generic;

public class GUITestActionData
{
	public GUIActionType type;
	public string id         = string.Empty;
	public string path       = string.Empty;
	public float  timeout    = 1f;
	public string changes    = string.Empty;
	public string message    = string.Empty;
	public string target     = string.Empty;
}

public class GUITestData
{
	public string                     name        = string.Empty;
	public List<GUITestActionData>    actions;
}

public class GUITestsData 
{
	public List<GUITestData>          tests;
}
