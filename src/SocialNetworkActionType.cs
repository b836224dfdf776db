/*
 * Social actions: send, ask for, invite, or free gift.
 */
using UnityEngine;

public enum SocialNetworkActionType
{
    Send,
    Askfor,
    Invite,
    FreeGift
}
