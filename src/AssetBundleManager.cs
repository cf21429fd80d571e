/*
 * Loads asset bundles by base name from StreamingAssets through a static cache of WWW downloads.
 * Load runs the download as a coroutine on the scene's Manager, and Unload frees a bundle together
 * with every object loaded from it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class AssetBundleManager
{
	public static Dictionary<string, WWW> bundles = new Dictionary<string, WWW>();

	public static string GetPath(string file)
	{
		string platform = GetPlatform();
		// For example, "cars" on Android becomes "<streamingAssets>/cars_android.assetbundle".
		string path = Path.Combine(Application.streamingAssetsPath, file + "_" + platform.ToLower() + ".assetbundle");
		if (Application.platform != RuntimePlatform.OSXWebPlayer && Application.platform != RuntimePlatform.WindowsWebPlayer && !path.Contains("://"))
		{
			path = "file://" + path;
		}
		return path;
	}

	/// <summary>
	/// Caches one WWW per file name, so repeated calls share the same download until Unload removes
	/// it, or its load fails.
	/// </summary>
	public static WWW Get(string file)
	{
		if (bundles.ContainsKey(file))
		{
			return bundles[file];
		}
		string path = GetPath(file);
		if (!Manager.Release)
		{
			Debug.Log("Loading " + path + " ...");
		}
		WWW www = new WWW(path);
		bundles[file] = www;
		return www;
	}

	public static void Load(string prefab, Action done = null)
	{
		Manager manager = UnityEngine.Object.FindObjectOfType(typeof(Manager)) as Manager;
		// Without a Manager in the scene, nothing is loaded and done is not used.
		if (manager)
		{
			manager.StartCoroutine(loadAssetBundle(prefab), done);
		}
	}

	public static void Unload(string file)
	{
		if (bundles.ContainsKey(file))
		{
			bundles[file].assetBundle.Unload(unloadAllLoadedObjects: true);
			bundles[file].Dispose();
			bundles.Remove(file);
		}
	}

	public static IEnumerator loadAssetBundle(string file)
	{
		WWW w = Get(file);
		yield return w;
		if (!string.IsNullOrEmpty(w.error))
		{
			// A failed download is removed from the cache so that the next Get retries it.
			bundles.Remove(file);
			yield break;
		}
	}

	public static string GetPlatform()
	{
		string platform = Application.platform.ToString();
		if (platform.Contains("Editor"))
		{
			// In the editor, the Android bundles are used.
			platform = "Android";
		}
		return platform.ToLower();
	}
}
