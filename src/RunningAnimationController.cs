using System;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// The running scene behind the reels of the running-animals machine: the runner keeps running on
/// scrolling ground tiles at a speed the bonus game sets per round, jumps at targets with a spin
/// attack, and the villain follows. The cameras and the scene's assets switch between the normal
/// and the bonus look.
/// </summary>
public class RunningAnimationController : MonoBehaviour
{
	[Serializable]
	public class RunnerSpeedConfig
	{
		public float _animationSpeed = 1f;
		public float _groundSpeed = 10f;
	}

	/// <summary>
	/// Objects that exist twice, for the normal and for the bonus look.
	/// </summary>
	[Serializable]
	public class SwapAssets
	{
		public GameObject[] _normal = new GameObject[0];
		public GameObject[] _bonus = new GameObject[0];

		public void SwitchAssets(bool bonus)
		{
			for (int i = 0; i < _normal.Length; i++)
			{
				if (_normal[i] != null)
				{
					_normal[i].SetActive(!bonus);
				}
			}
			for (int i = 0; i < _bonus.Length; i++)
			{
				if (_bonus[i] != null)
				{
					_bonus[i].SetActive(bonus);
				}
			}
		}
	}

	/// <summary>
	/// A camera move played by trigger; the callback runs when it has played for _duration.
	/// </summary>
	[Serializable]
	public class CamAnimation
	{
		public Animator _animator;
		public float _duration = 1f;

		public void Animate(string trigger, Action onComplete)
		{
			if (_animator != null)
			{
				_animator.SetTrigger(trigger);
			}
			if (onComplete != null)
			{
				HelperMethods.CallAfterDelay(onComplete, _duration);
			}
		}
	}

	public static RunningAnimationController instance;

	public Animator _runner;
	public Transform _runnerRoot;
	public Transform _eggmanRoot;
	public Animator _eggman;
	public SwapAssets _swapAssets = new SwapAssets();
	public CamAnimation[] _camAnims = new CamAnimation[0];
	public Transform[] _groundTiles = new Transform[0];
	public GameObject _normalGround;
	public GameObject _bonusGround;
	public RunnerSpeedConfig _normalSpeed = new RunnerSpeedConfig();
	public float _jumpTime = 0.6f;
	public float _jumpHeight = 150f;
	public float _tileLength = 100f;

	private RunnerSpeedConfig _speed;
	private Vector3 _runnerHome;
	private Vector3 _eggmanHome;
	private Tween _jumpTween;

	void Awake()
	{
		instance = this;
		_speed = _normalSpeed;
		if (_runnerRoot != null)
		{
			_runnerHome = _runnerRoot.localPosition;
		}
		if (_eggmanRoot != null)
		{
			_eggmanHome = _eggmanRoot.localPosition;
		}
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	void Update()
	{
		// The ground scrolls back under the runner and wraps round.
		float move = _speed._groundSpeed * Time.deltaTime;
		for (int i = 0; i < _groundTiles.Length; i++)
		{
			Transform tile = _groundTiles[i];
			if (tile == null)
			{
				continue;
			}
			Vector3 p = tile.localPosition;
			p.x -= move;
			if (p.x < -_tileLength)
			{
				p.x += _tileLength * _groundTiles.Length;
			}
			tile.localPosition = p;
		}
	}

	public void ChangeSpeed(RunnerSpeedConfig config)
	{
		_speed = config ?? _normalSpeed;
		if (_runner != null)
		{
			_runner.speed = _speed._animationSpeed;
		}
	}

	public void MoveAtNormalSpeed()
	{
		ChangeSpeed(_normalSpeed);
	}

	public void SwitchGroundTiles(bool bonus)
	{
		if (_normalGround != null)
		{
			_normalGround.SetActive(!bonus);
		}
		if (_bonusGround != null)
		{
			_bonusGround.SetActive(bonus);
		}
	}

	public void KillRunnerXPosTweens()
	{
		if (_runnerRoot != null)
		{
			_runnerRoot.DOKill();
		}
	}

	public void KillJumpingTween()
	{
		if (_jumpTween != null)
		{
			_jumpTween.Kill();
			_jumpTween = null;
		}
	}

	/// <summary>
	/// The runner spins at the target: onHit when it reaches it, onComplete when it is back.
	/// </summary>
	public void SpinAttackAtTarget(Vector3 target, Action onHit, Action onComplete)
	{
		Jump(target, _jumpTime * 0.5f, onHit, onComplete);
	}

	/// <summary>
	/// The whole jump: up in an arc onto the target, then back.
	/// </summary>
	public void SpinAttackAtTargetFull(Vector3 target, Action onHit, Action onComplete)
	{
		Jump(target, _jumpTime, onHit, onComplete);
	}

	private void Jump(Vector3 target, float time, Action onHit, Action onComplete)
	{
		KillJumpingTween();
		if (_runner != null)
		{
			_runner.SetTrigger("SpinAttack");
		}
		Vector3 start = _runnerRoot.position;
		Sequence jump = DOTween.Sequence();
		jump.Append(_runnerRoot.DOJump(target, _jumpHeight, 1, time));
		jump.AppendCallback(() =>
		{
			if (onHit != null)
			{
				onHit();
			}
		});
		jump.Append(_runnerRoot.DOMove(start, time));
		jump.OnComplete(() =>
		{
			_jumpTween = null;
			if (onComplete != null)
			{
				onComplete();
			}
		});
		_jumpTween = jump;
	}

	public void EggmanAnimTrigger(string trigger)
	{
		if (_eggman != null)
		{
			_eggman.SetTrigger(trigger);
		}
	}

	/// <summary>
	/// The villain goes back to where it started over time.
	/// </summary>
	public void RestoreEggman(float time)
	{
		if (_eggmanRoot == null)
		{
			return;
		}
		_eggmanRoot.DOKill();
		_eggmanRoot.DOLocalMove(_eggmanHome, time);
	}

	public void DebugDisplayRunnerPosition()
	{
		FC.Debug.Log("RunningAnimationController: runner=" + (_runnerRoot != null ? _runnerRoot.localPosition.ToString() : "none") + " home=" + _runnerHome);
	}
}
