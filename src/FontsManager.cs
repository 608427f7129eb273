/*
 * Downloads an asset bundle holding a bitmap font, keeps its own copy of that font and can install
 * it as the font for the whole scene. LoadFont clears any earlier font, sets State to InProgress
 * and starts the coroutine, which ends in Success or Failure. Apply hands over BitmapFont as it
 * stands, so it belongs after Success; after Clear or during a load the field is null.
 */
using UnityEngine;
using System.Collections;

public class FontsManager : MonoSingleton<FontsManager>
{
	#region Fields

		public FontDownloadState State;
		public exBitmapFont BitmapFont;

		private AssetBundle bundle;

	#endregion

	#region Methods

		public void Apply()
		{
			exFontManager.Instance.Font = BitmapFont;
			exFontManager.Instance.ReplaceSceneFonts();
		}

		/// <summary>
		/// A second call while a load is running is ignored with a warning, so the first request's
		/// url and name win.
		/// </summary>
		public void LoadFont(string url, string name)
		{
			if (State == FontDownloadState.InProgress)
			{
				fxLog.Warn(this, "Already in progress.");
				return;
			}

			Clear();

			State = FontDownloadState.InProgress;
			StartCoroutine(LoadFontRoutine(url, name));
		}

		private IEnumerator LoadFontRoutine(string url, string name)
		{
			WWW www = new WWW(url);
			yield return www;

			if (!string.IsNullOrEmpty(www.error))
			{
				fxLog.Error(this, "Loading font bundle is failed: " + www.error);
				State = FontDownloadState.Failure;
				yield break;
			}

			bundle = www.assetBundle;
			if (bundle == null)
			{
				fxLog.Error(this, "Loading font asset bundle is failed.");
				State = FontDownloadState.Failure;
				yield break;
			}

			exBitmapFont bitmapFont = bundle.Load(name) as exBitmapFont;
			if (bitmapFont == null)
			{
				fxLog.Error(this, "Loading BitmapFont from asset bundle is failed.");
				State = FontDownloadState.Failure;
				bundle.Unload(false);
				yield break;
			}

			BitmapFont = Instantiate(bitmapFont) as exBitmapFont;
			bundle.Unload(false);

			State = FontDownloadState.Success;
		}

		public void Clear()
		{
			if (BitmapFont != null)
			{
				Destroy(BitmapFont);
				BitmapFont = null;
			}

			if (bundle != null)
			{
				// Unload(true) also destroys the objects that were loaded from the bundle, not
				// only the bundle itself.
				bundle.Unload(true);
				bundle = null;
			}
		}

	#endregion
}
