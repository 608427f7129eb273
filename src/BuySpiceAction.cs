/*
 * Spice purchase request carrying the item code and the payment transaction; on stage builds,
 * debug settings can add the test_no_consume and sandbox flags.
 */
using UnityEngine;


public class BuySpiceAction : ActionBase {
    public BuySpiceAction(int item_code, Payments.PurchaseTransaction transaction) : base() {
		if (Feature.IsItStage() && FormDebugInfo.TestNoConsume) {
			AddParameter("test_no_consume", true);
		}
        AddParameter("item_code", item_code);
        AddParameter("transaction", transaction);
		if (Feature.IsItStage() && URLSchemeManager.Instance.RealPaymentsOnStage) {
			AddParameter("sandbox", true);
		}
    }

    public override string ActionName {
        get {
            return "buy_spice";
        }
    }

    /// <summary>
    /// The purchase sound plays only after a non-dry execution whose result is null or empty.
    /// </summary>
    public override string Execute (bool dry = true, bool sendAndCommit = true, bool doNotLogGets = true, bool clearDryWorld = true)
    {
        string result = base.Execute(dry, sendAndCommit, doNotLogGets, clearDryWorld);
        if (string.IsNullOrEmpty(result) && !dry) {
            MapView.PlaySound2D(string.Format("{0}.{1}", "gui", "buy_rubin"));
        }
        return result;
    }
}
