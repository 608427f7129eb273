using UnityEngine;

/// <summary>
/// Resource MapObject on builder base.
/// </summary>
public class StorageBuilderMapObject : BuilderMapObject
{
    protected override void DefaultSelectedSound()
    {
        // The tap sound plays only on selection and not on deselection.
        if (Selected)
        {
            MapObjPlay3DSound(string.Format("{0}.{1}", "buildings", "tap_resource"));
        }
    }

    /// <summary>
    /// Gets the object type.
    /// </summary>
    /// <returns>Actual object type.</returns>
    public override MapObjectType GetObjectType()
    {
        return MapObjectType.Resource;
    }
}
