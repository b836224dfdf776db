/*
 * A reusable view that binds to one list item and shows its avatar. Setting _data first marks the
 * current avatar download as still used. It then unlinks the old item if that item still points
 * here, links the new item back to this view, and loads the new avatar. The downloader object is
 * created on first access, as a child of _avatarTransform.
 */
using UnityEngine;
using System;

public class ScrollableAreaPoolItem<Type> : MonoBehaviour where Type : ScrollableAreaItem {
	public Transform _t;
	public GameObject _go;

	public tk2dSprite _avatar = null;
	public Transform _avatarTransform;

	FCQuadSpriteDownload p_avatarDownload;
	FCQuadSpriteDownload _avatarDownload {
		get {
			if(p_avatarDownload == null) {
				GameObject temp = new GameObject("downloaded facebook avatar");
				temp.transform.parent = _avatarTransform;
				p_avatarDownload = temp.AddComponent<FCQuadSpriteDownload>();
			}
			return p_avatarDownload;
		}
	}

	Type __data;
	public Type _data {
		get {
			return __data;
		}
		set {
			BeforeItemSet();
			// Clears the old item's link only if it still points to this view, because another
			// view may have taken that item over.
			if(__data != null && this.Equals(__data._poolItem)) {
				__data._poolItem = null;
			}
			__data = value;
			// value must be non-null, since its _poolItem is written here.
			__data._poolItem = this;
			OnItemSet();
		}
	}

	public bool MarkAssetSeen() {
		return _avatarDownload.MarkAsStillUsedForCache();
	}

	public virtual void LoadAvatar() {
		if(_data == null || string.IsNullOrEmpty(_data._avatarUrl)) {
			return;
		}
		_avatar.gameObject.SetActive(true);
		if(_avatarDownload != null && _avatarDownload.gameObject != null) {
			_avatarDownload.gameObject.SetActive(false);
		}
		// Passes ResetAvatar as the callback, along with the item's name.
		_avatarDownload.DownloadAndReplaceExternalTextureCacheToMemory(_data._avatarUrl, ResetAvatar, _data._name);
	}
	
	/// <summary>
	/// Shows _avatar and hides the downloader object.
	/// </summary>
	public void ResetAvatar() {
		_avatar.gameObject.SetActive(true);
		if(_avatarDownload != null && _avatarDownload.gameObject != null) {
			_avatarDownload.gameObject.SetActive(false);
		}
	}
	
	protected virtual void OnItemSet() {
		LoadAvatar();
	}

	protected virtual void BeforeItemSet() {
		if(_avatarDownload != null) {
			MarkAssetSeen();
		}
	}
}
