using UnityEngine;

namespace Example
{
	/// <summary>A theme the game downloads (its machine comes from its package on the server).</summary>
	public static partial class Prefabs
	{
		public const string DownloadThemeId = "Outpost";

		public static void RegisterSaves(PrefabFootprintConfig footprint)
		{
			AddTheme(DownloadThemeId, 1, ReelsConfig.ReelsConfiguration.Reels3x5, new[] { SymbolValue.Low1, SymbolValue.Low2, SymbolValue.Low3, SymbolValue.Low4, SymbolValue.Mid1, SymbolValue.Hi_Wild, SymbolValue.Hi_Scatter }, null);
			foreach (SlotMachineLobbyConfig theme in Settings._asset._themes._value)
				if (theme._id == DownloadThemeId)
					theme._DlSlot = true;
		}
	}
}
