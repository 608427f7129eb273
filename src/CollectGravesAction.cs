/*
 * collect_graves request sending grave positions grouped by key. The constructor copies the map
 * and each list, so later changes to the caller's collections do not reach the stored parameter.
 */
using System;
using System.Collections.Generic;
using Random = UnityEngine.Random;

public class CollectGravesAction : ActionBase {
    public CollectGravesAction(Dictionary<string, List<Int2>> graves) : base() {
        Dictionary<string, List<Int2>> gravesCopy = new Dictionary<string, List<Int2>>();
        foreach (var pair in graves) {
            gravesCopy.Add(pair.Key, new List<Int2>());
            foreach (var graveLocation in pair.Value) {
                gravesCopy[pair.Key].Add(graveLocation);
            }
        }
        AddParameter("graves", gravesCopy);
    }
    public override string ActionName { get { return "collect_graves"; } }
}
