using UnityEngine;
/// <summary>
/// Script used for properties and functions of Wall structures.
/// </summary>
public class WallProperties : MonoBehaviour
{
    /// <summary>
    /// Transform references for the tower and wall pieces, assigned in the inspector.
    /// </summary>
    public Transform Tower;

    public Transform WallX;

    public Transform WallZ;
    
    public Transform LongWallX;

    public Transform LongWallZ;
}
