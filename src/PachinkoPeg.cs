/*
 * Triggers the assigned material effect whenever a 2D collision hits this peg, if one is set.
 */
using UnityEngine;
using DG.Tweening;

public class PachinkoPeg : PachinkoPegGroupObject
{
	public SD_MaterialFX _ballMaterialFX;
	void OnCollisionEnter2D(Collision2D coll)
	{
		if (_ballMaterialFX != null)
		{
			_ballMaterialFX.SetValue();
		}
	}

}
