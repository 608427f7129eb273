using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The GUI sprite atlases, kept on the App object. Finds a sprite by name across the atlases and
/// switches the atlas textures to their low-memory versions on weak devices.
/// </summary>
public class AtlasManager : MonoBehaviour
{
    private static readonly int MainTexId = Shader.PropertyToID("_MainTex");

    [System.Serializable]
    public class AtlasInfo
    {
        public exAtlas Atlas;
        /// <summary>Sprite names in atlas order, so a name's position is its index in the atlas.</summary>
        public string[] SpriteNames;
        public Material Material;
        public Texture2D Texture;
        public Texture2D LowMemoryTexture;
    }

    public List<AtlasInfo> Atlases = new List<AtlasInfo>();

    /// <summary>
    /// The first atlas holding a sprite of this name wins. Returns false, with a null atlas and -1,
    /// when no atlas has it.
    /// </summary>
    public bool FindSpriteAtlasAndSpriteIndexInAtlas(string spriteName, out exAtlas atlas, out int spriteIndex)
    {
        atlas = null;
        spriteIndex = -1;
        if (string.IsNullOrEmpty(spriteName))
        {
            return false;
        }

        foreach (var info in Atlases)
        {
            if (info == null || info.SpriteNames == null)
            {
                continue;
            }
            int index = System.Array.IndexOf(info.SpriteNames, spriteName);
            if (index >= 0)
            {
                atlas = info.Atlas;
                spriteIndex = index;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Puts the named sprite on the target; an unknown name leaves the target as it was.
    /// </summary>
    public void SetupImage(string spriteName, exSprite target)
    {
        exAtlas atlas;
        int spriteIndex;
        if (target != null && FindSpriteAtlasAndSpriteIndexInAtlas(spriteName, out atlas, out spriteIndex))
        {
            target.SetSprite(atlas, spriteIndex, false);
        }
    }

    /// <summary>
    /// Gives every atlas material its low-memory texture, or back its normal one. An atlas with no
    /// low-memory texture keeps its normal texture.
    /// </summary>
    public void ChangeTexture(bool lowMemory)
    {
        foreach (var info in Atlases)
        {
            if (info == null || info.Material == null)
            {
                continue;
            }
            Texture2D texture = lowMemory && info.LowMemoryTexture != null ? info.LowMemoryTexture : info.Texture;
            if (texture != null)
            {
                info.Material.SetTexture(MainTexId, texture);
            }
        }
        fxLog.Debug(this, "Atlas textures set for " + (lowMemory ? "low" : "normal") + " memory");
    }
}
