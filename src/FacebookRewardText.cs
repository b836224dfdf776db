/*
 * Shows a tuning reward value with digit grouping when the object wakes.
 */
using UnityEngine;

[RequireComponent(typeof(TextBoxProxy))]
public class FacebookRewardText : MonoBehaviour
{
	void Awake ()
	{
		this.GetComponent<TextBoxProxy>().text = TuningDataManager._data._fbcr.ToString("N0");
	}
}
