/*
 * Keeps one CounterContainer per tournament key, and each container drives any number of
 * JackpotCounter displays toward the prize pool that tournament polls report. TournamentsUpdated
 * passes each progressive tournament's pool, or an override from _blockUpdateKeys, into
 * UpdatePrizePool. It then destroys containers whose keys have gone and saves the amounts by theme
 * id. Each container's UpdateAnimation coroutine runs on this component and adds velocity ×
 * interval every tick; SetPrizePool recomputes that velocity from successive polls. _counterList
 * exists only after Start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class JackpotCounterManager : MonoBehaviour
{
    public static JackpotCounterManager instance;

    public event Action<JackpotCounter> OnSet;

    public Dictionary<string, CounterContainer> _counterList;
    public bool _showingWin;
    /// <summary>
    /// When a tournament key is present here, its stored value replaces the polled prize pool in
    /// TournamentsUpdated.
    /// </summary>
    public Dictionary<string, double> _blockUpdateKeys;

    /// <summary>
    /// Shared by every key: it is set after each tournament update and when UpdatePrizePool creates
    /// a key, and gives the seconds elapsed between polls.
    /// </summary>
    DateTime _lastSync;

    void Awake()
    {
        instance = this;
        _blockUpdateKeys = new Dictionary<string, double>();
    }

    public void SaveData()
    {
        if (DataPersister.instance == null)
        {
            return;
        }
        PersistedDataLog log = DataPersister.instance._log;
        if (log != null)
        {
            //Store amounts for each counter by its theme id so we can restore on next launch.
            Dictionary<string, double> savedCounters = new Dictionary<string, double>();
            //Store the tourney keys by theme id.
            Dictionary<string, string> themeToKeys = new Dictionary<string, string>();
            foreach (KeyValuePair<string, CounterContainer> kvp in _counterList)
            {
                // Entries with no key, container or theme id are skipped, and when two keys share
                // a theme id only the first one enumerated is saved.
                if (string.IsNullOrEmpty(kvp.Key) || (kvp.Value == null) || string.IsNullOrEmpty(kvp.Value._themeId) || savedCounters.ContainsKey(kvp.Value._themeId))
                {
                    continue;
                }
                savedCounters.Add(kvp.Value._themeId, kvp.Value._currentAmount);
                themeToKeys.Add(kvp.Value._themeId, kvp.Key);
            }

            log.jackpotAmounts = savedCounters;
            log.jackpotThemeToKey = themeToKeys;
        }
    }

    void Start()
    {
        _showingWin = false;
        _lastSync = DateTime.UtcNow;

        _counterList = new Dictionary<string, CounterContainer>();

        //UPDATE WHEN TOURNAMENTS UPDATE
        TournamentDataManager.instance.ProgressiveLitesUpdated += TournamentsUpdated;
    }

    void TournamentsUpdated(Tournament[] tournaments)
    {
        for (int i = 0, c = tournaments.Length; i < c; i++)
        {
            Tournament t = tournaments[i];
            if (t.IsProgressiveTournament())
            {
                double prize = _blockUpdateKeys.ContainsKey(t.key) ? _blockUpdateKeys[t.key] : t.prizePool;
                UpdatePrizePool(t.key, prize, t.supportedThemes);
            }
        }

        //lets kill counters if they are no longer available..
        List<String> tournamentKeys = tournaments.Select(t => t.key).ToList();
        List<string> keysToRemove = new List<string>();
        foreach (var item in _counterList)
        {
            if (tournamentKeys.Contains(item.Key))
            {
                continue;
            }
            item.Value.DestroyCounters();
            keysToRemove.Add(item.Key);
        }

        // Removal waits until after the foreach, because changing a Dictionary while enumerating
        // it throws.
        for (int i = 0, c = keysToRemove.Count; i < c; i++)
        {
            _counterList.Remove(keysToRemove[i]);
        }

        _lastSync = DateTime.UtcNow;
        SaveData();
    }

    public void SetWin(string key, double win)
    {
        // A nonzero win makes UpdatePrizePool ignore polls; calling with 0 lets them through
        // again.
        _showingWin = (win != 0);

        if (_counterList.ContainsKey(key))
        {
            CounterContainer counter = _counterList[key];
            counter.ResetCounter(win);

            // With the coroutine stopped and _animCor null, the held win value stays still, and
            // the next accepted poll resets the amount and restarts the animation.
            if (counter._animCor != null)
            {
                StopCoroutine(counter._animCor);
                counter._animCor = null;
            }
        }
    }

    /// <summary>
    /// Executed when poll data comes back
    /// </summary>
    /// <param name="prizePool"></param>
    public void UpdatePrizePool(string key, double prizePool, string themeId)
    {
        if (_showingWin)
        {
            return;
        }

        //CHECK IF LIST HAS KEY
        DateTime now = DateTime.UtcNow;
        if (!_counterList.ContainsKey(key))
        {
            _counterList.Add(key, new CounterContainer());
            // Because _lastSync is shared, creating a new key also shortens the elapsed time that
            // other keys see on this poll.
            _lastSync = now;
        }

        //RESET OR UPDATE PRIZE POOL
        if (_counterList[key]._animCor == null)
        {
            // On the first poll, or after a win stopped the animation, the amount jumps straight
            // to the pool and ticking restarts with zero velocity.
            _counterList[key].ResetCounter(prizePool);
            _counterList[key]._animCor = StartCoroutine(_counterList[key].UpdateAnimation());
        }
        else
        {
            // Whole elapsed seconds since the last sync, and 0 when the poll is the first since
            // the key was created.
            _counterList[key].SetPrizePool(prizePool, (float)Math.Floor((now - _lastSync).TotalSeconds));
        }

        _counterList[key]._themeId = themeId;
    }

    public void SetCounter(string key, JackpotCounter counter, double customPrizePool = -1)
    {
        if (string.IsNullOrEmpty(key))
        {
            FC.Debug.LogError("JackpotCounterManager.SetCounter Error: null tourney!!");
            return;
        }
        if (!_counterList.ContainsKey(key))
        {
            _counterList.Add(key, new CounterContainer());
        }
        _counterList[key].SetCounter(counter);

        TournamentDataManager dataMgr = TournamentDataManager.instance;
        if(_counterList[key]._animCor == null)
        {
            // A negative customPrizePool, such as the default -1, means the manager's stored pool
            // for the key is used; if the animation is already running, the new display just joins
            // at the container's current amount.
            _counterList[key].ResetCounter(customPrizePool >= 0 ? customPrizePool : dataMgr.GetProgressiveLitePrizePool(key));
            _counterList[key]._animCor = StartCoroutine(_counterList[key].UpdateAnimation());
        }

        if (OnSet != null)
        {
            OnSet(counter);
        }
    }

    public double GetCounterShowAmount(string tournementKey)
    {
        if (_counterList.ContainsKey(tournementKey))
        {
            return _counterList[tournementKey]._currentAmount;
        }
        return 0;
    }

    public class CounterContainer
    {
        List<JackpotCounter> _counters;
        public string _themeId;

        double _targetPrizePool;
        /// <summary>
        /// This is the running amount that every display shows; it is advanced by the animation and
        /// reset by ResetCounter.
        /// </summary>
        public double _currentAmount { get; private set; } //THIS IS CURRENT AMOUNT AFTER RESET
        double _velocity; //THIS IS VELOCITY THAT WE ARE IN
        float _animInterval;
        public Coroutine _animCor;
        /// <summary>
        /// Holds up to four recent per-second pool growth rates; ResetVelocity seeds it with two
        /// zeros so early averages are damped.
        /// </summary>
        Queue<double> _velocityList;

        public CounterContainer()
        {
            _animInterval = 2f;
            _velocity = 0;
            _velocityList = new Queue<double>();
            _counters = new List<JackpotCounter>();
        }

        public void SetCounter(JackpotCounter counter)
        {
            if (counter == null)
            {
                return;
            }

            for (int i = 0; i < _counters.Count; i++)
            {
                // Destroyed Unity objects compare equal to null, so this prunes displays that were
                // destroyed; the i-- rechecks the element that shifted into slot i.
                if (_counters[i] == null)
                {
                    _counters.RemoveAt(i);
                    i--;
                }
            }
            if (!_counters.Contains(counter))
            {
                _counters.Add(counter);
            }
            counter.SetAmount(_currentAmount);
        }

        public void ResetCounter(double newValue)
        {
            _currentAmount = newValue;
            _targetPrizePool = _currentAmount;
            foreach (JackpotCounter counter in _counters)
            {
                if (counter != null)
                {
                    counter.SetAmount(_currentAmount, _animInterval);
                }
            }
            ResetVelocity();
        }

        void ResetVelocity()
        {
            _velocity = 0;
            _velocityList.Clear();
            _velocityList.Enqueue(0);
            _velocityList.Enqueue(0);
        }

        public void DestroyCounters()
        {
            for (int i = 0, c = _counters.Count; i < c; i++)
            {
                if (_counters[i] != null && _counters[i].gameObject != null)
                {
                    UnityEngine.Object.Destroy(_counters[i].gameObject);
                }
            }
        }

        public void SetPrizePool(double prizePool, float syncTimeDifference)
        {
            // A drop in the pool, such as after a payout, snaps the amount down; target, current
            // and previous then all equal the new pool, so the growth term below is 0.
            if (prizePool < _targetPrizePool)
            {
                //RESET COUNTER VALUES
                ResetCounter(prizePool);
            }

            double prevPrizePool = _targetPrizePool;
            _targetPrizePool = prizePool;

            // If the shown amount is already ahead of the target, ticking stops instead of
            // counting down.
            if (_currentAmount > _targetPrizePool)
            {
                ResetVelocity();
            } else if (syncTimeDifference != 0) //DIVIDING BY < 1 WILL BLOW UP IN VELOCITY
            {
                //if we get to CURR + 3 BEFORE next sync we are fine, I HATE HATE JUMPS IN ODOMETERS
                double diffToCover = (_targetPrizePool - _currentAmount) / 3 + _currentAmount;

                //DID WE GO OVER? IF SO HOW BIG WAS OVER?
                double overDist = (_targetPrizePool - prevPrizePool);

                //IF THERE WAS NO OVER, CALCULATE HOW MUCH WE NEED TO COVER
                {
                    // Example: current 1000, old target 1000, new target 1300, 10 s, list [0,0].
                    // The third-of-the-way point is 1100, and the rate is 300/10 = 30, giving list
                    // [0,0,30] with average 10. The projection is 10×10+1000 = 1100, so the blend
                    // is 1100 and the velocity is (1100−1000)/10 = 10 per second.
                    overDist /= syncTimeDifference; //CALCULATE VELOCITY
                    UpdateVelocityList(overDist);

                    overDist = 0;
                    foreach (double dist in _velocityList)
                    {
                        overDist += dist;
                    }
                    overDist /= _velocityList.Count;

                    overDist = (overDist * syncTimeDifference);
                    overDist += _currentAmount;
                }

                double avgDist = (overDist + diffToCover) / 2;

                //IF THERE IS OVER, USE OVER AS THE APROPRIATE SPEEN
                _velocity = (avgDist - _currentAmount) / syncTimeDifference;
            }
        }

        void UpdateVelocityList(double newVel)
        {
            _velocityList.Enqueue(newVel);
            while (_velocityList.Count > 4)
            {
                _velocityList.Dequeue();
            }
        }

        public IEnumerator UpdateAnimation()
        {
            while (true)
            {
                // Velocity is per second, so each 2-second tick adds twice it; each display gets
                // the interval as its animation time.
                double addAmount = _velocity * _animInterval;

                _currentAmount += addAmount;
                foreach (JackpotCounter counter in _counters)
                {
                    if (counter != null)
                    {
                        counter.AddToCounter(addAmount, _animInterval);
                    }
                }

                yield return new WaitForSeconds(_animInterval);
            }
        }
    }
}
