/*
 * Each frame shows the review button when it is due, otherwise the Facebook button while the
 * player is not logged in through the Facebook SDK.
 */
using UnityEngine;
using Facebook.Unity;

public class LobbyBottomBarButtonRotator : MonoBehaviour
{

    public ReviewButtonLobby _reviewButton;
    public GameObject _facebookButton;

    void Update()
    {
        if (_reviewButton.ShouldShowButton())
        {
            _reviewButton.gameObject.SetActive(true);
            _facebookButton.SetActive(false);
        }
        else
        {
            _reviewButton.gameObject.SetActive(false);
            if (FB.IsLoggedIn)
            {
                _facebookButton.SetActive(false);
            }
            else
            {
                _facebookButton.SetActive(true);
            }
        }
    }

    public void ClickedFacebookButton()
    {
        // Tags the login as coming from the bottom bar for tracking.
        LobbyBottomBar.instance.ConnectToFB("bottom bar");
    }
}
