// Stand-in for Unity IAP (UnityEngine.Purchasing.UnityPurchasing): initializes with the configured catalogue on a later frame.
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace UnityEngine.Purchasing
{
	public static class UnityPurchasing
	{
		/// <summary>
		/// On the next frame the listener gets OnInitialized with the products configured in the
		/// builder (OnInitializeFailed(NoProductsAvailable) when there are none), each at the price
		/// the store's product catalogue (Resources/IAPProductCatalog) lists for it, in US dollars
		/// (no price for one it does not list).
		/// </summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			if (builder.products.Count == 0)
			{
				PurchasingCallbacks.Post(() => listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable));
				return;
			}

			TextAsset catalogueFile = Resources.Load<TextAsset>("IAPProductCatalog");
			JObject catalogue = catalogueFile == null ? new JObject() : JObject.Parse(catalogueFile.text);
			Product[] products = new Product[builder.products.Count];
			for (int i = 0; i < products.Length; i++)
				products[i] = new Product(builder.products[i], true, Price(catalogue, builder.products[i].id), "USD");
			StandInStoreController controller = new StandInStoreController(listener, new ProductCollection(products));
			PurchasingCallbacks.Post(() =>
			{
				StandInStoreController.current = controller;
				listener.OnInitialized(controller, new StandInExtensionProvider());
			});
		}

		/// <summary>"$0.99" for a product the catalogue prices at 0.99, "" for one it does not list.</summary>
		private static string Price(JObject catalogue, string id)
		{
			foreach (JToken product in catalogue["products"] ?? new JArray())
			{
				if ((string)product["id"] == id)
					return "$" + ((decimal)product["googlePrice"]["num"]).ToString("0.00", CultureInfo.InvariantCulture);
			}
			return "";
		}
	}
}
