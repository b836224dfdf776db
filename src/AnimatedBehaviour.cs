/*
 * Plays optional show and hide animations through a CustomAnimator on the same GameObject, cached
 * in Awake. Without one, Show and Hide invoke the callback at once.
 */
using UnityEngine;

public class AnimatedBehaviour : MonoBehaviour {
  public CustomAnimator customAnimator {
    get;
    private set;
  }

  /// <summary>
  /// Subclasses that override Awake must call this base version, or animations are skipped.
  /// </summary>
  protected virtual void Awake() {
    customAnimator = GetComponent<CustomAnimator>();
  }

  public virtual void Show(System.Action cb, params object[] args) {
    if (customAnimator != null) {
      customAnimator.Show(this, cb, args);
    } else if (cb != null) {
      cb();
    }
  }

  public virtual void Hide(System.Action cb, params object[] args) {
    if (customAnimator != null) {
      customAnimator.Hide(this, cb, args);
    } else if (cb != null) {
      cb();
    }
  }
}
