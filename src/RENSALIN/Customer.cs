/*
 * Holds the counted copies, prints, scans and faxes of one customer in a root group plus a list of
 * other groups, each with its own price list, copier number and colour flag. Pricing runs through
 * Pricelists, GetCounters and All_ToPay. These merge the counts of all groups sharing a price
 * list, then add articles, usage time and the root's Discount. JSON sorts the groups into
 * black-and-white, colour and service sections. ToIniString and FromIniString write and read one
 * numbered parameter group per group, root first. Counter increments can be kept as undo steps,
 * selected by a GUI and subtracted again by RemoveSelectedUndoSteps.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;

namespace RENSALIN
{
    [Serializable]
    public class Customer
    {
        
        /// <summary>
        /// Counted Scans without a Pricelist 
        /// </summary>
        public uint Scans = 0;
        /// <summary>
        /// Counted Faxes without a Pricelist
        /// </summary>
        public uint Faxes = 0;

        public copies Copies = new copies();
        public prints Prints = new prints();
        public ArticleCollection Articles = new ArticleCollection(new Article[] { });
        /// <summary>
        /// Most loops here read only this list and not the groups' own OtherCounters; Pricelists
        /// and GetCounters are the ones that recurse.
        /// </summary>
        public List<Customer> OtherCounters = new List<Customer>();
        /// <summary>
        /// With null, ToPay is 0 for this group, it adds no print charge, and ToIniString writes an
        /// empty Pricelist value.
        /// </summary>
        public PriceListObject Pricelist = null;        
        public string Name;        
        /// <summary>
        /// Notes about the Customer
        /// </summary>
        public string InfoText;

        public ushort CopierNo = 0;
        public bool IsColorCopier = false;
        public bool UsesServicePricelist = false;

        /// <summary>
        /// All_ToPay multiplies its total by 1 + Discount, so 0.1 adds 10 % and -0.05 takes 5 %
        /// off; only the root's Discount is applied there.
        /// </summary>
        public decimal Discount = 0;

        /// <summary>
        /// Stays null until an Add with a non-zero undo limit creates it; Reset clears it but keeps
        /// the instance.
        /// </summary>
        public CountersUndoStepCollection UndoSteps = null;
        /// <summary>
        /// Starts with zero log-in and log-out corrections; Reset replaces it the same way.
        /// </summary>
        public UsageTimeCollection UsageTimes = new UsageTimeCollection(0, 0);

        public decimal ToPay
        {
            get
            {
                // Covers only this group's own counts priced by its own list; All_ToPay is the
                // combined total of all groups.
                if (this.Pricelist != null)
                    return this.Pricelist.CalcSum(this.Counters);
                return 0;
            }
        }
        

        public Customer()
        {
            // Reset runs here, so a new Customer starts with zero counts, empty article and group
            // lists, zero Discount and an empty InfoText.
            Reset();
        }

        public void Reset()
        {
            // Name, Pricelist, CopierNo and both flags are left as they are; only counts, lists,
            // discount, notes and usage times are cleared.
            this.Copies.Reset();
            this.Prints.Reset();
            this.Scans = 0;
            this.Faxes = 0;
            this.Articles.Clear();
            if(this.UndoSteps!=null)
                this.UndoSteps.Clear();
            this.OtherCounters.Clear();            
            this.Discount = 0;
            this.InfoText = "";
            this.UsageTimes = new UsageTimeCollection(0, 0);
        }
		public Customer[] AllCustomers
		{
			get {
				// The root sits at index 0 and the other groups follow in list order; a null
				// OtherCounters gives a one-element array.
				Customer[] tot = new Customer[(this.OtherCounters == null ? 1 : this.OtherCounters.Count + 1)];
                tot[0] = this;
                if (this.OtherCounters != null)
                {
                    for (int i = 0; i < this.OtherCounters.Count; i++)
                        tot[i + 1] = this.OtherCounters[i];
                }
				return tot;
			}
		}

        public uint GetCounter(string countername)
        {
            // Names are matched exactly. Scans and faxes have a single counter each, so "scan_a4"
            // and "fax" map to Scans and Faxes.
            switch (countername)
            {
                case "copy_sw_a4": return this.Copies.A4_sw;
                case "copy_sw_a3": return this.Copies.A3_sw;
                case "copy_1c_a4": return this.Copies.A4_1C;
                case "copy_1c_a3": return this.Copies.A3_1C;
                case "copy_c_a4": return this.Copies.A4_Color;
                case "copy_c_a3": return this.Copies.A3_Color;
                case "print_sw_a4": return this.Prints.A4_sw;
                case "print_sw_a3": return this.Prints.A3_sw;
                case "print_c_a4": return this.Prints.A4_Color;
                case "print_c_a3": return this.Prints.A3_Color;
                case "scan_a4": return this.Scans;
                case "fax": return this.Faxes;
            }
            throw new Exception("Unknown counter name");
        }

        /// <summary>
        /// Takes the same names as GetCounter; any other name throws before anything is changed.
        /// </summary>
        public void SetCounter(string countername, uint value)
        {
            switch (countername)
            {
                case "copy_sw_a4": this.Copies.A4_sw = value; break;
                case "copy_sw_a3": this.Copies.A3_sw = value; break;
                case "copy_1c_a4": this.Copies.A4_1C = value; break;
                case "copy_1c_a3": this.Copies.A3_1C = value; break;
                case "copy_c_a4": this.Copies.A4_Color = value; break;
                case "copy_c_a3": this.Copies.A3_Color = value; break;
                case "print_sw_a4": this.Prints.A4_sw = value; break;
                case "print_sw_a3": this.Prints.A3_sw = value; break;
                case "print_c_a4": this.Prints.A4_Color = value; break;
                case "print_c_a3": this.Prints.A3_Color = value; break;
                case "scan_a4": this.Scans = value; break;
                case "fax": this.Faxes = value; break;
                default: throw new Exception("Unknown counter name");
            }
        }

        public Customer this[string pricelist]
        {
            get
            {
                // The root is checked first, then the other groups in order, and the first match
                // wins. string.Equals compares ordinally and case-sensitively; a name no group
                // uses gives null.
                if (this.Pricelist != null && this.Pricelist.name.Equals(pricelist))
                {                    
                    return this;
                }
                // JSON takes the same lock on this list while walking it.
                lock (this.OtherCounters)
                {
                    foreach (Customer customer in OtherCounters)
                    {
                        if (customer.Pricelist != null &&  customer.Pricelist.name.Equals(pricelist))
                            return customer;
                    }
                }
                return null;
            }
        }

		public decimal PrintCharge
		{
			get {
                decimal printCharge = 0;

                // A group counts only when it has a price list and at least one print page. For
                // example, a root list with charge 2 and 0 pages, and an other group with charge
                // 1.5 and 10 pages, give 1.5.
                if (this.Pricelist != null && this.Prints.TotalPages > 0)
                {
                    printCharge = this.Pricelist.PrintCharge;
                }
                lock (this.OtherCounters)
                {
                    foreach (Customer customer in OtherCounters)
                    {
                        if (customer.Pricelist != null &&  customer.Prints.TotalPages > 0)
                            printCharge = Math.Max(printCharge, customer.Pricelist.PrintCharge);
                    }
                }

                return printCharge;
			}
		}

        public string JSON(bool IsColorCopier)
        {
            Counters sw = new Counters();
            Counters c = new Counters();
            Counters sw_service = new Counters();
            Counters c_service = new Counters();

            decimal printCharge = 0;
            ArticleCollection arts = new ArticleCollection(new Article[] { });

            // Four buckets are filled: sw and c for plain groups, sw_service and c_service for
            // groups on lists whose name contains "Service".
            if (this.OtherCounters != null)
            {
                lock (this.OtherCounters)
                {
                    foreach (Customer customer in this.OtherCounters)
                    {
                        // Each other group's PrintCharge is compared and the highest one is kept.
                        printCharge = printCharge < customer.PrintCharge ? customer.PrintCharge : printCharge;
                        
                        // The clone has no other groups, articles or undo steps because the
                        // constructor's Reset leaves them empty, and zeroing its counts below
                        // leaves the real group unchanged.
                        Customer fake = customer.Clone();
                        // Articles are collected before the price-list check, so a group without a
                        // price list still contributes articles but no counts.
                        arts.Add(customer.Articles.ToArray());
                        if (fake.Pricelist != null)
                        {
                            if (fake.Pricelist.name.Contains("Service"))
                            {
                                // For a colour copier on an "-Eco" list, the black-and-white copy
                                // and print counts are moved to the black-and-white bucket and
                                // zeroed on the clone, so adding fake.Counters below does not
                                // count them again in the colour bucket. For example, 40
                                // black-and-white and 5 colour A4 copies give 40 to sw_service and
                                // 5 to c_service.
                                if (fake.Pricelist.name.EndsWith("-Eco") && fake.IsColorCopier)
                                {
                                    sw_service.Copies.A4_sw += fake.Copies.A4_sw; fake.Copies.A4_sw = 0;
                                    sw_service.Copies.A3_sw += fake.Copies.A3_sw; fake.Copies.A3_sw = 0;
                                    sw_service.Prints.A4_sw += fake.Prints.A4_sw; fake.Prints.A4_sw = 0;
                                    sw_service.Prints.A3_sw += fake.Prints.A3_sw; fake.Prints.A3_sw = 0;
                                }
                                if (fake.IsColorCopier)
                                    c_service += fake.Counters;
                                else
                                    sw_service += fake.Counters;
                            }
                            else
                            {
                                if (fake.Pricelist.name.EndsWith("-Eco") && fake.IsColorCopier)
                                {
                                    sw.Copies.A4_sw += fake.Copies.A4_sw; fake.Copies.A4_sw = 0;
                                    sw.Copies.A3_sw += fake.Copies.A3_sw; fake.Copies.A3_sw = 0;
                                    sw.Prints.A4_sw += fake.Prints.A4_sw; fake.Prints.A4_sw = 0;
                                    sw.Prints.A3_sw += fake.Prints.A3_sw; fake.Prints.A3_sw = 0;
                                }
                                // Counters are routed here by IsColorCopier: colour groups land in
                                // c, which feeds "Farb-Geraete", and black-and-white groups land
                                // in sw, which feeds "s/w-Geraete". For this root, the parameter
                                // decides instead of the field.
                                if (fake.IsColorCopier)
                                    c += fake.Counters;
                                else
                                    sw += fake.Counters;
                            }
                        }
                    }
                }
            }


            // The root's articles follow those of the other groups. The root's counts always go to
            // a non-service bucket with no "-Eco" split, whatever its price list.
            arts.Add(this.Articles.ToArray());
            if (IsColorCopier)
                c += this.Counters;
            else
                sw += this.Counters;

            // The root's PrintCharge already takes in its other groups, so this yields the highest
            // charge of any group with print pages.
            printCharge = printCharge < this.PrintCharge ? this.PrintCharge : printCharge;

            // When no bucket has print pages, no section shows a print charge.
            if (c.Prints.TotalPages == 0 && c_service.Prints.TotalPages == 0 &&
                sw.Prints.TotalPages == 0 && sw_service.Prints.TotalPages == 0)
            {
                printCharge = 0;
            }


            // The black-and-white sections write 0 for every colour and single-colour key. These
            // counts are therefore moved into the colour buckets so they still appear; for
            // example, 3 colour A4 copies in sw plus 5 in c give CopyA4-Color 8 under
            // "Farb-Geraete".
            c.Copies.A4_1C += sw.Copies.A4_1C;
            c.Copies.A3_1C += sw.Copies.A3_1C;
            c.Copies.A4_Color += sw.Copies.A4_Color;
            c.Copies.A3_Color += sw.Copies.A3_Color;
            c.Prints.A4_Color += sw.Prints.A4_Color;
            c.Prints.A3_Color += sw.Prints.A3_Color;
            
            c_service.Copies.A4_1C += sw_service.Copies.A4_1C;
            c_service.Copies.A3_1C += sw_service.Copies.A3_1C;
            c_service.Copies.A4_Color += sw_service.Copies.A4_Color;
            c_service.Copies.A3_Color += sw_service.Copies.A3_Color;
            c_service.Prints.A4_Color += sw_service.Prints.A4_Color;
            c_service.Prints.A3_Color += sw_service.Prints.A3_Color;
            


            StringBuilder bld = new StringBuilder();
            // All four sections write the same keys. Plain keys carry black-and-white device
            // counts, c-prefixed keys carry colour device counts, the others are 0, and each
            // section's own Costs is always 0.
            bld.Append("{\"s/w-Geraete\":{");
            {
                bld.Append("\"CopyA4-bw\":" + sw.Copies.A4_sw + ",");
                bld.Append("\"CopyA3-bw\":" + sw.Copies.A3_sw + ",");
                bld.Append("\"cCopyA4-bw\":" + 0 + ",");
                bld.Append("\"cCopyA3-bw\":" + 0 + ",");

                bld.Append("\"CopyA4-1C\":" + 0 + ",");
                bld.Append("\"CopyA3-1C\":" + 0 + ",");
                bld.Append("\"CopyA4-Color\":" + 0 + ",");
                bld.Append("\"CopyA3-Color\":" + 0 + ",");

                bld.Append("\"PrintA4-bw\":" + sw.Prints.A4_sw + ",");
                bld.Append("\"PrintA3-bw\":" + sw.Prints.A3_sw + ",");
                bld.Append("\"cPrintA4-bw\":" + 0 + ",");
                bld.Append("\"cPrintA3-bw\":" + 0 + ",");
                bld.Append("\"PrintA4-Color\":" + 0 + ",");
                bld.Append("\"PrintA3-Color\":" + 0 + ",");

                // Every section with print pages shows the highest charge worked out above.
                bld.Append("\"PrintCharge\":" + (sw.Prints.TotalPages == 0 ? "0" :printCharge.ToString(Tools.InternalNumberFormat)) + ",");
                bld.Append("\"cPrintCharge\":" + 0 + ",");

                bld.Append("\"Fax\":" + sw.Faxes + ",");
                bld.Append("\"cFax\":" + 0 + ",");

                bld.Append("\"Scan\":" + sw.Scans + ",");
                bld.Append("\"cScan\":" + 0 + ",");
                
                bld.Append("\"Costs\":" + (0).ToString(Tools.InternalNumberFormat));
            }
            bld.Append("}");

            bld.Append(",\"s/w-Geraete-Service\":{");
            {
                bld.Append("\"CopyA4-bw\":" + sw_service.Copies.A4_sw + ",");
                bld.Append("\"CopyA3-bw\":" + sw_service.Copies.A3_sw + ",");
                bld.Append("\"cCopyA4-bw\":" + 0 + ",");
                bld.Append("\"cCopyA3-bw\":" + 0 + ",");

                bld.Append("\"CopyA4-1C\":" + 0 + ",");
                bld.Append("\"CopyA3-1C\":" + 0 + ",");
                bld.Append("\"CopyA4-Color\":" + 0 + ",");
                bld.Append("\"CopyA3-Color\":" + 0 + ",");

                
                bld.Append("\"PrintA4-bw\":" + sw_service.Prints.A4_sw + ",");
                bld.Append("\"PrintA3-bw\":" + sw_service.Prints.A3_sw + ",");
                bld.Append("\"cPrintA4-bw\":" + 0 + ",");
                bld.Append("\"cPrintA3-bw\":" + 0 + ",");
                bld.Append("\"PrintA4-Color\":" + 0 + ",");
                bld.Append("\"PrintA3-Color\":" + 0 + ",");

                bld.Append("\"PrintCharge\":" + (sw_service.Prints.TotalPages == 0 ? "0" :printCharge.ToString(Tools.InternalNumberFormat))+ ",");
                bld.Append("\"cPrintCharge\":" + 0 + ",");


                bld.Append("\"Fax\":" + sw_service.Faxes + ",");
                bld.Append("\"cFax\":" + 0 + ",");
                
                bld.Append("\"Scan\":" + sw_service.Scans + ",");
                bld.Append("\"cScan\":" + 0 + ",");
                
                bld.Append("\"Costs\":" + (0).ToString(Tools.InternalNumberFormat));
            }
            bld.Append("}");

            bld.Append(",\"Farb-Geraete\":{");
            {
                bld.Append("\"CopyA4-bw\":" + 0 + ",");
                bld.Append("\"CopyA3-bw\":" + 0 + ",");
                bld.Append("\"cCopyA4-bw\":" + c.Copies.A4_sw + ",");
                bld.Append("\"cCopyA3-bw\":" + c.Copies.A3_sw + ",");

                bld.Append("\"CopyA4-1C\":" + c.Copies.A4_1C + ",");
                bld.Append("\"CopyA3-1C\":" + c.Copies.A3_1C + ",");
                bld.Append("\"CopyA4-Color\":" + c.Copies.A4_Color + ",");
                bld.Append("\"CopyA3-Color\":" + c.Copies.A3_Color + ",");

                bld.Append("\"PrintA4-bw\":" + 0 + ",");
                bld.Append("\"PrintA3-bw\":" + 0 + ",");
                bld.Append("\"cPrintA4-bw\":" + c.Prints.A4_sw + ",");
                bld.Append("\"cPrintA3-bw\":" + c.Prints.A3_sw + ",");
                bld.Append("\"PrintA4-Color\":" + c.Prints.A4_Color + ",");
                bld.Append("\"PrintA3-Color\":" + c.Prints.A3_Color + ",");

                bld.Append("\"PrintCharge\":" + 0 + ",");
                bld.Append("\"cPrintCharge\":" + (c.Prints.TotalPages == 0 ? "0" :printCharge.ToString(Tools.InternalNumberFormat)) + ",");

                bld.Append("\"Fax\":" + 0 + ",");
                bld.Append("\"cFax\":" + c.Faxes + ",");
                
                bld.Append("\"Scan\":" + 0 + ",");
                bld.Append("\"cScan\":" + c.Scans + ",");
                
                bld.Append("\"Costs\":" + (0).ToString(Tools.InternalNumberFormat));
            }
            bld.Append("}");

            bld.Append(",\"Farb-Geraete-Service\":{");
            {
                bld.Append("\"CopyA4-bw\":" + 0 + ",");
                bld.Append("\"CopyA3-bw\":" + 0 + ",");
                bld.Append("\"cCopyA4-bw\":" + c_service.Copies.A4_sw + ",");
                bld.Append("\"cCopyA3-bw\":" + c_service.Copies.A3_sw + ",");

                bld.Append("\"CopyA4-1C\":" + c_service.Copies.A4_1C + ",");
                bld.Append("\"CopyA3-1C\":" + c_service.Copies.A3_1C + ",");
                bld.Append("\"CopyA4-Color\":" + c_service.Copies.A4_Color + ",");
                bld.Append("\"CopyA3-Color\":" + c_service.Copies.A3_Color + ",");

                bld.Append("\"PrintA4-bw\":" + 0 + ",");
                bld.Append("\"PrintA3-bw\":" + 0 + ",");
                bld.Append("\"cPrintA4-bw\":" + c_service.Prints.A4_sw + ",");
                bld.Append("\"cPrintA3-bw\":" + c_service.Prints.A3_sw + ",");
                bld.Append("\"PrintA4-Color\":" + c_service.Prints.A4_Color + ",");
                bld.Append("\"PrintA3-Color\":" + c_service.Prints.A3_Color + ",");

                bld.Append("\"PrintCharge\":" + 0 + ",");
                bld.Append("\"cPrintCharge\":" + (c_service.Prints.TotalPages == 0 ? "0" :printCharge.ToString(Tools.InternalNumberFormat)) + ",");

                bld.Append("\"Fax\":" + 0 + ",");
                bld.Append("\"cFax\":" + c_service.Faxes + ",");
                
                bld.Append("\"Scan\":" + 0 + ",");
                bld.Append("\"cScan\":" + c_service.Scans + ",");
                
                bld.Append("\"Costs\":" + (0).ToString(Tools.InternalNumberFormat));
            }
            bld.Append("}");
            
            // The only non-zero cost in the output is this total from All_ToPay, which includes
            // articles, usage time and Discount.
            bld.Append(",\"Costs\":" + All_ToPay.ToString(Tools.InternalNumberFormat));            
            // Trailing commas of the article JSON are trimmed, and its members are appended to the
            // outer object; with no articles the object closes right after Costs.
            bld.Append((arts == null || arts.Count == 0 ? "" : ("," + arts.JSON.TrimEnd(new char[] { ',' }))) + "}");
            return bld.ToString();
        }

        public string ToIniString()
        {
            // The root comes first. groupid, starting at 1, prefixes each group's keys, so the
            // root writes "1.CopierNo=..." and the first other group "2.CopierNo=...".
            Customer[] customers = new Customer[this.OtherCounters.Count + 1];
            customers[0] = this;
            for (int i = 0; i < this.OtherCounters.Count; i++)
                customers[1 + i] = this.OtherCounters[i];
            StringBuilder bld = new StringBuilder();
            
            ushort groupid = 1;

            foreach (Customer customer in customers)
            {
                // Booleans come out as "True" or "False", which bool.TryParse in the reader
                // accepts.
                bld.Append(";" + groupid + ".IsColorCopier=" + customer.IsColorCopier);
                bld.Append(";" + groupid + ".UsesServicePricelist=" + customer.UsesServicePricelist);
                bld.Append(";" + groupid + ".CopierNo=" + customer.CopierNo);
                bld.Append(";" + groupid + ".Pricelist=" + (customer.Pricelist == null ? "" : customer.Pricelist.name));
                // Discount uses the current culture and may contain a comma; the decimal reader
                // replaces commas with dots before parsing.
                bld.Append(";" + groupid + ".Discount=" + customer.Discount);

                // Quotes inside the notes become two apostrophes and the value is wrapped in
                // quotes; FromIniString strips the outer pair and turns the apostrophe pairs back
                // into quotes.
                bld.Append(";" + groupid + ".InfoText=" + '"' + (customer.InfoText == null ? "" : customer.InfoText.Replace("\"","''")) + '"');
                
                // Each group's black-and-white counts go under either the plain or the
                // "c"-prefixed key, never both.
                bld.Append(";" + groupid + ".CopyA4-bw=" + (customer.IsColorCopier ? 0 : customer.Counters.Copies.A4_sw));
                bld.Append(";" + groupid + ".CopyA3-bw=" + (customer.IsColorCopier ? 0 : customer.Counters.Copies.A3_sw));
                bld.Append(";" + groupid + ".cCopyA4-bw=" + (customer.IsColorCopier ? customer.Counters.Copies.A4_sw : 0));
                bld.Append(";" + groupid + ".cCopyA3-bw=" + (customer.IsColorCopier ? customer.Counters.Copies.A3_sw : 0));

                // Colour and single-colour counts use the same keys for both kinds of copier.
                bld.Append(";" + groupid + ".CopyA4-1C=" + customer.Counters.Copies.A4_1C);
                bld.Append(";" + groupid + ".CopyA3-1C=" + customer.Counters.Copies.A3_1C);
                bld.Append(";" + groupid + ".CopyA4-Color=" + customer.Counters.Copies.A4_Color);
                bld.Append(";" + groupid + ".CopyA3-Color=" + customer.Counters.Copies.A3_Color);

                bld.Append(";" + groupid + ".PrintA4-bw=" + (customer.IsColorCopier ? 0 : customer.Counters.Prints.A4_sw));
                bld.Append(";" + groupid + ".PrintA3-bw=" + (customer.IsColorCopier ? 0 : customer.Counters.Prints.A3_sw));
                bld.Append(";" + groupid + ".cPrintA4-bw=" + (customer.IsColorCopier ? customer.Counters.Prints.A4_sw : 0));
                bld.Append(";" + groupid + ".cPrintA3-bw=" + (customer.IsColorCopier ? customer.Counters.Prints.A3_sw : 0));
                bld.Append(";" + groupid + ".PrintA4-Color=" + customer.Counters.Prints.A4_Color);
                bld.Append(";" + groupid + ".PrintA3-Color=" + customer.Counters.Prints.A3_Color);

                // A group without a price list has no print charge (as in PrintCharge).
                bld.Append(";" + groupid + ".PrintCharge=" + ((customer.IsColorCopier || customer.Counters.Prints.TotalPages==0 || customer.Pricelist == null) ? "0" : customer.Pricelist.PrintCharge.ToString(Tools.InternalNumberFormat)));
                // Only a colour copier can have a non-zero cPrintCharge; for it PrintCharge above
                // is always 0.
                bld.Append(";" + groupid + ".cPrintCharge=" + ((!customer.IsColorCopier || customer.Counters.Prints.TotalPages == 0 || customer.Pricelist == null) ? "0" : customer.Pricelist.PrintCharge.ToString(Tools.InternalNumberFormat)));

                bld.Append(";" + groupid + ".Fax=" + (customer.IsColorCopier ? 0 : customer.Counters.Faxes));
                bld.Append(";" + groupid + ".cFax=" + (customer.IsColorCopier ? customer.Counters.Faxes : 0));

                bld.Append(";" + groupid + ".Scan=" + (customer.IsColorCopier ? 0 : customer.Counters.Scans));
                bld.Append(";" + groupid + ".cScan=" + (customer.IsColorCopier ? customer.Counters.Scans : 0));
                // Costs is the group's own ToPay. FromIniString reads neither Costs nor the print
                // charges, since both follow from the counts and the price list.
                bld.Append(";" + groupid + ".Costs=" + (customer.ToPay).ToString(Tools.InternalNumberFormat));

                // The ';'-joined usage string is wrapped in quotes, which FromIniString's split
                // honours.
                bld.Append(";" + groupid + ".Usage=\"" + customer.UsageTimes.ToIniString() + "\"");
                groupid++;
            }
            // The leading ';' of the first entry is cut off.
            return bld.Length==0?"":bld.ToString().Substring(1);
        }

        public static Customer FromIniString(string ini_data)
        {
            // Null or empty input gives null rather than an empty customer.
            if (string.IsNullOrEmpty(ini_data))
                return null;

            ParameterGroupCollection pgc = ParameterGroupCollection.FromIniString(ini_data);
            Customer root = null;

            foreach (ParameterGroup group in pgc)
            {
                Customer customer;
                // The first group becomes the root and each further one is appended to
                // root.OtherCounters in file order, so output of ToIniString reads back into the
                // same layout.
                if (root == null)
                {
                    root = new Customer();
                    customer = root;
                }
                else
                {
                    customer = new Customer();
                    root.OtherCounters.Add(customer);
                }                

                // IsColorCopier has to be read before the counts, because it decides between the
                // plain and the c-prefixed keys below.
                group.GetValue("IsColorCopier", false, ref customer.IsColorCopier);
                group.GetValue("UsesServicePricelist", false, ref customer.UsesServicePricelist);
                group.GetValue("CopierNo", (ushort)0, ref customer.CopierNo);
                // The ref decimal field selects the decimal overload, so the literal 0 serves as a
                // decimal fallback.
                group.GetValue("Discount", 0, ref customer.Discount);
                
                group.GetValue("InfoText", "", ref customer.InfoText);
                if (!string.IsNullOrEmpty(customer.InfoText))
                {
                    // Outer quotes are removed only when both the first and the last character are
                    // quotes.
                    if (customer.InfoText.Length >= 2 && customer.InfoText[0] == '"' && customer.InfoText[customer.InfoText.Length - 1] == '"')
                        customer.InfoText = customer.InfoText.Substring(1, customer.InfoText.Length - 2);
                    customer.InfoText = customer.InfoText.Replace("''","\"");
                }

                // The price list is looked up by name in Global.CopData.prices; when that data is
                // absent or the name is empty, Pricelist stays null.
                if (Global.CopData != null && Global.CopData.prices != null)
                {
                    string pricelist_name = null;
                    group.GetValue("Pricelist", "", ref pricelist_name);
                    if (!string.IsNullOrEmpty(pricelist_name))
                    {
                        customer.Pricelist = Global.CopData.prices[pricelist_name];
                    }
                }

                // tmp is reused for every key; GetValue resets it to 0 when a key is missing, so
                // no count leaks into the next field.
                uint tmp = 0;
                // A colour copier reads its black-and-white counts from the c-prefixed keys and
                // any other copier reads them from the plain keys, mirroring ToIniString.
                if (!customer.IsColorCopier)
                {
                    group.GetValue("CopyA4-bw", (uint)0, ref tmp); customer.Copies.A4_sw = tmp;
                }
                if (!customer.IsColorCopier)
                {
                    group.GetValue("CopyA3-bw", (uint)0, ref tmp); customer.Copies.A3_sw = tmp;
                }
                if (customer.IsColorCopier)
                {
                    group.GetValue("cCopyA4-bw", (uint)0, ref tmp); customer.Copies.A4_sw = tmp;
                }
                if (customer.IsColorCopier)
                {
                    group.GetValue("cCopyA3-bw", (uint)0, ref tmp); customer.Copies.A3_sw = tmp;
                }
                group.GetValue("CopyA4-1C", (uint)0, ref tmp); customer.Copies.A4_1C = tmp;
                group.GetValue("CopyA3-1C", (uint)0, ref tmp); customer.Copies.A3_1C = tmp;
                group.GetValue("CopyA4-Color", (uint)0, ref tmp); customer.Copies.A4_Color = tmp;
                group.GetValue("CopyA3-Color", (uint)0, ref tmp); customer.Copies.A3_Color = tmp;

                
                if (!customer.IsColorCopier)
                {
                    group.GetValue("PrintA4-bw", (uint)0, ref tmp); customer.Prints.A4_sw = tmp;
                }
                if (!customer.IsColorCopier)
                {
                    group.GetValue("PrintA3-bw", (uint)0, ref tmp); customer.Prints.A3_sw = tmp;
                }
                if (customer.IsColorCopier)
                {
                    group.GetValue("cPrintA4-bw", (uint)0, ref tmp); customer.Prints.A4_sw = tmp;
                }
                if (customer.IsColorCopier)
                {
                    group.GetValue("cPrintA3-bw", (uint)0, ref tmp); customer.Prints.A3_sw = tmp;
                }
                group.GetValue("PrintA4-Color", (uint)0, ref tmp); customer.Prints.A4_Color = tmp;
                group.GetValue("PrintA3-Color", (uint)0, ref tmp); customer.Prints.A3_Color = tmp;


                if (!customer.IsColorCopier)
                {
                    group.GetValue("Fax", (uint)0, ref tmp); customer.Faxes = tmp;
                }
                if (customer.IsColorCopier)
                {
                    group.GetValue("cFax", (uint)0, ref tmp); customer.Faxes = tmp;
                }
                if (!customer.IsColorCopier)
                {
                    group.GetValue("Scan", (uint)0, ref tmp); customer.Scans = tmp;
                }
                if (customer.IsColorCopier)
                {
                    group.GetValue("cScan", (uint)0, ref tmp); customer.Scans = tmp;
                }

                string usagedata = null;
                // A missing Usage key leaves the empty collection that the constructor made.
                group.GetValue<string>("Usage", null, ref usagedata);
                if (!string.IsNullOrEmpty(usagedata))
                {
                    // The quotes added by ToIniString are stripped the same way as for InfoText
                    // before the usage entries are parsed.
                    if (usagedata.Length >= 2 && usagedata[0] == '"' && usagedata[usagedata.Length - 1] == '"')
                        usagedata = usagedata.Substring(1, usagedata.Length - 2);
                    customer.UsageTimes = UsageTimeCollection.FromIniString(usagedata);
                }
            }
            return root;
        }

        public string CheckSum()
        {
            MD5 md5 = MD5.Create();
            // Encoding.ASCII turns characters outside ASCII, such as umlauts in InfoText, into '?'
            // before hashing. The hashed text also includes Costs and the usage entries.
            return Convert.ToBase64String(md5.ComputeHash(Encoding.ASCII.GetBytes(this.ToIniString())));
        }

        public uint TotalPages
		{
			get {
                // Counts come from All_Counters, so the root and its direct other groups are
                // included.
                return this.All_Counters.TotalPages;
			}
		}

        public Counters Counters
        {
            // Built anew on each read from the Clone() of Copies and Prints plus the scan and fax
            // counts.
            get { return new Counters() { Copies = this.Copies.Clone(), Prints = this.Prints.Clone(), Scans = this.Scans, Faxes = this.Faxes }; }
        }

        public Counters All_Counters
        {
            get
            {
                // Adds each direct other group's counts to the root's component by component;
                // groups nested deeper are not included.
                Counters res = this.Counters.Clone();
                foreach (Customer customer in this.OtherCounters)
                {
                    res.Copies += customer.Copies;
                    res.Prints += customer.Prints;
                    res.Scans += customer.Scans;
                    res.Faxes += customer.Faxes;
                }

                return res;
            }
        }

        public bool AllPricesZero
        {
            get
            {
                
                    // The result is also true when no group has a price list.
                    foreach (PriceListObject pricelist in this.Pricelists)
                    {
                        if (pricelist.AllPricesZero == false)
                            return false;
                    }                
                return true;
            }            
        }

		public decimal All_ToPay
		{
			get {
                decimal tot = 0;

                


                // Each distinct price list is priced once on the summed counts of every group
                // using it. For example, a root and another group both on list L with 100 and 50
                // A4 black-and-white copies give CalcSum 150 copies.
                foreach (PriceListObject pricelist in this.Pricelists)
                {
                    tot += pricelist.CalcSum(this.GetCounters(pricelist));
                }

                // Article costs of the root and its direct other groups are added undiscounted;
                // the Discount factor applies at the end.
                foreach (Article article in this.Articles)
                {
                    tot += article.TotalCosts;
                }

                foreach (Customer customer in this.OtherCounters)
                {
                    foreach (Article article in customer.Articles)
                    {
                        tot += article.TotalCosts;
                    }
                }

                // Vergleichspreise

                decimal compareTot = this.ToPay;
                foreach (Article article in this.Articles)
                {
                    compareTot += article.TotalCosts;
                }

                foreach (Customer customer in this.OtherCounters)
                {
                    foreach (Article article in customer.Articles)
                    {
                        compareTot += article.TotalCosts;
                    }

                    compareTot += customer.ToPay;
                }

                // Vergleichspreise ende
                
                try
                {
                    // Zeiterfassung

                    if (this.UsageTimes != null && this.UsageTimes.Count > 0)
                    {
                        // With recorded usage times, the root's list prices TotalDuration in
                        // seconds, with a negative duration priced as 0; without a root list this
                        // branch adds nothing.
                        if (this.Pricelist != null)
                        {
                            decimal za = this.Pricelist.GetUsagePrice(this.UsageTimes.TotalDuration.TotalSeconds < 0 ? 0 : this.UsageTimes.TotalDuration.TotalSeconds);
                            compareTot += za;
                            tot += za;
                        }
                    }
                    else
                    {
                        // Without recorded usage times, the copier data for CopierNo is used
                        // instead; an InUsage of zero ticks means the copier is not in use and
                        // adds no charge.
                        CopierData copierdata = Global.CopData[this.CopierNo];
                        if (copierdata != null)
                        {
                            if (copierdata.InUsage.Ticks != 0)
                            {
                                // This uses the root's price list first and falls back to the
                                // first other group whose list gives a non-zero price, also when
                                // the root has no price list.
                                decimal za = this.Pricelist == null ? 0 : this.Pricelist.GetUsagePrice((DateTime.Now - copierdata.InUsage).TotalSeconds);
                                foreach (Customer customer in this.OtherCounters)
                                {
                                    if (za == 0 && customer.Pricelist != null)
                                        za = customer.Pricelist.GetUsagePrice((DateTime.Now - copierdata.InUsage).TotalSeconds);
                                }
                                compareTot += za;
                                tot += za;
                            }
                        }
                    }
                    // Zeiterfassung ende
                }
                catch { }

                // For example, a total of 200 with Discount -0.05 gives 190.
                return tot * (1.0M + this.Discount);
			}
		}

        public Counters GetCounters(PriceListObject pricelist)
        {
            // Recurses through all nested groups and sums the counts of each group whose Pricelist
            // is the given list; a null list gives empty Counters.
            Counters ctr = new Counters();
            if (pricelist == null)
                return ctr;
            if (this.Pricelist == pricelist)
            {
                ctr += this.Counters;
            }
            foreach (Customer customer in this.OtherCounters)
            {
                ctr += customer.GetCounters(pricelist);
            }
            return ctr;
        }

		public PriceListObject[] Pricelists
		{
			get {
                // The root's list comes first, then each other group's lists in order, with nulls
                // skipped and repeats dropped through Contains.
                List<PriceListObject> result = new List<PriceListObject>();
                if (this.Pricelist != null && !result.Contains(this.Pricelist))
                {
                    result.Add(this.Pricelist);
                }
                foreach (Customer customer in this.OtherCounters)
                {
                    foreach (PriceListObject pricelist in customer.Pricelists)
                    {
                        if (pricelist != null && !result.Contains(pricelist))
                            result.Add(pricelist);

                    }
                }
				return result.ToArray();
			}
		}
		
		public string[] PricelistsNames
		{
			get {
                PriceListObject[] objs = this.Pricelists;
				string[] result = new string[objs.Length];
                for (int i = 0; i < result.Length; i++)
                {
                    // The names follow the same order as Pricelists.
                    result[i] = objs[i].name;
                }
                return result;
			}
		}

        public Customer Clone()
        {
            // Only the listed fields are set; the constructor's Reset leaves the clone with no
            // other groups, articles or undo steps, zero Discount and fresh usage times, and the
            // price list object is shared.
            return new Customer() { Copies = this.Copies.Clone(), Prints = this.Prints.Clone(), Scans = this.Scans, Faxes = this.Faxes, Name = this.Name, InfoText = this.InfoText, Pricelist = this.Pricelist, CopierNo = this.CopierNo, IsColorCopier = this.IsColorCopier, UsesServicePricelist = this.UsesServicePricelist };
        }

        public void Add(Counters counter)
        {
            // Component-wise addition, which both undo-aware Add overloads also use to apply their
            // counts.
            this.Copies += counter.Copies;
            this.Prints += counter.Prints;
            this.Scans += counter.Scans;
            this.Faxes += counter.Faxes;
        }

        public void Add(Counters counter, uint no_undosteps, ushort CopierNo)
        {
            // With a limit of 0 no step is kept, but the counts are still added below.
            if (no_undosteps > 0)
            {
                if (this.UndoSteps == null)
                    this.UndoSteps = new CountersUndoStepCollection();
                this.UndoSteps.Add(counter, CopierNo);
                // The oldest steps are dropped from the front until at most no_undosteps remain;
                // with limit 3, a fourth step removes the one at index 0.
                while (no_undosteps < this.UndoSteps.Count)
                    this.UndoSteps.RemoveAt(0);
            }
            // CopierNo follows the copier of the latest increment.
            this.CopierNo = CopierNo;
            this.Add(counter);
        }

        /// <summary>
        /// Each step's counters are added as Add(Counters) adds them. Steps are appended whole and
        /// trimmed to the limit only at the end.
        /// </summary>
        public void Add(CountersUndoStepCollection undo_steps, uint no_undosteps)
        {
            if (no_undosteps > 0 && this.UndoSteps == null)
                this.UndoSteps = new CountersUndoStepCollection();

            foreach (CountersUndoStep undostep in undo_steps)
            {
                // The step objects from undo_steps are appended as they are, not rebuilt.
                if (no_undosteps > 0)
                    this.UndoSteps.Add(undostep);
                this.Add(undostep.Counters);
            }
            // With a limit of 0, this loop empties an existing step list.
            while (this.UndoSteps != null && no_undosteps < this.UndoSteps.Count)
                this.UndoSteps.RemoveAt(0);
        }

        public void DeSelectAll()
        {
            SelectAll(false);
        }

        public void SelectAll()
        {
            SelectAll(true);
        }

        public void SelectAll(bool newState)
        {
            // Applies to the root's steps and those of its direct other groups.
            if (this.UndoSteps != null)
            {
                foreach (CountersUndoStep undostep in this.UndoSteps)
                    undostep.Selected = newState;
            }
            foreach (Customer customer in this.OtherCounters)
            {
                if (customer.UndoSteps != null)
                {
                    foreach (CountersUndoStep undostep in customer.UndoSteps)
                        undostep.Selected = newState;
                }
            }
        }

        public bool AreAllSelected
        {
            get
            {
                // The result starts as true, so with no steps both AreAllSelected and
                // IsNothingSelected are true.
                bool result = true;
                if (this.UndoSteps != null)
                {
                    foreach (CountersUndoStep undostep in this.UndoSteps)
                        result &= undostep.Selected;
                }
                foreach (Customer customer in this.OtherCounters)
                {
                    if (customer.UndoSteps != null)
                    {
                        foreach (CountersUndoStep undostep in customer.UndoSteps)
                            result &= undostep.Selected;
                    }
                }
                return result;
            }
        }

        public bool IsNothingSelected
        {
            get
            {
                // Any selected step in the root or a direct other group makes this false.
                bool result = true;
                if (this.UndoSteps != null)
                {
                    foreach (CountersUndoStep undostep in this.UndoSteps)
                        result &= !undostep.Selected;
                }
                foreach (Customer customer in this.OtherCounters)
                {
                    if (customer.UndoSteps != null)
                    {
                        foreach (CountersUndoStep undostep in customer.UndoSteps)
                            result &= !undostep.Selected;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Selected steps are subtracted, each from its own group's counters, before they are
        /// removed.
        /// </summary>
        public void RemoveSelectedUndoSteps()
        {
            if (this.UndoSteps != null)
            {
                // The counts are subtracted before RemoveAllSelected, because afterwards the
                // selected steps are gone.
                foreach (CountersUndoStep undostep in this.UndoSteps)
                {
                    if (undostep.Selected)
                    {
                        this.Copies -= undostep.Counters.Copies;
                        this.Prints -= undostep.Counters.Prints;
                        this.Scans -= undostep.Counters.Scans;
                        this.Faxes -= undostep.Counters.Faxes;
                    }
                }
                this.UndoSteps.RemoveAllSelected();
            }
            foreach (Customer customer in this.OtherCounters)
            {
                if (customer.UndoSteps != null)
                {
                    foreach (CountersUndoStep undostep in customer.UndoSteps)
                    {
                        if (undostep.Selected)
                        {
                            customer.Copies -= undostep.Counters.Copies;
                            customer.Prints -= undostep.Counters.Prints;
                            customer.Scans -= undostep.Counters.Scans;
                            customer.Faxes -= undostep.Counters.Faxes;
                        }
                    }
                    customer.UndoSteps.RemoveAllSelected();
                }
            }
        }

        public bool IsZero
        {
            get
            {
                // Only counts of the root and its direct other groups are checked; articles and
                // usage times do not affect the result.
                bool result = true;
                foreach (Customer customer in this.OtherCounters)
                {
                    result &= customer.Copies.IsZero && customer.Prints.IsZero && customer.Scans == 0 && customer.Faxes == 0;
                }
                return result && this.Copies.IsZero && this.Prints.IsZero && this.Scans == 0 && this.Faxes == 0;
            }
        }
    }
}
