/*
 * Holds a price list for copy, print, scan and fax jobs and turns page counters into a charge. A
 * PriceListObject owns a list of PriceStepObject tiers, each keyed by the page count no at which
 * its prices start. FromIniData and ToIniString convert the list to and from a semicolon-separated
 * Key=Value string. CalcSum clones the counters, adds job charges, folds counters together
 * according to the flags, then prices each counter through _CalcSum. _CalcSum pulls one field's
 * prices per step by reflection via GetPriceSteps and applies them either tier by tier or, with
 * backward, all at the highest tier reached.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace RENSALIN
{
	/// <summary>
	/// One price tier: the decimal fields are unit prices that apply from page count no on, and
	/// each art_ field sits beside the price it belongs to. GetPriceSteps finds these price fields
	/// by their exact names through reflection, so renaming one changes which prices CalcSum sees.
	/// </summary>
	public class PriceStepObject
	{
		public uint no;
		public decimal copy_sw_a4;
		public uint art_copy_sw_a4;
		public decimal copy_sw_a3;
		public uint art_copy_sw_a3;
		public decimal copy_1c_a4;
		public uint art_copy_1c_a4;
		public decimal copy_1c_a3;
		public uint art_copy_1c_a3;
		public decimal copy_c_a4;
		public uint art_copy_c_a4;
		public decimal copy_c_a3;
		public uint art_copy_c_a3;
		public decimal print_sw_a4;
		public uint art_print_sw_a4;
		public decimal print_sw_a3;
		public uint art_print_sw_a3;
		public decimal print_c_a4;
		public uint art_print_c_a4;
		public decimal print_c_a3;
		public uint art_print_c_a3;
		public decimal scan_a4;
		public uint art_scan_a4;
		public decimal scan_a3;
		public uint art_scan_a3;
		public decimal fax;
		public uint art_fax;

		/// <summary>
		/// True when the twelve copy, print and scan prices are zero; fax is not part of the check.
		/// </summary>
		public bool AllPricesZero
		{
			get
			{
				return this.copy_sw_a4 == 0M && this.copy_sw_a3 == 0M
					&& this.copy_1c_a4 == 0M && this.copy_1c_a3 == 0M
					&& this.copy_c_a4 == 0M && this.copy_c_a3 == 0M
					&& this.print_sw_a4 == 0M && this.print_sw_a3 == 0M
					&& this.print_c_a4 == 0M && this.print_c_a3 == 0M
					&& this.scan_a4 == 0M && this.scan_a3 == 0M;
			}
		}
	}

	public class PriceListObject
	{
		public string name;
		public bool tenth;
		public bool sep_print;
		public bool backward;
		public bool a3_double;
		public bool sep_1col;
		public bool sw_1col;
		public bool a3_sep_discount;
		public bool IntelligentDiscount;
		public bool PrintPricesAddCopies;
		/// <summary>
		/// Defaults to true, so a list read by FromIniData without an AddFlats entry adds both job
		/// charges.
		/// </summary>
		public bool FlatAdding = true;
		public decimal PrintCharge;
		public uint art_PrintCharge;
		public decimal ScanCharge;
		public uint art_ScanCharge;
		public decimal UseCharge;
		public uint art_UseCharge;
		/// <summary>
		/// UsageStartPeriode and UsagePeriode are in the same unit as the seconds passed to
		/// GetUsagePrice, since they are subtracted from and divided into that value.
		/// </summary>
		public ushort UsageStartPeriode;
		public decimal UsageStartCharge;
		public ushort UsagePeriode;
		public decimal UsagePeriodeCharge;
		public List<PriceStepObject> Prices = new List<PriceStepObject>();

		/// <summary>
		/// Charges UsageStartCharge for any nonzero time, then one UsagePeriodeCharge per started
		/// UsagePeriode beyond UsageStartPeriode. Example: start period 60, start charge 1.00,
		/// period 30, period charge 0.50 and 100 seconds leave 40 seconds, 40 / 30 gives 1 unit,
		/// the remainder 10 adds a second unit, so 2.00 results.
		/// </summary>
		public decimal GetUsagePrice(double seconds)
		{
			if (seconds == 0D) return 0M;
			decimal total_usage = UsageStartCharge;
			seconds -= UsageStartPeriode;
			if (seconds < 0D) seconds = 0D;
			// A zero period would divide by zero below, so only the start charge is returned.
			if (UsagePeriode == 0) return total_usage;
			uint units = (uint)(seconds / UsagePeriode);
			// The remainder is taken on whole seconds, so a leftover fraction under one second
			// does not start another period.
			if (((uint)seconds) % UsagePeriode > 0) units++;
			return total_usage + (units * UsagePeriodeCharge);
		}

		/// <summary>
		/// Returns true when ALL prices in "Prices" are 0.
		/// </summary>
		public bool AllPricesZero
		{
			get
			{
				// An empty Prices list passes this loop, leaving only the five charges to decide
				// the result.
				foreach (PriceStepObject pso in this.Prices)
				{
					if (!pso.AllPricesZero) return false;
				}
				return this.PrintCharge == 0M && this.ScanCharge == 0M && this.UsageStartCharge == 0M && this.UsagePeriodeCharge == 0M && this.UseCharge == 0M;
			}
		}

		/// <summary>
		/// Used by FromIniData so the list starts without the default step that the public
		/// constructor adds.
		/// </summary>
		private PriceListObject()
		{
		}

		public string ToString()
		{
			return name;
		}

		/// <summary>
		/// Writes one Key=Value pair per setting joined by ';', then thirteen price entries per
		/// step prefixed with its number, such as 100.CopyA4. Booleans come out as True or False,
		/// which FromIniData accepts because it lowercases before comparing. Decimals use the
		/// current culture, as does the parsing in FromIniData. The art_ numbers are not written,
		/// and the name must not contain ';' since reading splits on it.
		/// </summary>
		public string ToIniString()
		{
			StringBuilder ret = new StringBuilder();
			ret.Append("Name=" + this.name);
			ret.Append(";Tenth=" + this.tenth);
			ret.Append(";SepPrint=" + this.sep_print);
			ret.Append(";PrintCharge=" + this.PrintCharge);
			ret.Append(";ScanCharge=" + this.ScanCharge);
			ret.Append(";AddFlats=" + this.FlatAdding);
			ret.Append(";UseCharge=" + this.UseCharge);
			ret.Append(";UsageStartPeriode=" + this.UsageStartPeriode);
			// The key UsageCharge carries UsageStartCharge.
			ret.Append(";UsageCharge=" + this.UsageStartCharge);
			ret.Append(";UsagePeriode=" + this.UsagePeriode);
			ret.Append(";UsagePeriodeCharge=" + this.UsagePeriodeCharge);
			ret.Append(";Sep1Color=" + this.sep_1col);
			ret.Append(";A3Double=" + this.a3_double);
			ret.Append(";sw1Col=" + this.sw_1col);
			ret.Append(";A3SepDiscount=" + this.a3_sep_discount);
			ret.Append(";Backward=" + this.backward);
			ret.Append(";IntelligentDiscount=" + this.IntelligentDiscount);
			ret.Append(";PrintPricesAddCopies=" + this.PrintPricesAddCopies);

			foreach (PriceStepObject pso in this.Prices)
			{
				ret.Append(";" + pso.no + ".CopyA4=" + pso.copy_sw_a4);
				ret.Append(";" + pso.no + ".CopyA3=" + pso.copy_sw_a3);
				ret.Append(";" + pso.no + ".Copy1CA4=" + pso.copy_1c_a4);
				ret.Append(";" + pso.no + ".Copy1CA3=" + pso.copy_1c_a3);
				ret.Append(";" + pso.no + ".CopyCA4=" + pso.copy_c_a4);
				ret.Append(";" + pso.no + ".CopyCA3=" + pso.copy_c_a3);
				ret.Append(";" + pso.no + ".PrintA4=" + pso.print_sw_a4);
				ret.Append(";" + pso.no + ".PrintA3=" + pso.print_sw_a3);
				ret.Append(";" + pso.no + ".PrintCA4=" + pso.print_c_a4);
				ret.Append(";" + pso.no + ".PrintCA3=" + pso.print_c_a3);
				ret.Append(";" + pso.no + ".ScanA4=" + pso.scan_a4);
				ret.Append(";" + pso.no + ".ScanA3=" + pso.scan_a3);
				ret.Append(";" + pso.no + ".Fax=" + pso.fax);
			}

			return ret.ToString();
		}

		/// <summary>
		/// Each ';' part is split at its first '=' only, so a value may contain '='; parts without
		/// '=' are skipped. The whole key is first matched case-insensitively against the settings,
		/// and a repeated key overwrites the earlier value. A value that fails to parse sets its
		/// field to zero, since TryParse assigns zero on failure.
		/// </summary>
		public static PriceListObject FromIniData(string data)
		{
			PriceListObject ret = new PriceListObject();

			foreach (string setting in data.Split(';'))
			{
				string[] setting_sp = setting.Split(new char[] { '=' }, 2);
				string[] nameno = setting_sp[0].Split('.');
				if (setting_sp.Length == 1) continue;

				#region Config

				switch (setting_sp[0].ToLower())
				{
					case "name":
						ret.name = setting_sp[1];
						continue;
					case "tenth":
						ret.tenth = setting_sp[1].ToLower().Equals("true");
						continue;
					case "sepprint":
						ret.sep_print = setting_sp[1].ToLower().Equals("true");
						continue;
					case "printcharge":
						decimal.TryParse(setting_sp[1], out ret.PrintCharge);
						continue;
					case "scancharge":
						decimal.TryParse(setting_sp[1], out ret.ScanCharge);
						continue;
					case "addflats":
						ret.FlatAdding = setting_sp[1].ToLower().Equals("true");
						continue;
					case "usecharge":
						decimal.TryParse(setting_sp[1], out ret.UseCharge);
						continue;
					case "usagestartperiode":
						ushort.TryParse(setting_sp[1], out ret.UsageStartPeriode);
						continue;
					case "usagecharge":
						decimal.TryParse(setting_sp[1], out ret.UsageStartCharge);
						continue;
					case "usageperiode":
						ushort.TryParse(setting_sp[1], out ret.UsagePeriode);
						continue;
					case "usageperiodecharge":
						decimal.TryParse(setting_sp[1], out ret.UsagePeriodeCharge);
						continue;
					case "sep1color":
						ret.sep_1col = setting_sp[1].ToLower().Equals("true");
						continue;
					case "a3double":
						ret.a3_double = setting_sp[1].ToLower().Equals("true");
						continue;
					case "sw1col":
						ret.sw_1col = setting_sp[1].ToLower().Equals("true");
						continue;
					case "a3sepdiscount":
						ret.a3_sep_discount = setting_sp[1].ToLower().Equals("true");
						continue;
					case "backward":
						ret.backward = setting_sp[1].ToLower().Equals("true");
						continue;
					case "intelligentdiscount":
						ret.IntelligentDiscount = setting_sp[1].ToLower().Equals("true");
						continue;
					case "printpricesaddcopies":
						ret.PrintPricesAddCopies = setting_sp[1].ToLower().Equals("true");
						continue;
				}

				#endregion

				// Any key not matched as a setting must have the form number.field; other keys are
				// ignored. Unlike the Add methods, step number 0 is accepted here.
				uint no;
				if (nameno.Length != 2 || !uint.TryParse(nameno[0], out no)) continue;

				#region Pricing

				// Entries with the same number are gathered into one step, created on first sight
				// and appended in the order read, so Prices is not sorted here. The step is
				// created even when the field name below is unknown.
				PriceStepObject pso = null;
				foreach (PriceStepObject ps in ret.Prices)
				{
					if (ps.no == no)
					{
						pso = ps;
						break;
					}
				}
				if (pso == null)
				{
					pso = new PriceStepObject();
					pso.no = no;
					ret.Prices.Add(pso);
				}

				// Unknown field names fall through this switch and leave the step's prices as they
				// are.
				switch (nameno[1].ToLower())
				{
					case "copya4":
						decimal.TryParse(setting_sp[1], out pso.copy_sw_a4);
						continue;
					case "copya3":
						decimal.TryParse(setting_sp[1], out pso.copy_sw_a3);
						continue;
					case "copy1ca4":
						decimal.TryParse(setting_sp[1], out pso.copy_1c_a4);
						continue;
					case "copy1ca3":
						decimal.TryParse(setting_sp[1], out pso.copy_1c_a3);
						continue;
					case "copyca4":
						decimal.TryParse(setting_sp[1], out pso.copy_c_a4);
						continue;
					case "copyca3":
						decimal.TryParse(setting_sp[1], out pso.copy_c_a3);
						continue;
					case "printa4":
						decimal.TryParse(setting_sp[1], out pso.print_sw_a4);
						continue;
					case "printa3":
						decimal.TryParse(setting_sp[1], out pso.print_sw_a3);
						continue;
					case "printca4":
						decimal.TryParse(setting_sp[1], out pso.print_c_a4);
						continue;
					case "printca3":
						decimal.TryParse(setting_sp[1], out pso.print_c_a3);
						continue;
					case "scana4":
						decimal.TryParse(setting_sp[1], out pso.scan_a4);
						continue;
					case "scana3":
						decimal.TryParse(setting_sp[1], out pso.scan_a3);
						continue;
					case "fax":
						decimal.TryParse(setting_sp[1], out pso.fax);
						continue;
				}

				#endregion

			}

			return ret;
		}

		/// <summary>
		/// Starts with a single zero-priced step numbered 1.
		/// </summary>
		public PriceListObject(string listname)
		{
			name = listname;
			Prices.Add(new PriceStepObject());
			Prices[0].no = 1;
		}

		/// <summary>
		/// Works on a clone, so the caller's counters keep their values while this method folds
		/// them together.
		/// </summary>
		public decimal CalcSum(Counters counter)
		{
			Counters counter_to_calculate = counter.Clone();

			decimal ret = 0M;

			// first include job charge if wanted
			if (counter_to_calculate.Prints.TotalPages > 0)
			{
				// With FlatAdding off and both prints and scans present, only the larger of
				// PrintCharge and ScanCharge is added. Print 0.50 and scan 0.80 add 0.80, and on a
				// tie only PrintCharge is added.
				if (FlatAdding || counter_to_calculate.Scans == 0 || PrintCharge >= ScanCharge)
				{
					ret += PrintCharge;
				}
			}
			if (counter_to_calculate.Scans > 0)
			{
				if (FlatAdding || counter_to_calculate.Prints.TotalPages == 0 || PrintCharge < ScanCharge)
				{
					ret += ScanCharge;
				}
			}

			// in case of A3 allways double counter (bw -> 2 * bw; color -> 2 * color)

			// double counter
			if (this.a3_double)
			{
				// Each A3 page counts as two A4 pages: 3 A3 and 10 A4 black-and-white copies
				// become 16 A4 copies. This runs before the one-colour and print merges, so those
				// merge already doubled counts.
				counter_to_calculate.Copies.A4_sw += 2 * counter_to_calculate.Copies.A3_sw;
				counter_to_calculate.Copies.A3_sw = 0;
				counter_to_calculate.Copies.A4_1C += 2 * counter_to_calculate.Copies.A3_1C;
				counter_to_calculate.Copies.A3_1C = 0;
				counter_to_calculate.Copies.A4_Color += 2 * counter_to_calculate.Copies.A3_Color;
				counter_to_calculate.Copies.A3_Color = 0;
				counter_to_calculate.Prints.A4_sw += 2 * counter_to_calculate.Prints.A3_sw;
				counter_to_calculate.Prints.A3_sw = 0;
				counter_to_calculate.Prints.A4_Color += 2 * counter_to_calculate.Prints.A3_Color;
				counter_to_calculate.Prints.A3_Color = 0;
			}

			// no onecolour seperation, then add pages to black and white or color counter, depending on config
			if (!this.sep_1col)
			{
				// One-colour copies are priced as black-and-white when sw_1col is set, otherwise
				// as colour. Prints have no one-colour counter here.
				if (this.sw_1col)
				{
					counter_to_calculate.Copies.A4_sw += counter_to_calculate.Copies.A4_1C;
					counter_to_calculate.Copies.A3_sw += counter_to_calculate.Copies.A3_1C;
				}
				else
				{
					counter_to_calculate.Copies.A4_Color += counter_to_calculate.Copies.A4_1C;
					counter_to_calculate.Copies.A3_Color += counter_to_calculate.Copies.A3_1C;
				}
				counter_to_calculate.Copies.A4_1C = 0;
				counter_to_calculate.Copies.A3_1C = 0;
			}

			// no print separation, then add prints to copy counter
			if (!this.sep_print)
			{
				// Prints are folded into copies last, after doubling and one-colour merging, so
				// they are charged at the copy_ prices.
				counter_to_calculate.Copies += counter_to_calculate.Prints;
				counter_to_calculate.Prints.Reset();
			}

			try
			{
				// Reorders the shared Prices list in place; any exception from sorting is
				// swallowed.
				if (this.Prices.Count > 1) this.Sort();
			}
			catch { }

			// calculate the sum
			ret += this._CalcSum("copy_sw_a4", counter_to_calculate.Copies.A4_sw, this.backward, this.IntelligentDiscount);
			ret += this._CalcSum("copy_sw_a3", counter_to_calculate.Copies.A3_sw, this.backward, this.IntelligentDiscount);
			ret += this._CalcSum("copy_1c_a4", counter_to_calculate.Copies.A4_1C, this.backward, this.IntelligentDiscount);
			ret += this._CalcSum("copy_1c_a3", counter_to_calculate.Copies.A3_1C, this.backward, this.IntelligentDiscount);
			ret += this._CalcSum("copy_c_a4", counter_to_calculate.Copies.A4_Color, this.backward, this.IntelligentDiscount);
			ret += this._CalcSum("copy_c_a3", counter_to_calculate.Copies.A3_Color, this.backward, this.IntelligentDiscount);
			ret += this._CalcSum("print_sw_a4", counter_to_calculate.Prints.A4_sw, this.backward, this.IntelligentDiscount);
			ret += this._CalcSum("print_sw_a3", counter_to_calculate.Prints.A3_sw, this.backward, this.IntelligentDiscount);
			ret += this._CalcSum("print_c_a4", counter_to_calculate.Prints.A4_Color, this.backward, this.IntelligentDiscount);
			ret += this._CalcSum("print_c_a3", counter_to_calculate.Prints.A3_Color, this.backward, this.IntelligentDiscount);
			// Each counter is priced on its own. Scans use only the scan_a4 steps, so the scan_a3
			// prices play no part in this sum, and faxes use the fax steps.
			ret += this._CalcSum("scan_a4", counter_to_calculate.Scans, this.backward, this.IntelligentDiscount);
			ret += this._CalcSum("fax", counter_to_calculate.Faxes, this.backward, this.IntelligentDiscount);

			return ret;
		}

		private SortedDictionary<int, decimal> GetPriceSteps(string pricename)
		{
			return GetPriceSteps(pricename, false);
		}

		/// <summary>
		/// Collects by reflection the value of the decimal field named pricename from every step,
		/// keyed by step number and sorted ascending. An unknown name gives an empty result, and
		/// two steps with the same number make SortedDictionary.Add throw.
		/// </summary>
		private SortedDictionary<int, decimal> GetPriceSteps(string pricename, bool only_valid_prices)
		{
			SortedDictionary<int, decimal> ret = new SortedDictionary<int, decimal>();
			for (int i = 0; i < this.Prices.Count; i++)
			{
				foreach (System.Reflection.FieldInfo fi in this.Prices[i].GetType().GetFields())
				{
					if (fi.Name == pricename && fi.FieldType == typeof(decimal))
					{
						ret.Add((int)this.Prices[i].no, (decimal)fi.GetValue(this.Prices[i]));
						break;
					}
				}
			}

			// With PrintPricesAddCopies, each print price gets the copy price of the same step
			// added, for example print_c_a4 plus copy_c_a4. The inner call's name has no print_
			// prefix, so it does not recurse further.
			if (this.PrintPricesAddCopies && pricename.StartsWith("print_"))
			{
				SortedDictionary<int, decimal> copies = this.GetPriceSteps(pricename.Replace("print", "copy"));
				int[] printkeys = new int[ret.Count];
				// Keys are copied to an array so the loop does not enumerate the dictionary it
				// writes to.
				ret.Keys.CopyTo(printkeys, 0);
				foreach (int j in printkeys)
				{
					decimal copyprice;
					if (copies.TryGetValue(j, out copyprice)) ret[j] += copyprice;
				}
			}

			if (only_valid_prices)
			{
				// Zero prices are removed so _CalcSum sees only steps that charge. Keys are copied
				// first because removing entries while enumerating a SortedDictionary throws.
				int[] keys = new int[ret.Count];
				int ind = 0;
				foreach (int key in ret.Keys) { keys[ind++] = key; }

				foreach (int key in keys)
				{
					if (ret[key] == 0M)
					{
						ret.Remove(key);
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Prices one counter against the steps of one field, working from the highest step down.
		/// </summary>
		private decimal _CalcSum(string pricename, uint counter, bool backward, bool intelligent)
		{
			if (counter == 0) return 0M;

			SortedDictionary<int, decimal> price_steps = this.GetPriceSteps(pricename, true);
			if (price_steps == null || price_steps.Count == 0) return 0M;
			KeyValuePair<int, decimal>[] steps = new KeyValuePair<int, decimal>[price_steps.Count];
			int li = 0;
			foreach (KeyValuePair<int, decimal> kvp in price_steps) { steps[li++] = kvp; }

			decimal ret = 0;
			// Normal mode charges each tier for its own pages. With steps {1: 0.10, 100: 0.08} and
			// 150 pages, pages 100 to 150 cost 0.08 * 51 = 4.08, then pages 1 to 99 cost 0.10 * 99
			// = 9.90, giving 13.98 in all. Pages below the lowest step are not charged.
			for (int i = steps.Length - 1; i >= 0; i--)
			{
				// skip invalid prices (<= 0M) and calculate only when there remain pages to calculate (>= 1 page)
				if (steps[i].Value <= 0M || steps[i].Key > counter) continue;
				// backward only once
				if (backward)
				{
					// intelligent discount (calculate the next higher group when it is cheaper than the current group)
					if (intelligent && i < steps.Length - 1 && steps[i + 1].Value * steps[i + 1].Key < steps[i].Value * counter)
					{
						// With steps {1: 0.10, 100: 0.08} and 90 pages, 100 * 0.08 = 8.00 is less
						// than 90 * 0.10 = 9.00, so 8.00 is charged.
						return steps[i + 1].Value * steps[i + 1].Key;
					}
					// Backward mode charges every page at the highest step reached: with steps {1:
					// 0.10, 100: 0.08}, 150 pages cost 150 * 0.08 = 12.00.
					return steps[i].Value * counter;
				}
				// normal: foreach group: pages in this group * charge
				else
				{
					ret += steps[i].Value * (1 + counter - steps[i].Key);
					// The remaining count becomes the pages below this step's start, so lower
					// steps price only those.
					counter = (uint)(steps[i].Key - 1);
				}
			}
			return ret;
		}

		/// <summary>
		/// Sorts the PriceListObject in ascending order
		/// </summary>
		public void Sort()
		{
			// Sorts Prices in place by ascending step number.
			Prices.Sort(new Comparison<PriceStepObject>(ComparePriceStepObjects));
		}

		/// <summary>
		/// Compare method to sort PriceListObject
		/// </summary>
		/// <param name="x">The first PriceStepObject</param>
		/// <param name="y">The second PriceStepObject</param>
		/// <returns>0 if x==y, -1 if x&lt;y and 1 if x&gt;y</returns>
		public static int ComparePriceStepObjects(PriceStepObject x, PriceStepObject y)
		{
			// Null entries sort before all others.
			if (x == null)
			{
				if (y == null) return 0;
				else return -1;
			}
			else
			{
				if (y == null) return 1;
				if (x.no > y.no) return 1;
				if (x.no < y.no) return -1;
				return 0;
			}
		}

		/// <summary>
		/// Add an entry to "Prices"
		/// </summary>
		/// <param name="pricestep">The new PriceStepObject</param>
		/// <returns>-1 on error, an index on success</returns>
		public int Add(PriceStepObject pricestep)
		{
			// Rejects null, step number 0 and a number already present, returning -1. Otherwise it
			// appends, re-sorts and returns the step's new index: adding 50 to steps 1 and 100
			// returns 1.
			if (pricestep == null) return -1;
			if (pricestep.no < 1) return -1;
			foreach (PriceStepObject pso in Prices)
			{
				if (pso.no == pricestep.no) return -1;
			}
			Prices.Add(pricestep);
			Sort();
			for (int i = 0; i < Prices.Count; i++)
			{
				if (Prices[i].no == pricestep.no) return i;
			}
			return -1;
		}

		/// <summary>
		/// Add an entry to "Prices"
		/// </summary>
		/// <param name="pages">The step (no) for the PriceStepObject</param>
		/// <returns>-1 on error, an index on success</returns>
		public int Add(uint pages)
		{
			// The duplicate check is repeated by the overload it calls, and both return -1 on a
			// clash.
			if (pages < 1) return -1;
			foreach (PriceStepObject pso in Prices)
			{
				if (pso.no == pages) return -1;
			}
			PriceStepObject newobj = new PriceStepObject();
			newobj.no = pages;
			return Add(newobj);
		}

		/// <summary>
		/// Add an entry to "Prices"
		/// </summary>
		/// <param name="pages">The step (no) for the PriceStepObject</param>
		/// <param name="prices">An array whose first entry is the black and white A4 copy price</param>
		/// <returns>-1 on error, an index on success</returns>
		public int Add(uint pages, decimal[] prices)
		{
			// Only prices[0] is read, into copy_sw_a4, so the other prices of the new step stay
			// zero.
			if (prices == null) return -1;
			if (prices.Length < 1) return -1;

			foreach (PriceStepObject pso in Prices)
			{
				if (pso.no == pages) return -1;
			}
			PriceStepObject newobj = new PriceStepObject();
			newobj.no = pages;
			newobj.copy_sw_a4 = prices[0];

			Prices.Add(newobj);
			Sort();
			for (int i = 0; i < Prices.Count; i++)
			{
				if (Prices[i].no == pages) return i;
			}
			return -1;
		}

		public PriceStepObject this[uint pages]
		{
			get
			{
				// Sorts first, then returns the step with the largest number not above pages,
				// which is the tier those pages fall into: with steps 1 and 100, 150 gives step
				// 100 and 50 gives step 1. Below every step the lowest step is returned, and an
				// empty list throws.
				this.Sort();
				for (int i = Prices.Count - 1; i >= 0; i--)
				{
					if (Prices[i].no <= pages) return Prices[i];
				}
				return Prices[0];
			}
		}
	}
}
