using System;
using System.Collections.Generic;

namespace RENSALIN{
	public class ArticleCollection : Collection<Article>{
		
		/// <summary>
		/// Reads the "article" array; each element goes through the four-member object constructor,
		/// so malformed entries become empty articles.
		/// </summary>
		public ArticleCollection(string json){
			JSON.JSON_Values json_values = RENSALIN.JSON.Parse(ref json);
			if(json_values.Count == 0) return;
			JSON.JSON_Value article_value = json_values["article"];
			if(article_value != null)
			foreach(JSON.JSON_Value json_value in article_value.JSON_values){
				Add(new Article(json_value));
			}
		}
		public ArticleCollection(List<Article> articles) : this(articles.ToArray()){}
		public ArticleCollection(params Article[] articles) : base(){
			Add(articles);
		}		
		
		/// <summary>
		/// Fügt den Artikel den vorhandenen hinzu oder erstellt ihn neu
		/// </summary>
		/// <param name="Quantity">Menge / Anzahl</param>
		/// <param name="ArticleCode">Artikelnummer</param>
		/// <param name="Description">Bezeichnung</param>
		public void Add(object Quantity, string ArticleCode, string Description){
			Add(Quantity, ArticleCode, Description, true);
		}
		
		/// <summary>
		/// Fügt den Artikel den vorhandenen hinzu oder erstellt ihn neu
		/// </summary>
		/// <param name="Quantity">Menge / Anzahl</param>
		/// <param name="ArticleCode">Artikelnummer</param>
		/// <param name="Description">Bezeichnung</param>
		public void Add(object Quantity, string ArticleCode, string Description, bool InsertZeroQuantity)
		{
			Add(Quantity, ArticleCode, Description, InsertZeroQuantity, -1, new Price[]{});
		}
		
		
		/// <summary>
		/// Fügt den Artikel den vorhandenen hinzu oder erstellt ihn neu
		/// </summary>
		/// <param name="Quantity">Menge / Anzahl</param>
		/// <param name="ArticleCode">Artikelnummer</param>
		/// <param name="Description">Bezeichnung</param>
		public void Add(object Quantity, string ArticleCode, string Description, long DatabaseIndex){
			Add(Quantity, ArticleCode, Description, true, DatabaseIndex, new Price[]{});
		}
		
		/// <summary>
		/// Fügt den Artikel den vorhandenen hinzu oder erstellt ihn neu
		/// </summary>
		/// <param name="Quantity">Menge / Anzahl</param>
		/// <param name="ArticleCode">Artikelnummer</param>
		/// <param name="Description">Bezeichnung</param>
		/// <param name="Prices">Preisangabe des Artikles</param>
		public void Add(object Quantity, string ArticleCode, string Description, bool InsertZeroQuantity, long DatabaseIndex, PriceSteps Prices)
		{
			Add(Quantity, ArticleCode, Description, InsertZeroQuantity, DatabaseIndex, Prices.ToArray());
		}
		
		/// <summary>
		/// Merges by article code: an existing entry, matched with leading zeros ignored, only
		/// gains the quantity, and its description, prices and index stay as they were.
		/// </summary>
		public void Add(object Quantity, string ArticleCode, string Description, bool InsertZeroQuantity, long DatabaseIndex, params Price[] Prices)
		{
			int q = 0;
			// An unconvertible quantity counts as 0, which InsertZeroQuantity false then drops.
			try{ q = Convert.ToInt32(Quantity); }catch{}
			
			if(!InsertZeroQuantity && q == 0) return;

			// Example: holding "007" with quantity 2, adding 3 of "7" leaves one article "007"
			// with quantity 5.
			Article article = this[ArticleCode];
			if(article == null) 
				Add(new Article(Quantity, ArticleCode, Description, Prices) { DatabaseIndex = DatabaseIndex });
			else
				article.Quantity += q;
		}
		
		/// <summary>
		/// Returns the first article whose code matches after zero trimming, or null.
		/// </summary>
		public Article this[string articlecode]{
			get{
				lock(lObj)
				foreach(Article article in internalList)
					if(Article.CompareArticleCode(article.ArticleCode, articlecode) == 0) return article;
				return null;
			}
		}
		
		/// <summary>
		/// Returns an empty string for an empty collection instead of an empty array, so the caller
		/// has to handle a missing member.
		/// </summary>
		public string JSON  {
			get{
				if(internalList.Count == 0) return "";
				string ret = "";
				foreach(Article article in internalList)
					ret += (ret.Length>0?",":"") +article.JSON;
				return "\"Article\":["+ret+"]";
			}
		}
	}
}
