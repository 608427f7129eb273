/// <summary>
/// Pairs an amount with a CrystalType and checks it against the matching counter in UserInfo. Each
/// listed type reads one UserInfo field. The type none and any unlisted type give -1, so a
/// non-negative cost of them is reported as unaffordable.
/// </summary>
public class CrystalCost
{
    public CrystalCost(int cost, CrystalType type)
    {
        Cost = cost;
        Type = type;
    }

    public int Cost { get; set; }

    public CrystalType Type { get; set; }

    public static bool EnoughResources(CrystalCost cost)
    {
        // cost must not be null. The comparison is >=, so holding exactly the cost is enough.
        return GetUserResourceCount(cost.Type) >= cost.Cost;
    }

    private static int GetUserResourceCount(CrystalType type)
    {
        // A new CrystalType value needs its own case here. Otherwise it falls to default and reads
        // as -1, so no non-negative cost of it can pass.
        switch (type)
        {
            case CrystalType.entity_fr:
                return MonoSingleton<UserInfo>.get.entity_fr;
            case CrystalType.entity_sh:
                return MonoSingleton<UserInfo>.get.entity_sh;
            case CrystalType.entity_cr:
                return MonoSingleton<UserInfo>.get.entity_cr;
            case CrystalType.shadow_fr:
                return MonoSingleton<UserInfo>.get.shadow_fr;
            case CrystalType.shadow_sh:
                return MonoSingleton<UserInfo>.get.shadow_sh;
            case CrystalType.shadow_cr:
                return MonoSingleton<UserInfo>.get.shadow_cr;
            case CrystalType.spirit_fr:
                return MonoSingleton<UserInfo>.get.spirit_fr;
            case CrystalType.spirit_sh:
                return MonoSingleton<UserInfo>.get.spirit_sh;
            case CrystalType.spirit_cr:
                return MonoSingleton<UserInfo>.get.spirit_cr;
            case CrystalType.impulse_fr:
                return MonoSingleton<UserInfo>.get.impulse_fr;
            case CrystalType.impulse_sh:
                return MonoSingleton<UserInfo>.get.impulse_sh;
            case CrystalType.impulse_cr:
                return MonoSingleton<UserInfo>.get.impulse_cr;
            case CrystalType.statue_booster:
                return MonoSingleton<UserInfo>.get.statue_booster;
            case CrystalType.none:
                return -1;
            default:
                return -1;
        }
    }
}
