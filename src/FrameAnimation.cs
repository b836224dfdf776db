/*
 * Animates decorative objects around a rectangular frame. In tween mode each object starts at a
 * frame corner and follows an endlessly looping HOTween sequence along the four edges; otherwise
 * its Animator replays the state "anim". A separate blink mode toggles _blinkRoot instead. Every
 * sequence made in Start or DoBlink is kept in _sequence so Stop, Restart and OnDestroy can pause,
 * rewind or kill it. SetFrameSize must run before Start for the path to use the new box size.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;

public class FrameAnimation : MonoBehaviour {	
	/// <summary>
	/// Only the value 1 turns on the per-frame alpha and scale flicker in Update.
	/// </summary>
	public int type = 1;
	public bool _useTween = true;
	public float singleLoopTime = 2;
	public float loops = 1;

	public float boxWidth;
	public float boxHeight;

	public List<AnimatedObject> _animatedObjects = new List<AnimatedObject>();
	public List<MeshColor> _meshObjects = new List<MeshColor>();
	public List<ParticleSystem> _frameParticles = new List<ParticleSystem>();

	public int _blinkNum = 2;
	float ii;
	List<Sequence> _sequence = new List<Sequence>();
	public Vector3 _startPos;

    public bool _doBlink;
    public Transform _blinkRoot;

    /// <summary>
    /// Per-object setup: startPosition picks the corner (1 to 4) the object starts from. The hidden
    /// fields are filled in by Start from the transform.
    /// </summary>
    [System.Serializable] public class AnimatedObject {
        public int startPosition;
        public Transform _t;
        public Animator _animator;
        [HideInInspector] public Renderer _r;
        [HideInInspector] public Vector3 _initPos;
        [HideInInspector] public Vector3 _startPos;
    }

    /// <summary>
    /// Pairs a renderer with the name of the shader color property that SetFrameColor writes.
    /// </summary>
    [System.Serializable]
    public struct MeshColor {
        public MeshRenderer _renderer;
        public string _colorName;
    }

    void Start () {
        if (_animatedObjects == null) {
            _animatedObjects = new List<AnimatedObject>();
        }

        // Blink mode replaces the corner path entirely, so object positions, renderers and
        // animators are left as they are.
        if (_doBlink) {
            DoBlink();
        } else {
            for (int i = 0; i < _animatedObjects.Count; ++i) {
                AnimatedObject obj = _animatedObjects[i];

                // The initial local position is taken as the frame centre, and the corners are
                // offset from it.
                obj._r = obj._t.GetComponent<Renderer>();
                obj._initPos = obj._t.localPosition;
                obj._t.localRotation = Quaternion.Euler(new Vector3(0, 0, Random.Range(0f, 360f)));

                if (_useTween) {
                    // Each edge's duration is its share of the perimeter times the total loop
                    // time. With boxWidth 200, boxHeight 100, singleLoopTime 2 and loops 1, the
                    // perimeter is 600. A horizontal edge then takes 200/600*2 ≈ 0.67 s, a
                    // vertical edge 100/600*2 ≈ 0.33 s, and one lap takes 2 s.
                    float perimeter = (boxWidth * 2) + (boxHeight * 2);
                    float loopTime = boxWidth / perimeter * singleLoopTime * loops;
                    float loopTime2 = boxHeight / perimeter * singleLoopTime * loops;

                    Vector3 step1 = Vector3.zero;
                    Vector3 step2 = Vector3.zero;
                    Vector3 step3 = Vector3.zero;
                    Vector3 step4 = Vector3.zero;

                    // Out-of-range start positions fall back to corner 1; otherwise the steps
                    // would stay zero and the object would not move.
                    if (obj.startPosition < 1 || obj.startPosition > 4) {
                        obj.startPosition = 1;
                    }

                    // Case 1 starts bottom-left, 2 top-left, 3 top-right and 4 bottom-right. Each
                    // case's four steps walk the rectangle clockwise and sum to zero, so every lap
                    // ends where it began.
                    switch (obj.startPosition) {
                        case 1:
                        obj._startPos = new Vector3(obj._initPos.x - boxWidth / 2, obj._initPos.y - boxHeight / 2, 0);
                        obj._t.localPosition = obj._startPos;

                        step1 = new Vector3(0, boxHeight, 0);
                        step2 = new Vector3(boxWidth, 0, 0);
                        step3 = new Vector3(0, -boxHeight, 0);
                        step4 = new Vector3(-boxWidth, 0, 0);
                        break;

                        case 2:
                        obj._startPos = new Vector3(obj._initPos.x - boxWidth / 2, obj._initPos.y + boxHeight / 2, 0);
							obj._t.localPosition = obj._startPos;

                        step1 = new Vector3(boxWidth, 0, 0);
                        step2 = new Vector3(0, -boxHeight, 0);
                        step3 = new Vector3(-boxWidth, 0, 0);
                        step4 = new Vector3(0, boxHeight, 0);
                        break;

                        case 3:
                        obj._startPos = new Vector3(obj._initPos.x + boxWidth / 2, obj._initPos.y + boxHeight / 2, 0);
							obj._t.localPosition = obj._startPos;

                        step1 = new Vector3(0, -boxHeight, 0);
                        step2 = new Vector3(-boxWidth, 0, 0);
                        step3 = new Vector3(0, boxHeight, 0);
                        step4 = new Vector3(boxWidth, 0, 0);
                        break;

                        case 4:
                        obj._startPos = new Vector3(obj._initPos.x + boxWidth / 2, obj._initPos.y - boxHeight / 2, 0);
							obj._t.localPosition = obj._startPos;

                        step1 = new Vector3(-boxWidth, 0, 0);
                        step2 = new Vector3(0, boxHeight, 0);
                        step3 = new Vector3(boxWidth, 0, 0);
                        step4 = new Vector3(0, -boxHeight, 0);
                        break;
                    }

                    // Loops(-1) repeats forever. The relative localPosition props (the true flag)
                    // make each step add to wherever the previous step ended.
                    Sequence s = new Sequence(new SequenceParms().Loops(-1));

                    s.Append(HOTween.To(obj._t, loopTime2, new TweenParms().Prop("localPosition", step1, true).Ease(EaseType.Linear).OnComplete(Turn)));
                    s.Append(HOTween.To(obj._t, loopTime, new TweenParms().Prop("localPosition", step2, true).Ease(EaseType.Linear).OnComplete(Turn)));
                    s.Append(HOTween.To(obj._t, loopTime2, new TweenParms().Prop("localPosition", step3, true).Ease(EaseType.Linear).OnComplete(Turn)));
                    s.Append(HOTween.To(obj._t, loopTime, new TweenParms().Prop("localPosition", step4, true).Ease(EaseType.Linear).OnComplete(Turn)));

                    s.Play();

                    // Kept so that Stop, Restart and OnDestroy can reach the sequence.
                    _sequence.Add(s);
                } else if (obj._animator != null) {
						obj._animator.enabled = true;
						obj._animator.Play("anim", -1, 0);
				}
			}
		}
	}
	
	void Update () {
		for (int i = 0; i < _animatedObjects.Count; ++i) {
			AnimatedObject obj = _animatedObjects[i];

			ii ++;
			if(ii > 1){
				ii = 0;
				
					// A type 1 object gets a random alpha between 0.4 and 1 and a random x/y scale
					// between 0.6 and 1, with z scale set to 0. Reading .material gives each
					// renderer its own material instance, so shared materials are not tinted.
					if (type == 1) {
                    if (obj._r != null) {
                        obj._r.material.color = new Color(1, 1, 1, Random.Range(0.4f, 1));
                    }

                    float randomScale = Random.Range(0.6f, 1);
                    obj._t.localScale = new Vector3(randomScale, randomScale, 0f);
                }
			}
		}
	}

    /// <summary>
    /// Stores the size for the corner path and scales the frame by size/100, so 200×100 becomes (2,
    /// 1). The Vector2 to Vector3 conversion sets the z scale to 0.
    /// </summary>
    public void SetFrameSize(Vector2 frameSize) {
        boxWidth = frameSize.x;
        boxHeight = frameSize.y;
        transform.localScale = frameSize / 100;
    }

    /// <summary>
    /// Writes the color into each mesh's named property and each particle system's start color.
    /// Particles already emitted keep their old color.
    /// </summary>
    public void SetFrameColor(Color color) {
        for (int i = 0; i < _meshObjects.Count; ++i) {
            Material m = _meshObjects[i]._renderer.material;
            m.SetColor(_meshObjects[i]._colorName, color);
        }

        for (int i = 0; i < _frameParticles.Count; ++i) {
            _frameParticles[i].startColor = color;
        }
    }

    /// <summary>
    /// Kills every stored sequence so no tween keeps running on this object's transforms after it
    /// is destroyed.
    /// </summary>
    void OnDestroy() {
        for (int i = 0; i < _sequence.Count; ++i) {
            Sequence s = _sequence[i];
            if (s != null) {
                s.Kill();
            }
        }
    }

    void Turn() {
    }

    /// <summary>
    /// Pauses sequences or disables animators to match the mode Start used. Blink sequences sit in
    /// the same list, so they are paused only when _useTween is true.
    /// </summary>
    public void Stop() {
        if (_useTween) {
            for (int i = 0; i < _sequence.Count; ++i) {
                Sequence s = _sequence[i];
                if (s != null) {
                    s.Pause();
                }
            }
        } else {
            for (int i = 0; i < _animatedObjects.Count; ++i) {
                AnimatedObject obj = _animatedObjects[i];

                if (obj._animator != null) {
                    obj._animator.enabled = false;
                }
            }
        }
    }

    /// <summary>
    /// Sequences are rewound to their start before playing, so objects jump back to their corners.
    /// Animators replay "anim" from time 0.
    /// </summary>
    public void Restart() {
        if (_useTween) {
            for (int i = 0; i < _sequence.Count; ++i) {
                Sequence s = _sequence[i];
                if (s != null) {
                    s.Restart();
                    s.Play();
                }
            }
        } else {
            for (int i = 0; i < _animatedObjects.Count; ++i) {
                AnimatedObject obj = _animatedObjects[i];

                if (obj._animator != null) {
                    obj._animator.enabled = true;
                    obj._animator.Play("anim", -1, 0);
                }
            }
        }
    }

    private void DoBlink() {
        // The two steps of a blink share the payline animation time. With _paylineAnimTime 2 and
        // _blinkNum 2, each step lasts 2/(2*2) = 0.5 s, giving two blinks per cycle.
        float blinkDuration = SlotMachine._paylineAnimTime / (_blinkNum * 2);
        // Without a blink root no sequence is created, so _sequence stays empty.
        if (_blinkRoot == null) {
            return;
        }
        // The first step tweens by a zero offset, which acts as a pure wait, and hides _blinkRoot
        // when it completes. The second step waits again, and OnStepComplete shows the root at the
        // end of each loop.
        Sequence s = new Sequence(new SequenceParms().Loops(-1).OnStepComplete(() => { _blinkRoot.gameObject.SetActive(true); }));
        s.Append(HOTween.To(transform, blinkDuration, new TweenParms().Prop("localPosition", Vector3.zero, true).OnComplete(() => { _blinkRoot.gameObject.SetActive(false); })));
        s.Append(HOTween.To(_blinkRoot, blinkDuration, new TweenParms().Prop("localPosition", Vector3.zero, true)));
        s.Play();
        _sequence.Add(s);
    }
}
