// Stand-in for Unity IAP (UnityEngine.Purchasing): the store controller, listener, extension and module interfaces.
namespace UnityEngine.Purchasing
{
	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product, string payload);
		void InitiatePurchase(string productId, string payload);
	}

	public interface IStoreListener
	{
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
	}

	/// <summary>
	/// Empty here; the Unity IAP interface declares GetExtension&lt;T&gt;() to reach store
	/// extensions.
	/// </summary>
	public interface IExtensionProvider
	{
	}
}

namespace UnityEngine.Purchasing.Extension
{
	public interface IPurchasingModule
	{
	}
}
