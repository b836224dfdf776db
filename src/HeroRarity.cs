/*
 * Hero rarity tiers, valued Common 0, Rare 1 and Epic 2.
 */
using UnityEngine;

public enum HeroRarity { Common, Rare, Epic }
