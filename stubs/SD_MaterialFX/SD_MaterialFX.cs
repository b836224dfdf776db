// Stand-in for the SD material effects asset (SD_MaterialFX): sets its float value on the renderer's material.
using UnityEngine;

public class SD_MaterialFX : MonoBehaviour
{
	public string _propertyName = "_Value";
	public float _value;

	/// <summary>Writes _value into _propertyName of the material of this object's renderer.</summary>
	public void SetValue()
	{
		Renderer r = GetComponent<Renderer>();
		if (r != null && r.material != null)
			r.material.SetFloat(_propertyName, _value);
	}
}
