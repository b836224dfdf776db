/// <summary>
/// Marks a theme whose symbol animations follow the board state (normal or free spins); the
/// symbol animations that need it look it up once the theme has loaded.
/// </summary>
public class CustomAnimationsBoardState : CustomMechanics
{
}
