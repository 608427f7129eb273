/*
 * Downloads images by URL as Texture2D objects, merges requests for the same URL and can keep
 * results in a pool keyed by URL. Load registers a Loader holding the request and its callbacks in
 * _loading_list and starts fetchImage as a Job; a later Load for a URL already listed only adds
 * its callback. fetchImage downloads, decodes and optionally rescales, then completionHandler runs
 * the callbacks of each matching Loader and removes it. Stop and StopAllUnless go through
 * StopAndKillLoader, which kills the job and drops the loader.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TextureDownloadManager : MonoSingleton<TextureDownloadManager>
{
	/// <summary>
	/// Ties one in-flight download to every callback waiting for its texture.
	/// </summary>
	protected class Loader
	{
		public List<Action<Texture2D>> callbacks;
		public Job job;
		public DownloadElement el;

		public Loader()
		{
			this.callbacks = new List<Action<Texture2D>>();
		}

		public void on_load_complete(Texture2D texture)
		{
			foreach(var callback in this.callbacks)
			{
				callback.Invoke(texture);
			}
		}
	}

	public void StopAllUnless(List<string> urls_to_skip)
	{
		// The list is copied first because StopAndKillLoader removes entries from _loading_list
		// while this loop runs.
		foreach(var loader in _loading_list.ToList())
		{
			if (urls_to_skip.IndexOf(loader.el.url) == -1)
				 StopAndKillLoader(loader);
		}
	}
	public class DownloadElement
	{
		public string url;
		public WWW www; // This is managed on uil level
		/// <summary>
		/// -1 in either size keeps the downloaded dimension for that axis.
		/// </summary>
		public int newWidth = -1;
		public int newHeight = -1;
	}

	Dictionary<string, Texture2D> _texturesPool =
		new Dictionary<string, Texture2D>();

	protected List<Loader> _loading_list =
		new List<Loader>();

	#region API
	public Texture2D GetFromPool(string url)
	{
		return _texturesPool.ContainsKey(url) ? _texturesPool[url] : null;
	}

	public void ClearPool()
	{
		foreach(var kv in _texturesPool)
		{
			// Destroy frees each pooled texture, so textures earlier handed out for pooled URLs
			// become destroyed objects.
			Destroy(kv.Value);
		}
		_texturesPool.Clear();
	}

	public void Load(DownloadElement el, Action<Texture2D> cb)
	{
		Loader loader = new Loader();
		loader.el = el;
		loader.callbacks.Add(cb);

		var loaders = _loading_list.Where(arg => arg.el.url == el.url);
		if(loaders.Count() == 0)
		{
			// The loader is listed before the job is created so completionHandler can find it even
			// if fetchImage finishes on its first step, as it does for unsupported URLs.
			_loading_list.Add(loader);

			loader.job = new Job(fetchImage(el), true);
		}
		else
		{
			// Multiple Textures are requested.
			foreach(var tloader in loaders)
			{
				tloader.callbacks.Add(cb);
			}
		}
	}

	public void Load(string url, int width, int height, bool addToPool, Action<Texture2D, string> cb)
	{
		DownloadElement e = new DownloadElement();
		e.url = url;
		e.newWidth = width;
		e.newHeight = height;
		Load(e, (texture) =>
		{
			// ContainsKey keeps a second request for the same URL from throwing on Add; a failed
			// download (null) is never pooled.
			if (addToPool && !_texturesPool.ContainsKey(url) && texture != null)
			{
				_texturesPool.Add(url, texture);
			}

			// The second argument is the texture name, which fetchImage sets to the URL, or the
			// URL itself when loading failed.
			if(cb != null)
				cb(texture, texture != null ? texture.name : url);
		});
	}

	public void Stop(string url)
	{
		List<Loader> loaders = _loading_list.Where(arg => arg.el.url == url).ToList();
		foreach (var loader in loaders)
		{
			StopAndKillLoader(loader);
		}
	}

	#endregion

	#region Logic
	/// <summary>
	/// Callbacks of a loader stopped here are never invoked.
	/// </summary>
	private void StopAndKillLoader(Loader loader)
	{
		// Kill the job itself
		loader.job.kill();

		// If the resource is unavailable, it wont be disposed in fetchImage
		// So we have to release it 
		if( loader.el.www != null)
			loader.el.www.Dispose();

		// Remove from download queue
		_loading_list.Remove(loader);
	}

	private IEnumerator fetchImage(DownloadElement el)
	{
		if(!WebUtils.check_supported_external_image(el.url))
		{
			fxLog.Error(this, "External image must be png or jpeg!");
			// Unsupported URLs finish at once with a null texture, so every waiting callback still
			// runs.
			completionHandler(el, null);
			yield break;
		}

		WWW www = new WWW(el.url);
		el.www = www;
		yield return www;

		Texture2D texture = null;

		if (www.error != null)
		{
			fxLog.Debug(this, "Error attempting to load profile image: " + www.error);
		}
		else
		{
			texture = new Texture2D(4, 4, TextureFormat.RGB24, false);
			www.LoadImageIntoTexture(texture);
			www.Dispose();

			texture.name = el.url;

			bool resized = false;

			// Example: newWidth 128 and newHeight -1 on a 256x512 image give nw 128, nh 512 and a
			// scale to 128x512.
			if(el.newWidth != -1 || el.newHeight != -1)
			{
				int nw = el.newWidth == -1 ? texture.width : el.newWidth;
				int nh = el.newHeight == -1 ? texture.height : el.newHeight;

				if (texture.width != el.newWidth || texture.height != el.newHeight)
				{
					yield return StartCoroutine(TextureScaler.Scale(texture, nw, nh,true /** true to be more quality full */, 1000));
					resized = true;
				} 
			}

			if (!resized)
			{
				// Apply(false, true) uploads without mipmaps and drops the CPU-side copy, so
				// script can no longer read or change the pixels.
				texture.Apply(false, true);
			}
		}

		completionHandler(el, texture);
	}


	/**
	 * Removing from the download queue.
	 * */
	private void completionHandler(DownloadElement el, Texture2D texture)
	{
		// Every loader with this URL is served, using a copy of the list because loaders are
		// removed inside the loop.
		var loaders = _loading_list.Where(arg => arg.el.url == el.url).ToList();

		foreach (var loader in loaders)
		{
			// Calling all attached callbacks
			// 2 callbacks because of ChatUserPicture
			loader.on_load_complete(texture);

			if(loader.el.www != null)
				loader.el.www.Dispose();

			// Removing from queue
			_loading_list.Remove(loader);
		}
	}
	#endregion
}
