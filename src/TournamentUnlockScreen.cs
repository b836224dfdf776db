/*
 * Full-screen tournament unlock window; registers as the static instance, reports loading done,
 * hides on play.
 */
using UnityEngine;

public class TournamentUnlockScreen : FullScreenWindow 
{
    public static TournamentUnlockScreen instance;
	
	public override void Awake()
	{
		base.Awake();
        instance = this;
	}

	public override void Start()
	{
		base.Start();
        DoneLoading();
	}
	
	public void PlayOnButtonPressed()
	{
		Hide();
    }
}
