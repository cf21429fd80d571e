// Stand-in for the Prime31 native plug-in kit: the base classes the Etcetera scripts derive from.
using UnityEngine;

namespace Prime31
{
	public class MonoBehaviourGUI : MonoBehaviour
	{
	}

	public class AbstractManager : MonoBehaviour
	{
	}
}
