/*
 * Registers itself as the static instance while it exists and, on Awake, destroys the assigned
 * watch-to-earn root object, so that content is removed as soon as the panel wakes.
 */
using UnityEngine;
public class WatchToEarnPanel : MonoBehaviour
{
    public static WatchToEarnPanel instance;

    //references
    public GameObject _watchToEarnRoot;
    public TextBoxProxy _watchToEarnButtonText;

    //logic
    void Awake()
    {
        instance = this;

        SetWatchToEarnStatus();
    }

    private void OnDestroy()
    {
        instance = null;
    }

    public void SetWatchToEarnStatus()
    {
        // Returns when no root is assigned or Unity already reports it destroyed.
        if (_watchToEarnRoot == null)
            return;

        Destroy(_watchToEarnRoot);
    }

    public void WatchToEarnClicked()
    {
    }
}
