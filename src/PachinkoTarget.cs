/*
 * Data holder that pairs a PachinkoBucket reference with the _giveCoins flag.
 */
using UnityEngine;

public class PachinkoTarget : MonoBehaviour
{
	public bool _giveCoins;
	public PachinkoBucket _bucket;
}
