using System.Collections.Generic;
using UnityEngine;

public class MultiStagePickGame
{
    public struct PickInfo
    {
        public double _prize;
        public PrizeType _prizeType;
        public bool _finalLevelPick;
    }

    public enum PrizeType
    {
        PRIZE,
        MULTIPLIER,
        ADVANCE,
        COLLECT_ALL,
        FINAL
    };

    private CollectionBonus _parentMechanic;

    private bool _collectAllPrizesInLevel = false;
    //The total amount won
    public double _totalWin = 0;

    //The prize list of the current round after randomizing the list.
    //Used when the first level is generated to determine how many picks are in each row
    public List<PickInfo> _pickPrizes = new List<PickInfo>();

    //The lists of probability based prizes for each level
    private List<WeightedItems<double>> _prizeList = new List<WeightedItems<double>>();

    //The number of picks in each level
    private List<WeightedItems<int>> _picksPerLevel = new List<WeightedItems<int>>();

    //A special list of prizes used to determine the final levels weighted pick.
    //Keep track of how many prizes remain
    private List<PickInfo> _lastLevelPrizes = new List<PickInfo>();

    //The total number of items per level
    private int _totalItemsPerLevel = 6;

    //When the player clicks the "Collect All" button, keep track of the other prizes in that level
    private List<List<PickInfo>> _unPickedPrizes = new List<List<PickInfo>>();
    private double[] _collectAllPrizeAmount = new double[3];

    public MultiStagePickGame(Brain brain, string pickPrizeTuning, string levelTuning, string lastRoomTuning)
    {
        _parentMechanic = SlotMachine.instance._model.GetCustomMechanics<CollectionBonus>();
        ParsePrizeListTuning(pickPrizeTuning, lastRoomTuning);
        ParsePicksPerLevelTuning(levelTuning);
        // Results are rolled once, at construction, so the view can replay them pick by pick.
        // Tuning must already be parsed, because the calculation consumes the weighted lists.
        CalculateResults(pickPrizeTuning, lastRoomTuning); 
    }

    public List<PickInfo> GetUnpickedPrizes(int level)
    {
        return _unPickedPrizes[level];
    }

    public double GetCollectAllPrizeAmount(int level)
    {
        return _collectAllPrizeAmount[level];
    }

    void CalculateResults(string rawInput, string lastRoomTuning)
    {
        // Rerolls the whole round until the total reaches at least 20 times the bonus credits. If
        // the tuning cannot reach that total, this loop never ends.
        while(true)
        {
            //Determine the win
            for(int i = 0; i < _picksPerLevel.Count; i++)
            {
                double levelWin = CalculateCurrentLevel(i);
                _totalWin += levelWin;
            }

            //Regenerate the results until the win reaches 20 times the bet
            double totalWinInBet = _totalWin / _parentMechanic._bonusCredits;
            if(totalWinInBet >= 20)
            {
                break;
            }
            // Picks remove entries from the prize lists, so both lists are rebuilt from tuning
            // before each retry. The picks-per-level weights are not consumed and are kept.
            _prizeList.Clear();
            _lastLevelPrizes.Clear();
            ParsePrizeListTuning(rawInput, lastRoomTuning);

            _pickPrizes.Clear();
            _unPickedPrizes.Clear();
            _totalWin = 0;
            _collectAllPrizesInLevel = false;
        }        
    }

    //Handles determining all outcomes within a level
    double CalculateCurrentLevel(int currLevel)
    {
        //Keep track of the win for the current level
        double levelTotal = 0;

        //Determine how many picks are in this level
        int numPicks = _picksPerLevel[currLevel].GetRandomItem();
        List<PickInfo> tempPicks = new List<PickInfo>();        //Used at the end to get the unused picks

        _collectAllPrizesInLevel = false;

        //The "Collect All" state can be trigger by the game rolling the number of items to the total.
        //Using that result to trigger this event is the easiest way to fake this result without 
        //adding extra data or complications
        if (numPicks == _picksPerLevel[currLevel]._items.Count && currLevel != _picksPerLevel.Count -1)
        {
            // Returns 0 to 2 picks before the collect-all. Zero makes the collect-all the level's
            // only pick.
            numPicks = DetermineNumPicksBeforeCollectAll();
            _collectAllPrizesInLevel = true;
        }

        // With no picks, the collect-all is added straight away and its prize is the whole level
        // win. The remaining-prize list is built by AwardAllRemainingPrizes.
        if (numPicks == 0)
        {
            PickInfo tempPick = new PickInfo();

            tempPick = AwardAllRemainingPrizes(currLevel);
            tempPick._finalLevelPick = true;
            _pickPrizes.Add(tempPick);
            return tempPick._prize;
        }
            

        for (int i = 0; i < numPicks; i++)
        {
            PickInfo pickInfo = new PickInfo();

            // The last pick of a normal level ends the level. It shows as ADVANCE unless it is a
            // multiplier, which keeps its type so the view can multiply the win.
            if (i == numPicks - 1)
            {
                pickInfo = SelectRandomPrize(currLevel);

                if (!_collectAllPrizesInLevel)
                {
                    if(pickInfo._prizeType != PrizeType.MULTIPLIER)
                    pickInfo._prizeType = PrizeType.ADVANCE;
                    pickInfo._finalLevelPick = true;
                }
            }
            else
            {
                pickInfo = SelectRandomPrize(currLevel);
                pickInfo._finalLevelPick = false;
            }
            if (pickInfo._prizeType == PrizeType.MULTIPLIER)
            {
                // Multipliers are valued against the win before this level, not this level's
                // running total. For example, a total of 100 and a 3x adds 200, making 300.
                levelTotal += _totalWin * (pickInfo._prize - 1);
            }
            else
            {
                levelTotal += pickInfo._prize;                
            }            

            _pickPrizes.Add(pickInfo);
        }

        //Determine the list of remaining prizes
        if (!_collectAllPrizesInLevel)
        {
            // By now the dictionary holds only the counts left after the picks, so it expands into
            // the prizes still hidden.
            Dictionary<double, double> tempData = _prizeList[currLevel]._items;
            if (currLevel != _picksPerLevel.Count - 1)
            {
                foreach (KeyValuePair<double, double> entry in tempData)
                {
                    for (int i = 0; i < entry.Value; i++)
                    {
                        PickInfo info = new PickInfo();

                        info._prize = entry.Key * (_parentMechanic._bonusCredits / PaylineResult.GetPayoutBaseValue());
                        tempPicks.Add(info);                        
                    }
                }
            }
            else
            {
                for (int i = 0, count = _lastLevelPrizes.Count; i < count; i++)
                {
                    PickInfo info = new PickInfo();
                    info._prize = _lastLevelPrizes[i]._prize;
                    // Tuning values above 10 are credit prizes scaled to the bet. Values of 10 or
                    // less are multipliers.
                    if (info._prize > 10)
                    {
                        info._prizeType = PrizeType.PRIZE;
                        info._prize *= (_parentMechanic._bonusCredits / PaylineResult.GetPayoutBaseValue());
                    }
                    else
                    {
                        info._prizeType = PrizeType.MULTIPLIER;
                    }
                    tempPicks.Add(info);
                }
            }
            
            // On levels before the last, two different hidden prizes are relabelled: one as
            // ADVANCE and one as COLLECT_ALL. With a single remaining item, both labels fall on it
            // and COLLECT_ALL is kept.
            if(currLevel != _picksPerLevel.Count - 1)
            {
                int tempIndex = -1;
                int firstIndex = Random.Range(0, tempPicks.Count);
                do
                {
                    tempIndex = Random.Range(0, tempPicks.Count);
                } while (tempIndex == firstIndex && tempPicks.Count > 1);
                PickInfo advanceTemp = tempPicks[firstIndex];
                advanceTemp._prizeType = PrizeType.ADVANCE;
                tempPicks[firstIndex] = advanceTemp;

                PickInfo collectAllTemp = tempPicks[tempIndex];
                collectAllTemp._prizeType = PrizeType.COLLECT_ALL;
                tempPicks[tempIndex] = collectAllTemp;

            }            
            // Unpicked lists are added one per level in order, so the index matches the level only
            // if every level adds exactly once.
            _unPickedPrizes.Add(tempPicks);
        }
        else
        {
            PickInfo collectAllPrize = AwardAllRemainingPrizes(currLevel);
            levelTotal += collectAllPrize._prize;
            _pickPrizes.Add(collectAllPrize);
        }


        return levelTotal;
    }

    PickInfo SelectRandomPrize(int level)
    {
        PickInfo pickInfo = new PickInfo();

        pickInfo._prize = _prizeList[level].GetRandomItem();
        // Earlier levels hold each prize once, keyed by value, and that key is used to
        // decrement its count. The last level removes one matching entry from its weighted list
        // instead.
        if (level < _prizeList.Count - 1)
        {
            // This indexes the dictionary by the exact prize value drawn from it.
            _prizeList[level]._items[pickInfo._prize]--;
        }
        else
        {
            for(int i = 0, count = _lastLevelPrizes.Count; i < count; i++)
            {
                if(_lastLevelPrizes[i]._prize == pickInfo._prize)
                {
                    _lastLevelPrizes.Remove(_lastLevelPrizes[i]);
                    break;
                }                
            }
        }

        // The same split at 10 as when parsing: larger values become credits scaled by the bonus
        // credits over the payout base. For example, 20 with a scale of 5 pays 100.
        if (pickInfo._prize > 10)
        {
            pickInfo._prize *= _parentMechanic._bonusCredits / PaylineResult.GetPayoutBaseValue();
            pickInfo._prizeType = PrizeType.PRIZE;
        } else
        {
            pickInfo._prizeType = PrizeType.MULTIPLIER;
        }

        return pickInfo;
    }

    PickInfo AwardAllRemainingPrizes(int level)
    {
        PickInfo tempPickInfo = new PickInfo();
        tempPickInfo._prizeType = PrizeType.COLLECT_ALL;
        tempPickInfo._finalLevelPick = true;

        Dictionary<double, double> tempData = _prizeList[level]._items;
        List<PickInfo> remainingItems = new List<PickInfo>();

        PickInfo tempInfo;

        // The collect-all prize is itself a random pick that is taken out of the pool first. Its
        // amount is stored so the view can show it separately from the total. A multiplier is
        // valued against the win before this level, as a multiplier pick is.
        PickInfo collectAllPick = SelectRandomPrize(level);
        _collectAllPrizeAmount[level] = collectAllPick._prizeType == PrizeType.MULTIPLIER ? _totalWin * (collectAllPick._prize - 1) : collectAllPick._prize;
        tempPickInfo._prize += _collectAllPrizeAmount[level];
        foreach (KeyValuePair<double, double> entry in tempData)
        {
            for (int i = 0; i < entry.Value; i++)
            {
                tempInfo = new PickInfo();
                tempInfo._prize = entry.Key * (_parentMechanic._bonusCredits / PaylineResult.GetPayoutBaseValue());
                tempPickInfo._prize += tempInfo._prize;
                remainingItems.Add(tempInfo);
            }
        }
        // The same split again: entries above 10 become credit prizes and the rest become
        // multipliers.
        if (level != _picksPerLevel.Count -1)
        {
            int advanceIndex = Random.Range(0, remainingItems.Count);
            int index = -1;
            // This loop exits only when the index equals advanceIndex, and the writes below all go
            // to advanceIndex, so only one item is marked ADVANCE.
            do
            {
                index = Random.Range(0, remainingItems.Count);
            } while (index != advanceIndex);

            int[] items = { advanceIndex, index };

            for(int i = 0; i < items.Length; i++)
            {
                PickInfo pickTemp = remainingItems[items[i]];
                pickTemp._prizeType = PrizeType.ADVANCE;
                remainingItems[advanceIndex] = pickTemp;
            }
        }        
        _unPickedPrizes.Add(remainingItems);
        return tempPickInfo;
    }

    //Determines how the current advance level will be selected
    int DetermineNumPicksBeforeCollectAll()
    {
        int count = 0;

        // The upper bound is exclusive for ints, so this returns 0, 1 or 2.
        count = Random.Range(0, 3); 

        return count;
    }

    //The list of prizes and (if final) levels are in a new line seperated list of comma seperated values
    //Each new level is also designated by a new line
    void ParsePrizeListTuning(string rawInput, string finalLevelTuning)
    {
        // The last line is the final level. Its values are weighted by the comma-separated
        // final-level tuning at the same position, so both must have the same count.
        string[] splitLines = rawInput.Split(HelperMethods.SPLIT_NEWLINES, System.StringSplitOptions.None);
        string[] splitValues = finalLevelTuning.Split(HelperMethods.SPLIT_COMMA, System.StringSplitOptions.None);

        //Process each line
        for (int i = 0; i < splitLines.Length; i++)
        {
            WeightedItems<double> items = new WeightedItems<double>();

            //Process the values
            string[] splitData = splitLines[i].Split(HelperMethods.SPLIT_COMMA, System.StringSplitOptions.None);
            for(int j = 0; j < splitData.Length; j++)
            {
                double num = double.Parse(splitData[j]);
                if (i == splitLines.Length - 1)
                {
                    _lastLevelPrizes.Add(new PickInfo() { _prize = num, _prizeType = num > 10 ? PrizeType.PRIZE : PrizeType.MULTIPLIER });

                    // Each final-level value is also kept as a PickInfo so it can be removed once
                    // picked and the remaining ones listed later.
                    items.Add(num, int.Parse(splitValues[j]));
                }
                else
                {
                    // Levels before the last weight each prize once, so each can be drawn only
                    // once.
                    items.Add(num, 1);
                }
            }
            _prizeList.Add(items);
        }
    }

    void ParsePicksPerLevelTuning(string rawInput)
    {
        string[] splitLines = rawInput.Split(HelperMethods.SPLIT_NEWLINES, System.StringSplitOptions.None);
        //Process each line
        for (int i = 0; i < splitLines.Length; i++)
        {
            WeightedItems<int> items = new WeightedItems<int>();

            //Process the values
            string[] splitData = splitLines[i].Split(HelperMethods.SPLIT_COMMA, System.StringSplitOptions.None);
            for (int j = 0; j < splitData.Length; j++)
            {
                // Column j holds the weight of drawing j+1 picks. For example, "0,5,5" means 2 or
                // 3 picks, each half the time.
                items.Add(j+1, int.Parse(splitData[j]));
            }
            _picksPerLevel.Add(items);
        }
    }
}
