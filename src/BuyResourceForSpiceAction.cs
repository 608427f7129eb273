/// <summary>
/// Request to buy an amount of one resource for spice, with the resource sent by its enum name and
/// also kept as the enum in a field. SpiceNeeded defaults to 1 and Amount to 0 when the parameters
/// lack them.
/// </summary>
public class BuyResourceForSpiceAction : ActionBase {
    private ResourceType _resource;

    public BuyResourceForSpiceAction(ResourceType resource, int amount) : base() {
        _resource = resource;
        AddParameter("resource", resource.ToString());
        AddParameter("amount", amount);
    }
	public int Amount {
		get {return (int)DictionaryUtils.GetValueOrDefault (Parameters, "amount", 0);}
	}
	public ResourceType Resource {
		get {return _resource;}
	}
	public int SpiceNeeded {
		get {return (int)DictionaryUtils.GetValueOrDefault (Parameters, "spice_needed", 1);}
	}

    public override string ActionName { get { return "buy_resource_for_spice"; } }
}
