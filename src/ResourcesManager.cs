/*
 * Loads prefabs from Resources by folder-based paths and downloads asset bundles, reporting counts
 * and freed memory through StatUtils. Prefab lookups build a path, ask MapPath for a configured
 * fallback and go through DownloadSync, which keeps results on the shared handle for that path.
 * Bundle downloads run DownloadRoutine as a coroutine, set the handle's State and then invoke its
 * Callback. CleanupMemory closes inactive forms, resets the object pool and starts
 * UnloadUnusedAssets, which shares memory_used and memory_freed with it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

using Object = UnityEngine.Object;

public class ResourcesManager : MonoSingleton<ResourcesManager>
{

	#region Constants

		//key in config for remote path mapping
		private const string PATH_MAPPING_SECTION = "prefab_paths_mapping";

		//folder names
		public const string MAPOBJECTS_FOLDER_NAME =		"MapObjects/";
		public const string UNITS_FOLDER_NAME =				"Units/";
		public const string EFFECTS_FOLDER_NAME =			"Effects/";
		public const string BULLETS_FOLDER_NAME =			"Bullets/";
		public const string ICONS_FOLDER_NAME =				"Icons/";
		public const string OBSTACLES_FOLDER_NAME =			"Obstacles/";
		public const string OTHER_FOLDER_NAME = 			"Other/";
		public const string PREVIEW_FOLDER_NAME = 			"Preview/";
		public const string FORMS_UNLOAD_FOLDER_NAME =		"FormsThatCanBeUnload/";
		public const string FORMS_FOLDER_NAME =				"Forms/";
		public const string DECOR_FOLDER_NAME = 			"Decor/";
		public const string SHADOW_FOLDER_NAME =			"Shadows/";
		public const string SHOP_ITEMS_FOLDER_NAME = 		"ShopItems/";
		public const string BASIC_EFFECTS_FOLDER_NAME =		"BasicEffects/";
		public const string MAPOBJECTS_PROP_FOLDER_NAME = 	"MapObjectsProp/";
		public const string CUTSCENES_FOLDERNAME = 			"Cutscenes/";
		public const string ASTEROIDS_FOLDER_NAME = 		"Asteroids/";

	#endregion

	#region Fields

		private string _cachePath;
		/// <summary>
		/// Working-set snapshot in bytes, taken in CleanupMemory and taken again in
		/// UnloadUnusedAssets; memory_freed holds the drop between those two readings.
		/// </summary>
		private Int64 memory_used;
		private Int32 memory_freed;

	#endregion

	#region Methods

		/// <summary>
		/// Builds folder + code, then "." + asset_version when given, then "." + postfix when
		/// given; Effects/, 12, 3 with no postfix give Effects/12.3, and MapObjectsProp/, 5, 2,
		/// attack_prop give MapObjectsProp/5.2.attack_prop.
		/// </summary>
		public static GameObject GetPrefab(string folder, string code, string asset_version, string postfix = "")
		{
			if (!string.IsNullOrEmpty(postfix))
			{
				postfix = string.Format(".{0}", postfix);
			}

			string path_format = string.IsNullOrEmpty(asset_version)
								? "{0}{1}{3}"
								: "{0}{1}.{2}{3}";

			string path = string.Format(path_format, folder, code, asset_version, postfix);

			return GetPrefab(path, MapPath(path));
		}

		/// <summary>
		/// Returns null while the manager instance does not exist. Otherwise it returns the prefab
		/// at path when Resources had it, or else the one at default_path, which may itself be
		/// null.
		/// </summary>
		public static GameObject GetPrefab(string path, string default_path)
		{
			if (!isInstantinated)
			{
				return null;
			}

			ResourceDownloadHandle handle = get.DownloadSync(path, default_path, null);
			return handle.FromCache
				? handle.RequestedAsset
				: handle.ReplacementAsset;
		}
		
		public static GameObject FindPrefabForPath(string path)
		{
			return GetPrefab(path, MapPath(path));
		}

		/// <summary>
		/// Returns path itself unless the config is loaded and its prefab_paths_mapping section has
		/// an entry for path; then that entry's alternate_path value is used, or path again if that
		/// key is absent.
		/// </summary>
		private static string MapPath(string path)
		{
			if (!Config.isInstantinated || !Config.get.ConfigLoaded)
			{
				return path;
			}

			var path_mapping = Config.get.Value<Dictionary<string, object>>(PATH_MAPPING_SECTION, path);
			if (path_mapping == null)
			{
				return path;
			}

			return path_mapping.GetValueOrDefault("alternate_path", path).ToString();
		}

		public static GameObject FindPrefabForEffect(string code, string asset_version)
		{
			return GetPrefab(EFFECTS_FOLDER_NAME, code, asset_version, string.Empty);
		}

		public static GameObject FindPrefabForBasicEffect(string code)
		{
			return GetPrefab(BASIC_EFFECTS_FOLDER_NAME, code, string.Empty, string.Empty);
		}

		public static GameObject FindPrefabForMapObjectAttackProp(int code, string asset_version)
		{
			return GetPrefab(MAPOBJECTS_PROP_FOLDER_NAME, code.ToString(), asset_version, "attack_prop");
		}

		public static GameObject FindPrefabForBullet(string code, string asset_version)
		{
			return GetPrefab(BULLETS_FOLDER_NAME, code, asset_version, string.Empty);
		}

		public static GameObject FindPrefabForShadow(string in_prefabName)
		{
			var path = string.Format("{0}{1}", SHADOW_FOLDER_NAME, in_prefabName);
			return FindPrefabForPath(path);
		}

		public static GameObject FindPrefabForObject(string code, string asset_version)
		{
			if (GlobalConstants.UseTestBuildingsPrefabs)
			{
				return GetPrefab(MAPOBJECTS_FOLDER_NAME, "7777777", asset_version, string.Empty);
			}

			return GetPrefab(MAPOBJECTS_FOLDER_NAME, code, asset_version, string.Empty);
		}

		public static GameObject FindPrefabForIcon(string code, string asset_version)
		{
			return GetPrefab(ICONS_FOLDER_NAME, code, asset_version, string.Empty);
		}

		public static GameObject FindPrefabForAsteroid(string code)
		{
			return GetPrefab(ASTEROIDS_FOLDER_NAME, code, string.Empty, string.Empty);
		}

		/// <summary>
		/// asset_version defaults to "1", so a call without it looks up Other/code.1 rather than
		/// Other/code.
		/// </summary>
		public static GameObject FindPrefabForOtherObj(string code, string asset_version = "1")
		{
			return GetPrefab(OTHER_FOLDER_NAME, code, asset_version, string.Empty);
		}

		public static GameObject FindPrefabForPreviewObj(string code, string asset_version)
		{
			return GetPrefab(PREVIEW_FOLDER_NAME, code, asset_version, string.Empty);
		}

		public static GameObject FindPrefabForOstacleObj(string code, string asset_version)
		{
			return GetPrefab(OBSTACLES_FOLDER_NAME, code, asset_version, string.Empty);
		}

		public static GameObject FindPrefabForDecorObj(string code, string asset_version)
		{
			return GetPrefab(DECOR_FOLDER_NAME, code, asset_version, string.Empty);
		}

		public static GameObject FindPrefabForShopItemObj(string code, string asset_version)
		{
			return GetPrefab(SHOP_ITEMS_FOLDER_NAME, code, asset_version, "shop_item");
		}

		/// <summary>
		/// The same path is passed as fallback, so forms skip MapPath and come back null when
		/// missing.
		/// </summary>
		public static GameObject FindPrefabForForm(string name)
		{
			string path = string.Format("{0}{1}", FORMS_FOLDER_NAME, name);
			return GetPrefab(path, path);
		}

		public static GameObject FindPrefabForUnit(int code, string asset_version)
		{
			if (GlobalConstants.UseTestUnitsPrefabs)
			{
				return GetPrefab(UNITS_FOLDER_NAME, "7777777", asset_version, string.Empty);
			}

			return GetPrefab(UNITS_FOLDER_NAME, code.ToString(), asset_version, string.Empty);
		}

		public void CleanupMemory()
		{
			memory_freed = 0;
			memory_used = Process.GetCurrentProcess().WorkingSet64;

			// Inactive forms are gathered first and closed only after the loop ends, so any change
			// Close makes to forms_instances cannot break the running enumeration.
			var form_for_close = new List<PureGUI.PureForm>();

			if(GUIBehaviour.isInstantinated && GUIBehaviour.get.forms_instances != null)
			{
				foreach(var form in GUIBehaviour.get.forms_instances){
					if(!form.Value.Widget.Active)
					{
						form_for_close.Add(form.Value);
					}
				}
			}

			for(var i = form_for_close.Count - 1; i > -1; i--)
			{
				form_for_close[i].Close();
			}

			ObjectsPool.instance.reset(false);

			// The coroutine runs up to its first yield at once, so its opening snapshot is taken
			// after the forms are closed and the pool is reset.
			StartCoroutine(UnloadUnusedAssets());
		}

		public IEnumerator UnloadUnusedAssets()
		{
			// Traced example: 500 MB at CleanupMemory and 480 MB here make memory_freed 20 and
			// memory_used 480; 450 MB after collection reports 20 + 480 - 450 = 50, the whole drop
			// since CleanupMemory.
			memory_freed = (Int32)(memory_used - Process.GetCurrentProcess().WorkingSet64);
			memory_used = Process.GetCurrentProcess().WorkingSet64;

			// Waiting a frame lets any Destroy issued by Close or the pool reset take effect,
			// since Unity defers it to the end of the frame, before unused assets are scanned.
			yield return null;
			yield return Resources.UnloadUnusedAssets(); //расчищаем ресурсы, чтобы случайно не переполнить память
			
			System.GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced); //расчищаем управляемую кучу

			StatUtils.get.sendMemoryFreed((Int32)(memory_freed + memory_used - Process.GetCurrentProcess().WorkingSet64));
		}

		/// <summary>
		/// The handle is shared per url, so this call's cb replaces any earlier Callback; FromCache
		/// is set before the routine starts because the routine uses it to choose which download
		/// statistics to send.
		/// </summary>
		public void Download(string url, CallbackResourceDownload cb, int version = 0)
		{
			StatUtils.get.assetNeeded(url);

			ResourceDownloadHandle handle = ResourceDownloadHandle.GetHandle(url, true, version);
			handle.Callback = cb;
			handle.FromCache = Caching.IsVersionCached(url, version);

			StartCoroutine(DownloadRoutine(handle));
		}

		/// <summary>
		/// handle must have been created with uri true, since the routine reads handle.Uri; its
		/// Callback and FromCache are used as the handle already holds them.
		/// </summary>
		public void Download(string url, ResourceDownloadHandle handle)
		{
			StartCoroutine(DownloadRoutine(handle));
		}

		/// <summary>
		/// Once a fallback has been stored, later calls return the handle at once; otherwise path
		/// is loaded again from Resources on each call, and only on a miss is default_path loaded
		/// into ReplacementAsset.
		/// </summary>
		public ResourceDownloadHandle DownloadSync(string path, string default_path, CallbackResourceDownload cb = null)
		{
			ResourceDownloadHandle handle = ResourceDownloadHandle.GetHandle(path, false, 0);
			if(handle.ReplacementAsset != null) return handle;
			
			handle.RequestedAsset = Resources.Load(path) as GameObject;

			if(handle.RequestedAsset != null)
			{
				handle.FromCache = true;
			}
			else
			{
				handle.FromCache = false;
				handle.ReplacementAsset = Resources.Load(default_path) as GameObject;
			}
			
			return handle;
		}
		
		private bool HandleDownload(ResourceDownloadHandle handle, WWW www)
		{
			// With no error the bundle is read from the request, and a null bundle still counts as
			// failure with its own message.
			if (www.error == null)
			{
				handle.Asset = www.assetBundle;

				if (www.error != null)
				{
					handle.Error = www.error;
					return false;
				}
				
				if (handle.Asset == null)
				{
					handle.Error = "Failed to load asset bundle";
					return false;
				}
				return true;
			}
			
			handle.Error = www.error;
			return false;
		}
		
		private IEnumerator DownloadRoutine(ResourceDownloadHandle handle)
		{
			Uri uri = handle.Uri;

			if (!handle.FromCache)
			{
				StatUtils.get.assetBeginDownload();
			}
			
			WWW www = WWW.LoadFromCacheOrDownload(uri.AbsoluteUri, handle.bundleVersion);
			yield return www;

			handle.State = HandleDownload(handle, www) ? ResourceDownloadState.Success : ResourceDownloadState.Failure;

			if (handle.State == ResourceDownloadState.Failure)
			{
				StatUtils.get.assetDownloadFailed();
			}
			else 
			{
				if (handle.FromCache) StatUtils.get.assetReceivedFromCache();
				if (!handle.FromCache) StatUtils.get.assetReceivedFromWWW();
			}

			// The callback runs after State is set, on failure as well as success, so callers
			// check State or Error rather than assuming a bundle.
			HandleCallback(handle);
		}

		private void HandleCallback(ResourceDownloadHandle handle)
		{
			if (handle.Callback != null)
			{
				handle.Callback(handle);
			}
		}
	#endregion
}
