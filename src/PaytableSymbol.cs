using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One symbol on a paytable page: its art, name, hint and what it pays per count (from the
/// machine's payout table).
/// </summary>
public class PaytableSymbol : MonoBehaviour
{
	public Image _image;
	public TextBoxProxy _name;
	public TextBoxProxy _payouts;
	public TextBoxProxy _hint;
	public GameObject _content;

	/// <summary>
	/// Shows the symbol. showPayouts lists its payouts, showName its name, useStaticArt prefers the
	/// static art to the animation's sprite, showHint its hint, highlight uses the highlight
	/// sprite, groupName pays the group of that name instead, perBet shows payouts as multiples of
	/// the whole bet instead of per line.
	/// </summary>
	public void LoadSymbol(Symbol symbol, bool showPayouts, bool showName, bool useStaticArt, bool showHint, bool highlight, string groupName, bool perBet)
	{
		if (_content != null)
		{
			_content.SetActive(true);
		}

		if (_image != null)
		{
			_image.enabled = true;
			_image.sprite = GetSprite(symbol, useStaticArt, highlight);
		}
		if (_name != null)
		{
			_name.gameObject.SetActive(showName);
			_name.text = symbol._name;
		}
		if (_hint != null)
		{
			_hint.gameObject.SetActive(showHint && !string.IsNullOrEmpty(symbol._hint));
			_hint.text = symbol._hint;
		}
		if (_payouts != null)
		{
			_payouts.gameObject.SetActive(showPayouts);
			_payouts.text = showPayouts ? PayoutText(symbol, groupName, perBet) : string.Empty;
		}
	}

	/// <summary>
	/// An empty slot that keeps a row's spacing.
	/// </summary>
	public void LoadEmpty()
	{
		if (_content != null)
		{
			_content.SetActive(false);
		}
		if (_image != null)
		{
			_image.enabled = false;
		}
		if (_name != null)
		{
			_name.text = string.Empty;
		}
		if (_payouts != null)
		{
			_payouts.text = string.Empty;
		}
		if (_hint != null)
		{
			_hint.text = string.Empty;
		}
	}

	private static Sprite GetSprite(Symbol symbol, bool useStaticArt, bool highlight)
	{
		SymbolAnimation art = useStaticArt && symbol._symbolStatic != null ? symbol._symbolStatic : symbol._symbolAnimation;
		if (art == null)
		{
			art = symbol._symbolStatic;
		}
		if (art == null)
		{
			return null;
		}
		if (highlight && art._highlightSprite != null)
		{
			return art._highlightSprite;
		}
		if (art._staticAnimationSR != null && art._staticAnimationSR.sprite != null)
		{
			return art._staticAnimationSR.sprite;
		}
		return art._normalSprite;
	}

	private static string PayoutText(Symbol symbol, string groupName, bool perBet)
	{
		SlotMachine sm = SlotMachine.instance;
		if (sm == null || sm._model == null)
		{
			return string.Empty;
		}
		PayoutTable table = sm._model._spinResolver._payoutTable;
		PayoutTable.Entry entry = string.IsNullOrEmpty(groupName) ? table.GetPayout(symbol._value) : table.GetPayoutForGroup(groupName);
		if (entry == null || entry._payouts == null)
		{
			return string.Empty;
		}

		double divisor = perBet ? PaylineResult.GetPayoutBaseValue() : 1;
		StringBuilder sb = new StringBuilder();
		for (int count = entry._payouts.Length; count >= 1; count--)
		{
			double pay = entry.GetPayout(count);
			if (pay <= 0)
			{
				continue;
			}
			if (sb.Length > 0)
			{
				sb.Append('\n');
			}
			sb.Append(count).Append(" - ").Append((pay / divisor).ToString("0.##"));
		}
		return sb.ToString();
	}
}
