/// <summary>
/// Class ids of the labs, which are items but not units. UNIT_LAB is the units lab that is built
/// onto a factory (class 50200, ShopBuildingTool); TECH_LAB is the laboratory that holds the
/// crystals (class 75100, MapObject and FormBattleResult).
/// </summary>
public enum ItemId
{
	UNIT_LAB = 50200,
	TECH_LAB = 75100
}
