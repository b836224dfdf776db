using UnityEngine;

/// <summary>
/// Points at the particle system of an effect prefab, so code that instantiates the prefab can
/// drive it.
/// </summary>
public class ParticleSystemWrapper : MonoBehaviour
{
    public ParticleSystem _particles;

    void Awake()
    {
        if (_particles == null)
        {
            _particles = GetComponentInChildren<ParticleSystem>(true);
        }
    }
}
