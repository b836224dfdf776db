// Stand-in for Fabric audio (Fabric.EventManager): the audio event component of the asset; src/ only names its namespace.
using UnityEngine;

namespace Fabric
{
	public class EventManager : MonoBehaviour
	{
	}
}
