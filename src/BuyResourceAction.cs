/// <summary>
/// Buy request by item code; SpiceNeeded reports 1 and Amount reports 0 when the parameters lack
/// them, and both must be stored as boxed ints.
/// </summary>
public class BuyResourceAction : ActionBase {
    public BuyResourceAction(int item_code) : base() {
        AddParameter("item_code", item_code);
    }

	public int SpiceNeeded {
		get {return (int)DictionaryUtils.GetValueOrDefault (Parameters, "spice_needed", 1);}
	}

	public int Amount {
		get {return (int)DictionaryUtils.GetValueOrDefault (Parameters, "amount", 0);}
	}

    public override string ActionName {
        get {
            return "buy_resource";
        }
    }
}
