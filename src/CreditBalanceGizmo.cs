using UnityEngine;

public class CreditBalanceGizmo : MonoBehaviour
{
#if UNITY_EDITOR
	void OnDrawGizmos()
	{
        Gizmos.color = Color.blue;
		Gizmos.DrawIcon(transform.position, "UI_Credit_Balance.tif");
	}
#endif
}
