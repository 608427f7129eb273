/*
 * Holds one row of an edit-list scroll view: the map objects for the row plus code, class id, icon
 * path, level, name, tag, state and sort key. Objects starts with the single object given to the
 * constructor. A static pool of icon GameObjects, queued under string keys, is shared by all rows.
 * ClearIconsPool destroys every queued icon through UnityEngine.Object.Destroy, then empties the
 * dictionary.
 */
using System.Collections.Generic;
using UnityEngine;
using PureGUI;

public class EditObjectData : IScrollItemData
{
    public List<MapObject> Objects = new List<MapObject>();
    public int Level;
    public string IconPath;
    public int Code;
    public int ClassId;
    public string Name;
    public string Tag;
    public EditWidgetState State;
    public string SortAttribute;

    public EditObjectData(MapObject obj, int code, int classId, string iconPath,  int level, string name, string tag, EditWidgetState state, string sortAttribute)
    {
        Objects.Add(obj);
        Code = code;
        ClassId = classId;
        IconPath = iconPath;
        Level = level;
        Name = name;
        Tag = tag;
        State = state;
        SortAttribute = sortAttribute;
    }

    public static Dictionary<string, Queue<GameObject>> IconsPool = new Dictionary<string, Queue<GameObject>>();
    public static void ClearIconsPool()
    {
        foreach (KeyValuePair<string, Queue<GameObject>> entry in IconsPool)
        {
            while (entry.Value.Count > 0)
                Object.Destroy(entry.Value.Dequeue());
        }

        IconsPool.Clear();
    }
}
