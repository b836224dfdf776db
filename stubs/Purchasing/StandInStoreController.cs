// Stand-in for Unity IAP's store controller: no store and no payment, so every purchase fails unpaid; only a test may deliver one.
namespace UnityEngine.Purchasing
{
	public sealed class StandInStoreController : IStoreController
	{
		internal static StandInStoreController current;

		private readonly IStoreListener _listener;
		private readonly ProductCollection _products;

		internal StandInStoreController(IStoreListener listener, ProductCollection products)
		{
			_listener = listener;
			_products = products;
		}

		public ProductCollection products
		{
			get { return _products; }
		}

		/// <summary>Nothing is paid: on the next frame the listener gets OnPurchaseFailed(PaymentDeclined).</summary>
		public void InitiatePurchase(Product product, string payload)
		{
			if (product == null || !product.availableToPurchase)
			{
				Product unavailable = product ?? new Product(new ProductDefinition("", "", ProductType.Consumable), false);
				PurchasingCallbacks.Post(() => _listener.OnPurchaseFailed(unavailable, PurchaseFailureReason.ProductUnavailable));
				return;
			}
			PurchasingCallbacks.Post(() => _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined));
		}

		/// <summary>As InitiatePurchase(Product); an id outside the catalogue fails as ProductUnavailable.</summary>
		public void InitiatePurchase(string productId, string payload)
		{
			Product product = _products.WithID(productId);
			if (product == null)
				product = new Product(new ProductDefinition(productId, productId, ProductType.Consumable), false);
			InitiatePurchase(product, payload);
		}

		/// <summary>
		/// For tests only, never called by the game: delivers a paid purchase of the product to the
		/// initialized listener's ProcessPurchase at once, with the given receipt and transaction
		/// id, and returns what the listener answered. Throws when nothing is initialized or the id
		/// is not in the catalogue.
		/// </summary>
		internal static PurchaseProcessingResult DeliverTestPurchase(string productId, string transactionId, string receipt)
		{
			if (current == null)
				throw new System.InvalidOperationException("Unity Purchasing is not initialized");
			Product product = current._products.WithID(productId);
			if (product == null)
				throw new System.ArgumentException("Product not in the catalogue: " + productId, "productId");
			product.transactionID = transactionId;
			product.receipt = receipt;
			return current._listener.ProcessPurchase(new PurchaseEventArgs(product));
		}
	}

	internal sealed class StandInExtensionProvider : IExtensionProvider
	{
	}
}
