// Stand-in for the Unity engine's player loop and coroutines (PlayerLoop is the stand-in's own: the host calls
// Frame for each frame and NewLevel to start a fresh level; YieldInstruction, WaitForSeconds and Coroutine are
// Unity 4's).
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	// null waits a frame, WaitForSeconds its time, a WWW until it is done.
	public sealed class Coroutine : YieldInstruction
	{
		private readonly IEnumerator routine;
		private int frame;
		private float until;
		private WWW www;

		internal Coroutine(IEnumerator routine)
		{
			this.routine = routine;
		}

		internal bool Ready { get { return PlayerLoop.frame > frame && Time.time >= until && (www == null || www.isDone); } }

		internal bool Step()
		{
			if (!routine.MoveNext())
			{
				return false;
			}
			frame = PlayerLoop.frame;
			until = routine.Current is WaitForSeconds wait ? Time.time + wait.seconds : 0f;
			www = routine.Current as WWW;
			return true;
		}
	}

	public static class PlayerLoop
	{
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static int frame;
		private static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

		internal static List<T> Active<T>()
		{
			return objects.Where(o => o.activeSelf).SelectMany(o => o.components).OfType<T>().ToList();
		}

		private static IEnumerable<MonoBehaviour> Behaviours()
		{
			return Active<MonoBehaviour>().Where(b => b && b.enabled && b.gameObject.activeSelf);
		}

		// The scene emptied and the time since level load back at 0.
		public static void NewLevel()
		{
			objects.ToList().ForEach(Object.Destroy);
			touching.Clear();
			Time.timeSinceLevelLoad = 0f;
		}

		// One frame of deltaTime seconds on active objects and enabled behaviours.
		public static void Frame(float deltaTime)
		{
			frame++;
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			Time.timeSinceLevelLoad += deltaTime;
			foreach (MonoBehaviour behaviour in Behaviours().Where(b => !b.started))
			{
				behaviour.started = true;
				behaviour.Call("Start");
			}
			foreach (MonoBehaviour behaviour in Behaviours())
			{
				behaviour.Call("FixedUpdate");
			}
			foreach (Rigidbody body in Active<Rigidbody>())
			{
				body.transform.position += body.velocity * deltaTime;
			}
			Triggers();
			foreach (MonoBehaviour behaviour in Behaviours())
			{
				behaviour.Call("Update");
			}
			foreach (MonoBehaviour behaviour in Behaviours())
			{
				behaviour.StepCoroutines();
			}
			foreach (MonoBehaviour behaviour in Behaviours())
			{
				behaviour.Call("OnGUI");
			}
		}

		// OnTriggerEnter on a trigger's object when another collider's position comes inside the trigger's box.
		private static void Triggers()
		{
			List<Collider> colliders = Active<Collider>();
			foreach (BoxCollider box in colliders.OfType<BoxCollider>().Where(c => c.isTrigger))
			{
				foreach (Collider other in colliders.Where(c => !c.isTrigger))
				{
					Vector3 local = box.transform.InverseTransformDirection(other.transform.position - box.transform.position);
					bool inside = Mathf.Abs(local.x) <= box.size.x / 2f && Mathf.Abs(local.y) <= box.size.y / 2f && Mathf.Abs(local.z) <= box.size.z / 2f;
					if (!inside)
					{
						touching.Remove((box, other));
					}
					else if (touching.Add((box, other)))
					{
						box.gameObject.SendMessage("OnTriggerEnter", other, SendMessageOptions.DontRequireReceiver);
					}
				}
			}
		}
	}
}
