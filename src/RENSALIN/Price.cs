/*
 * Models quantity price steps. A Price pairs a quantity with a unit price, and PriceSteps keeps
 * them sorted ascending by quantity with at most one entry per quantity. Both read and write the
 * compact form "quantity:price", using the parser from JSON.cs and Tools.InternalNumberFormat for
 * decimals. ItemPriceAtQuantity picks the unit price of the highest step that an order size
 * reaches.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace RENSALIN
{
	public class Price
	{
		#region public fields
		public int Quantity;
		public decimal ItemPrice;
		#endregion
		
		#region public methods
		/// <summary>
		/// Setzt die erste Preiskomponente aus einem String
		/// </summary>
		/// <param name="quantity"></param>
		public void SetQuantity(object quantity)
		{
			// A failed conversion is ignored and leaves the previous Quantity.
			try { Quantity = Convert.ToInt32(quantity); }
			catch {}
		}

		/// <summary>
		/// Setzt die zweite Preiskomponente aus einem String
		/// </summary>
		/// <param name="itemprice"></param>
		public void SetItemPrice(object itemprice)
		{
			try
			{
				string s = "" + itemprice;
				// The current culture's currency symbol is removed before parsing, but the number
				// itself is read with the internal format, not the current culture.
				s = s.Replace(CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol, "");
				ItemPrice = Convert.ToDecimal(s, Tools.InternalNumberFormat);
			}
			catch {}
		}
		#endregion
		
		#region Constructor
		/// <summary>
		/// Konstruktor, der eine Preiszeile aus einem JSON-String einliest
		/// </summary>
		public Price(ref String json)
		{
			// RENSALIN.JSON is spelled out because inside Price the simple name JSON in an
			// expression refers to the JSON property.
			JSON.JSON_Values values = RENSALIN.JSON.Parse(ref json);
			// Every pair overwrites both fields, so with several pairs the last one wins. A key or
			// value that does not convert throws.
			foreach (JSON.JSON_Value v in values)
			{
				try
				{
					Quantity = Convert.ToInt32(v.Key);
				}
				catch
				{
					throw (new Exception("Unsupported value in JSON string"));
				}
				try
				{
					ItemPrice = Convert.ToDecimal(v.Value, Tools.InternalNumberFormat);
				}
				catch
				{
					throw (new Exception("Unsupported value in JSON string"));
				}
				
			}
		}

		public Price(Int32 Quantity, decimal ItemPrice)
		{
			this.Quantity = Quantity;
			this.ItemPrice = ItemPrice;
		}
		
		/// <summary>
		/// Starts from 0 and 0, and each part that fails to convert stays 0.
		/// </summary>
		public Price(string Quantity, string ItemPrice) : this(0, 0)
		{
			try
			{
				this.Quantity = Convert.ToInt32(Quantity);
			}
			catch { }
			try
			{
				this.ItemPrice = Convert.ToDecimal(ItemPrice, Tools.InternalNumberFormat);
			}
			catch { }
		}
		#endregion
		#region public static methods
		/// <summary>
		/// Comparer for sorting: null comes before any Price, and the rest are ordered ascending by
		/// Quantity.
		/// </summary>
		public static int CompareQuantity(Price x, Price y)
		{
			if (x == null && y == null)
				return 0;
			if (x == null)
				return -1;
			if (y == null)
				return 1;
			return x.Quantity - y.Quantity;
		}
		#endregion

		public Price Clone()
		{
			return new Price(this.Quantity, this.ItemPrice);
		}

		public string JSON
		{
			get
			{
				string
					json = Quantity + ":" + ItemPrice.ToString(Tools.InternalNumberFormat);
				// For example, "10:2.50" becomes "10:2.5" and "10:2.00" becomes "10:2". Zeros are
				// trimmed only when the text contains a '.'.
				if (json.Contains("."))
					json = json.TrimEnd('0').TrimEnd('.');
				return json;
			}
		}
	}
	
	public class PriceSteps : Collection<Price>
	{
		#region Constructor
		public PriceSteps(ref string json) : base(new Price[] {})
		{
			// Each key:value pair of the JSON is one step.
			foreach (JSON.JSON_Value v in RENSALIN.JSON.Parse(ref json))
			{
				// Each pair is wrapped in braces again because the parser stores the last pair
				// only at a closing '}'. So {1:3,10:2.5} yields {1:3} and {10:2.5}.
				string step = "{" + v.Key + ":" + v.Value + "}";
				Add(new Price(ref step));
			}
		}
		public PriceSteps(params Price[] prices) : base(new Price[] {})
		{
			Add(prices);
		}
		/// <summary>
		/// Konstruktor, der PriceSteps-Werteliste aus einer List&lt;Price&gt; anlegt.
		/// </summary>
		public PriceSteps(List<Price> prices) : base(new Price[] {})
		{
			Add(prices.ToArray());
		}
		#endregion
		#region public methods
		public void Add(int Quantity, decimal ItemPrice)
		{
			Add(new Price(Quantity, ItemPrice));
		}

		public override void Add(params Price[] prices)
		{
			foreach (Price price in prices)
				Add(price);
		}

		/// <summary>
		/// When a step with the same quantity exists, that object keeps its place and takes the new
		/// ItemPrice, and the passed object is not stored. Sorting after every add keeps the order
		/// that ItemPriceAtQuantity relies on.
		/// </summary>
		public override void Add(Price price)
		{
			bool replaced;
			lock (lObj)
			{
				/* überschreibe den Preis mit demselben Quantity */
				replaced = false;
				foreach (Price p in internalList)
				{
					if (p.Quantity == price.Quantity)
					{
						p.ItemPrice = price.ItemPrice;
						replaced = true;
						break;
					}
				}
				/* wenn nicht: neu hinzufügen. */
				if (!replaced)
					internalList.Add(price);
				
				/* sortiere die Liste nach aufsteigendem Quantity-Wert */
				internalList.Sort(Price.CompareQuantity);
			}
		}
		#endregion
		/// <summary>
		/// Walks the ascending list and keeps the price of the last step whose Quantity does not
		/// exceed quantity. With steps 1:3, 10:2.5 and 100:2, quantity 50 gives 2.5, 100 gives 2,
		/// and 0 gives 0 because no step applies.
		/// </summary>
		public decimal ItemPriceAtQuantity(int quantity)
		{
			if (internalList.Count == 0)
				throw new Exception("No prices defined");
			
			decimal lastItemPrice = 0;
			lock (lObj)
			{
				foreach (Price p in internalList)
				{
					if (p.Quantity > quantity)
						break;
					lastItemPrice = p.ItemPrice;
				}
				return lastItemPrice;
			}
		}
		
		public decimal GetTotalCosts(int quantity)
		{
			// The whole quantity is charged at one step's price. With the steps above, 50 pieces
			// cost 50 * 2.5 = 125.
			return ItemPriceAtQuantity(quantity) * quantity;
		}
		
		public string JSON
		{
			get
			{
				// Yields text such as {1:3,10:2.5}, in the form the ref string constructor reads
				// back.
				string s, json = "";
				lock (lObj)
				{
					foreach (Price p in internalList)
						json += (json.Length == 0 ? "" : ",")+ p.JSON;
					s = "{" + json + "}";
				}
				return s;
			}
		}
	}
}
