/*
 * Sets up a mini-game's top-bar credit display on start with a 0.1 s update time, the coin prefix
 * text and a reset, and logs an error when no balance is assigned.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MiniGameTopBar : MonoBehaviour
{
	#region Unity Data
	public CreditBalance _creditBalance;
	public TextBoxProxy _hintText;
    public Image _hintIcon;	
    public Image _coinIcon;
    public List<Transform> _prizesTexts = new List<Transform>();
	public string _coinPretext = "";
    private string _startPreText;
	#endregion

	void Start () {
		if (_creditBalance != null)
		{
			_creditBalance._uiUpdateTime = 0.1f;
			_creditBalance._preText = _coinPretext;
			_creditBalance.Reset();
		}
		else
		{
			ZENLANIX.Debug.LogError("Credit balance not set for MiniGameTopBar.");
		}
	}
}
