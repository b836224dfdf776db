/*
 * Builds a paytable page of payline diagrams. SetData takes four arguments: the line patterns, the
 * index of the first line, the reels configuration and a payline prefab. It adds one coloured
 * payline clone per pattern under _root, numbered from one above the starting index, and
 * SetCaption shows only the details text.
 */
using UnityEngine;
using System.Collections.Generic;
using Debug=FC.Debug;


public class LayoutPaylines : PaytablePage 
{
	public Transform _root;
	public TextBoxProxy _caption;
	public Color[] _colors;

	public override void SetData(PaytablePage page, params object[] data)
	{
		if(data == null || data.Length != 4)
		{
			Debug.LogError("Wrong arguments.");
			return;
		}

		List<int[]> lines = data[0] as List<int[]>;
		int activeLine = (int)data[1];
		ReelsConfig.ReelsConfiguration reelsConfiguration = (ReelsConfig.ReelsConfiguration)data[2];
		PaytablePayline payline = data[3] as PaytablePayline;

		if(lines == null || payline == null)
		{
			Debug.LogError("Wrong argument type.");
			return;
		}
		
		for(int i = 0; i < lines.Count; ++i)
		{
			int[] line = lines[i];
			// Colours cycle over six slots by line index. For example, activeLine 7 gives colorId
			// 1, and a slot beyond the end of _colors falls back to the first colour.
			int colorId = activeLine % 6;
			
			PaytablePayline newPayline = GameObject.Instantiate(payline);
			Color newColor = (colorId < _colors.Length ? _colors[colorId] : _colors[0]);
			newPayline.Set(activeLine + 1, reelsConfiguration, line, newColor);
			newPayline._t.SetParent(_root, false);
			newPayline._t.localScale = Vector3.one;

			activeLine = activeLine + 1;
		}
	}

	public override void SetCaption(string caption, string details = "")
	{
		if(_caption != null)
			_caption.text = details;
	}
}
