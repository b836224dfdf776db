// Stand-in for UIEffects (Coffee.UIEffects.UIEffect): the UI effect component of the asset; src/ only names its namespace.
using UnityEngine;

namespace Coffee.UIEffects
{
	public class UIEffect : MonoBehaviour
	{
	}
}
