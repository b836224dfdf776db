// Stand-in for Cartoon FX (CFX_AutoDestructShuriken): destroys its object once its particle system has stopped.
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class CFX_AutoDestructShuriken : MonoBehaviour
{
	public bool OnlyDeactivate;

	void OnEnable()
	{
		StartCoroutine(CheckIfAlive());
	}

	IEnumerator CheckIfAlive()
	{
		ParticleSystem ps = GetComponent<ParticleSystem>();
		while (true)
		{
			yield return new WaitForSeconds(0.5f);
			if (ps == null || !ps.IsAlive(true))
			{
				if (OnlyDeactivate)
					gameObject.SetActive(false);
				else
					Destroy(gameObject);
				break;
			}
		}
	}
}
