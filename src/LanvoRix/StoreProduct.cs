using System;
using System.Collections.Generic;
using System.Globalization;

namespace LanvoRix
{
	/// <summary>
	/// A product of the store as the store's catalogue describes it: a dictionary of properties, among them
	/// "identifier", "formatted_price", "price" and "custom_properties" (the game's own settings, as texts).
	/// </summary>
	public class StoreProduct : IComparable<StoreProduct>
	{
		private Dictionary<string, object> _properties;
		private decimal _price;

		public StoreProduct(StoreProduct product)
		{
			Apply(product._properties);
		}

		public StoreProduct(Dictionary<string, object> properties)
		{
			Apply(properties);
		}

		public string Identifier { get; private set; }
		public string FormattedPrice { get; private set; }
		public Dictionary<string, string> CustomProperties { get; private set; }

		public virtual void Update(Dictionary<string, object> props)
		{
			Apply(props);
		}

		/// <summary>The property under key, or null.</summary>
		public object GetValue(string key)
		{
			object value;
			return _properties.TryGetValue(key, out value) ? value : null;
		}

		/// <summary>Cheapest first.</summary>
		public int CompareTo(StoreProduct other)
		{
			return _price.CompareTo(other._price);
		}

		private void Apply(Dictionary<string, object> properties)
		{
			_properties = new Dictionary<string, object>(properties);
			Identifier = GetValue("identifier") as string;
			FormattedPrice = GetValue("formatted_price") as string;
			_price = Convert.ToDecimal(GetValue("price") ?? 0m, CultureInfo.InvariantCulture);
			CustomProperties = new Dictionary<string, string>();
			var custom = GetValue("custom_properties") as IDictionary<string, object>;
			if (custom != null)
			{
				foreach (var pair in custom)
				{
					CustomProperties[pair.Key] = Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
				}
			}
		}
	}
}
