/// <summary>
/// Pairs an amount with a ResourceType and checks it against the player's balance in UserInfo. The
/// types none and currency, and any unlisted value, count as -1. A non-negative cost for them is
/// therefore never affordable.
/// </summary>
public class CostValueType
{
	public CostValueType(int val, ResourceType type)
	{
		Value = val;
		Type = type;
	}

	public int Value { get; set; }

	public ResourceType Type { get; set; }

	public override string ToString ()
	{
		return string.Format ("[CostValueType: Value={0}, Type={1}]", Value, Type);
	}

	public static bool EnoughResources(CostValueType cost)
	{
		// cost must not be null. Holding exactly the cost counts as enough.
		return GetUserResourceCount(cost.Type) >= cost.Value;
	}

	public static bool EnoughResources(ResourceType type, int value)
	{
		return GetUserResourceCount(type) >= value;
	}

	private static int GetUserResourceCount(ResourceType type)
	{
		switch(type)
		{
		case ResourceType.none:
			return -1;
		case ResourceType.builders:
			return MonoSingleton<UserInfo>.get.builders;
		case ResourceType.uranium:
			return MonoSingleton<UserInfo>.get.uranium;
		case ResourceType.minerals:
			return MonoSingleton<UserInfo>.get.minerals;
		case ResourceType.spice:
			return MonoSingleton<UserInfo>.get.spice;
		case ResourceType.currency:
			return -1;
		case ResourceType.energy:
			return MonoSingleton<UserInfo>.get.energy;
        case ResourceType.gold_ore:
            return MonoSingleton<UserInfo>.get.gold_ore;
		default:
			return -1;
		}
	}
}
