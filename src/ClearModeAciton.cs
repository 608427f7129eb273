/*
 * clear_mode request that adds need_world unless the TutorialLessRequests feature is on.
 */
using Random = UnityEngine.Random;

public class ClearModeAciton : ActionBase {
    public ClearModeAciton() : base() {
        if (!Feature.TutorialLessRequests()) {
            AddParameter("need_world", 1);
        }
    }
    public override string ActionName { get { return "clear_mode"; } }
}
