/*
 * Makes sure the Android main expansion file is present and then loads a scene. Awake runs
 * CheckAndLoadOBB, which records the expansion directory in the static expPath and starts a fetch
 * when the main file is missing. Start runs later and waits for that file, so it depends on Awake
 * having set expPath first. Off Android, expPath stays null, and the wait ends at once without
 * loading the scene.
 */
using System.Collections;
using UnityEngine;

public class DownloadOBB : MonoBehaviour
{
	public string SceneToLoad;

	public static string expPath;	
	
	public void Awake()
	{
		MonoSingleton<StatUtils>.get.obbDownloaderAwake();
		CheckAndLoadOBB();
	}

	public IEnumerator Start()
	{
		MonoSingleton<StatUtils>.get.obbDownloaderStart();
		yield return StartCoroutine(WaitForOBBDownload(SceneToLoad));
	}

	public static void CheckAndLoadOBB()
	{
		if(!GooglePlayDownloader.RunningOnAndroid())
		{
			MonoSingleton<StatUtils>.get.obbDownloaderNotAnAndroid();
			fxLog.Error("DownloadOBB/CheckAndLoadOBB", "Use GooglePlayDownloader only on Android device!");
			return;
		}
		
		GooglePlayDownloader.InitKey();
		
		expPath = GooglePlayDownloader.GetExpansionFilePath();

		if (expPath == null)
		{
			MonoSingleton<StatUtils>.get.obbDownloaderNoExternalStorageFromCheck();
			fxLog.Error("DownloadOBB/CheckAndLoadOBB", "External storage is not available!");
			return;
		}

		string mainPath = GooglePlayDownloader.GetMainOBBPath(expPath);

		// Logs only the part of the path after its first expPath.Length characters.
		fxLog.Info("DownloadOBB/CheckAndLoadOBB", "Main = ..." + (mainPath == null ? " NOT AVAILABLE" : mainPath.Substring(expPath.Length)));

		if (mainPath == null)
		{
			MonoSingleton<StatUtils>.get.obbDownloaderStartFetch(GooglePlayDownloader.obb_version);
			fxLog.Info("DownloadOBB/CheckAndLoadOBB", "Fetch OBBs");
			GooglePlayDownloader.FetchOBB();

			fxLog.Info("DownloadOBB/CheckAndLoadOBB", "Expansion file started downloaded successfully");
		}
		else
		{
			fxLog.Info("DownloadOBB/CheckAndLoadOBB", "Expansion file already downloaded");
		}
	}

	public static IEnumerator WaitForOBBDownload(string scene_to_load)
	{
		if(expPath == null)
		{
			MonoSingleton<StatUtils>.get.obbDownloaderNoExternalStorageFromWait(GooglePlayDownloader.obb_version);
			
			fxLog.Error("DownloadOBB/WaitForOBBDownload", "External storage is not available!");
			yield break;
		}

		MonoSingleton<StatUtils>.get.obbDownloaderStartWait(GooglePlayDownloader.obb_version);

		// Polls every 0.5 seconds with no time limit, so the scene loads only once the main file
		// path resolves.
		while (GooglePlayDownloader.GetMainOBBPath(expPath) == null)
		{
			yield return new WaitForSeconds(0.5f);
		}

		MonoSingleton<StatUtils>.get.obbDownloaderDone(GooglePlayDownloader.obb_version);
		
		fxLog.Info("DownloadOBB/WaitForOBBDownload", "Expansion file downloaded successfully");
		Application.LoadLevel(scene_to_load);
	}
}
