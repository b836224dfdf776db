/*
 * Builds the outcome of a lights-wheel bonus at construction time. It reads a four-line
 * comma-separated tuning string into prizes, draw weights and a table of spins per free-spin
 * count, then works out how many selections to make and fills each one. Each selection comes from
 * a shuffle bag seeded with the game's random generator, or from the linked server spin when
 * server spins are on. Prize values are rescaled from the base bet to the slot model's last bet.
 * ParseWeightsFile must run before CalculateTotalSpins, because the spin count is read from the
 * table it fills.
 */
using System;
using URandom;


public class LightsWheelSelectionModel
{    
	/// <summary>
	/// Holds the prize indices, each added with its tuning weight; the constructor draws selections
	/// from it with Next.
	/// </summary>
	public ShuffleBagCollection<int> _prizeWeights;
    public LightSelectionPrizeData[] _prizes;
    public int[] _selectionOrder;
    /// <summary>
    /// Magnitude index that ConvertToShortNumberNotation returns for the smallest scaled prize.
    /// </summary>
    public int _prizeShortNotationNumberIndex;
    
    public int[] _winningSelections;
    public double _totalWinnings;
    /// <summary>
    /// Number of selections to make, indexed by the current free-spin count; filled from the fourth
    /// tuning line.
    /// </summary>
    public int[] _spinsToBonusCount;
    
    private double _lastBetAmount;
    
    public LightsWheelSelectionModel(string weights)
	{
        _lastBetAmount = SlotMachine.instance._model._lastBetAmount;
        ParseWeightsFile(weights);

		// Must follow ParseWeightsFile, since the count is looked up in _spinsToBonusCount.
		int totalSpins = CalculateTotalSpins();
		_winningSelections = new int[totalSpins];

		// Use server data, if applicable
		byte[] serverSpinSelections = null;
		if (ServerSpinsManager.UseServerSpins)
		{
			ServerSpin serverSpinData = ServerSpinsManager.GetLinkedNextSpin();
			if (serverSpinData == null)
			{
				ZENLANIX.Debug.LogError("LightsWheelSelectionModel: Wheel selection data not found in server spin");
			}
			else
			{
				serverSpinSelections = serverSpinData._bonusWheelSelections;
				if (serverSpinSelections.Length != totalSpins)
				{
					ZENLANIX.Debug.LogError("LightsWheelSelectionModel: Wrong number of selections");
				}
			}
		}
		
		for (int i = 0; i < totalSpins; i++)
        {
			bool fromServer = false;
			// A draw is taken from the bag on every pass, and it is replaced below when server
			// selections exist.
			int resultPrizeIndex = _prizeWeights.Next();

			if (serverSpinSelections != null)
			{
				resultPrizeIndex = serverSpinSelections[i];
				fromServer = true;
			}

            _winningSelections[i] = resultPrizeIndex;

            // Indices go straight into _prizes, so each selection must be below the number of
            // prize columns.
            double prizeAmount = _prizes[resultPrizeIndex]._value;

            _totalWinnings += prizeAmount;

			if (fromServer)
			{
				ZENLANIX.Debug.Log(string.Format("Wheel selection from server spin. idx: {0}, prizeAmount: {1}", resultPrizeIndex, prizeAmount));
			}
        }
	}
	
	/// <summary>
	/// Line order is fixed: values, weights, types, then spins per free-spin count. The first three
	/// are read column by column, so their columns line up and the prize count is the number of
	/// value columns. Empty input returns before anything is built.
	/// </summary>
	private void ParseWeightsFile(string data)
	{
		if (string.IsNullOrEmpty(data))
		{
			return;
		}

		string[] lines = data.Split(HelperMethods.SPLIT_NEWLINES, StringSplitOptions.RemoveEmptyEntries);

		string[] prizeValues = lines[0].Split(',');
		string[] prizeWeights = lines[1].Split(',');
		string[] prizeTypes = lines[2].Split(',');
		string[] repeatedSpinWeights = lines[3].Split(',');
		
		
		int weightCount = prizeValues.Length;

		_prizeWeights = new ShuffleBagCollection<int>(0, Brain.instance._rnd._rand);
		_prizes = new LightSelectionPrizeData[weightCount];

		double baseBet = HelperMethods.GetBaseBet(SlotMachine.instance._themeConfig);
		double minPrize = double.MaxValue;

		for (int i = 0; i < weightCount; i++)
		{
			double prizeValue = double.Parse(prizeValues[i]);

			// Rescales to the current bet: with a last bet of 50 and a base bet of 25, a tuned
			// value of 10 becomes 50 * (10 / 25) = 20.
			double trueValue = _lastBetAmount * (prizeValue / baseBet);
			int weight = int.Parse(prizeWeights[i]);
			string type = prizeTypes[i];
			
			_prizes[i] = new LightSelectionPrizeData(type, trueValue) { _baseValue = prizeValue, _weight = weight };
			_prizeWeights.Add(i, weight);

			if (trueValue < minPrize)
			{
				minPrize = trueValue;
			}
		}

		// Only the out index from this call is kept, and it is taken from the smallest scaled
		// prize found in the loop.
		HelperMethods.ConvertToShortNumberNotation(minPrize, out _prizeShortNotationNumberIndex);
		
		// Handle the bonus case
		int bonusWeightCount = repeatedSpinWeights.Length;
		
		_spinsToBonusCount = new int[bonusWeightCount];
		
		for (int i = 0; i < bonusWeightCount; i++)
		{
			_spinsToBonusCount[i] = int.Parse(repeatedSpinWeights[i]);
		}
	}
	
	/// <summary>
	/// Looks up the selection count in _spinsToBonusCount using the free-spin count of the first
	/// free-spins payline. With a table of {1, 2, 3} and a count of 2 it returns 3. A count outside
	/// 0..2 logs an error and falls back to a single selection.
	/// </summary>
	private int CalculateTotalSpins()
	{
		int totalSpins = 1;
		
		int freeSpinCount = SlotMachine.instance._model._currentSpinResultSummary._freeSpinsPaylines[0]._count;
        if (freeSpinCount> _spinsToBonusCount.Length - 1 || freeSpinCount< 0)
        {
            ZENLANIX.Debug.LogError("LightsWheelSelectionModel: Somehow we trying to do the selection screen with " + freeSpinCount + "free spins??");
        }
        else
		{
            totalSpins = _spinsToBonusCount[freeSpinCount];
		}
		
		return totalSpins;
	}
	
	#region Serialization classes
	
    /// <summary>
    /// Holds one tuned prize: _value is the bet-scaled amount added to winnings, and _baseValue is
    /// the unscaled tuning value.
    /// </summary>
    public class LightSelectionPrizeData
    {
        public string _type;
        public double _value;
        public double _baseValue;		
        public int _weight;
		
        public LightSelectionPrizeData(string type, double value)
        {
            _type = type;
            _value = value;
        }
    }
	#endregion
}
