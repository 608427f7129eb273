/*
 * Holds back and front texture arrays assigned in the inspector; it has no logic.
 */
using UnityEngine;

public class BadgeTextureHolder : MonoBehaviour
{
    public Texture2D[] BackTextureArray;
    public Texture2D[] FrontTextureArray;
}
