using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One payline drawn on a paytable page: its number, and a grid of the layout's cells where the
/// line's cells are lit in the line's colour.
/// </summary>
public class PaytablePayline : MonoBehaviour
{
	public TextBoxProxy _number;
	public RectTransform _grid;
	public Image _cellPrefab;
	public Vector2 _cellSize = new Vector2(12f, 12f);
	public Color _offColor = new Color(1f, 1f, 1f, 0.2f);

	public Transform _t
	{
		get { return transform; }
	}

	public void Set(int number, ReelsConfig.ReelsConfiguration configuration, int[] line, Color color)
	{
		if (_number != null)
		{
			_number.text = number.ToString();
			_number.color = color;
		}
		if (_grid == null || _cellPrefab == null)
		{
			return;
		}

		ReelsConfig config = ReelsConfigData.instance != null ? ReelsConfigData.instance.GetConfig(configuration) : null;
		int reels = config != null ? config._NumReels : line.Length;
		int rows = config != null ? config._MaxSymbolsPerReel : 0;
		for (int i = 0; i < line.Length; i++)
		{
			rows = Mathf.Max(rows, line[i] + 1);
		}

		for (int reel = 0; reel < reels; reel++)
		{
			for (int row = 0; row < rows; row++)
			{
				Image cell = Instantiate(_cellPrefab, _grid);
				cell.gameObject.SetActive(true);
				cell.rectTransform.anchoredPosition = new Vector2(reel * _cellSize.x, -row * _cellSize.y);
				bool lit = reel < line.Length && line[reel] == row;
				cell.color = lit ? color : _offColor;
			}
		}
	}
}
