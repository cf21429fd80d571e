// Stand-in for the Unity engine's built-in components (Camera, Animation, Collider, BoxCollider, Rigidbody,
// AudioSource): Unity 4's names, only the members the scripts call.
using System.Collections.Generic;

namespace UnityEngine
{
	// A UI camera of one world unit a pixel.
	public class Camera : Behaviour
	{
		public Ray ScreenPointToRay(Vector3 position)
		{
			return new Ray(new Vector3(position.x, position.y, 0f), Vector3.forward);
		}
	}

	public class AnimationClip : Object
	{
	}

	public class AnimationState
	{
		public bool enabled;
	}

	public class Animation : Behaviour
	{
		private readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

		public AnimationState this[string name]
		{
			get { return states.TryGetValue(name, out AnimationState state) ? state : null; }
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			states[newName] = new AnimationState();
		}

		public bool Play(string animation)
		{
			AnimationState state = this[animation];
			if (state != null)
			{
				state.enabled = true;
			}
			return state != null;
		}

		public void Stop(string name)
		{
			AnimationState state = this[name];
			if (state != null)
			{
				state.enabled = false;
			}
		}

		public bool IsPlaying(string name)
		{
			AnimationState state = this[name];
			return state != null && state.enabled;
		}
	}

	public class Collider : Component
	{
		public bool isTrigger;
	}

	public class BoxCollider : Collider
	{
		public Vector3 size = Vector3.one;
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity;
	}

	public class AudioSource : Behaviour
	{
		public float volume = 1f;
	}
}
