/*
 * Sets a UI root's scale from four configured values, chosen by screen shape and by whether a
 * tournament, timed quest or dice event is active.
 */
using UnityEngine;

public class TournamentScale : MonoBehaviour
{
	public Transform _root;

	public Vector3 _noTourney = Vector3.one;
	public Vector3 _noTourneyTablet = Vector3.one;
	public Vector3 _tourney = Vector3.one;
	public Vector3 _tourneyTablet = Vector3.one;
	
	/// <summary>
	/// Subscribing here and unsubscribing in OnDestroy makes a newly started tournament rescale the
	/// root for as long as the object lives; TournamentDataManager.instance must already exist at
	/// Awake.
	/// </summary>
	void Awake() {
		TournamentDataManager.instance.TournamentStarted += OnTournamentStarted;
	}
	
	void OnDestroy() {
		TournamentDataManager.instance.TournamentStarted -= OnTournamentStarted;
	}
	
	void OnTournamentStarted(Tournament tourney) {
		OnEnable();
	}
	
	/// <summary>
	/// Also runs on every enable. Widescreen picks between _tourney and _noTourney, other screens
	/// between the tablet pair.
	/// </summary>
	void OnEnable() {
		bool tournamentActive =
			TournamentDataManager.instance.TournamentActive(true)
			|| (TimedEventQuestsManager.instance != null && TimedEventQuestsManager.instance.HasActiveQuests())
			|| DiceGameManager.HasActiveEvent();
		_root.localScale = Brain._widescreen
			? tournamentActive ? _tourney : _noTourney
			: tournamentActive ? _tourneyTablet : _noTourneyTablet;
	}
}
