/*
 * Shows a renderer's original shared materials while the linked prize is inactive, and a dimmed
 * copy while it is active. Dimmed copies live in a static cache keyed by source material, so
 * lights sharing a material share one copy. ClearMaterialCache destroys them all.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Light on the prizes.
/// </summary>
public class PinballLight : MonoBehaviour
{

    public static void ClearMaterialCache()
    {
        foreach (KeyValuePair<Material, Material> kv in _cache)
        {
            Destroy(kv.Value);
        }
        _cache.Clear();
    }

    private static Dictionary<Material, Material> _cache = new Dictionary<Material, Material>();

    [SerializeField] private PinballPrize _prizeModel;  // object it can be connected to give the light a purpose.
    [SerializeField] private int _materialIndex;        // material index

    private MeshRenderer _mr;
    private Material[] _onMaterials;
    private Material[] _offMaterials;

    private void Awake()
    {
        _mr = GetComponent<MeshRenderer>();
        _onMaterials = _mr.sharedMaterials;
        _offMaterials = _mr.sharedMaterials;

        // Clamping picks a valid source even for a bad index; with three materials, index 5 uses
        // slot 2, and the else branch below then fills every slot with that copy.
        Material off = CreateOrGetFromCache(_onMaterials[Mathf.Clamp(_materialIndex, 0, _onMaterials.Length - 1)]);
        if (off.HasProperty("_EmissiveTint"))
        {
            off.SetColor("_EmissiveTint", new Color(0.3f, 0.3f, 0.3f));
        }
        if (_materialIndex >= 0 && _materialIndex < _offMaterials.Length)
        {
            _offMaterials[_materialIndex] = off;
        }
        else
        {
            for (int i = 0; i < _offMaterials.Length; ++i)
            {
                _offMaterials[i] = off;
            }
        }
    }

    private void Update()
    {
        if (_prizeModel != null && _mr != null)
        {
            // An inactive prize gets the original materials and an active prize gets the dimmed
            // ones.
            Material[] m = !_prizeModel._active ? _onMaterials : _offMaterials;
            _mr.materials = m;
        }
    }

    private Material CreateOrGetFromCache(Material prototype)
    {
        if (_cache.ContainsKey(prototype))
        {
            return _cache[prototype];
        }

        Material m = new Material(prototype);
        m.name = prototype.name + "off";
        _cache[prototype] = m;
        return m;
    }
}
