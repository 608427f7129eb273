/*
 * check_cc_lvl request that sends the given level as lvl_to_check.
 */
using Random = UnityEngine.Random;

public class CheckCCLvlAction : ActionBase {
    public CheckCCLvlAction(int level) : base() {
        AddParameter("lvl_to_check", level);
    }
    public override string ActionName { get { return "check_cc_lvl"; } }
}
