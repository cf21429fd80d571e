/*
 * Loads asset bundles through AssetBundleManager with a Manager in the scene. It checks that the
 * done callback comes, that a loaded bundle is kept by name until it is unloaded, and that a
 * failed load keeps nothing but reports its error.
 */
using UnityEngine;
using static Program;
using Xunit;

public class AssetBundleTests : Level
{
	public AssetBundleTests()
	{
		new GameObject("Manager").AddComponent<Manager>();
	}

	private static bool LoadAndWait(string file)
	{
		bool done = false;
		AssetBundleManager.Load(file, () => done = true);
		Run(0.2f);
		return done;
	}

	[Fact]
	public void LoadRunsThroughTheManagerAndCallsDone()
	{
		Assert.True(LoadAndWait("placeholder"));
		WWW www = AssetBundleManager.bundles["placeholder"];
		Assert.Same(www, AssetBundleManager.Get("placeholder"));
		Assert.Null(www.error);
		Assert.NotNull(www.assetBundle);

		AssetBundleManager.Unload("placeholder");
		Assert.False(AssetBundleManager.bundles.ContainsKey("placeholder"));
		Assert.NotSame(www, AssetBundleManager.Get("placeholder"));
		// bundles is static and NewLevel leaves it alone, so each test removes its own name again.
		AssetBundleManager.bundles.Remove("placeholder");
	}

	[Fact]
	public void AMissingFileEndsWithTheError()
	{
		Assert.True(LoadAndWait("missing"));
		Assert.False(AssetBundleManager.bundles.ContainsKey("missing"));
		Assert.NotNull(AssetBundleManager.Get("missing").error);
		AssetBundleManager.bundles.Remove("missing");
	}
}
