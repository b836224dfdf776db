// Stand-in for Unity IAP (UnityEngine.Purchasing.ConfigurationBuilder, StandardPurchasingModule): collects the catalogue the game configures.
using System.Collections.Generic;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
	public class StandardPurchasingModule : IPurchasingModule
	{
		private static StandardPurchasingModule _instance;

		public static StandardPurchasingModule Instance()
		{
			if (_instance == null)
				_instance = new StandardPurchasingModule();
			return _instance;
		}
	}

	public class ConfigurationBuilder
	{
		private readonly List<ProductDefinition> _products = new List<ProductDefinition>();

		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
		{
			return new ConfigurationBuilder();
		}

		internal List<ProductDefinition> products
		{
			get { return _products; }
		}

		/// <summary>Adds the product once; adding an id again replaces its definition.</summary>
		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			_products.RemoveAll(p => p.id == id);
			_products.Add(new ProductDefinition(id, id, type));
			return this;
		}
	}
}
