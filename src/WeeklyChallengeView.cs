/*
 * Shows weekly challenge progress: a points bar toward the major reward, a marker at the minor
 * reward, time remaining, and a collect button when a reward threshold has been crossed. Earned
 * points (wcp) and points already paid out (wcpc) come from persisted data. The thresholds come
 * from quest entries, with 500 and 1000 as fallbacks. Init runs again on a challenge reset and on
 * resume from pause. AddProgress animates newly earned points. CollectReward pays the pending
 * tier, adds its threshold to wcpc and checks for another tier.
 */
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using DG.Tweening;
using UnityEngine;

public class WeeklyChallengeView : MonoBehaviour {
	public const string CARD_GRANT_TEXT = "Keep Completing Daily Challenges to win more Trophy Cards!";
	static HeroCollectPersistedData _heroPD;
	static HeroCollectTuning _heroTuning;
	
	public TextBoxProxy _textTimeLeft;
	public TextBoxProxy _textProgress;
	public RectTransform _progressBarFill;
	/// <summary>
	/// This value only enters the width sum in SetViewPoints.
	/// </summary>
	public float _minBarWidth;
	
	public RectTransform _middlePrizeImage;

	/// <summary>
	/// The displayed point total; AnimatePoints caps it at the major threshold.
	/// </summary>
	public ObscuredInt _yourPoints;
	ObscuredInt _minorRewardPts;
	ObscuredInt _majorRewardPts;

	public GameObject _collectButton = null;
	public GameObject _complete;
	public GameObject _incomplete;
	public FCSoundClip _soundGiveChallengePoints;
	public FCSoundClip _soundRewardUnlocked;
	public static WeeklyChallengeView _instance;

	/// <summary>
	/// True while a points or button animation is running.
	/// </summary>
	public bool _busy = false;
	bool _ableToCollect = false;
	/// <summary>
	/// The full bar width, captured in Awake from the fill's starting size; it is 0 if no fill is
	/// assigned.
	/// </summary>
	float _progressBarFillWidth;
	System.TimeSpan _timeLeft;
	List<ChestType> _chestsAwarded = new List<ChestType>();

	void Awake() {
		_instance = this;
		_busy = false;
		if (_progressBarFill != null) {
			_progressBarFillWidth = _progressBarFill.sizeDelta.x;
		}

		// This must be paired with the unsubscribe in OnDestroy; otherwise the static event keeps
		// calling Init on a destroyed view.
		DailyChallengeManager.OnChallengesReset += Init;
		BrainForPausing.instance.AddBackFromPauseCallback(OnResume);
		Init();
	}
	void OnResume() {
		Init();
	}

	void OnDestroy() {
		DailyChallengeManager.OnChallengesReset -= Init;
		BrainForPausing.instance.RemoveBackFromPauseCallback(OnResume);
		_instance = null;
	}
	public void Init() {
		_yourPoints = DataPersister.instance._data.wcp;

		Quest q = Quest.Empty;
		if(DailyChallengeManager._questDict.TryGetValue(Quest.Type.WeeklyMinorReward, out q)) {
			// The threshold is the quest's _dcX rounded to the nearest int, so 499.6 becomes 500.
			_minorRewardPts = Mathf.RoundToInt((float)q._dcX);
		} else {
			_minorRewardPts = 500;
			FC.Debug.LogError("WeeklyChallengeView.Init: could not find minor reward");
		}

		if(DailyChallengeManager._questDict.TryGetValue(Quest.Type.WeeklyMajorReward, out q)) {
			_majorRewardPts = Mathf.RoundToInt((float)q._dcX);
		} else {
			_majorRewardPts = 1000;
			FC.Debug.LogError("WeeklyChallengeView.Init: could not find major reward");
		}
		// The order matters: the time label is refreshed first, and then the rewards and bar use
		// the thresholds that were just loaded.
		OnTimerTick(log: true);
		CheckForRewards();
		UpdateView();
		SetViewPoints((int)_yourPoints);

		// The hero data and tuning are cached statically here; CollectReward uses them when it
		// grants chests.
		_heroPD = HeroCollectDataCollector.instance._pdObject;
		_heroTuning = HeroCollectDataCollector.instance._tuningObject;
	}

	public void OnTimerTick(bool log = false) {
		System.DateTime now = ServerTimeManager.instance.GetServerTimeLocal();
		System.DateTime end = now.GetNextMondayMidnight();
		_timeLeft = end.Subtract(now);
		if(log) {
			// The log compares the newly computed span with the label text from before UpdateView
			// refreshes it.
			FC.Debug.Log("WeeklyChallengeView.Init: now=" + now + ", timeLeft=(" + end.Subtract(now) + " vs " + _textTimeLeft.text.Replace("\nleft", string.Empty)  + "), end=" + end + ", wcp=" + DataPersister.instance._data.wcp + ", wcpc=" + DataPersister.instance._data.wcpc);
		}
		UpdateView();
	}

	public Coroutine AddProgress(int points) {
		// Returns the Coroutine so that callers can yield until the animation finishes.
		return StartCoroutine(AnimatePoints(points));
	}
	
	public void UpdateView() {
		_textTimeLeft.text = HelperMethods.GetTimerText(_timeLeft) + "\nleft";
	}

	IEnumerator AnimatePoints(int points) {
		AudioPlayer.instance.PlaySoundEffect(new AudioPlayer.PlayParams(_soundGiveChallengePoints));
		_busy = true;
		//basically like icons increase the size of the because you just got a point

		_textProgress.GetComponent<RectTransform>().DOScale(new Vector3(1.2f,1.2f,1),.5f).SetLoops(4,LoopType.Yoyo).SetEase(Ease.InOutCubic);

		ObscuredInt startPoints = _yourPoints;
		// Progress is capped at the major threshold. For example, with 950 points plus 100 and a
		// major threshold of 1000, the total becomes 1000 and points becomes 50.
		_yourPoints = (int)_yourPoints + points;
		_yourPoints = Mathf.Min((int)_yourPoints, (int)_majorRewardPts);
		points = (int)_yourPoints - (int)startPoints;
		float totalAnimTime = 1.0f;
		float currentTime = 0;
		while(currentTime <= totalAnimTime) {
			currentTime += Time.deltaTime;
			float t = Mathf.Clamp01(currentTime / totalAnimTime);
			
			// The count is interpolated over about 1 second; once t reaches 1, it snaps to the
			// exact total to hide float error.
			float thisPoints = (t == 1.0f) ? (int)_yourPoints : (int)startPoints + (points * t);
			SetViewPoints(thisPoints);
			yield return null;
		}

		
		// This reads the persisted wcp and wcpc, not _yourPoints, so the button appears only if
		// the persisted wcp has already been raised.
		int reward = GetCurrentReward();

		// The pop-in animation runs only if the button is not already showing.
		if(reward > 0 && !_collectButton.activeSelf) {
			AudioPlayer.instance.PlaySoundEffect(new AudioPlayer.PlayParams(_soundRewardUnlocked));
			_collectButton.SetActive(true);
			_ableToCollect = true;
			_collectButton.GetComponent<RectTransform>().localScale = Vector3.zero;
			yield return _collectButton.GetComponent<RectTransform>().DOScale(1, .5f).SetEase(Ease.OutCubic).WaitForCompletion();
		}
		_busy = false;
		UpdateView();
	}

	void SetViewPoints(float pts) {
		// Fill width is this range times pts/major; 250 points of 1000 on a 400-wide bar gives a
		// width of 100.
		float range = _minBarWidth + (_progressBarFillWidth - _minBarWidth);
		_progressBarFill.sizeDelta = new Vector2(range * (pts / (int)_majorRewardPts), _progressBarFill.sizeDelta.y);
		// The marker sits at the minor/major fraction of the full width; 500/1000 on a 400-wide
		// bar puts it at 200.
		float middlePrizeXPos = _progressBarFillWidth * (((int)_minorRewardPts / (float)(int)_majorRewardPts));
		_middlePrizeImage.anchoredPosition = new Vector2(middlePrizeXPos, _middlePrizeImage.anchoredPosition.y);
		_textProgress.text = pts.ToString("N0") + "/" +  _majorRewardPts;
	}

	void CheckForRewards() {
		int reward = GetCurrentReward();
		bool haveReward = reward > 0;
		// If no reward is pending but the button is visible, it scales out over 0.25s before
		// hiding; otherwise the button's visibility is set directly.
		if(!haveReward && _collectButton.activeSelf) {
			// was showing reward and not giving credits, animate out
			_busy = true;
			_collectButton.GetComponent<RectTransform>().DOScale(0, .25f).OnComplete(()=>
			{
				_busy = false;
				_collectButton.SetActive(false);
				_ableToCollect = false;
			});
		} else {
			_collectButton.SetActive(haveReward);
			_ableToCollect = haveReward;
		}
		// "Complete" means the paid-out points have reached the major threshold.
		_complete.SetActive((int)DataPersister.instance._data.wcpc >=(int)_majorRewardPts);
		_incomplete.SetActive((int)DataPersister.instance._data.wcpc <(int)_majorRewardPts);
	}

	public void CollectReward() {//called by the collect button
		if(!_ableToCollect) {
			return;
		}
		// check reward again before giving it away. this means that if this gets triggered
		// twice (because you can) it wont double down
		_ableToCollect = false;
		int reward = GetCurrentReward();
		if(reward > 0) {
			FC.Debug.Log("WeeklyChallengeView.CollectReward: reward=" + reward);
		}
		Quest.Type qt = Quest.Type.None;
		if(reward == 1) {
			PersistedData p = DataPersister.instance._data;
			// The tier's threshold is added to wcpc. With wcp 1000 and wcpc 0, the first collect
			// pays the minor tier (wcpc becomes 500), and the next collect pays the major tier
			// (wcpc becomes 1500).
			p.wcpc = (int)p.wcpc + (int)_minorRewardPts;
			qt = Quest.Type.WeeklyMinorReward;
		} else if(reward == 2) {
			PersistedData p = DataPersister.instance._data;
			p.wcpc = (int)p.wcpc + (int)_majorRewardPts;
			qt = Quest.Type.WeeklyMajorReward;
		}
		
		if(qt != Quest.Type.None) {
			Quest q = null;
			if(DailyChallengeManager._questDict.TryGetValue(qt, out q)) {
				FC.Debug.Log("WeeklyChallengeView.CollectReward: got reward. type=" + qt + " reward=" + q);
				
				// give reward
				if(q._extraData.IsNotEmpty()) {
					FC.Debug.Log("WeeklyChallengeView.CollectReward: giving award, dropTable=" + q._extraData);
					var drops = CardManagerModel.ParseDropData(q._extraData);
					if(drops != null && drops.Length > 0) {
						for(int i = 0, imax = drops.Length; i < imax; i++) {
							var drop = drops[i];
							// Each drop is granted according to the active game setting; in the
							// chest branch, _chestsAwarded is replaced per drop, so the window
							// receives the last drop's list.
							if(GameSettings.instance._isDorbetor) {
								CardManagerModel.GetRandomCards(drop.Key, drop.Value, false, null);
							} else if(GameSettings.instance._isCymerio) {
								_chestsAwarded = _heroTuning.GetRandomChests(drop.Key, drop.Value);
								_heroPD.AddChest(_chestsAwarded);
							}
						}
					}

					if(GameSettings.instance._isDorbetor) {
						UiManager.instance.ShowTrophyCardGrantWindow(TrophyCardGrantWindow.GrantType.WeeklyChallenge, true, false, 0, null, 0);
					} else if(GameSettings.instance._isCymerio) {
						UiManager.instance.ShowHeroChestGrantWindow(_chestsAwarded);
					}
				}

				if(q._dcCoinReward > 0) {
					FC.Debug.Log("WeeklyChallengeView.CollectReward: giving coins, amt=" + q._dcCoinReward);
					// give coins
					Brain.instance._credits.AddCredits(q._dcCoinReward, false, CreditBalanceModel.Giver.SlotMachineWin);
					UiManager.instance.ShowRewardDialog("Weekly Challenge Completed!", q._dcCoinReward);
				}

			}
		}
		// Refreshes the button and the completion state from the updated wcpc.
		CheckForRewards();
		UpdateView();
		// Re-arms collection when a further tier is already pending, such as the major tier right
		// after the minor one.
		if(GetCurrentReward() > 0) {
			// detected another reward so we can keep going
			// dont wait for another progress. check again?
			_ableToCollect = true;
		}
	}

	private int GetCurrentReward() {//calculates if you are between the 500, or 1,000 prize mark
		ObscuredInt prevPts = DataPersister.instance._data.wcpc;
		ObscuredInt newPts = DataPersister.instance._data.wcp;
		// The minor tier is checked first, so crossing both thresholds at once pays the minor tier
		// first. The method returns 1 for minor, 2 for major and 0 for none.
		if((int)newPts >= (int)_minorRewardPts && (int)prevPts < (int)_minorRewardPts) {
			return 1;
		} else if((int)newPts >= (int)_majorRewardPts && (int)prevPts < (int)_majorRewardPts) {
			return 2;
		}
		return 0;
	}
}
