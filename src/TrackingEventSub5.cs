/*
 * Values for TrackingEventSub5; none is 0 and age_selected, the last, is 30, so appending members
 * keeps existing numbers.
 */
using UnityEngine;

public enum TrackingEventSub5
{
	none,
	bet,
	win,
	big_win,
	bonus_game,
	scatter,
	scatter_coins,
	admin,
	bonus_game_pachinko,
	level_up,
	days,
	seen,
	play,
	close,
	facebook,
	sms,
	email,
	rate,
	tournament,
	reel,
	guest,
	end_tournament,
	free_gift_manager,
	background_update,
	gem,
	tournament_load_time,
	earn,
	blackjack,
	jackpot,
	progressive,
	age_selected,
}
