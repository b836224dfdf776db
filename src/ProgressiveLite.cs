/// <summary>
/// A machine's progressive jackpot pool. Pools are kept in raw units of PRIZEPOOL_MOD per bet: a
/// raw pool of 1,000,000 pays 1,000,000 / PRIZEPOOL_MOD times the bet. On a theme with a
/// progressive tournament (_tourneyKey set) the pool is the tournament's shared pool; otherwise
/// it is the machine's own fixed pool.
/// </summary>
public class ProgressiveLite : CustomMechanics
{
	public const ulong PRIZEPOOL_MOD = 1000;

	/// <summary>
	/// The machine's own pool, in raw units, used without a progressive tournament.
	/// </summary>
	public double _localPrizePool = 1000000;

	public string _tourneyKey { get; private set; }

	/// <summary>
	/// The pool the jackpot pays now, in raw units: what the shared counter shows, or the
	/// tournament's last polled pool before the counter has one.
	/// </summary>
	public double _prizePoolWinnings
	{
		get
		{
			if (string.IsNullOrEmpty(_tourneyKey))
			{
				return _localPrizePool;
			}
			double shown = JackpotCounterManager.instance != null ? JackpotCounterManager.instance.GetCounterShowAmount(_tourneyKey) : 0;
			if (shown > 0)
			{
				return shown;
			}
			return TournamentDataManager.instance != null ? TournamentDataManager.instance.GetProgressiveLitePrizePool(_tourneyKey) : 0;
		}
	}

	protected override void Init()
	{
		_tourneyKey = string.Empty;
		if (TournamentDataManager.instance != null && _model._themeConfig != null)
		{
			var tournament = TournamentDataManager.instance.TryGetProgressiveTournament(_model._themeConfig._id);
			if (tournament != null)
			{
				_tourneyKey = tournament.key;
			}
		}
	}
}
