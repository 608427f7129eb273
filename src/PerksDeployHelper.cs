/*
 * Counts deployments of each perk class in static state and prices them in energy. The i-th
 * deployment costs base_energy + (i - 1) * reuse_penalty, read from the unit config of the class's
 * upgrade code. deploy_perk raises the count and deducts the cost from UserInfo.energy. The
 * queries price the next deployment or count how many more the current energy covers. reset clears
 * all counts.
 */
using System.Collections.Generic;

public class PerksDeployHelper
{
    static Dictionary<int, int> _perks_deployed = new Dictionary<int, int>();

    public static void deploy_perk(int class_)
    {
        if (!_perks_deployed.ContainsKey(class_))
            _perks_deployed[class_] = 0;

        _perks_deployed[class_]++;

        // Uses the count after the increment, so the first deployment is charged exactly
        // base_energy.
        MonoSingleton<UserInfo>.get.energy = MonoSingleton<UserInfo>.get.energy - get_energy_for_i_deploy(class_, _perks_deployed[class_]);
    }

    public static int get_energy_for_deploy_perk(int class_)
    {
        // The number of the next deployment: one more than the count so far.
        var _use = DictionaryUtils.GetValueOrDefault(_perks_deployed, class_, 0) + 1;
        return get_energy_for_i_deploy(class_, _use);
    }

    static int get_energy_for_i_deploy(int class_, int i)
    {
        var be = get_base_energy_and_penalty(class_);

        var _penalty = be.base_energy;
        // With base_energy 10 and reuse_penalty 5, the first deployment costs 10, the second 15
        // and the third 20.
        if (i > 1)
        {
            var penaltyI = (i - 1);
            var penalty = penaltyI * be.reuse_penalty;
            _penalty += penalty;
        }

        return _penalty;
    }

    public static int get_available_for_deploy(int class_)
    {
        var be = get_base_energy_and_penalty(class_);
        return get_max_to_deploy(be, DictionaryUtils.GetValueOrDefault(_perks_deployed, class_, 0));
    }

    public static int get_available_for_deploy_at_start(int class_)
    {
        var be = get_base_energy_and_penalty(class_);
        return get_max_to_deploy(be, 0);
    }

    /// <summary>
    /// Simulates deployments after the i already made while energy stays positive. With energy 40
    /// and costs 10, 15, 20, the energy goes 40→30→15→-5, so 2 is returned. If energy is 0 or less
    /// at the start, the result is 0.
    /// </summary>
    static int get_max_to_deploy(BaseEnergyAndPenalty base_energy_and_penalty, int i)
    {
        var energy = MonoSingleton<UserInfo>.get.energy;
        var to_deploy = 1;
        var en_for_deploy = 0;

        while (energy > 0)
        {
            en_for_deploy = get_energy_for_i_deploy(base_energy_and_penalty.class_, i + to_deploy);
            // With a cost of 0 or less, energy would never fall, so the loop would not end.
            if (en_for_deploy <= 0)
                return 0;
            
            energy -= en_for_deploy;

            if (energy >= 0)
                to_deploy++;
        }

        return to_deploy - 1;
    }

    public static BaseEnergyAndPenalty get_base_energy_and_penalty(int class_)
    {
        var base_energy_and_penalty = new BaseEnergyAndPenalty {class_ = class_ };
        var def_plane = ClassSingleton<LibModel>.get.Get("user", "upgrades", class_.ToString());
        // When the stored upgrade code is 0, class_ + 1 is used as the unit code.
        if (def_plane == 0)
            def_plane = class_ + 1;
        var _cfg = LibProcessor.GetConfigUnitByCode(def_plane);
        // Without a config, both values stay 0, so get_max_to_deploy returns 0.
        if (_cfg == null)
            return base_energy_and_penalty;
        base_energy_and_penalty.base_energy = (int)DictionaryUtils.GetValueOrDefault(_cfg, "base_energy", 0);
        base_energy_and_penalty.reuse_penalty = (int)DictionaryUtils.GetValueOrDefault(_cfg, "reuse_penalty", 0);
        return base_energy_and_penalty;
    }

    public static void reset()
    {
        _perks_deployed.Clear();
    }
}

/// <summary>
/// Pricing values for one perk class. Both values are zero when no unit config was found.
/// </summary>
public class BaseEnergyAndPenalty
{
    public int reuse_penalty;
    public int base_energy;
    public int class_;
}
