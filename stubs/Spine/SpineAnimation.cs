// Stand-in for the Spine runtime (SpineAnimation): the inspector attribute naming an animation of a skeleton.
using UnityEngine;

public class SpineAnimation : PropertyAttribute
{
	public string startsWith;
	public string dataField;

	public SpineAnimation(string startsWith = "", string dataField = "")
	{
		this.startsWith = startsWith;
		this.dataField = dataField;
	}
}
