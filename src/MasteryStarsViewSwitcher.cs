/*
 * Shows either the normal or the tournament child view, polling the tournament state every frame.
 * normalViewActive remembers which one is shown, so the views are toggled only when the state
 * changes. Awake starts with the normal view.
 */
using UnityEngine;

public class MasteryStarsViewSwitcher : MonoBehaviour
{
    public GameObject _normalView;
    public GameObject _tournamentView;

    private bool normalViewActive = false;

    private void Awake()
    {
        ActivateNormal();
        normalViewActive = true;
    }

    private void Update()
    {
        bool tournamentActive = TournamentDataManager.instance.TournamentActive(true);

        if (tournamentActive && normalViewActive)
        {
            ActivateTournament();
            normalViewActive = false;
        }
        else if (!tournamentActive && !normalViewActive)
        {
            ActivateNormal();
            normalViewActive = true;
        }
    }

    private void ActivateNormal()
    {
        _normalView.gameObject.SetActive(true);
        _tournamentView.gameObject.SetActive(false);
    }

    private void ActivateTournament()
    {
        _normalView.gameObject.SetActive(false);
        _tournamentView.gameObject.SetActive(true);
    }
}
