/*
 * Caches one instantiated model object per item code for shop item icons. Load picks a prefab
 * lookup by category, instantiates it once and returns the cached instance on later calls.
 * HideIcons deactivates the cached objects and keeps them, while Clear destroys them and empties
 * the cache.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ShopItemIconCollection : MonoSingleton<ShopItemIconCollection>
{
  private Dictionary<string, GameObject> icons = new Dictionary<string, GameObject>();

    public GameObject Load(string code, ShopCategory category, string version = "1")
    {
        GameObject gameObject = null;
        // The cache is keyed by code alone, so a later call with another category or version
        // returns the first instance.
        if (this.icons.TryGetValue(code, out gameObject))
        {
            return gameObject;
        }
        GameObject prefab;
        if (category == ShopCategory.Decorations)
        {
            prefab = ResourcesManager.FindPrefabForDecorObj(code, version);
        }
        else if (category != ShopCategory.Shield && category != default(ShopCategory))
        {
            prefab = ResourcesManager.FindPrefabForShopItemObj(code, version);
            if (prefab == null)
            {
                prefab = ResourcesManager.FindPrefabForObject(code, version);
            }
        }
        else
        {
            prefab = ResourcesManager.FindPrefabForOtherObj(code, version);
        }
        // A missing prefab is not cached, so the next call for that code searches again.
        if (prefab == null)
        {
            return null;
        }
        LODScript component = prefab.GetComponent<LODScript>();
        if (component != null)
        {
            // Prefabs with an LODScript get extra renderer setup through FormUtility after they
            // are instantiated.
            gameObject = (UnityEngine.Object.Instantiate(component.gameObject) as GameObject);
            FormUtility.SetupForRenderer(gameObject, null, false);
        }
        else
        {
            gameObject = (UnityEngine.Object.Instantiate(prefab) as GameObject);
        }
        this.icons.Add(code, gameObject);
        return gameObject;
    }

  public void HideIcons()
  {
        using(var enumerator = icons.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                KeyValuePair<string, GameObject> kvp = enumerator.Current;
                if (kvp.Value != null)
                {
                    kvp.Value.SetActive(false);
                }
            }
        }
    }

    public void Clear()
    {
        using(var enumerator = this.icons.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                KeyValuePair<string, GameObject> current = enumerator.Current;
                if (current.Value != null)
                {
                    UnityEngine.Object.DestroyObject(current.Value);
                }
            }
        }
        this.icons.Clear();
    }
}
