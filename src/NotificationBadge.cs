using UnityEngine;

/// <summary>
/// A count badge on a button: hidden at 0, "99+" above 99.
/// </summary>
public class NotificationBadge : MonoBehaviour
{
    const int MAX_SHOWN = 99;

    public GameObject _root;
    public TextBoxProxy _count;

    public void SetBadgeNumber(int number)
    {
        GameObject root = _root != null ? _root : gameObject;
        root.SetActive(number > 0);
        if (_count != null && number > 0)
        {
            _count.text = number > MAX_SHOWN ? MAX_SHOWN + "+" : number.ToString();
        }
    }
}
