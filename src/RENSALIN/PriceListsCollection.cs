/*
 * Holds an ordered list of PriceListObject entries, saves them to an XML file, loads them back
 * from it, and computes an MD5 fingerprint of their INI text. SaveToFile writes one PriceList
 * element per entry, holding its settings followed by nested Price elements. LoadFromFile clears
 * the collection and rebuilds it by streaming those same element names back. It attaches each
 * setting to the list whose Name text was read most recently, and each price field to the entry
 * whose No was read most recently. Both indexers return null rather than throwing when nothing
 * matches, and the loader uses the string indexer for every lookup. The loader tracks position by
 * the order of elements, not by nesting, so Name must come before a list's settings and No before
 * a price's fields, which is the order SaveToFile writes.
 */
using System;
using System.Text;
using System.IO;
using System.Xml;
using System.Security.Cryptography;
using System.Collections.Generic;

namespace RENSALIN
{
    /// <summary>
    /// Keeps the price lists in insertion order, and Names, the position indexer and CheckSum all
    /// follow that order.
    /// </summary>
    public class PriceListsCollection
    {
        /// <summary>
        /// Joins each list's ToIniString in list order, hashes the ASCII bytes of the result with
        /// MD5 and returns the 16-byte digest as Base64, which is 24 characters ending in "==".
        /// Reordering the lists changes the result. Encoding.ASCII turns characters outside ASCII
        /// into '?', so texts that differ only in such characters hash the same. An empty
        /// collection hashes the empty byte array.
        /// </summary>
        public string CheckSum()
        {
            StringBuilder sb = new StringBuilder();

            foreach (PriceListObject plo in PriceLists)
            {
                sb.Append(plo.ToIniString());
            }

            MD5 md5 = MD5.Create();
            return Convert.ToBase64String(md5.ComputeHash(Encoding.ASCII.GetBytes(sb.ToString())));
        }


        /// <summary>
        /// Public and mutable, so callers may add or remove entries directly; every member here
        /// reads it live rather than caching anything.
        /// </summary>
        public List<PriceListObject> PriceLists = new List<PriceListObject>();

        /// <summary>
        /// Walks backwards so that RemoveAt never shifts an element still to be visited. Each
        /// list's Prices is emptied before the list is dropped, which also empties it for any
        /// caller still holding that PriceListObject.
        /// </summary>
        public void Clear()
        {
            for (int i = PriceLists.Count - 1; i >= 0; i--)
            {
                PriceLists[i].Prices.Clear();
                PriceLists.RemoveAt(i);
            }
        }

        public int Count { get { return PriceLists.Count; } }

        /// <summary>
        /// Returns a new array of names in collection order, so index i matches this[i]; changing
        /// the array renames nothing.
        /// </summary>
        public string[] Names
        {
            get
            {
                string[] ret = new string[PriceLists.Count];

                for (int i = 0; i < ret.Length; i++)
                    ret[i] = PriceLists[i].name;

                return ret;
            }
        }

        /// <summary>
        /// Treats the key as a position when Convert.ToInt32 accepts it, and otherwise as a name
        /// compared with case-sensitive ordinal Equals. For example, 2 or "2" both return the third
        /// list, or null when there are fewer than three, while a non-numeric object is turned into
        /// text with ToString and compared with each name. A plain string argument binds to the
        /// string indexer below instead, so this path sees strings only when they are typed as
        /// object.
        /// </summary>
        public PriceListObject this[object index]
        {
            get
            {
                if (index == null)
                    return null;

                int index_i = -1;
                string index_s = "";

                // Any conversion failure, such as a FormatException for non-numeric text or an
                // OverflowException for a number beyond Int32, falls back to the name search.
                try
                {
                    index_i = Convert.ToInt32(index);
                }
                catch
                {
                    index_s = index.ToString();
                }

                // A non-negative position never reaches the name search; if it is out of range the
                // result is null.
                if (index_i >= 0)
                {
                    if (index_i < PriceLists.Count)
                        return PriceLists[index_i];

                    return null;
                }

                for (int i = 0; i < PriceLists.Count; i++)
                {
                    if (PriceLists[i].name.Equals(index_s))
                        return PriceLists[i];
                }

                return null;
            }
        }

        /// <summary>
        /// Returns the first list whose name matches, ignoring case under the current culture, or
        /// null. With duplicate names, or names that differ only in case, the later lists cannot be
        /// reached this way, and LoadFromFile relies on this lookup for every value it stores.
        /// </summary>
        public PriceListObject this[string name]
        {
            get
            {
                if (name == null)
                    return null;

                for (int i = 0; i < PriceLists.Count; i++)
                {
                    if (PriceLists[i].name.Equals(name, StringComparison.CurrentCultureIgnoreCase))
                        return PriceLists[i];
                }

                return null;
            }
        }

        /// <summary>
        /// Creates or overwrites the file and writes UTF-8 XML whose root PriceLists holds one
        /// PriceList per entry, in collection order. Values are written with ToString, so decimals
        /// follow the current culture's format and booleans appear as True or False. LoadFromFile
        /// reads them back with Convert under the current culture, so a file round-trips reliably
        /// only when both run under the same culture. Writer errors are not caught here and reach
        /// the caller; otherwise the method returns true.
        /// </summary>
        public bool SaveToFile(string filename)
        {
            XmlTextWriter writer = new XmlTextWriter(filename, Encoding.UTF8);
            if (writer == null)
                return false;

            writer.Formatting = Formatting.Indented;
            writer.WriteStartDocument();
            writer.WriteComment("Don't edit this document manually!");
            // Writes a DOCTYPE that names only the root, with no identifiers or internal subset.
            writer.WriteDocType("PriceLists", null, null, null);
            writer.WriteStartElement("PriceLists");

            for (int i = 0; i < PriceLists.Count; i++)
            {
                writer.WriteStartElement("PriceList");

                // Name must be the first child, because the loader creates a list when it reads
                // Name text and applies every later setting to that name.
                writer.WriteElementString("Name", PriceLists[i].name);
                
                writer.WriteElementString("Tenth", PriceLists[i].tenth.ToString());
                writer.WriteElementString("SepPrint", PriceLists[i].sep_print.ToString());

                writer.WriteElementString("PrintCharge", PriceLists[i].PrintCharge.ToString());
                writer.WriteElementString("ScanCharge", PriceLists[i].ScanCharge.ToString());
                
                writer.WriteElementString("AddFlats", PriceLists[i].FlatAdding.ToString());

                writer.WriteElementString("UsageStartPeriode", PriceLists[i].UsageStartPeriode.ToString());
                // The element is named UsageCharge but holds UsageStartCharge; the loader maps it
                // back under this element name.
                writer.WriteElementString("UsageCharge", PriceLists[i].UsageStartCharge.ToString());
                writer.WriteElementString("UsagePeriodeCharge", PriceLists[i].UsagePeriodeCharge.ToString());
                writer.WriteElementString("UsagePeriode", PriceLists[i].UsagePeriode.ToString());

                writer.WriteElementString("Sep1Color", PriceLists[i].sep_1col.ToString());
                writer.WriteElementString("A3Double", PriceLists[i].a3_double.ToString());
                writer.WriteElementString("sw1Col", PriceLists[i].sw_1col.ToString());
                writer.WriteElementString("A3SepDiscount", PriceLists[i].a3_sep_discount.ToString());
                writer.WriteElementString("Backward", PriceLists[i].backward.ToString());
                writer.WriteElementString("IntelligentDiscount", PriceLists[i].IntelligentDiscount.ToString());
                writer.WriteElementString("PrintPricesAddCopies", PriceLists[i].PrintPricesAddCopies.ToString());

                // Each Price is nested in its list and starts with No, because the loader stores a
                // price field only after it has read the number that identifies the entry.
                for (int t = 0; t < PriceLists[i].Prices.Count; t++)
                {
                    writer.WriteStartElement("Price");

                    writer.WriteElementString("No", PriceLists[i].Prices[t].no.ToString());

                    writer.WriteElementString("CopyA4", PriceLists[i].Prices[t].copy_sw_a4.ToString());
                    writer.WriteElementString("CopyA3", PriceLists[i].Prices[t].copy_sw_a3.ToString());

                    writer.WriteElementString("Copy1CA4", PriceLists[i].Prices[t].copy_1c_a4.ToString());
                    writer.WriteElementString("Copy1CA3", PriceLists[i].Prices[t].copy_1c_a3.ToString());

                    writer.WriteElementString("CopyCA4", PriceLists[i].Prices[t].copy_c_a4.ToString());
                    writer.WriteElementString("CopyCA3", PriceLists[i].Prices[t].copy_c_a3.ToString());

                    writer.WriteElementString("PrintA4", PriceLists[i].Prices[t].print_sw_a4.ToString());
                    writer.WriteElementString("PrintA3", PriceLists[i].Prices[t].print_sw_a3.ToString());

                    writer.WriteElementString("PrintCA4", PriceLists[i].Prices[t].print_c_a4.ToString());
                    writer.WriteElementString("PrintCA3", PriceLists[i].Prices[t].print_c_a3.ToString());

                    writer.WriteElementString("ScanA4", PriceLists[i].Prices[t].scan_a4.ToString());
                    writer.WriteElementString("ScanA3", PriceLists[i].Prices[t].scan_a3.ToString());

                    writer.WriteElementString("Fax", PriceLists[i].Prices[t].fax.ToString());

                    writer.WriteEndElement();
                }

                writer.WriteEndElement();
            }

            writer.WriteEndElement();
            writer.WriteEndDocument();
            writer.Flush();
            writer.Close();

            return true;
        }

        /// <summary>
        /// Replaces the contents with what the file holds, reading it as a stream with
        /// XmlTextReader and a few state variables instead of building a tree. Clear runs before
        /// the first Read, so if the file is missing or the XML is malformed, the exception escapes
        /// with the collection already empty or only partly filled. Returns true once the whole
        /// document has been read.
        /// </summary>
        public bool LoadFromFile(string filename)
        {
            XmlTextReader reader = new XmlTextReader(filename);

            if (reader == null)
                return false;

            Clear();

            // With no resolver, the DOCTYPE and any external references are not fetched.
            reader.XmlResolver = null;
            // Dropping whitespace nodes keeps the indentation between elements out of the Text
            // case.
            reader.WhitespaceHandling = WhitespaceHandling.None;
            // Name of the leaf element whose text is expected next. It is emptied at every start
            // tag and after each text node, so text is only ever paired with the element that
            // directly encloses it.
            string current_node = "";
            // Name of the list created most recently. Settings and prices go to this[name], and
            // while it is empty they are ignored.
            string name = "";
            // Set once the PriceLists root is seen and never cleared, so elements before the root
            // are ignored.
            bool IsReadingNode = false;
            // Set by a PriceList or Price start tag and cleared once a Name text has been used, so
            // only the first Name after such a tag starts a new list.
            bool NodeOpen = false;

            // Number of the price entry read most recently from No. It carries over across Price
            // elements until the next No, and while it is 0 the price fields are skipped.
            uint price_no = 0;

            while (reader.Read())
            {
                switch (reader.NodeType)
                {
                    case XmlNodeType.Element:
                        current_node = "";

                        switch (reader.Name)
                        {
                            case "PriceLists":
                                IsReadingNode = true;
                                break;

                            case "PriceList":
                                // Here continue moves on to the next Read, skipping PriceList tags
                                // found outside the root.
                                if (!IsReadingNode)
                                    continue;

                                NodeOpen = true;
                                break;

                            case "Price":
                                if (!IsReadingNode)
                                    continue;

                                NodeOpen = true;
                                break;

                            // Any other element inside the root becomes the pending leaf; an
                            // unknown name is accepted here, and its text later matches no case
                            // and has no effect.
                            default:
                                if(IsReadingNode)
                                    current_node = reader.Name;
                                break;
                        }
                    
                        break;
                    case XmlNodeType.Text:
                        if (IsReadingNode)
                        {
                            // Name text after an opening PriceList or Price creates a new list
                            // with that text as its name, and break leaves the node-type switch at
                            // once. An empty Name element produces no Text node, so no list is
                            // created and later values keep going to the previous name.
                            if ((NodeOpen) && current_node.Equals("Name"))
                            {
                                name = reader.Value;
                                this.PriceLists.Add(new PriceListObject(name));
                                NodeOpen = false;
                                break;
                            }

                            // Settings are applied through the case-insensitive string indexer, so
                            // with duplicate names every value lands on the first matching list.
                            // Each parse failure falls back to false or 0 instead of stopping the
                            // load.
                            if (name.Length > 0)
                            {
                                switch (current_node)
                                {
                                    // Convert.ToBoolean accepts True or False in any letter case,
                                    // as SaveToFile writes them; text such as 1 or yes throws, and
                                    // the flag becomes false.
                                    case "Tenth":
                                        try
                                        {
                                            this[name].tenth = Convert.ToBoolean(reader.Value);
                                        }
                                        catch
                                        {
                                            this[name].tenth = false;
                                        }
                                        break;

                                    case "SepPrint":
                                        try
                                        {
                                            this[name].sep_print = Convert.ToBoolean(reader.Value);
                                        }
                                        catch
                                        {
                                            this[name].sep_print = false;
                                        }
                                        break;


                                    // Convert.ToDecimal parses with the current culture, so a
                                    // value written as 1.5 under one culture may not read back as
                                    // 1.5 under a culture whose decimal separator is a comma.
                                    case "PrintCharge":
                                        try
                                        {
                                            this[name].PrintCharge = Convert.ToDecimal(reader.Value);
                                        }
                                        catch
                                        {
                                            this[name].PrintCharge = 0;
                                        }
                                        break;
                                    case "ScanCharge":
                                        try
                                        {
                                            this[name].ScanCharge = Convert.ToDecimal(reader.Value);
                                        }
                                        catch
                                        {
                                            this[name].ScanCharge = 0;
                                        }
                                        break;

                                        
                                    case "AddFlats":
                                        try
                                        {
                                            this[name].FlatAdding = Convert.ToBoolean(reader.Value);
                                        }
                                        catch
                                        {
                                            this[name].FlatAdding = false;
                                        }
                                        break;


                                    // A value outside UInt16, for example 70000, throws an
                                    // OverflowException and is stored as 0, the same as
                                    // non-numeric text.
                                    case "UsageStartPeriode":
                                        try
                                        {
                                            this[name].UsageStartPeriode = Convert.ToUInt16(reader.Value);
                                        }
                                        catch
                                        {
                                            this[name].UsageStartPeriode = 0;
                                        }
                                        break;
                                    case "UsageCharge":
                                        try
                                        {
                                            this[name].UsageStartCharge = Convert.ToDecimal(reader.Value);
                                        }
                                        catch
                                        {
                                            this[name].UsageStartCharge = 0;
                                        }
                                        break;
                                    case "UsagePeriode":
                                        try
                                        {
                                            this[name].UsagePeriode = Convert.ToUInt16(reader.Value);
                                        }
                                        catch
                                        {
                                            this[name].UsagePeriode = 0;
                                        }
                                        break;
                                    case "UsagePeriodeCharge":
                                        try
                                        {
                                            this[name].UsagePeriodeCharge = Convert.ToDecimal(reader.Value);
                                        }
                                        catch
                                        {
                                            this[name].UsagePeriodeCharge = 0;
                                        }
                                        break;


                                    case "Sep1Color":
                                        try
                                        {
                                            this[name].sep_1col = Convert.ToBoolean(reader.Value);
                                        }
                                        catch
                                        {
                                            this[name].sep_1col = false;
                                        }
                                        break;
                                    case "A3Double":
                                        try
                                        {
                                            this[name].a3_double = Convert.ToBoolean(reader.Value);
                                        }
                                        catch
                                        {
                                            this[name].a3_double = false;
                                        }
                                        break;
                                    case "A3SepDiscount":
                                        try
                                        {
                                            this[name].a3_sep_discount = Convert.ToBoolean(reader.Value);
                                        }
                                        catch
                                        {
                                            this[name].a3_sep_discount = false;
                                        }
                                        break;
                                    case "sw1Col":
                                        try
                                        {
                                            this[name].sw_1col = Convert.ToBoolean(reader.Value);
                                        }
                                        catch
                                        {
                                            this[name].sw_1col = false;
                                        }
                                        break;
                                    case "Backward":
                                        try
                                        {
                                            this[name].backward = Convert.ToBoolean(reader.Value);
                                        }
                                        catch
                                        {
                                            this[name].backward = false;
                                        }
                                        break;
                                    case "IntelligentDiscount":
                                        try
                                        {
                                            this[name].IntelligentDiscount = Convert.ToBoolean(reader.Value);
                                        }
                                        catch
                                        {
                                            this[name].IntelligentDiscount = false;
                                        }
                                        break;
                                    case "PrintPricesAddCopies":
                                        try
                                        {
                                            this[name].PrintPricesAddCopies = Convert.ToBoolean(reader.Value);
                                        }
                                        catch
                                        {
                                            this[name].PrintPricesAddCopies = false;
                                        }
                                        break;
                                    


                                    // A number that fails to parse, or is 0, leaves price_no at 0,
                                    // and the price fields that follow are skipped until a valid
                                    // No appears. A positive number is passed to Add on the
                                    // current list.
                                    case "No":

                                        try
                                        {
                                            price_no = Convert.ToUInt32(reader.Value);
                                        }
                                        catch
                                        {
                                            price_no = 0;
                                        }

                                        if (price_no > 0)
                                        {
                                            int i;

                                            for (i = 0; i < this[name].Prices.Count; i++)
                                            {
                                                if (this[name].Prices[i].no == price_no)
                                                    break;
                                            }

                                            if (price_no > 0)
                                            {
                                                this[name].Add(price_no);
                                            }
                                        }

                                        break;

                                    // All thirteen price fields share one parse, an unparsable
                                    // value is stored as 0, and the inner switch chooses the field
                                    // by element name.
                                    case "CopyA4":
                                    case "CopyA3":
                                    case "Copy1CA4":
                                    case "Copy1CA3":
                                    case "CopyCA4":
                                    case "CopyCA3":
                                    case "PrintA4":
                                    case "PrintA3":
                                    case "PrintCA4":
                                    case "PrintCA3":
                                    case "ScanA4":
                                    case "ScanA3":
                                    case "Fax":
                                        {
                                            // price_no is unsigned, so this matches only 0,
                                            // meaning no valid No has been read yet or the last
                                            // one was invalid.
                                            if (price_no <= 0)
                                                break;

                                            decimal value;


                                            try
                                            {
                                                value = Convert.ToDecimal(reader.Value);
                                            }
                                            catch
                                            {
                                                value = 0;
                                            }

                                            int t;
                                            // The value goes to the first entry in Prices whose no
                                            // equals price_no; if no entry has that number, the
                                            // value is dropped.
                                            for (t = 0; t < this[name].Prices.Count; t++)
                                            {
                                                if (this[name].Prices[t].no == price_no)
                                                {
                                                    switch (current_node)
                                                    {
                                                        case "CopyA4": this[name].Prices[t].copy_sw_a4 = value; break;
                                                        case "CopyA3": this[name].Prices[t].copy_sw_a3 = value; break;
                                                        case "Copy1CA4": this[name].Prices[t].copy_1c_a4 = value; break;
                                                        case "Copy1CA3": this[name].Prices[t].copy_1c_a3 = value; break;
                                                        case "CopyCA4": this[name].Prices[t].copy_c_a4 = value; break;
                                                        case "CopyCA3": this[name].Prices[t].copy_c_a3 = value; break;
                                                        case "PrintA4": this[name].Prices[t].print_sw_a4 = value; break;
                                                        case "PrintA3": this[name].Prices[t].print_sw_a3 = value; break;
                                                        case "PrintCA4": this[name].Prices[t].print_c_a4 = value; break;
                                                        case "PrintCA3": this[name].Prices[t].print_c_a3 = value; break;
                                                        case "ScanA4": this[name].Prices[t].scan_a4 = value; break;
                                                        case "ScanA3": this[name].Prices[t].scan_a3 = value; break;
                                                        case "Fax": this[name].Prices[t].fax = value; break;
                                                    }
                                                    break;
                                                }
                                            }
                                        }
                                    break;
                                }
                            }
                        }

                        // Clearing here means a second text node in the same element, such as text
                        // split by a comment, is not interpreted.
                        current_node = "";
                        break;
                    // End tags and all the other node types are ignored, so leaving a PriceList or
                    // Price does not reset name or price_no, and grouping depends only on the
                    // order of the Name and No texts.
                    case XmlNodeType.CDATA:
                        break;
                    case XmlNodeType.EntityReference:
                        break;
                    case XmlNodeType.Entity:
                        break;
                    case XmlNodeType.ProcessingInstruction:
                        break;
                    case XmlNodeType.Comment:
                        break;
                    case XmlNodeType.Document:
                        break;
                    case XmlNodeType.DocumentType:
                        break;
                    case XmlNodeType.DocumentFragment:
                        break;
                    case XmlNodeType.Notation:
                        break;
                    case XmlNodeType.Whitespace:
                        break;
                    case XmlNodeType.SignificantWhitespace:
                        break;
                    case XmlNodeType.EndElement:
                        break;
                    case XmlNodeType.EndEntity:
                        break;
                    case XmlNodeType.XmlDeclaration:
                        break;
                }
            }

            // Reached only when the whole document was read without an exception, and the method
            // then returns true.
            reader.Close();

            return true;
        }
    }
}
