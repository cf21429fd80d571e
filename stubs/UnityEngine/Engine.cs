// Stand-in for the Unity engine's services (Time, Debug, Application, Resources, ScriptableObject, WWW,
// AssetBundle, GUILayout): Unity 4's names, only the members the scripts call.
using System;
using System.Collections.Generic;
using System.IO;
using LitJson;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXPlayer, WindowsPlayer, OSXWebPlayer, WindowsWebPlayer, LinuxPlayer }

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed class AddComponentMenuAttribute : Attribute
	{
		public AddComponentMenuAttribute(string menuName) { }
	}

	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float timeSinceLevelLoad { get; internal set; }
	}

	// Writes to the console.
	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message, Object context = null) { Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
	}

	public static class Application
	{
		// The folder the program runs from.
		public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }

		public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }

		public static RuntimePlatform platform
		{
			get { return OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer; }
		}
	}

	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type type)
		{
			return (ScriptableObject)Activator.CreateInstance(type);
		}
	}

	// An asset is dataPath/Resources/<path>.json, read once by LitJson; the same asset comes back each time.
	public static class Resources
	{
		private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		public static Object Load(string path, Type systemTypeInstance)
		{
			string file = Path.Combine(Application.dataPath, "Resources", path + ".json");
			if (!loaded.ContainsKey(file) && File.Exists(file))
			{
				loaded[file] = (Object)JsonMapper.ToObject(File.ReadAllText(file), systemTypeInstance);
			}
			return loaded.TryGetValue(file, out Object asset) ? asset : null;
		}
	}

	// Reads a file:// url from disk at once.
	public class WWW : IDisposable
	{
		private byte[] bytes;
		private AssetBundle bundle;

		public WWW(string url)
		{
			try
			{
				bytes = File.ReadAllBytes(new Uri(url).LocalPath);
			}
			catch (Exception e)
			{
				error = e.Message;
			}
		}

		public bool isDone { get { return true; } }

		public string error { get; private set; }

		public AssetBundle assetBundle
		{
			get { return bytes == null ? null : bundle ?? (bundle = new AssetBundle()); }
		}

		public void Dispose()
		{
			bytes = null;
		}
	}

	public class AssetBundle : Object
	{
		public void Unload(bool unloadAllLoadedObjects)
		{
			Destroy(this);
		}
	}

	public static class GUILayout
	{
		private static readonly HashSet<string> clicked = new HashSet<string>();

		public static bool Button(string text)
		{
			return clicked.Remove(text);
		}

		// Stand-in only: the host clicks the button with this text; the next Button call for it answers true.
		public static void Click(string text)
		{
			clicked.Add(text);
		}
	}
}
