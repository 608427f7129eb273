/*
 * Collect request for an object, whose getters work out the collected amount and resource from the
 * dry-run changes, with fallbacks to config or the live model. ExecuteCheckLimit and
 * ExecuteNoLimit set check_limit and then run a dry execution with sendAndCommit false, after
 * which the getters can be read.
 */
using System;
using System.Collections.Generic;
public class CollectAction : ActionBase {
	public CollectAction(int code, int state, int objId) : base(code, state, objId) {
        AddParameter("support_new_collect", 1);
	}

	/// <summary>
	/// Gain is the new value minus the current LibModel value, and the last matching resource
	/// change wins. Without one, it returns a zero amount of the config item's Resource, or null if
	/// the config has none.
	/// </summary>
	public CostValueType CollectValue {
		get {
            CostValueType result = null;
            if (DryChanges != null) {
                foreach (ChangeValue x in DryChanges) {
                    if (x.Class == "user" && x.Object == "resources") {
                        result = new CostValueType(x.Value - ClassSingleton<LibModel>.Instance.Get(x.Class, x.Object, x.Name), (ResourceType)(int)Enum.Parse(typeof(ResourceType), x.Name));
                    }
                }
            }

            if (result == null) {
                Dictionary<string, object> cfg_item = LibProcessor.GetConfigItemByCode (Code);
                if (cfg_item.ContainsKey ("Resource")) {
                    result = new CostValueType (0,
                        (ResourceType)(int)Enum.Parse (typeof (ResourceType), cfg_item ["Resource"].ToString ()));
                }
            }
			return result;
		}
	}

	/// <summary>
	/// New out value from the first map change named out; otherwise the live model value for
	/// object_id, which must then be in Parameters.
	/// </summary>
	public int OutValue {
		get {
			if (DryChanges != null) {
				foreach (ChangeValue x in DryChanges) {
					if (x.Class == "map" && x.Name == "out") {
						return x.Value;
					}
				}
			}
			return ClassSingleton<LibModel>.Instance.Get("map", Parameters["object_id"].ToString(), "out");
		}
	}

    /// <summary>
    /// True only when upgrade_storages equals 1.
    /// </summary>
    public bool CantCollectAll {
        get {
			return (int)DictionaryUtils.GetValueOrDefault(Parameters, "upgrade_storages", 0) == 1;
        }

    }

	/// <summary>
	/// Both methods run dry without sending, and differ only in check_limit being 1 or 0.
	/// </summary>
	public string ExecuteCheckLimit() {
        AddParameter("check_limit", 1);
		string result = this.Execute (true, false, true, true);
		return result;
	}
    
    public string ExecuteNoLimit() {
        AddParameter("check_limit", 0);
        string result = this.Execute (true, false, true, true);
        return result;
    } 

    public override string ActionName { get { return "collect"; } }
}
