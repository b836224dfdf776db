/*
 * Exposes a single CreditBalance field and has no behaviour of its own.
 */
using UnityEngine;

public class BonusPanel : MonoBehaviour
{
	public CreditBalance _amount;
}
