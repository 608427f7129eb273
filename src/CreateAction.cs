/// <summary>
/// create request with a statue code. Cost is old minus new in the first resource change whose name
/// parses as a CrystalType. BuildTime is the first map "at" change minus At, or 0 without a dry
/// run.
/// </summary>
public class CreateAction : ActionBase {
	public CreateAction(int code, int state, int objId, int statue_code) : base(code, state, objId) {
        AddParameter("statue_code", statue_code);
	}

	public CrystalCost Cost {
		get {
			if (DryChanges != null) {
				foreach (ChangeValue x in DryChanges) {
					CrystalType type;
					if (x.Class == "user" && x.Object == "resources" && EnumUtils.TryParse(x.Name, out type)) {
						return new CrystalCost(x.OldValue-x.Value, type);
					}
				}
			}
			return null;
		}
	}

    public override string ActionName { get { return "create"; } }

	public int BuildTime {
		get {
			if (DryChanges != null) {
				foreach (ChangeValue x in DryChanges) {
					if (x.Class == "map" && x.Name == "at") {
						return x.Value - At;
					}
				}
			}
			return 0;
		}
	}
}
