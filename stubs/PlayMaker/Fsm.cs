// Stand-in for PlayMaker (HutongGames.PlayMaker.Fsm): the state machine type of the asset; src/ only names its namespace.
namespace HutongGames.PlayMaker
{
	public class Fsm
	{
	}
}
