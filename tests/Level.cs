using UnityEngine;
using Xunit;

// The scene is shared state: tests run one at a time, each in a fresh level built as the example builds it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class Level
{
	protected Level()
	{
		PlayerLoop.NewLevel();
	}
}
