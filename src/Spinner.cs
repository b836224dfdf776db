using UnityEngine;

// attach one of these scripts to a sprite control to turn it into a spinner

public class Spinner : MonoBehaviour
{
    public enum Style // spinner styles
    {
        Dark,
        Light
    };

    // inspector settings
    public Style _style; // what kind of spinner to use?

    public GameObject _dark;
    public GameObject _light;

    [HideInInspector]
    public Transform t; // my transform

    void Awake()
    {
        t = transform;
        SetStyle( _style );
    }

    /// <summary>
    /// Activates the object that matches the style and deactivates the other.
    /// </summary>
    public void SetStyle( Style newStyle )
    {
        _style = newStyle;

        switch( _style )
        {
            case Style.Dark:
                FCUtils.SafeSetStatus( _dark, true );
                FCUtils.SafeSetStatus( _light, false );
                break;

            case Style.Light:
                FCUtils.SafeSetStatus( _dark, false );
                FCUtils.SafeSetStatus( _light, true );
                break;
        }
    }
}
