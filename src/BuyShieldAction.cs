/// <summary>
/// Shield purchase by item code; SpiceNeeded reads spice_needed directly and reports 1 when it is
/// absent.
/// </summary>
public class BuyShieldAction : ActionBase {
    public BuyShieldAction(int item_code) : base() {
        AddParameter("item_code", item_code);
    }

	public int SpiceNeeded {
		get {return Parameters.ContainsKey("spice_needed") ? (int)Parameters["spice_needed"] : 1;}
	}

    public override string ActionName {
        get {
            return "buy_shield";
        }
    }
}
