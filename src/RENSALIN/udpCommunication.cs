/*
 * Builds, sends and decodes UDP packets for card readers at copiers. Each device operation creates
 * a udpBuffer from an IP address, a site code, a command and two selector bytes, passes it to the
 * shared udpSocket through DoPacket, and then checks DecodePacket and the reply's data length
 * before reading fields. Card data travels as a 5-byte block that CardInfo parses and rebuilds
 * through Binary, with money amounts scaled by MoneyFactor; CardTransaction extends it to a
 * 24-byte record. Overloads without a site code fall back to the SiteCode field. Authentication is
 * a two-step exchange: CreateAuthenticationPacket sends 23 non-zero random bytes, and
 * CheckAuthenticationAnswer verifies the reply against a transform of the same bytes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Net;
using System.Security.Cryptography;

namespace RENSALIN
{


    public class udpCommunication
    {
        #region constants

        /// <summary>
        /// Scale between money amounts in the decimal fields and the integers on the wire: 2.5 on a
        /// gPlus or gMinus card travels as 2500, while point-based types use a factor of 1.
        /// </summary>
        const ushort MoneyFactor = 1000;
		
		#endregion
		
		#region variables

        /// <summary>
        /// Socket that carries every request; DoPacket receives the buffer by ref, and the same
        /// variable is decoded afterwards as the reply.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private udpSocket _s;

        /// <summary>
        /// Site code used by every overload that takes no SiteCode argument, so set it before
        /// calling those overloads.
        /// </summary>
        public ushort SiteCode;

		#endregion

		#region Basic functions
		
		#region constructors
		
		/// <summary>
        /// Initializes the udpCommunication class with a preset udpSocket
		/// </summary>
        /// <param name="socket">The socket to be used</param>
        public udpCommunication(udpSocket socket)
        {
            this._s = socket;
        }
		#endregion

        /// <summary>
        /// Copies bytecount bytes starting at start into a new array; the range must lie inside
        /// bytearray or indexing throws. CardTransaction uses it to hand the first 5 bytes to the
        /// CardInfo parser.
        /// </summary>
        public static byte[] GetBytes(byte[] bytearray, int start, int bytecount)
        {
            byte[] temp = new byte[bytecount];
            for (int i = 0; i < bytecount; i++)
                temp[i] = bytearray[start + i];
            return temp;
        }
		
		#endregion

        /// <summary>
        /// Every value fits in 5 bits because the type is stored in the low 5 bits of the first
        /// card byte; bar is 31, the all-ones value for which GetCardInfo returns null.
        /// </summary>
        public enum CardTypes
        {
            None = 0,
            gMinus = 1,
            pPlus = 2,
            Program = 3,
            pMinus = 4,
            AB = 5,
            CB = 6,
            AV = 7,
            GB = 8,
            Clear = 9,
            Setup = 10,
            gPlus = 11,
            Kst = 12,
            PB = 13,
            HardwareTest = 14,
            OnlineKST = 15,
            idCard = 16,
            freeMinus = 17,
            freePlus = 18,
            PaysiPunkte = 19,
            PaysiGeld = 20,
            bar = 31
        }

		#region Static functions

		/// <summary>
		/// Return the ASCII representation for the given card type
		/// </summary>
        /// <param name="type">The card type as <see cref="CardTypes"/></param>
		/// <returns></returns>
        public static string GetInternalCardtypeID(CardTypes type)
        {
            // None, bar and any unlisted value give an empty string. Several IDs here differ from
            // GetCardTypeString's labels for the same type, so the two tables are not
            // interchangeable.
            switch (type)
            {
                case CardTypes.gMinus:
                    return "S-";
                case CardTypes.pPlus:
                    return "S+";
                case CardTypes.Program:
                    return "SP";
                case CardTypes.pMinus:
                    return "SM";
                case CardTypes.AB:
                    return "M0";
                case CardTypes.CB:
                    return "M1";
                case CardTypes.AV:
                    return "M2";
                case CardTypes.GB:
                    return "M7";
                case CardTypes.Clear:
                    return "M8";
                case CardTypes.Setup:
                    return "MP";
                case CardTypes.gPlus:
                    return "SC";
                case CardTypes.Kst:
                    return "SK";
                case CardTypes.PB:
                    return "M6";
                case CardTypes.HardwareTest:
                    return "MT";
                case CardTypes.OnlineKST:
                    return "OK";
                case CardTypes.idCard:
                    return "ID";
                case CardTypes.freeMinus:
                    return "F-";
                case CardTypes.freePlus:
                    return "F+";
                case CardTypes.PaysiPunkte:
                    return "PP";
                case CardTypes.PaysiGeld:
                    return "PG";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Reverse lookup over GetCardTypeString, not GetInternalCardtypeID: "G+" yields gPlus,
        /// while an internal ID such as "S-" matches nothing and yields None. Values are tried in
        /// ascending order and the first match wins.
        /// </summary>
        public static CardTypes GetCardType(string cardtypeid)
        {
            foreach (CardTypes test in Enum.GetValues(typeof(CardTypes)))
                if (GetCardTypeString(test) == cardtypeid)
                    return test;
            return CardTypes.None;
        }
        /// <summary>
		/// Return the description for the given card type
		/// </summary>
        /// <param name="type">The <see cref="CardTypes"/> type</param>
		/// <returns></returns>
        public static string GetCardTypeString(CardTypes type)
        {
            // Short labels that the CardInfo byte constructor stores in TypeID; GetCardType
            // inverts this table.
            switch (type)
            {
                case CardTypes.gMinus:
                    return "G-";
                case CardTypes.pPlus:
                    return "P+";
                case CardTypes.Program:
                    return "P";
                case CardTypes.pMinus:
                    return "P-";
                case CardTypes.AB:
                    return "AB";
                case CardTypes.CB:
                    return "CB";
                case CardTypes.AV:
                    return "AV";
                case CardTypes.GB:
                    return "GB";
                case CardTypes.Clear:
                    return "M8";
                case CardTypes.Setup:
                    return "S";
                case CardTypes.gPlus:
                    return "G+";
                case CardTypes.Kst:
                    return "K";
                case CardTypes.PB:
                    return "PB";
                case CardTypes.HardwareTest:
                    return "HT";
                case CardTypes.OnlineKST:
                    return "OK";
                case CardTypes.idCard:
                    return "ID";
                case CardTypes.freeMinus:
                    return "F-";
                case CardTypes.freePlus:
                    return "F+";
                case CardTypes.PaysiPunkte:
                    return "PP";
                case CardTypes.PaysiGeld:
                    return "PG";
                default:
                    return "";
            }
        }
        #endregion
        #region CardInfo :: Information about a card
        /// <summary>
        /// Contains information about a card 
        /// </summary>
        public class CardInfo
        {
            #region variables
            public CardTypes CardType;
            public uint No;
            public ushort SiteCode;
            /// <summary>
            /// Value, Remaining and Limit hold amounts in display units; for money types they are
            /// divided by MoneyFactor when read from the device and multiplied back when sent.
            /// </summary>
            public decimal Value;
            public decimal Remaining;
            public decimal Limit;
            public bool Inhibited;
            public uint CostCentre;
            /// <summary>
            /// Converts the raw value of the card 
            /// </summary>
            public int ValueAsInt32
            {
                get
                {
                    // Convert.ToInt32 rounds to the nearest integer, with ties going to even: a
                    // money Value of 1.2345 becomes 1234.5 and then 1234. Results outside the int
                    // range throw OverflowException.
                    return Convert.ToInt32(this.Value * (IsMoneyType ? MoneyFactor : 1));
                }
            }
            public int RemainingAsInt32
            {
                get
                {
                    return Convert.ToInt32(this.Remaining * (IsMoneyType ? MoneyFactor : 1));
                }
            }
            public int LimitAsInt32
            {
                get
                {
                    return Convert.ToInt32(this.Limit * (IsMoneyType ? MoneyFactor : 1));
                }
            }
            public string PIN_Code = "";
            public string TypeID = "";
            #endregion
            #region overrides

            /// <summary>
            /// Joins the number, TypeID, the cost centre for cost-centre types or the Value
            /// otherwise, and the site code with semicolons: a Kst card 12 with cost centre 7 and
            /// site 300 gives "No=12;K;KST=7;SiteCode=300". Money values use the culture's currency
            /// format.
            /// </summary>
            public string ToString()
            {
                return String.Join(";", 
                new string[]{
                    "No=" + No,
                    TypeID,
                    IsCostCentre ? "KST=" + CostCentre.ToString() : "Value=" + (IsMoneyType ? Value.ToString("C") : Value.ToString()),
                    "SiteCode=" + SiteCode
					});
            }

            #endregion

            public CardInfo()
            {
            }

            /// <summary>
            /// Parses the 5-byte card block; data of any other length leaves every field at its
            /// default, with CardType None and an empty TypeID.
            /// </summary>
            public CardInfo(byte[] data)
            {
                if (data.Length != 5)
                    return;
                // The low 5 bits hold the type, and the top 3 bits select which of the layouts
                // below applies.
                this.CardType = (CardTypes)(data[0] & 31);
                this.TypeID = GetCardTypeString(this.CardType);
                if (data[0] >> 5 == 0)
                {
                    // First layout: the 18-bit number uses bytes 1 and 2 plus the top two bits of
                    // byte 4, and the 14-bit site code uses byte 3 plus the low six bits of byte
                    // 4. Example: bytes 0x70, 0x11, 0x2C, 0x41 give No 0x11170 = 70000 and
                    // SiteCode 0x12C = 300.
                    this.No = (UInt32)(data[1] | (data[2] << 8) | ((data[4] & 0xC0) << 10));
                    this.SiteCode = (UInt16)((data[3]) | ((data[4] & 0x3F) << 8));
                }
                else if (data[0] >> 5 == 1)
                {
                    // Second layout: a full 32-bit little-endian number with no site code. Any
                    // other top-bit value leaves No and SiteCode at zero.
                    this.No = (UInt32)(data[1] | (data[2] << 8) | (data[3] << 16) | (data[4] << 24));
                }
            }

            /// <summary>
            /// Inverse of the byte constructor. Most types get layout 0, with the number cut to 18
            /// bits and the site code to 14 bits; idCard gets bit 5 set in byte 0 and the full
            /// 32-bit number. No 70000 with SiteCode 300 yields 0x70, 0x11, 0x2C, 0x41 after the
            /// type byte.
            /// </summary>
            public byte[] Binary
            {
                get
                {
                    if (IsHoerType)
                        return new byte[] { (byte)this.CardType, (byte)(this.No & 0xFF), (byte)((this.No >> 8) & 0xFF), (byte)(this.SiteCode & 0xFF), (byte)(((this.SiteCode >> 8) & 0x3F) + (((this.No >> 16) & 0x3) << 6)) };
                    else
                        return new byte[] { (byte)(((byte)this.CardType) | (1 << 5)), (byte)(this.No & 0xFF), (byte)((this.No >> 8) & 0xFF), (byte)((this.No >> 16) & 0xFF), (byte)((this.No >> 24) & 0xFF) };
                }
            }

            #region Properties

            /// <summary>
            /// Types whose amount grows on use (gPlus, pPlus, Kst). This picks the subcommand in
            /// SubCardValue, the direction in TestCharge and the flag passed to udpBuffer.GetValue.
            /// </summary>
            public bool IsChargeDirectionUp
            {
                get
                {
                    return CardType == CardTypes.gPlus || CardType == CardTypes.pPlus || CardType == CardTypes.Kst;
                }
            }

            /// <summary>
            /// Only gPlus and gMinus carry money; every MoneyFactor scaling in this file depends on
            /// this check.
            /// </summary>
            public bool IsMoneyType
            {
                get
                {
                    return CardType == CardTypes.gPlus || CardType == CardTypes.gMinus;
                }
            }

            /// <summary>
            /// Every type except idCard, None and bar included, uses the 5-byte layout that carries
            /// a site code.
            /// </summary>
            public bool IsHoerType
            {
                get
                {
                    return !(CardType == CardTypes.idCard);
                }
            }

            /// <summary>
            /// Types that ChangeCardValue accepts for add and subtract; all other types may only be
            /// set. It also decides the chip card label in sPayment.
            /// </summary>
            public bool IsCustomerCard
            {
                get
                {
                    return CardType == CardTypes.gPlus || CardType == CardTypes.gMinus || CardType == CardTypes.pPlus || CardType == CardTypes.pMinus ||
                        CardType == CardTypes.freePlus || CardType == CardTypes.freeMinus || CardType == CardTypes.Kst || CardType == CardTypes.idCard ||
                        CardType == CardTypes.PaysiGeld || CardType == CardTypes.PaysiPunkte || CardType == CardTypes.Program;
                }
            }

            /// <summary>
            /// Cost-centre types, for which ToString shows CostCentre instead of Value.
            /// </summary>
            public bool IsCostCentre
            {
                get
                {
                    return CardType == CardTypes.Kst || CardType == CardTypes.OnlineKST;
                }
            }

            #endregion
        }
        #endregion
        #region CardTransaction
        /// <summary>
        /// Contains information about a transaction
        /// </summary>
        public class CardTransaction : CardInfo
        {
            public DateTime TransactionTime;
            public uint TransactionNo;
            public ushort ArticleCode;
            public CardAction cardAction;
            public ushort DeviceNo;
            public IPAddress DeviceIP;
            /// <summary>
            /// Old and new values and remaining amounts in display units, already divided by
            /// MoneyFactor for money types.
            /// </summary>
            public decimal dValueOld;
            public decimal dValueNew;
            public decimal dRemainOld;
            public decimal dRemainNew;

            public enum CardAction
            {
                /// <summary>
                /// Card was returned
                /// </summary>
                CardReturned = 0,
                /// <summary>
                /// Card retained because card is empty
                /// </summary>
                RetainEmptyCard = 1,
                /// <summary>
                /// Card retained because card is blocked
                /// </summary>
                RetainBlockedCard = 2,
                /// <summary>
                /// Card returned because card is blocked
                /// </summary>
                RejectedBlockedCard = 3,
            }

            /// <summary>
            /// The time defaults to creation time; the byte constructor replaces it with the time
            /// stored in the record.
            /// </summary>
            public CardTransaction()
            {
                this.TransactionTime = DateTime.Now;
            }

            /// <summary>
            /// Unit label for output: money types get the currency code, and all other types get
            /// the points label.
            /// </summary>
            public string sUnit
            {
                get
                {
                    return IsMoneyType ? "EUR" : "Punkte";
                }
            }

            /// <summary>
            /// Cost-centre types are checked first, then bar, then any customer card type; anything
            /// else is labelled unknown.
            /// </summary>
            public string sPayment
            {
                get
                {
                    switch (CardType)
                    {
                        case CardTypes.Kst:
                        case CardTypes.OnlineKST:
                            return "Kostenstelle";
                        case CardTypes.bar:
                            return "bar";
                        default:
                            if (IsCustomerCard)
                                return "Chipkarte";
                            
                            return "unknown";
                    }
                }
            }

            /// <summary>
            /// Parses the 24-byte record: card bytes 0 to 4, old value 5 to 7, new value 8 to 10,
            /// cost centre or remaining amounts 11 to 14, article code 15 to 16, transaction number
            /// and action 17 to 19, and time 20 to 23.
            /// </summary>
            public CardTransaction(byte[] data)
                : base(udpCommunication.GetBytes(data, 0, 5))
            {
                // The 3-byte values are divided by MoneyFactor for money types; the direction flag
                // passed to GetValue depends on the type parsed by the base constructor, which
                // runs first.
                this.dValueOld = (decimal)udpBuffer.GetValue(data, 5, 3, !IsChargeDirectionUp) / (IsMoneyType ? MoneyFactor : 1);
                this.dValueNew = (decimal)udpBuffer.GetValue(data, 8, 3, !IsChargeDirectionUp) / (IsMoneyType ? MoneyFactor : 1);
                // For these three types, bytes 11 to 14 hold a 4-byte cost centre; for every other
                // type they hold the old and new remaining amounts, 2 bytes each.
                if (this.CardType == CardTypes.Kst || this.CardType == CardTypes.OnlineKST || this.CardType == CardTypes.idCard)
                {
                    this.CostCentre = (uint)udpBuffer.GetData(data, 11, 4);
                }
                else
                {
                    this.dRemainOld = (decimal)udpBuffer.GetValue(data, 11, 2, !IsChargeDirectionUp) / (IsMoneyType ? MoneyFactor : 1);
                    this.dRemainNew = (decimal)udpBuffer.GetValue(data, 13, 2, !IsChargeDirectionUp) / (IsMoneyType ? MoneyFactor : 1);
                }
                this.TransactionTime = udpBuffer.GetDateTime(data, 20, 4);
                // The transaction number has 17 bits: bytes 17 and 18 plus bit 0 of byte 19. The
                // mask drops the action bits that share byte 19.
                this.TransactionNo = (UInt32)(udpBuffer.GetData(data, 17, 3) & 0x1FFFF);
                this.ArticleCode = (UInt16)udpBuffer.GetData(data, 15, 2);
                // The action sits in bits 5 to 7 of byte 19; values outside the enum are kept as
                // plain numbers.
                this.cardAction = (CardAction)((data[19] >> 5) & 7);
            }

            #region overrides

            /// <summary>
            /// Rebuilds the 24-byte record in the layout the byte constructor reads. The
            /// decimal-to-uint casts truncate toward zero and throw OverflowException for negative
            /// amounts. Only the low 3 bytes of a value and 2 bytes of a remaining amount are
            /// written, so a remaining amount of 70000 points comes out as 70000 &amp; 0xFFFF =
            /// 4464.
            /// </summary>
            public byte[] Binary
            {
                get
                {
                    byte[] bytes = new byte[24];
                    Array.Copy(base.Binary, bytes, 5);
                    decimal i = this.dValueOld * (IsMoneyType ? MoneyFactor : 1);
                    bytes[5] = ((byte)((uint)i & 255));
                    bytes[6] = ((byte)((uint)i >> 8 & 255));
                    bytes[7] = ((byte)((uint)i >> 16 & 255));
                    i = this.dValueNew * (IsMoneyType ? MoneyFactor : 1);
                    bytes[8] = ((byte)((uint)i & 255));
                    bytes[9] = ((byte)((uint)i >> 8 & 255));
                    bytes[10] = ((byte)((uint)i >> 16 & 255));
                    // Only OnlineKST writes the 4-byte cost centre here; every other type writes
                    // the two remaining amounts.
                    if (this.CardType == CardTypes.OnlineKST)
                    {
                        bytes[11] = ((byte)(this.CostCentre & 255));
                        bytes[12] = ((byte)(this.CostCentre >> 8 & 255));
                        bytes[13] = ((byte)(this.CostCentre >> 16 & 255));
                        bytes[14] = ((byte)(this.CostCentre >> 24 & 255));
                    }
                    else
                    {
                        i = this.dRemainOld * (IsMoneyType ? MoneyFactor : 1);
                        bytes[11] = ((byte)((uint)i & 255));
                        bytes[12] = ((byte)((uint)i >> 8 & 255));
                        i = this.dRemainNew * (IsMoneyType ? MoneyFactor : 1);
                        bytes[13] = ((byte)((uint)i & 255));
                        bytes[14] = ((byte)((uint)i >> 8 & 255));
                    }
                    bytes[15] = (byte)((this.ArticleCode & 255));
                    bytes[16] = (byte)((this.ArticleCode >> 8 & 255));
                    bytes[17] = ((byte)((uint)this.TransactionNo & 255));
                    bytes[18] = ((byte)((uint)this.TransactionNo >> 8 & 255));
                    // Byte 19 packs bit 16 of the transaction number into bit 0 and the card
                    // action into bits 5 to 7, so transaction number bits above 16 are dropped.
                    bytes[19] = (byte)(((uint)((uint)this.TransactionNo >> 16 & 1) + ((uint)((uint)this.cardAction << 5))));
                    Array.Copy(udpBuffer.GetPacketDateTime(this.TransactionTime, 4), 0, bytes, 20, 4);
                    return bytes;
                }
            }

            /// <summary>
            /// Appends value, remaining and action fields to the card summary; money amounts use
            /// the culture's currency format.
            /// </summary>
            public string ToString()
            {
                return String.Join(";", new string[] {
                    base.ToString(),
                    "OldValue=" + dValueOld.ToString(IsMoneyType ? "C" : ""),
				    "NewValue=" + dValueNew.ToString(IsMoneyType ? "C" : ""),
				    "OldRemaining=" + dRemainOld.ToString(IsMoneyType ? "C" : ""),
				    "NewRemaining=" + dRemainNew.ToString(IsMoneyType ? "C" : ""),
				    "CardAction=" + cardAction.ToString(),
                    "CardTransactionNo=" + this.TransactionNo
					});
            }

            #endregion
        }
        #endregion
        #region CardErrorInfo :: Information about a card error
        /// <summary>
        /// Immutable pair of message and code built by GetCardErrorInfo.
        /// </summary>
        public class CardErrorInfo
        {
            #region variables


            private string _text;
            public string Text
            {
                get { return _text; }
            }

            private uint _code;
            public uint Code
            {
                get { return _code; }
            }

            #endregion

            public CardErrorInfo(string text, uint code)
            {
                this._text = text;
                this._code = code;
            }
        }

        #endregion
        #region DeviceAuthentificationInfo :: Information about an authenticated device
        /// <summary>
        /// Immutable result of a successful check in CheckAuthenticationAnswer, which signals
        /// failure with null instead.
        /// </summary>
        public class DeviceAuthentificationInfo
        {
            #region variables

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private uint _protver;
            public uint ProtocolVersion
            {
                get { return _protver; }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private uint _decpos;
            public uint DecimalPositions
            {
                get { return _decpos; }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private string _mac;
            public string MAC_Address
            {
                get { return _mac; }
            }

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private uint _no;
            public uint DeviceNo
            {
                get { return _no; }
            }
            #endregion
            public DeviceAuthentificationInfo(uint protocolversion, uint decimalpositions, string macaddress, uint deviceno)
            {
                this._protver = protocolversion;
                this._decpos = decimalpositions;
                this._mac = macaddress;
                this._no = deviceno;
            }
        }
        #endregion
        
        #region Copier related functions
		#region Copier CardInfo function
		
		/// <summary>
		/// Retrieves the current card info of the card inserted at the copier with the IP address <paramref name="ip"/>
		/// </summary>
		/// <param name="ip">The IP address of the copier the card is inserted at</param>
		/// <returns>Returns the information of the card as CardInfo or null if no card was detected</returns>
        public CardInfo GetCardInfo(IPAddress ip)
        {
            return GetCardInfo(ip, this.SiteCode);
        }

		/// <summary>
		/// Sends a READ request under the given site code. It returns null on a transport or decode
		/// failure, on a reply that is not 10 data bytes, or when no card is present. The 10 bytes
		/// are 5 card bytes, a 3-byte value and two type characters.
		/// </summary>
		public CardInfo GetCardInfo(IPAddress ip, ushort SiteCode)
        {
            udpBuffer p = new udpBuffer(ip, SiteCode, udpCommand.READ, 0xE0, 1);
            if (!this._s.DoPacket(ref p))
                return null;
            if (!p.DecodePacket())
                return null;
            if (p.DataLength != 10)
                return null;
            // Type bits all set (31, the bar value) mean no card is present.
            if ((p.buffer[p.DataStart] & 0x1f) == 0x1f)
                return null;
            CardInfo temp = new CardInfo(p.GetDataBytes(0, 5));
            // Bytes 8 and 9 are two ASCII characters that replace the TypeID the card-byte
            // constructor derived.
            temp.TypeID = ((char)p.GetData(8, 1)) + "" + ((char)p.GetData(9, 1));
            // Raw 2500 gives 2.5 on a gMinus card and 2500 on a pMinus card.
            temp.Value = (decimal)p.GetData(5, 3) / (temp.IsMoneyType ? MoneyFactor : 1);
            return temp;
        }
        #endregion
        #region Copier transaction functions

        /// <summary>
        /// Shared path for set, add and subtract. It packs the 5 card bytes and a 3-byte amount
        /// into an 8-byte WRIT request, sends it, and parses the returned card bytes and value into
        /// a new CardInfo. It returns null for rejected input or a failed exchange, returns a
        /// marked copy when the device replies with an error text, and throws when an add or
        /// subtract leaves the value unchanged.
        /// </summary>
        private CardInfo ChangeCardValue(IPAddress ip, ushort SiteCode, CardInfo cardinfo, decimal value, byte subcommand)
        {
            if (cardinfo == null) return null;
            if (cardinfo.CardType == CardTypes.None) return null;
            // A zero amount is refused for add and subtract but allowed for set, so a card can
            // still be set to zero.
            if (subcommand != 0x21 && value == 0) return null;

            udpBuffer p = new udpBuffer(ip, SiteCode, udpCommand.WRIT, 0xE0, subcommand);
            if (cardinfo.IsCustomerCard)
            {
                p.SetData(0, cardinfo.Binary);
                // The amount is scaled, truncated to uint and cut to 24 bits: 20000 money units
                // become 20000000 & 0xFFFFFF = 3222784. A negative amount throws OverflowException
                // in the cast.
                p.SetData(5, (uint)(value * (cardinfo.IsMoneyType ? MoneyFactor : 1)) & 0xFFFFFF);
                p.DataLength = 8;
            }
            else
            {
                if (subcommand != 0x21) // only "set" subcommand allowed for card types like ID
                    return null;
                p.SetData(0, cardinfo.Binary);
                p.SetData(5, (uint)(value * (cardinfo.IsMoneyType ? MoneyFactor : 1)) & 0xFFFFFF);
                p.DataLength = 8;
            }
            if (!this._s.DoPacket(ref p))
                return null;
            if (!p.DecodePacket())
                return null;
            // A valid reply is either 5 card bytes plus a 3-byte value, or a 5-character text.
            if (p.DataLength != 8 && p.DataLength != 5)
                return null;
            if (p.DataLength == 5 && p.GetDataString(0).Equals("ERROR"))
                return new CardInfo(cardinfo.Binary) { Value = -999999.99M };
            CardInfo temp = new CardInfo(p.GetDataBytes(0, 5));
            temp.TypeID = udpCommunication.GetCardTypeString(temp.CardType);
            temp.Value = (decimal)p.GetData(5, 3) / (temp.IsMoneyType ? MoneyFactor : 1);
            // The comparison uses the Value of the passed cardinfo, not the amount sent, so a set
            // request is never treated as a failure here.
            if (temp.Value == cardinfo.Value && subcommand != 0x21)
                throw new Exception("Value of card could not be changed (card value=" + cardinfo.Value + " / change value=" + value + ")");
            return temp;
        }

        /// <summary>
        /// Sets the card to its own current Value under the default site code.
        /// </summary>
        public CardInfo SetCardValue(IPAddress ip, CardInfo cardinfo)
        {
            return SetCardValue(ip, this.SiteCode, cardinfo, cardinfo.Value);
        }

        public CardInfo SetCardValue(IPAddress ip, CardInfo cardinfo, decimal set_value)
        {
            return SetCardValue(ip, this.SiteCode, cardinfo, set_value);
        }

        public CardInfo SetCardValue(IPAddress ip, ushort SiteCode, CardInfo cardinfo, decimal set_value)
        {
            return ChangeCardValue(ip, SiteCode, cardinfo, set_value, 0x21);
        }

        public CardInfo SubCardValue(IPAddress ip, CardInfo cardinfo)
        {
            return SubCardValue(ip, this.SiteCode, cardinfo, cardinfo.Value);
        }

        public CardInfo SubCardValue(IPAddress ip, CardInfo cardinfo, decimal sub_value)
        {
            return SubCardValue(ip, this.SiteCode, cardinfo, sub_value);
        }

        public CardInfo SubCardValue(IPAddress ip, ushort SiteCode, CardInfo cardinfo, decimal sub_value)
        {
            // Charge-up cards (gPlus, pPlus, Kst) are sent the same subcommand as AddCardValue
            // uses, and other cards get 0x22; subtracting 5 from a pPlus card therefore sends 0x23
            // with amount 5.
            return ChangeCardValue(ip, SiteCode, cardinfo, sub_value, (byte)(cardinfo.IsChargeDirectionUp ? 0x23 : 0x22));
        }

        public CardInfo AddCardValue(IPAddress ip, CardInfo cardinfo)
        {
            return AddCardValue(ip, this.SiteCode, cardinfo, cardinfo.Value);
        }

        public CardInfo AddCardValue(IPAddress ip, CardInfo cardinfo, decimal add_value)
        {
            return AddCardValue(ip, this.SiteCode, cardinfo, add_value);
        }

        public CardInfo AddCardValue(IPAddress ip, ushort SiteCode, CardInfo cardinfo, decimal add_value)
        {
            return ChangeCardValue(ip, SiteCode, cardinfo, add_value, 0x23);
        }

        #endregion
        #region Copier misc functions

        public decimal TestCharge(IPAddress ip, CardInfo cardinfo, decimal sub_value)
        {
            return TestCharge(ip, this.SiteCode, cardinfo, sub_value);
        }

        /// <summary>
        /// Computes the result locally without contacting the device: 10 on a gMinus card minus 2
        /// gives 8, while the same call on a gPlus card gives 12.
        /// </summary>
        public decimal TestCharge(IPAddress ip, ushort SiteCode, CardInfo cardinfo, decimal sub_value)
        {
            if (!cardinfo.IsChargeDirectionUp)
            {
                return cardinfo.Value - sub_value;
            }
            else
            {
                return cardinfo.Value + sub_value;
            }
        }

        public bool ReturnCard(IPAddress ip)
        {
            return ReturnCard(ip, this.SiteCode);
        }

        /// <summary>
        /// Succeeds only when the 2-byte reply reads OK; transport, decode or length failures give
        /// false.
        /// </summary>
        public bool ReturnCard(IPAddress ip, ushort SiteCode)
        {
            udpBuffer p = new udpBuffer(ip, SiteCode, udpCommand.WRIT, 0xE0, 0x41);
            if (!this._s.DoPacket(ref p))
                return false;
            if (!p.DecodePacket())
                return false;
            if (p.DataLength != 2)
                return false;
            return p.GetDataString(0).Equals("OK");
        }

        /// <summary>
        /// Splits a combined selector into its high and low bytes: 0xE012 becomes group 0xE0 and
        /// command 0x12.
        /// </summary>
        public IPAddress GetIPAddress(IPAddress ip, ushort grp_com)
        {
            return GetIPAddress(ip, this.SiteCode, (byte)((grp_com >> 8) & 0xFF), (byte)(grp_com & 0xFF));
        }

        public IPAddress GetIPAddress(IPAddress ip, byte grp, byte com)
        {
            return GetIPAddress(ip, this.SiteCode, grp, com);
        }

        /// <summary>
        /// Reads a 4-byte address; a reply of any other length gives null.
        /// </summary>
        public IPAddress GetIPAddress(IPAddress ip, ushort SiteCode, byte grp, byte com)
        {
            udpBuffer p = new udpBuffer(ip, SiteCode, udpCommand.READ, grp, com);
            if (!this._s.DoPacket(ref p))
                return null;
            if (!p.DecodePacket())
                return null;
            if (p.DataLength != 4)
                return null;
            return new IPAddress(p.GetDataBytes(0, 4));
        }

        public IPAddress SetIPAddress(IPAddress ip, ushort grp_com, IPAddress value)
        {
            return SetIPAddress(ip, this.SiteCode, (byte)((grp_com >> 8) & 0xFF), (byte)(grp_com & 0xFF), value);
        }

        public IPAddress SetIPAddress(IPAddress ip, byte grp, byte com, IPAddress value)
        {
            return SetIPAddress(ip, this.SiteCode, grp, com, value);
        }

        /// <summary>
        /// Writes the bytes of value and returns the address the device sends back, which a caller
        /// can compare with value. A null value returns null without sending anything.
        /// </summary>
        public IPAddress SetIPAddress(IPAddress ip, ushort SiteCode, byte grp, byte com, IPAddress value)
        {
            if (value == null)
                return null;
            udpBuffer p = new udpBuffer(ip, SiteCode, udpCommand.WRIT, grp, com, 0);
            p.SetData(0, value.GetAddressBytes());
            p.DataLength = 4;
            if (!this._s.DoPacket(ref p))
                return null;
            if (!p.DecodePacket())
                return null;
            if (p.DataLength != 4)
                return null;
            return new IPAddress(p.GetDataBytes(0, 4));
        }

        #endregion
        #region Errorhandling functions

        public CardErrorInfo GetCardErrorInfo(IPAddress ip)
        {
            return GetCardErrorInfo(ip, this.SiteCode);
        }

        /// <summary>
        /// Sends a WRIT request and turns the first reply byte into a message. Null means the
        /// exchange or decoding failed.
        /// </summary>
        public CardErrorInfo GetCardErrorInfo(IPAddress ip, ushort SiteCode)
        {
            udpBuffer p = new udpBuffer(ip, SiteCode, udpCommand.WRIT, 0xE0, 0x0F);
            if (!this._s.DoPacket(ref p))
                return null;
            if (!p.DecodePacket())
                return null;
            // A 4-byte reply means no error, whatever it contains.
            if (p.DataLength == 4)
                return new CardErrorInfo("No Error", 0);
            uint c = (uint)p.GetData(0, 1);
            switch (c)
            {
                case (0x01):
                    return new CardErrorInfo("Unknown card", c);
                case (0x02):
                    return new CardErrorInfo("Card defect", c);
                case (0x03):
                    return new CardErrorInfo("Wrong site code", c);
                case (0x04):
                    // Codes 0x04, 0x0B and 0x0C include the 4-byte number from data bytes 1 to 4;
                    // 0x0C also includes the 2-byte device number from bytes 5 and 6.
                    return new CardErrorInfo("Wrong card (" + p.GetData(1, 4) + ")", c);
                case (0x0B):
                    return new CardErrorInfo("Card " + p.GetData(1, 4) + " blocked ", c);
                case (0x0C):
                    return new CardErrorInfo("Card " + p.GetData(1, 4) + " empty-marked at device " + p.GetData(5, 2), c);
                default:
                    // Unrecognized codes are reported with code 0xFFFF, not the received code.
                    return new CardErrorInfo("Unknown error", 0x0000FFFF);
            }
        }
		#endregion

		#region Authentication functions

		/// <summary>
		/// Creates the authentication packet that can be used with DoPacket to authenticate a device
		/// </summary>
		/// <param name="ip">The IP address of the device to be authenticated</param>
		/// <param name="randombytes">A ref byte[] with 23 bytes that only contain numbers greater null, if given</param>
		/// <returns>Returns a valid udpBuffer with <see cref="udpBuffer.isReady"/> set to true</returns>
        public udpBuffer GetAuthenticationPacket(IPAddress ip, ref byte[] randombytes)
        {
            return CreateAuthenticationPacket(ip, this.SiteCode, ref randombytes);
        }

        /// <summary>
        /// A null randombytes is replaced by 23 fresh non-zero bytes and handed back through ref,
        /// because CheckAuthenticationAnswer needs the same bytes to verify the reply.
        /// </summary>
        public udpBuffer CreateAuthenticationPacket(IPAddress ip, ushort SiteCode, ref byte[] randombytes)
        {
            if (randombytes == null)
            {
                randombytes = new byte[23];
                RNGCryptoServiceProvider r = new RNGCryptoServiceProvider();
                r.GetNonZeroBytes(randombytes);
            }
            if (randombytes.Length != 23)
                throw new Exception("Length of random is not 23 (length = " + randombytes.Length + ")");
            for (int i = 0; i < 23; i++)
                if (randombytes[i] == 0)
                    throw new Exception("All random bytes must be greather than zero. We suggest use of System.Security.Cryptography.RNGCryptoServiceProvider().GetNonZeroBytes()");
            // Request data: byte 0 is 1 and bytes 1 to 23 are the random bytes, 24 in total. The
            // random bytes go straight into the raw buffer at DataStart + 1, which is data offset
            // 1.
            udpBuffer p = new udpBuffer(ip, SiteCode, udpCommand.READ, 0, 5);
            randombytes.CopyTo(p.buffer, p.DataStart + 1);
            p.SetData(0, (byte)1);
            p.DataLength = 24;
            return p;
        }

        public DeviceAuthentificationInfo CheckAuthenticationAnswer(IPAddress ip, byte[] randombytes, udpBuffer answer)
        {
            return CheckAuthenticationAnswer(ip, this.SiteCode, randombytes, answer);
        }

        /// <summary>
        /// Verifies the reply to CreateAuthenticationPacket against the random bytes that were
        /// sent. The first data byte selects the check; a reply that is not 24 data bytes, an
        /// unknown protocol or any mismatch gives null.
        /// </summary>
        public DeviceAuthentificationInfo CheckAuthenticationAnswer(IPAddress ip, ushort SiteCode, byte[] randombytes, udpBuffer answer)
        {
            if (answer.DataLength != 24)
                return null;
            byte[] bs = new byte[23];
            // bs is a copy, so the caller's randombytes is not changed; an array longer than 23
            // bytes makes CopyTo throw.
            randombytes.CopyTo(bs, 0);
            int proto = answer.GetData(0, 1);
            // Protocol 1: every random byte is XORed with 90 and its nibbles swapped, and all 23
            // must match data bytes 1 to 23. Example: 0x01 XOR 0x5A = 0x5B, which swaps to 0xB5.
            if (proto == 1)
            {
                for (int i = 0; i < 23; i++)
                {
                    bs[i] = (byte)(bs[i] ^ 90);
                    bs[i] = (byte)((bs[i] << 4) + (bs[i] >> 4));
                }
                for (int i = 1; i <= 23; i++)
                {
                    if (bs[i - 1] != answer.buffer[answer.DataStart + i])
                        return null;
                }
                // Protocol 1 replies carry no device details, so fixed values are returned.
                return new DeviceAuthentificationInfo(2, 3, "NoMAC", 0);
            }
            else if (proto == 2)
            {
                // Protocol 2 transforms only the first 13 bytes this way; bytes 13 to 22 stay raw
                // for the unmasking below.
                for (int i = 0; i <= 12; i++)
                {
                    bs[i] = (byte)(bs[i] ^ 90);
                    byte bsLow = (byte)(bs[i] >> 4);
                    byte bsHigh = (byte)(bs[i] << 4);
                    bs[i] = (byte)(bsLow + bsHigh);
                }
                for (int i = 14; i <= 23; i++)
                {
                    // Data bytes 14 to 23 are unmasked in place by subtracting raw random bytes 13
                    // to 22, with byte wraparound. This changes the answer buffer itself, so
                    // fields read afterwards come from the unmasked bytes.
                    answer.buffer[answer.DataStart + i] -= bs[i - 1];
                }
                // Only bytes 1 to 13 are compared; the unmasked bytes 14 to 23 carry device
                // details.
                for (int i = 1; i <= 13; i++)
                {
                    if (bs[i - 1] != answer.buffer[answer.DataStart + i])
                        return null;
                }
                // Decimal positions come from byte 14, the protocol version from 15, six MAC bytes
                // from 16 to 21 as hex text, and the device number from bytes 22 and 23.
                return new DeviceAuthentificationInfo((uint)answer.GetData(15, 1), (uint)answer.GetData(14, 1), Tools.ConvertToHexString(answer.GetDataBytes(16, 6)), (uint)answer.GetData(22, 2));
            }
            return null;
        }

        public DeviceAuthentificationInfo AuthenticateDevice(IPAddress ip, ref byte[] randombytes)
        {
            return AuthenticateDevice(ip, this.SiteCode, ref randombytes);
        }

        /// <summary>
        /// Full round trip: builds the request, sends it over the shared socket and checks the
        /// reply that DoPacket leaves in p. A null randombytes is filled in and returned to the
        /// caller.
        /// </summary>
        public DeviceAuthentificationInfo AuthenticateDevice(IPAddress ip, ushort SiteCode, ref byte[] randombytes)
        {
            udpBuffer p = CreateAuthenticationPacket(ip, SiteCode, ref randombytes);
            if (!this._s.DoPacket(ref p))
                return null;
            return CheckAuthenticationAnswer(ip, SiteCode, randombytes, p);
        }

        #endregion
        #endregion
    }
}
