/*
 * Holds references, assignable in the Unity Inspector, to a runner's animator, particle effects,
 * impact prefab and transforms; it defines no behaviour.
 */
using UnityEngine;
public class RunnerPrefabController : MonoBehaviour
{
    public Transform _t;
    public Animator _runner;
    public ParticleSystem[] _runnerSpeedParticles;
    public GameObject[] _runnerSpeedVfx;
    public ParticleSystem[] _effectsCollect;
    public GameObject _effectsImpactPrefab;
    public Transform _DamagePositionHolder;
    public ParticleSystem _invincibilityEffect;
}
