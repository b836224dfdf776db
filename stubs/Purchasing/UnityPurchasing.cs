// Stand-in for Unity IAP (UnityEngine.Purchasing.UnityPurchasing): initializes with the configured catalogue on a later frame.
namespace UnityEngine.Purchasing
{
	public static class UnityPurchasing
	{
		/// <summary>
		/// On the next frame the listener gets OnInitialized with the products configured in the
		/// builder (OnInitializeFailed(NoProductsAvailable) when there are none).
		/// </summary>
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			if (builder.products.Count == 0)
			{
				PurchasingCallbacks.Post(() => listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable));
				return;
			}

			Product[] products = new Product[builder.products.Count];
			for (int i = 0; i < products.Length; i++)
				products[i] = new Product(builder.products[i], true);
			StandInStoreController controller = new StandInStoreController(listener, new ProductCollection(products));
			PurchasingCallbacks.Post(() =>
			{
				StandInStoreController.current = controller;
				listener.OnInitialized(controller, new StandInExtensionProvider());
			});
		}
	}
}
