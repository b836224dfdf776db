/*
 * Loads the configured scene additively when this object wakes, and unloads it when destroyed.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class AdditiveSceneLoader : MonoBehaviour
{
    public string _sceneName;

    void Awake()
    {
        SceneManager.LoadScene(_sceneName, LoadSceneMode.Additive);
    }

    private void OnDestroy()
    {
        SceneManager.UnloadScene(_sceneName);
    }
}
