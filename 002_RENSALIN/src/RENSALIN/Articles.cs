/*
 * Models articles with tiered prices and converts them to and from the JSON text read by
 * RENSALIN.JSON.Parse. A Price is one tier: a minimum quantity with its unit price. PriceSteps
 * keeps its tiers sorted by quantity under lObj, so ItemPriceAtQuantity can pick the last tier
 * reached. An Article holds a code, a description, the ordered quantity and a PriceSteps, and
 * raises OnArticleChanged when a property is set. ArticleCollection finds articles by code with
 * leading zeros and outer blanks ignored, and adding a known code raises its quantity instead of
 * adding a second entry.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Net.Sockets;
using System.Diagnostics;

namespace RENSALIN
{
    public class Price
    {
        /// <summary>
        /// Conversion errors are swallowed, so a text that is not a whole number leaves Quantity as
        /// it was; null converts to 0.
        /// </summary>
        public void SetQuantity(Object quantity)
        {
            try
            {
                Quantity = Convert.ToInt32(quantity);
            }
            catch { }
        }

        /// <summary>
        /// Takes any object and turns it into text, with null giving an empty text. It strips the
        /// current culture's currency symbol and parses the rest with InternalNumberFormat rather
        /// than the current culture. If parsing fails, ItemPrice keeps its old value.
        /// </summary>
        public void SetItemPrice(Object itemprice)
        {
            try
            {
                String s = String.Concat(itemprice);
                s = s.Replace(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencySymbol, "");
                ItemPrice = Convert.ToDecimal(s, RENSALIN.Tools.InternalNumberFormat);
            }
            catch { }
        }

        /// <summary>
        /// {"1":"0.19","5":"0.18","20":"0.15"}
        /// </summary>
        public Price(ref String json)
        {
            // Parse consumes the caller's string through ref, so json is left holding any unread
            // text. A key that is not a whole number, or a value InternalNumberFormat cannot read,
            // throws a plain Exception with the same message in both cases.
            JSON.JSON_Values l = RENSALIN.JSON.Parse(ref json);
            foreach (JSON.JSON_Value item in l)
            {
                try
                {
                    Quantity = Convert.ToInt32(item.Key);
                }
                catch
                {
                    throw new Exception("Unsupported value in JSON string");
                }
                try
                {
                    ItemPrice = Convert.ToDecimal(item.Value, RENSALIN.Tools.InternalNumberFormat);
                }
                catch
                {
                    throw new Exception("Unsupported value in JSON string");
                }
            }
        }
        public Price(Int32 Quantity, Decimal ItemPrice)
        {
            this.Quantity = Quantity;
            this.ItemPrice = ItemPrice;
        }

        /// <summary>
        /// Starts from 0 and 0, then parses each text on its own, so a bad quantity text still lets
        /// a valid price through and the other way round; a failure leaves that part at 0. Price
        /// pairs read from JSON come through here, because their keys and values arrive as text.
        /// </summary>
        public Price(String Quantity, String ItemPrice)
            : this(0, 0)
        {
            try
            {
                this.Quantity = Convert.ToInt32(Quantity);
            }
            catch { }
            try
            {
                this.ItemPrice = Convert.ToDecimal(ItemPrice, RENSALIN.Tools.InternalNumberFormat);
            }
            catch { }
        }

        /// <summary>
        /// Sorts null first, then by ascending quantity using the sign of the difference. For tiers
        /// 5 and 20 the difference is -15, so 5 comes first. PriceSteps.Add sorts with this method.
        /// </summary>
        public static Int32 CompareQuantity(Price x, Price y)
        {
            if (x == null && y == null)
                return 0;
            else if (x == null)
                return -1;
            else if (y == null)
                return 1;
            else
                return x.Quantity - y.Quantity;
        }

        /// <summary>
        /// Returns a separate Price with the same two values, so setting fields on the copy leaves
        /// this one unchanged.
        /// </summary>
        public Price Clone()
        {
            return new Price(Quantity, ItemPrice);
        }

        /// <summary>
        /// Gives the tier as an unquoted quantity:price pair such as 5:0.18, which PriceSteps.JSON
        /// joins inside braces.
        /// </summary>
        public String JSON
        {
            get
            {
                // The price is formatted with InternalNumberFormat so the text does not depend on
                // the current culture. Trailing zeros and then a dangling point are trimmed only
                // when a '.' is present; 0.10 becomes 0.1 and 10.00 becomes 10.
                String s = Quantity.ToString() + ":" + ItemPrice.ToString(RENSALIN.Tools.InternalNumberFormat);
                if (s.Contains("."))
                    s = s.TrimEnd(new char[] { '0' }).TrimEnd(new char[] { '.' });
                return s;
            }
        }
        /// <summary>
        /// Staffelpreis
        /// </summary>
        public Decimal ItemPrice;
        /// <summary>
        /// Stueckzahl
        /// </summary>
        public Int32 Quantity;
    }

    /// <summary>
    /// Tiers of unit prices, where each tier applies from its quantity up to the next tier's
    /// quantity. Add, the price lookup and JSON lock lObj while they touch internalList.
    /// </summary>
    public class PriceSteps : Collection<Price>
    {
        /// <summary>
        /// Unlike Price(String, String), conversion errors here propagate from Convert. Each pair
        /// goes through Add, so a repeated quantity replaces the earlier price and the list ends
        /// sorted.
        /// </summary>
        public PriceSteps(ref String json)
            : base()
        {
            // One price step for each Quantity:Price pair.
            foreach (JSON.JSON_Value item in RENSALIN.JSON.Parse(ref json))
                Add(new Price(Convert.ToInt32(item.Key), Convert.ToDecimal(item.Value, RENSALIN.Tools.InternalNumberFormat)));
        }
        /// <summary>
        /// Each price passes through Add, so duplicate quantities merge and the result is sorted
        /// whatever order the prices are given in.
        /// </summary>
        public PriceSteps(params Price[] prices)
            : base()
        {
            Add(prices);
        }
        /// <summary>
        /// A null list throws on ToArray before anything is added.
        /// </summary>
        public PriceSteps(List<Price> prices)
            : base()
        {
            Add(prices.ToArray());
        }
        /// <summary>
        /// Wraps the pair in a new Price and merges it like any other add.
        /// </summary>
        public void Add(Int32 Quantity, Decimal ItemPrice)
        {
            Add(new Price(Quantity, ItemPrice));
        }

        /// <summary>
        /// An existing tier with the same quantity has only its price replaced. Otherwise the price
        /// is added, and the list is sorted by quantity after every add, which ItemPriceAtQuantity
        /// relies on. Several prices are added one by one in the same way.
        /// </summary>
        public override void Add(params Price[] prices)
        {
            foreach (Price price in prices)
                Add(price);
        }

        /// <summary>
        /// The price object passed in is stored only when its quantity is new; for an existing
        /// quantity, just its ItemPrice is copied into the stored tier. The scan, insert and sort
        /// all run under lObj, so ItemPriceAtQuantity, which also locks lObj, does not walk a
        /// half-sorted list.
        /// </summary>
        public override void Add(Price price)
        {
            lock (lObj)
            {
                bool f = false;
                foreach (Price p in internalList)
                {
                    if (p.Quantity == price.Quantity)
                    {
                        p.ItemPrice = price.ItemPrice;
                        f = true;
                        break;
                    }
                }
                if (!f)
                    internalList.Add(price);
                // Sorting after every add keeps quantities ascending, and because equal quantities
                // were merged above, this method never stores two tiers with the same quantity.
                internalList.Sort(Price.CompareQuantity);
            }
        }
        /// <summary>
        /// Walks the ascending tiers and keeps the price of the last tier whose quantity is not
        /// above the requested quantity. With tiers 1:0.19, 5:0.18 and 20:0.15, quantity 7 stops at
        /// the tier for 20 and returns 0.18, quantity 20 returns 0.15, and quantity 0 breaks on the
        /// first tier and returns 0. An empty list throws instead.
        /// </summary>
        public Decimal ItemPriceAtQuantity(Int32 quantity)
        {
            if (internalList.Count == 0)
                throw new Exception("No prices defined");
            Decimal d = 0;
            lock (lObj)
            {
                foreach (Price price in internalList)
                {
                    if (price.Quantity > quantity)
                        break;
                    d = price.ItemPrice;
                }
                return d;
            }
        }

        /// <summary>
        /// Charges the whole quantity at the single tier it reaches: 7 units at 0.18 give 1.26, not
        /// a mix of tiers.
        /// </summary>
        public Decimal GetTotalCosts(Int32 quantity)
        {
            return ItemPriceAtQuantity(quantity) * quantity;
        }

        /// <summary>
        /// Joins the tiers in ascending order, for example {1:0.19,5:0.18}, and no tiers give {}.
        /// Neither keys nor prices are quoted.
        /// </summary>
        public String JSON
        {
            get
            {
                lock (lObj)
                {
                    String prices = "";
                    foreach (Price price in internalList)
                        prices += (prices.Length == 0 ? "" : ",") + price.JSON;
                    return "{" + prices + "}";
                }
            }
        }
    }

    /// <summary>
    /// An ordered article: its code, description, quantity and price tiers, plus a DatabaseIndex
    /// that defaults to -1.
    /// </summary>
    public class Article
    {
        public delegate void ArticleChanged(Object sender);
        /// <summary>
        /// Raised after Quantity, ArticleCode, Description, Prices or DatabaseIndex is set, even to
        /// the same value, unless SuspendChangeNotification is true. Adding tiers to the current
        /// Prices does not raise it; only assigning a new PriceSteps does.
        /// </summary>
        public event ArticleChanged OnArticleChanged;
        public Int32 Quantity
        {
            get { return _Quantity; }
            set
            {
                _Quantity = value;
                if (!SuspendChangeNotification && OnArticleChanged != null)
                    OnArticleChanged(this);
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int32 _Quantity = 0;
        /// <summary>
        /// When conversion fails, the error is ignored and no change event is raised; null sets 0
        /// and does raise the event.
        /// </summary>
        public void SetQuantity(Object quantity)
        {
            try
            {
                Quantity = Convert.ToInt32(quantity);
            }
            catch { }
        }

        /// <summary>
        /// While this is true, setters store values silently, and setting it back to false does not
        /// replay the changes made in the meantime.
        /// </summary>
        public Boolean SuspendChangeNotification = false;

        public String ArticleCode
        {
            get { return _ArticleCode; }
            set
            {
                _ArticleCode = value;
                if (!SuspendChangeNotification && OnArticleChanged != null)
                    OnArticleChanged(this);
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private String _ArticleCode = "";

        public String Description
        {
            get { return _Description; }
            set
            {
                _Description = value;
                if (!SuspendChangeNotification && OnArticleChanged != null)
                    OnArticleChanged(this);
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private String _Description = "";

        public PriceSteps Prices
        {
            get { return _Prices; }
            set
            {
                _Prices = value;
                if (!SuspendChangeNotification && OnArticleChanged != null)
                    OnArticleChanged(this);
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private PriceSteps _Prices = new PriceSteps();

        public Int64 DatabaseIndex
        {
            get { return _DatabaseIndex; }
            set
            {
                _DatabaseIndex = value;
                if (!SuspendChangeNotification && OnArticleChanged != null)
                    OnArticleChanged(this);
            }
        }
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Int64 _DatabaseIndex = -1;

        public Article()
        {
        }
        /// <summary>
        /// Reads one object from a parsed article array. The object is decoded only when it has
        /// exactly four members, as Article.JSON writes; otherwise, or for null, the article keeps
        /// its defaults. Keys are matched case-insensitively by the JSON_Values indexer and
        /// quantity errors are ignored. Each price member becomes a Price built from two texts, so
        /// an unreadable quantity or price becomes 0.
        /// </summary>
        public Article(JSON.JSON_Value json_value)
        {
            if (json_value == null)
                return;
            JSON.JSON_Values json_values = json_value.JSON_values;
            if (json_values.Count != 4)
                return;
            #region "decode json object for one event"
            if (json_values.Contains("artno"))
                ArticleCode = json_values["artno"].Value;
            if (json_values.Contains("description"))
                Description = json_values["description"].Value;
            if (json_values.Contains("quantity"))
                SetQuantity(json_values["quantity"].Value);
            if (json_values.Contains("price"))
                foreach (JSON.JSON_Value json_price in json_values["price"].JSON_values)
                    Prices.Add(new Price(json_price.Key, json_price.Value));
            #endregion
        }
        /// <summary>
        /// Accepts members in any order and does not check how many there are, but any key other
        /// than artno, quantity, description or price, compared in lower case, throws. json is a
        /// copy of the caller's reference, so Parse consuming it leaves the caller's string
        /// unchanged.
        /// </summary>
        public Article(String json)
        {
            JSON.JSON_Values json_values = RENSALIN.JSON.Parse(ref json);
            #region "decode json object for one event"
            foreach (JSON.JSON_Value json_value in json_values)
            {
                if (json_value.Key.ToLower().Equals("artno"))
                    ArticleCode = json_value.Value;
                else if (json_value.Key.ToLower().Equals("quantity"))
                {
                    try
                    {
                        Quantity = Convert.ToInt32(json_value.Value);
                    }
                    catch { }
                }
                else if (json_value.Key.ToLower().Equals("description"))
                    Description = json_value.Value;
                else if (json_value.Key.ToLower().Equals("price"))
                {
                    foreach (JSON.JSON_Value item in json_value.JSON_values)
                        Prices.Add(new Price(item.Key, item.Value));
                }
                else
                    throw new Exception("Unsupported value in JSON string");
            }
            #endregion
        }
        private String GetSubString(String text, char startchar, char endchar)
        {
            int startpos = text.IndexOf(startchar);
            int endpos = text.LastIndexOf(endchar);
            if ((startpos >= 0) && (endpos < text.Length))
                return text.Substring(startpos + 1, endpos - startpos - 1);
            return text;
        }
        /// <summary>
        /// Prices go through PriceSteps.Add, so repeated quantities merge and the tiers end sorted.
        /// No handler can be attached yet, so these setters raise nothing.
        /// </summary>
        public Article(Int32 Quantity, String ArticleCode, String Description, params Price[] pricesteps)
            : this()
        {
            this.Quantity = Quantity;
            this.ArticleCode = ArticleCode;
            this.Description = Description;
            Prices.Add(pricesteps);
        }
        /// <summary>
        /// Takes the quantity as any object; null or a value that cannot be converted gives 0.
        /// </summary>
        public Article(Object Quantity, String ArticleCode, String Description, params Price[] pricesteps)
            : this()
        {
            Int32 q = 0;
            try
            {
                q = Convert.ToInt32(Quantity);
            }
            catch { }
            this.Quantity = q;
            this.ArticleCode = ArticleCode;
            this.Description = Description;
            Prices.Add(pricesteps);
        }
        /// <summary>
        /// Copies the code, quantity, description and the tiers from Prices.ToArray. DatabaseIndex
        /// is not passed, so the clone has -1, and it starts with no OnArticleChanged handlers and
        /// with notifications on.
        /// </summary>
        public Article Clone()
        {
            return new Article(Quantity, ArticleCode, Description, Prices.ToArray());
        }
        /// <summary>
        /// Tier price for the current Quantity; throws when no tiers are defined.
        /// </summary>
        public Decimal ItemPriceAtQuantity
        {
            get
            {
                return Prices.ItemPriceAtQuantity(Quantity);
            }
        }
        public Decimal TotalCosts
        {
            get
            {
                return Prices.GetTotalCosts(Quantity);
            }
        }

        /// <summary>
        /// Orders by article code with nulls first, using the same leading-zero rule as the lookup
        /// in ArticleCollection.
        /// </summary>
        public static Int32 Compare(Article x, Article y)
        {
            if (x == null && y == null)
                return 0;
            else if (x == null)
                return -1;
            else if (y == null)
                return 1;
            else
                return CompareArticleCode(x.ArticleCode, y.ArticleCode);
        }
        /// <summary>
        /// Trims blanks and then leading zeros, so " 0042" and "42" compare equal, and "000" equals
        /// an empty code. String.Compare is case-sensitive and uses the current culture.
        /// </summary>
        public static Int32 CompareArticleCode(String x, String y)
        {
            if (x == null && y == null)
                return 0;
            else if (x == null)
                return -1;
            else if (y == null)
                return 1;
            else
                return String.Compare(x.Trim().TrimStart(new char[] { '0' }), y.Trim().TrimStart(new char[] { '0' }));
        }
        /// <summary>
        /// Writes the keys ArtNo, Quantity, Description and Price, which the four-member reader
        /// matches case-insensitively. Quantity is written as a quoted string, while Price is the
        /// unquoted object from PriceSteps.JSON.
        /// </summary>
        public String JSON
        {
            get
            {
                return "{\"ArtNo\":\"" + JSONText(ArticleCode) + "\",\"Quantity\":\"" + Quantity + "\",\"Description\":\"" + JSONText(Description) + "\",\"Price\":" + Prices.JSON + "}";
            }
        }
        private static String JSONText(String text)
        {
            // Quotes and backslashes are escaped with a backslash, as JSON.Parse reads them; null
            // gives an empty text.
            return String.Concat(text).Replace("\\", "\\\\").Replace("\"", "\\\"");
        }
    }
    /// <summary>
    /// Articles keyed by code, where codes that differ only in leading zeros or outer blanks count
    /// as the same article.
    /// </summary>
    public class ArticleCollection : Collection<Article>
    {
        /// <summary>
        /// Looks for an article member, in any letter case, that holds an array of article objects,
        /// and adds one Article per element. An empty text or a missing member leaves the
        /// collection empty. Elements without exactly four members still add an empty article.
        /// </summary>
        public ArticleCollection(String json)
            : base()
        {
            JSON.JSON_Values json_values = RENSALIN.JSON.Parse(ref json);
            if (json_values.Count == 0)
                return;
            JSON.JSON_Value articles = json_values["article"];
            if (articles != null)
                foreach (JSON.JSON_Value a in articles.JSON_values)
                    Add(new Article(a));
        }
        public ArticleCollection(List<Article> articles)
            : this(articles.ToArray())
        {
        }
        public ArticleCollection(params Article[] articles)
            : base()
        {
            Add(articles);
        }
        /// <summary>
        /// Adds with zero quantities allowed and DatabaseIndex -1.
        /// </summary>
        public void Add(Object Quantity, String ArticleCode, String Description)
        {
            Add(Quantity, ArticleCode, Description, true);
        }
        /// <summary>
        /// Keeps the caller's choice about zero quantities and uses DatabaseIndex -1.
        /// </summary>
        public void Add(Object Quantity, String ArticleCode, String Description, Boolean InsertZeroQuantity)
        {
            Add(Quantity, ArticleCode, Description, InsertZeroQuantity, -1);
        }
        /// <summary>
        /// Allows zero quantities and stores the given index on a new article.
        /// </summary>
        public void Add(Object Quantity, String ArticleCode, String Description, Int64 DatabaseIndex)
        {
            Add(Quantity, ArticleCode, Description, true, DatabaseIndex);
        }
        /// <summary>
        /// Converts the quantity once to decide about zero, treating a failed conversion as 0; when
        /// InsertZeroQuantity is false, such an entry is dropped. A new code becomes an Article
        /// built from the raw quantity, which converts it again. For a known code only the quantity
        /// is raised: if 0042 holds 3, adding 5 for 42 gives 8, and the given description, prices
        /// and index are ignored.
        /// </summary>
        public void Add(Object Quantity, String ArticleCode, String Description, Boolean InsertZeroQuantity, Int64 DatabaseIndex, params Price[] Prices)
        {
            Int32 i = 0;
            try
            {
                i = Convert.ToInt32(Quantity);
            }
            catch { }
            if (!InsertZeroQuantity && i == 0)
                return;
            Article existingarticle = this[ArticleCode];
            if (existingarticle == null)
                Add(new Article(Quantity, ArticleCode, Description, Prices) { DatabaseIndex = DatabaseIndex });
            else
                existingarticle.Quantity += i;
        }
        /// <summary>
        /// Passes the tiers as an array so they are merged into the new article's own PriceSteps.
        /// </summary>
        public void Add(Object Quantity, String ArticleCode, String Description, Boolean InsertZeroQuantity, Int64 DatabaseIndex, PriceSteps Prices)
        {
            Add(Quantity, ArticleCode, Description, InsertZeroQuantity, DatabaseIndex, Prices.ToArray());
        }
        /// <summary>
        /// Linear search under lObj that returns the first article whose code matches by
        /// CompareArticleCode, or null if none does.
        /// </summary>
        public Article this[String articlecode]
        {
            get
            {
                lock (lObj)
                {
                    foreach (Article article in internalList)
                    {
                        if (Article.CompareArticleCode(article.ArticleCode, articlecode) == 0)
                            return article;
                    }
                    return null;
                }
            }
        }
        /// <summary>
        /// Returns only the Article member with its array, not a complete object, so a caller
        /// places it inside braces. When there are no articles it returns an empty text.
        /// </summary>
        public String JSON
        {
            get
            {
                if (internalList.Count == 0)
                    return "";
                String data = "";
                foreach (Article article in internalList)
                    data += (data.Length > 0 ? "," : "") + article.JSON;
                return "\"Article\":[" + data + "]";
            }
        }
    }
}
