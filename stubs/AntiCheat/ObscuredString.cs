// Stand-in for Anti-Cheat Toolkit (CodeStage.AntiCheat.ObscuredTypes.ObscuredString): only the crypto key setting is used.
namespace CodeStage.AntiCheat.ObscuredTypes
{
	public sealed class ObscuredString
	{
		private static string cryptoKey = "4441";

		public static void SetNewCryptoKey(string newKey)
		{
			cryptoKey = newKey;
		}
	}
}
