/// <summary>
/// Property names of model and config entries; the name of each member is the key (used through
/// ToString()).
/// </summary>
public enum LibModelProperties
{
	online_units_limit,
	code,
	resources,
	limits,
	classes,
	next_mission
}
