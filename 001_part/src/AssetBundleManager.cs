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
		string text = GetPlatform();
		string text2 = Path.Combine(Application.streamingAssetsPath, file + "_" + text.ToLower() + ".assetbundle");
		if (Application.platform != RuntimePlatform.OSXWebPlayer && Application.platform != RuntimePlatform.WindowsWebPlayer && !text2.Contains("://"))
		{
			text2 = "file://" + text2;
		}
		return text2;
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
		WWW wWW = new WWW(path);
		bundles[file] = wWW;
		return wWW;
	}

	public static void Load(string prefab, Action done = null)
	{
		Manager manager = UnityEngine.Object.FindObjectOfType(typeof(Manager)) as Manager;
		if ((bool)manager)
		{
			manager.StartCoroutine(loadAssetBundle(prefab), done);
		}
	}

	public static void Unload(string file)
	{
		if (bundles.ContainsKey(file))
		{
			// Unloads the bundle together with every object loaded from it, then drops the cache
			// entry so the next Get loads it again.
			bundles[file].assetBundle.Unload(unloadAllLoadedObjects: true);
			bundles[file].Dispose();
			bundles.Remove(file);
		}
	}

	public static IEnumerator loadAssetBundle(string obj)
	{
		WWW w = Get(obj);
		yield return w;
		if (!string.IsNullOrEmpty(w.error))
		{
			bundles.Remove(obj);
			yield break;
		}
	}

	public static string GetPlatform()
	{
		string text = Application.platform.ToString();
		// Editor runs load the Android bundles.
		if (text.Contains("Editor"))
		{
			text = "Android";
		}
		return text.ToLower();
	}
}
