using UnityEngine;

//since there's already a BG by default and two object would need to overlap there (ie. sorting incompatibility)
public class CustomSpineBackgroundWrapper : MonoBehaviour
{
    public CustomSpineBackground _bg;

    private void Awake()
    {
        Transform bg = FCUtils.InstantiateAsChild(_bg.transform, transform);
        _bg = bg.GetComponent<CustomSpineBackground>();
    }
}
