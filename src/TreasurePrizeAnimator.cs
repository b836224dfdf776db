/*
 * Shows a prize's state: it plays or stops a highlight particle effect and displays a formatted
 * amount. Awake hides the amount text, and the first ShowText call activates it and tweens its
 * alpha up from zero over 0.1 s. Later calls only replace the text.
 */
using UnityEngine;
using DG.Tweening;
using Holoville.HOTween;

public class TreasurePrizeAnimator : MonoBehaviour {

  public TreasurePrizeType _type;

  public ParticleSystem _highlightFx;

  public SpriteRenderer _sprite;

  public TextBoxProxy _amount;

  void Awake() {
    if (_amount != null) {
      _amount.gameObject.SetActive(false);
    }
  }

  public void Highlight() {
    if (_highlightFx != null) {
      _highlightFx.Play();
    }
  }

  public void StopHighlight() {
    if (_highlightFx != null) {
      _highlightFx.Stop(true);
      _highlightFx.Clear(true);
    }
  }

  public void ShowText(string str, string suffix = "") {
    if (_amount != null) {
      if (!_amount.gameObject.activeSelf) {
        _amount.gameObject.SetActive(true);
        Color c = new Color(_amount.color.r, _amount.color.g, _amount.color.b,0);
        HOTween.From(_amount, 0.1f, new TweenParms().Prop("color",c));
      }
      _amount.text = str + suffix;
    }
  }

  /// <summary>
  /// Formats with N0, so 12345.6 shows as 12,346 with the current culture's group separator.
  /// </summary>
  public void ShowText(double amt, string suffix = "") {
    ShowText(amt.ToString("N0"), suffix);
  }
}
