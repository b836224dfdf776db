using UnityEngine;

/// <summary>
/// Paylines drawn as Vectrosity lines; _realPaylineWidthPixels is their width on screen.
/// </summary>
public class PaylineVectrosity : MonoBehaviour
{
	public static float _realPaylineWidthPixels = 8f;
}
