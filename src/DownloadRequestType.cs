/*
 * Download flags are single bits, so they combine with bitwise OR; for example, Texture |
 * CacheToDisk gives 18. DownloadRequestSource labels what started a download.
 */
using UnityEngine;

[System.FlagsAttribute]
public enum DownloadFlags
{
    None = 0,
    AssetBundle = 1,
    Texture = 2,
    SpritePacking = 4,
    External = 8,
    CacheToDisk = 16,
    CacheToMemory = 32,
    DownloadOneAtATime = 64,
    Promo = 128,
    Theme = 256,
    Background = 512,
    LobbyCard = 1024,
	RawBytes = 2048,
	DeleteOldContent = 4096,
}

public enum DownloadRequestSource // also used in analytics, do not change any value!
{
    SlotMachine = 0,
    PromoDownload = 1,
    ThemeSelector = 2,
	Retry = 3,
	TournamentsLobby = 4,
	TournamentsHistory = 5,
	TournamentsResults = 6,
	Dummy = 7,
    /// <summary>
    /// DownloadRequestSourceCount takes 8 after Dummy = 7, and PromoShow is pinned to 9, so no
    /// later source shares its value.
    /// </summary>
    DownloadRequestSourceCount,
	PromoShow = 9,
	CollectibleCards = 10,
	PinataBonus = 11,
	NextRewardSlider = 12,
	PiggyBank = 13,
	PromoTile = 14,
	TimedQuest = 15,
	DiceGame = 16,
}
