using UnityEngine;

/// <summary>
/// Stencil masking of a symbol's renderers to its reel: each reel's mask writes an id, and what
/// is drawn here only shows where the stencil matches id under the read mask. With overlapping
/// masks each reel owns one bit, so the areas where reel masks overlap match both reels.
/// </summary>
public class FCSymbolMask : MonoBehaviour
{
    static int _stencilId = -1;
    static int _stencilReadMaskId = -1;

    public Renderer[] _renderers;

    public int _uniqueId { get; private set; }
    public int _maskMask { get; private set; }

    /// <summary>
    /// Looks up the shader property ids once, before any mask is set.
    /// </summary>
    public static void CacheShaderProperties()
    {
        _stencilId = Shader.PropertyToID("_Stencil");
        _stencilReadMaskId = Shader.PropertyToID("_StencilReadMask");
    }

    /// <summary>
    /// The stencil id of a reel: one bit per reel with overlapping masks (unless the reel id is
    /// used as the id), otherwise reel + 1. 0 (no mask) for a negative reel.
    /// </summary>
    public static int GetMaskIdForReel(int reelId, bool overlappingMasks, GameObject owner = null, bool useReelIdAsMaskMod = false)
    {
        if (reelId < 0)
        {
            if (owner != null)
            {
                FC.Debug.LogWarning("FCSymbolMask.GetMaskIdForReel: no reel for " + owner.name);
            }
            return 0;
        }
        if (overlappingMasks && !useReelIdAsMaskMod)
        {
            return 1 << (reelId % 8);
        }
        return reelId % 254 + 1;
    }

    /// <summary>
    /// Sets the stencil id and read mask on every renderer of the symbol.
    /// </summary>
    public void SetUniqueId(int uniqueId, int maskMask)
    {
        if (_stencilId < 0)
        {
            CacheShaderProperties();
        }
        _uniqueId = uniqueId;
        _maskMask = maskMask;
        if (_renderers == null || _renderers.Length == 0)
        {
            _renderers = GetComponentsInChildren<Renderer>(true);
        }
        for (int i = 0; i < _renderers.Length; i++)
        {
            Renderer r = _renderers[i];
            if (r == null)
            {
                continue;
            }
            Material[] materials = r.materials;
            for (int m = 0; m < materials.Length; m++)
            {
                if (materials[m] != null)
                {
                    materials[m].SetFloat(_stencilId, uniqueId);
                    materials[m].SetFloat(_stencilReadMaskId, maskMask);
                }
            }
        }
    }
}
