/*
 * Keeps sprites and TextMeshPro sprite assets in serialized arrays, finds them by name and appends
 * new ones. Each lookup checks a lazily created name cache first, then scans the array and caches
 * a hit, so GetSprite and GetSpriteAsset work the same way on separate data.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
/// This class is for the sprites and sprite assets that are used in the HOF/minigame but are not in the HOF AssetBundle.
/// </summary>
[CreateAssetMenu]
public class AssetBundleRemovedGlobalSprites : ScriptableObject
{
	public Sprite[] _sprites;
	public TMP_SpriteAsset[] _spriteAssets;

	/// <summary>
	/// Created on the first hit and holding only names already found, so it never answers for a
	/// name that was missed.
	/// </summary>
	Dictionary<string, Sprite> _spriteMap;
	Dictionary<string, TMP_SpriteAsset> _spriteAssetMap;

	public Sprite GetSprite(string spriteName)
	{
		Sprite sprite;
		if (_spriteMap != null &&  _spriteMap.TryGetValue(spriteName, out sprite))
		{
			return sprite;
		}

		// The first entry with a matching name wins and is cached, so later entries sharing that
		// name are never returned.
		for (int i = 0, count = _sprites.Length; i < count; i++)
		{
			if (_sprites[i].name == spriteName)
			{
				if (_spriteMap == null)
				{
					_spriteMap = new Dictionary<string, Sprite>();
				}
				_spriteMap.Add(spriteName, _sprites[i]);

				return _sprites[i];
			}
		}

		// Misses are not cached, so each repeated lookup of an unknown name rescans the array and
		// logs again.
		ZENLANIX.Debug.LogError("AssetBundleRemovedGlobalSprites.GetSprite: Sprite not found! Name: " + spriteName);
		return null;
	}


	public TMP_SpriteAsset GetSpriteAsset(string spriteAssetName)
	{
		TMP_SpriteAsset sprite;
		if (_spriteAssetMap != null && _spriteAssetMap.TryGetValue(spriteAssetName, out sprite))
		{
			return sprite;
		}

		for (int i = 0, count = _spriteAssets.Length; i < count; i++)
		{
			if (_spriteAssets[i].name == spriteAssetName)
			{
				if (_spriteAssetMap == null)
				{
					_spriteAssetMap = new Dictionary<string, TMP_SpriteAsset>();
				}
				_spriteAssetMap.Add(spriteAssetName, _spriteAssets[i]);

				return _spriteAssets[i];
			}
		}

		ZENLANIX.Debug.LogError("AssetBundleRemovedGlobalSprites.GetSpriteAsset: TMP_SpriteAsset not found! Name: " + spriteAssetName);
		return null;
	}

	public void TryAddSprite(Sprite sprite)
	{
		for (int i = 0, count = _sprites.Length; i < count; i++)
		{
			if (_sprites[i] == sprite)
			{
				return;
			}
		}

		// Array.Resize allocates a new array one longer and copies the old entries, so each add
		// costs a full copy.
		Array.Resize(ref _sprites, _sprites.Length + 1);
		_sprites[_sprites.Length - 1] = sprite;
		ZENLANIX.Debug.Log("AssetBundleRemovedGlobalSprites.TryAddSprite: " + sprite.name + " is new, adding to array.");
	}

	public void TryAddSpriteAsset(TMP_SpriteAsset asset)
	{
		for (int i = 0, count = _spriteAssets.Length; i < count; i++)
		{
			if (_spriteAssets[i] == asset)
			{
				return;
			}
		}

		Array.Resize(ref _spriteAssets, _spriteAssets.Length + 1);
		_spriteAssets[_spriteAssets.Length - 1] = asset;
		ZENLANIX.Debug.Log("AssetBundleRemovedGlobalSprites.TryAddSpriteAsset: " + asset.name + " is new, adding to array.");
	}
}
