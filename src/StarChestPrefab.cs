using UnityEngine;

/// <summary>
/// The star chest shown when recycle stars open a chest: it appears over _showAnimTime and, once
/// tapped, opens; cards or coins fly out after _openDelay.
/// </summary>
public class StarChestPrefab : MonoBehaviour
{
	public Animator _animator;
	public float _showAnimTime = 1f;
	public float _openDelay = 0.5f;
	public GameObject _openVfx;
	public FCSoundClip _openSound;

	private bool _opened;

	public void OpenChest()
	{
		if (_opened)
		{
			return;
		}
		_opened = true;
		if (_animator != null)
		{
			_animator.SetTrigger("Open");
		}
		if (_openVfx != null)
		{
			_openVfx.SetActive(true);
		}
		if (_openSound != null)
		{
			AudioPlayer.instance.PlaySoundEffect(_openSound);
		}
	}
}
