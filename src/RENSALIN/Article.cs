/*
 * Holds one article record (code, description, quantity, tiered prices and a database index) and
 * raises a change event from each setter unless notification is suspended. An article is built
 * empty, from a parsed JSON value or text, or from quantity, code, description and price steps,
 * and is written back through the JSON property. Price lookups at the current quantity go to
 * PriceSteps, and ordering compares codes with surrounding spaces and leading zeros removed.
 */
using System;
using System.Diagnostics;

namespace RENSALIN{
	public class Article{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _ArticleCode = "";
		///<summary>Arikelnummer</summary>
		public string ArticleCode {
			get{return _ArticleCode;}
			set{_ArticleCode = value; if(!SuspendChangeNotification && articleChanged != null) articleChanged(this);}
		}
		
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _Description = "";
		///<summary>Bezeichnung</summary>
		public string Description {
			get{return _Description;}
			set{_Description = value; if(!SuspendChangeNotification && articleChanged != null) articleChanged(this);}
		}
		
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private PriceSteps _Prices = new PriceSteps();
		///<summary>Preisangabe</summary>
		public PriceSteps Prices {
			get{return _Prices;}
			set{_Prices = value; if(!SuspendChangeNotification && articleChanged != null) articleChanged(this);}
		}
		
		///<summary>Anzahl</summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int _Quantity = 0;

		/// <summary>
		/// While true, each setter only stores its value and OnArticleChanged is not raised.
		/// </summary>
		public bool SuspendChangeNotification = false;
  		public delegate void ArticleChanged(object sender);
  		private event ArticleChanged articleChanged = null;
  		/// <summary>
  		/// Public add and remove wrap the private event, so outside code can subscribe but not
  		/// raise it; the setters raise it with the article as sender.
  		/// </summary>
  		public event ArticleChanged OnArticleChanged {
    		add { articleChanged += value; }
    		remove { articleChanged -= value; }
  		}

  		public int Quantity {
			get{return _Quantity;}
			set{_Quantity = value; if(!SuspendChangeNotification && articleChanged != null) articleChanged(this);}
		}
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private long _DatabaseIndex = -1;
		public long DatabaseIndex {
			get{return _DatabaseIndex;}
			set{_DatabaseIndex = value; if(!SuspendChangeNotification && articleChanged != null) articleChanged(this);}
		}
		
		public Article(){}
		
		
		public Article(JSON.JSON_Value json_value){
			//checks, if json_value == null, and leaves the article empty, if it so
			if(json_value == null) return;
			//instance the array out of the function
			JSON.JSON_Values json_Values = json_value.JSON_values;
			// An object without exactly four members leaves the article empty; with four, each
			// known key is copied and a missing key keeps its default.
			if(json_Values.Count != 4) return;

			if(json_Values.Contains("artno"))
				ArticleCode = json_Values["artno"].Value;

			if(json_Values.Contains("description"))
				Description = json_Values["description"].Value;

			if(json_Values.Contains("quantity"))
				SetQuantity(json_Values["quantity"].Value);

			// Each member of the price object supplies one Price from its key and value.
			if(json_Values.Contains("price"))
			foreach(JSON.JSON_Value price in json_Values["price"].JSON_values)
				Prices.Add(new Price(price.Key, price.Value));
			return;

		}
				
		
		/// <summary>
		/// Keys are matched case-insensitively, so the ArtNo, Quantity, Description and Price keys
		/// written by the JSON property read back; any other key throws, and a quantity that fails
		/// conversion leaves 0.
		/// </summary>
		public Article(string json){
			JSON.JSON_Values json_values = RENSALIN.JSON.Parse(ref json);
			foreach(JSON.JSON_Value json_value in json_values){
				if(json_value.Key.ToLower().Equals("artno"))
					ArticleCode = json_value.Value;
				else if(json_value.Key.ToLower().Equals("quantity"))
					try{ Quantity = Convert.ToInt32(json_value.Value); }catch{}
				else if(json_value.Key.ToLower().Equals("description"))
					Description = json_value.Value;
				else if(json_value.Key.ToLower().Equals("price"))
					foreach( JSON.JSON_Value json_price in json_value.JSON_values)
						Prices.Add(new Price(json_price.Key, json_price.Value));
				else throw new Exception("Unsupported value in JSON string");
			}
		}
		
		private string GetSubString(string text, char startchar, char endchar){
			int s = text.IndexOf(startchar);
			int e = text.LastIndexOf(endchar);
			if(s>=0 && s<e && e<text.Length) return text.Substring(s+1, e-s-1);
			return text;
		}
		
		public Article(int Quantity, string ArticleCode, string Description, params Price[] pricesteps){
			this.Quantity = Quantity;
			this.ArticleCode = ArticleCode;
			this.Description = Description;
			Prices.Add(pricesteps);
		}
		
		/// <summary>
		/// A quantity that Convert.ToInt32 rejects, such as "abc", yields 0 instead of throwing.
		/// </summary>
		public Article(object Quantity, string ArticleCode, string Description, params Price[] pricesteps){
			int q = 0;
			try{ q = Convert.ToInt32(Quantity); }catch{}
			this.Quantity = q;
			this.ArticleCode = ArticleCode;
			this.Description = Description;
			Prices.Add(pricesteps);
		}
		
		public void SetQuantity(object quantity){
			try { Quantity = Convert.ToInt32(quantity); } catch { };
		}
		
		/// <summary>
		/// The clone starts with no event subscribers and keeps DatabaseIndex at -1.
		/// </summary>
		public Article Clone(){
			return new Article(Quantity, ArticleCode, Description, Prices.ToArray());
		}
		
		public decimal ItemPriceAtQuantity{
			get{
				return Prices.ItemPriceAtQuantity(Quantity);
			}
		}
		
		public decimal TotalCosts
		{
			get{
				return Prices.GetTotalCosts(Quantity);
			}
		}
		
		/// <summary>
		/// Null articles sort before any article; non-null ones are ordered by CompareArticleCode.
		/// </summary>
		public static int Compare(Article x, Article y) {
			if (x == null && y == null) return 0;
			if (x == null) return -1; // So that item is placed at the beginning
			if (y == null) return 1;
			return CompareArticleCode(x.ArticleCode, y.ArticleCode);
		} 
		
		public static int CompareArticleCode(string x, string y) {
			if (x == null && y == null) return 0;
			if (x == null) return -1; // So that item is placed at the beginning
			if (y == null) return 1;

			// Spaces and leading zeros are stripped before the culture-sensitive compare, so "
			// 0042" and "42" are equal, and "000" matches an empty code.
			string xs = x.Trim().TrimStart('0');
			string ys = y.Trim().TrimStart('0');
			return string.Compare(xs, ys);
		}
		
		/// <summary>
		/// A '"' or '\' in the code or description is escaped with a '\', which JSON.Parse reads back.
		/// </summary>
		public string JSON {
			get{
				// Backslashes are doubled before quotes are escaped, so a"b becomes a\"b without
				// the added backslash being doubled again; a null code or description becomes an
				// empty string, and Quantity is written as a quoted string.
				return "{\"ArtNo\":\"" + ("" + ArticleCode).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\",\"Quantity\":\"" + Quantity + "\",\"Description\":\"" + ("" + Description).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\",\"Price\":" + Prices.JSON + "}";
			}
		}
	}

}
