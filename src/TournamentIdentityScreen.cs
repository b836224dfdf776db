/// <summary>
/// Asks a guest in a tournament to connect to Facebook so the leaderboard shows their name and
/// picture; playing on as a guest keeps the generated guest name.
/// </summary>
public class TournamentIdentityScreen : WindowV2
{
	public TextBoxProxy _guestNameText;

	protected override void OnBeforeShow()
	{
		base.OnBeforeShow();
		if (_guestNameText != null && DataPersister.instance != null && DataPersister.instance._data != null)
		{
			_guestNameText.text = TournamentDataManagerModel.GetGuestName(DataPersister.instance._data.guid);
		}
	}

	public void ConnectButtonPressed()
	{
		SocialNetworkFacebook.FacebookLogin((id, token) =>
		{
			if (this != null)
			{
				TryHide(true);
			}
		});
	}

	public void PlayAsGuestButtonPressed()
	{
		TryHide(false);
	}
}
