// Stand-in for Unity IAP (UnityEngine.Purchasing.Product, ProductDefinition, ProductMetadata): a product of the catalogue and its purchase state.
namespace UnityEngine.Purchasing
{
	public class ProductDefinition
	{
		public ProductDefinition(string id, string storeSpecificId, ProductType type)
		{
			this.id = id;
			this.storeSpecificId = storeSpecificId;
			this.type = type;
		}

		public string id { get; private set; }
		public string storeSpecificId { get; private set; }
		public ProductType type { get; private set; }
	}

	/// <summary>What the store says about a product: its localized price and currency.</summary>
	public class ProductMetadata
	{
		public ProductMetadata(string localizedPriceString, string isoCurrencyCode)
		{
			this.localizedPriceString = localizedPriceString;
			this.isoCurrencyCode = isoCurrencyCode;
		}

		/// <summary>
		/// Only the price string and currency code are kept here; Unity IAP's ProductMetadata also
		/// has localizedPrice, localizedTitle and localizedDescription.
		/// </summary>
		public string localizedPriceString { get; private set; }
		public string isoCurrencyCode { get; private set; }
	}

	public class Product
	{
		internal Product(ProductDefinition definition, bool availableToPurchase, string price = "", string currency = "")
		{
			this.definition = definition;
			this.availableToPurchase = availableToPurchase;
			metadata = new ProductMetadata(price, currency);
		}

		public ProductDefinition definition { get; private set; }
		public ProductMetadata metadata { get; private set; }
		public bool availableToPurchase { get; private set; }
		public string receipt { get; internal set; }
		public string transactionID { get; internal set; }

		public bool hasReceipt
		{
			get { return !string.IsNullOrEmpty(receipt); }
		}
	}

	public class ProductCollection
	{
		private readonly Product[] _all;

		internal ProductCollection(Product[] all)
		{
			_all = all;
		}

		public Product[] all
		{
			get { return _all; }
		}

		/// <summary>The product with this id, or null.</summary>
		public Product WithID(string id)
		{
			for (int i = 0; i < _all.Length; i++)
			{
				if (_all[i].definition.id == id)
					return _all[i];
			}
			return null;
		}
	}

	public class PurchaseEventArgs
	{
		internal PurchaseEventArgs(Product purchasedProduct)
		{
			this.purchasedProduct = purchasedProduct;
		}

		public Product purchasedProduct { get; private set; }
	}
}
