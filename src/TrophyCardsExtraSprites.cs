/*
 * Holds four Inspector-assigned sprite references and has no behaviour.
 */
using UnityEngine;

public class TrophyCardsExtraSprites : MonoBehaviour
{
	public Sprite _cardPackSprite;
	public Sprite _lowerBackgroundLayer;
	public Sprite _completeSpriteBackground;
	public Sprite _trophyCardLogo;
}
