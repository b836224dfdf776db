/// <summary>
/// Named values of UiManager._parentState: Normal is the plain lobby, with no machine or
/// full-screen window as the parent state.
/// </summary>
public static class ParentStates
{
	public const UiState Normal = UiState.Lobby;
}
