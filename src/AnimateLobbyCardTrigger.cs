/*
 * Lets a lobby card animate only while its collider overlaps this 2D trigger, enabling animation
 * on enter and disabling it on exit.
 */
using UnityEngine;

public class AnimateLobbyCardTrigger : MonoBehaviour
{
    void OnTriggerEnter2D( Collider2D other )
    {
        UITileNew card = other.GetComponentInChildren<UITileNew>();
        if( card != null )
        {
            card.ToggleAnimationAllowed( true );
        }
    }

    void OnTriggerExit2D( Collider2D other )
    {
        UITileNew card = other.GetComponentInChildren<UITileNew>();
        if( card != null )
        {
            card.ToggleAnimationAllowed( false );
        }
    }
}
