/*
 * Data for one pooled list entry; _poolItem links back to the view that currently shows it.
 */
using UnityEngine;

public class ScrollableAreaItem {
	public string _avatarUrl;
	public string _snId;

	public object _poolItem;

	public string _name { get { return GetName(); } }
	protected virtual string GetName() {
		return string.Empty;
	}
}
