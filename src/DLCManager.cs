using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Downloads the game's asset bundles (songs and their lyrics), or loads them from the cache, and hands out
/// their assets by name.
/// </summary>
public class DLCManager
{
	public const int VERSION = 1;
	public static readonly string[] BUNDLES = { "songs", "songspack1", "songspack2", "songspack3" };

	private static List<AssetBundle> bundles = new List<AssetBundle>();

	/// <summary>
	/// The first loaded bundle holding the named asset wins; null when none holds it.
	/// </summary>
	public static T GetData<T>(string name) where T : Object
	{
		foreach (var bundle in bundles)
		{
			T asset = bundle.LoadAsset<T>(name);
			if (asset != null)
				return asset;
		}
		return null;
	}

	/// <summary>
	/// Shows the download progress while any bundle still has to be downloaded, else the plain loading view.
	/// </summary>
	public static IEnumerator LoadBundles(string baseUrl)
	{
		bool isCaching = false;
		foreach (var name in BUNDLES)
			isCaching |= !Caching.IsVersionCached(baseUrl + name, VERSION);

		DownloadMenu menu = DownloadMenu.Show(isCaching);
		bundles.Clear();

		for (int i = 0; i < BUNDLES.Length; i++)
		{
			WWW www = WWW.LoadFromCacheOrDownload(baseUrl + BUNDLES[i], VERSION);
			while (!www.isDone)
			{
				menu.UpdateState(www.progress, i + 1, BUNDLES.Length, 0);
				yield return null;
			}

			if (www.error != null)
				Debug.Log("DLC " + BUNDLES[i] + ": " + www.error);
			else
				bundles.Add(www.assetBundle);
			menu.UpdateState(1f, i + 1, BUNDLES.Length, 0);
			www.Dispose();
		}

		menu.Close();
	}
}
