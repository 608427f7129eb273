using System.Collections;
using System.Collections.Generic;

public partial class MapView
{
	/// <summary>
	/// Creates the buildings of world["map"] (object id to object data) through AddMapObject, in
	/// at most MAX_STAGES stages with a frame between them, so a large base does not stall one
	/// frame. The entries are copied first, so the world may change while the job waits. It also
	/// makes the shared two-point path map (key 100000) over this view's map, which units use in
	/// every mode and which the view's Reset on destroy drops.
	/// </summary>
	private IEnumerator CreateMapObjects(Dictionary<string, object> world)
	{
		UnitPath.CreateAStarPathMap(GlobalConstants.UNITPATH_INDEX_TWO_POINTS,
			_map,
			MapObjects,
			MapObjectsByPosition,
			MapObjectsByType,
			MapOffset,
			MapOffset + LeftOuterBorder - BorderForDeploy,
			MapSize + MapOffset - RightOuterBorder + BorderForDeploy);

		Dictionary<string, object> map = world["map"] as Dictionary<string, object>;
		if (map == null)
		{
			yield break;
		}

		List<KeyValuePair<string, object>> objects = new List<KeyValuePair<string, object>>(map);
		int objectsPerStage = objects.Count / MAX_STAGES + 1;
		for (int i = 0; i < objects.Count; i++)
		{
			int objId;
			Dictionary<string, object> objData = objects[i].Value as Dictionary<string, object>;
			if (int.TryParse(objects[i].Key, out objId) && objData != null)
			{
				AddMapObject(objData, objId, true);
			}

			if ((i + 1) % objectsPerStage == 0)
			{
				yield return null;
			}
		}
	}
}
