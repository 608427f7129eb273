/*
 * Command that submits moved object coordinates as apply_base_edit, using the shared no-map-object
 * code, state and id and setting changes to ignore.
 */
using System.Collections.Generic;

public class ApplyBaseEditAction : ActionBase
{
    public ApplyBaseEditAction(Dictionary<int, Dictionary<string, int>> objCoords, int editStartedAt) : base(40101, -1, 1)
    {
        AddParameter("obj_coords", objCoords);
        AddParameter("edit_started_at", editStartedAt);
        AddParameter("changes", "ignore");
    }

    public override string ActionName
    {
        get
        {
            return "apply_base_edit";
        }
    }
}
