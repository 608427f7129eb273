/// <summary>
/// Keys of the config and model dictionaries. Each constant's value is its own name, as the keys
/// are written in the config (compare the literal "class_id" in AllUnits).
/// </summary>
public static class ConfigStrings
{
	/// <summary>
	/// Each value spells exactly its identifier, so changing a value changes the key read from or
	/// written to the config and model dictionaries, not only the constant's name.
	/// </summary>
	public const string items = "items";
	public const string SaleShopCategory = "SaleShopCategory";
	public const string ShopCategory = "ShopCategory";
	public const string class_id = "class_id";
	/// <summary>
	/// Name and name differ only in case; in a dictionary that uses the default string comparer
	/// they are two different keys, so using the wrong one finds nothing.
	/// </summary>
	public const string Name = "Name";
	public const string BuyForResource = "BuyForResource";
	public const string Cost = "Cost";
	public const string IapItemCode = "IapItemCode";
	public const string spice_amount = "spice_amount";
	public const string old_amount = "old_amount";
	public const string cooldown = "cooldown";
	public const string user = "user";
	public const string buildings = "buildings";
	public const string upgrades = "upgrades";
	public const string CommandCenterLevel = "CommandCenterLevel";
	public const string check_lvl = "check_lvl";
	public const string player_lvl = "player_lvl";
	/// <summary>
	/// When passed as the key to ConfigSearchHelper, this entry ends the chain if it is missing,
	/// null, not an integer, zero or a code already visited; config A with UpgradeTo 12, leading to
	/// config 12 whose UpgradeTo is also 12, stops at config 12.
	/// </summary>
	public const string UpgradeTo = "UpgradeTo";
	public const string level = "level";
	public const string CostProgressive = "CostProgressive";
	public const string BuildCost = "BuildCost";
	public const string BuildResource = "BuildResource";
	public const string BuildTime = "BuildTime";
	public const string shop_sort_id = "shop_sort_id";
	public const string limit_seen_for_cc = "limit_seen_for_cc";
	public const string code = "code";
	public const string Resource = "Resource";
	public const string classes = "classes";
	public const string arrow_class_id = "arrow_class_id";
	public const string arrow_action = "arrow_action";
	public const string move_to_obj = "move_to_obj";
	public const string max_level = "max_level";
	public const string HousingSpace = "HousingSpace";
	public const string other = "other";
	public const string shield = "shield";
	public const string quests = "quests";
	public const string seen = "seen";
	public const string status = "status";
	public const string reward = "reward";
	public const string type = "type";
	public const string name = "name";
	public const string sort_id = "sort_id";
	public const string button_name = "button_name";
	public const string optional_step = "optional_step";
	public const string offer_challenge = "offer_challenge";
	public const string always_visible = "always_visible";
	public const string has_progress = "has_progress";
	public const string repeatable = "repeatable";
	public const string countdown = "countdown";
	public const string optional_btn_check_method = "optional_btn_check_method";
	public const string has_crystal = "has_crystal";
	public const string crystal = "crystal";
	public const string title = "title";
	public const string description = "description";
	public const string minerals = "minerals";
	public const string pve = "pve";
	public const string uranium = "uranium";
	public const string reward_res_if_no_changes = "reward_res_if_no_changes";
	public const string stars = "stars";
	/// <summary>
	/// resources and Resource are separate keys that differ in case and in the trailing s.
	/// </summary>
	public const string resources = "resources";
	public const string exp = "exp";
	public const string stats = "stats";
}
