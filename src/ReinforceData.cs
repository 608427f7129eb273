/*
 * Holds one reinforcement's costs keyed by resource type, its unit counts, time, factory and
 * energy flag.
 */
using System.Collections.Generic;

public class ReinforceData
{
    public Dictionary<ResourceType, CostValueType> ReinforceCost;
    public Dictionary<int, int> ReinforceUnits;
    public int Time;
    public FactoryBuilderMapObject Factory;
    public bool Energy;
}
