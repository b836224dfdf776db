// Stand-in for Odin Inspector (Sirenix.OdinInspector): an editor attribute that adds a context-menu entry calling a method; no effect at run time.
using System;

namespace Sirenix.OdinInspector
{
	[AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
	public class CustomContextMenuAttribute : Attribute
	{
		public string MenuItem;
		public string Action;

		public CustomContextMenuAttribute(string menuItem, string action)
		{
			MenuItem = menuItem;
			Action = action;
		}
	}
}
