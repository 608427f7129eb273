/*
 * Keeps one shared handle per key in a static dictionary; GetHandle returns the stored one or
 * creates and stores it, parsing the key into Uri only when uri is true. The version argument is
 * used only on creation, so a later call with another version still gets the first handle with its
 * first bundleVersion.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ResourceDownloadHandle
{
	#region Static

		private static Dictionary<string, ResourceDownloadHandle> _instances = new Dictionary<string, ResourceDownloadHandle>();

		public static ResourceDownloadHandle GetHandle(string key, bool uri, int version = 0)
		{
			ResourceDownloadHandle result = _instances.GetValueOrDefault(key, null);
			if (result == null)
			{
				if (uri) result = new ResourceDownloadHandle(key, version);
				else result = new ResourceDownloadHandle();
				_instances.Add(key, result);
			}
			return result;
		}

	#endregion

	#region Fields

		public int bundleVersion;

		public ResourceDownloadState State;
		public Uri Uri;
		public AssetBundle Asset;
		public GameObject ReplacementAsset;
		public GameObject RequestedAsset;
		public string Error;
		public bool FromCache;

		public CallbackResourceDownload Callback;

	#endregion

	#region Methods

		private ResourceDownloadHandle(string url, int version = 0)
		{
			Uri = new Uri(url);
			bundleVersion = version;
		}

		private ResourceDownloadHandle()
		{
		}

	#endregion
}
