/*
 * Describes the database layout in code: DB_Help extends DataBase and holds one instance of each
 * nested TableDefinition subclass (customers, addresses, persons, accounts), whose field
 * initializers build the table and column definitions through SetTableName and NewColumn. The
 * nested Account class is separate from the tables. It turns a card number, card type, site code
 * and sequence number into a single account ID string and parses that string back, using
 * udpCommunication to map card types to and from their text form.
 */
using RENSALIN;
using System;

namespace RENSALIN
{
    public class DB_Help : RENSALIN.DataBase
    {
        /// <summary>
        /// Captures the reference held by Global.lng when this object is built; assigning a new
        /// object to Global.lng later does not update this field.
        /// </summary>
        Language lng = Global.lng;

        /// <summary>
        /// Created eagerly with DB_Help, so every column definition exists as soon as the database
        /// helper does.
        /// </summary>
        public TableCustomer _tCustomer = new TableCustomer();
        /// <summary>
        /// Each ColumnDefinition comes from NewColumn with two strings and a ColumnType; VarChar,
        /// Char and Decimal columns in the other tables pass extra numeric sizes.
        /// </summary>
        public class TableCustomer : TableDefinition
        {
            public string TableName = SetTableName("CustomerTable", "customers");
            public ColumnDefinition cID = NewColumn("ColCustID", "id", ColumnType.ID);
            public ColumnDefinition cCustNo = NewColumn("ColCustNo", "custno", ColumnType.Text);
            public ColumnDefinition cMatchCode = NewColumn("ColMatchCode", "match", ColumnType.Text);
            public ColumnDefinition CMemo = NewColumn("ColMemo", "memo", ColumnType.Text);
            public ColumnDefinition cProdGroup = NewColumn("ColProdGroup", "product", ColumnType.Text);
            public ColumnDefinition cPriceGroup = NewColumn("ColPriceGroup", "price", ColumnType.Text);

            /// <summary>
            /// The index list names the C# fields (cCustNo, cMatchCode), not the second strings
            /// given to NewColumn; keep it in step if a field is renamed. This table sets no
            /// IndexName.
            /// </summary>
            public string IndexColumns = "cCustNo,cMatchCode";
        }

        public TableAddresses _tAddresses = new TableAddresses();
        public class TableAddresses : TableDefinition
        {
            public string TableName = SetTableName("AddressTable", "addresses");
            public ColumnDefinition cID = NewColumn("ColID", "id", ColumnType.ID);
            /// <summary>
            /// A fixed-length text column of 10, unlike cID, which uses ColumnType.ID.
            /// </summary>
            public ColumnDefinition cCustID = NewColumn("CustID", "custid", ColumnType.VarChar, 10);
            public ColumnDefinition cName = NewColumn("ColName", "name", ColumnType.Text);
            public ColumnDefinition cStreet = NewColumn("ColStreet", "street", ColumnType.Text);
            public ColumnDefinition cPostCode = NewColumn("ColPostCode", "postcode", ColumnType.VarChar, 10);
            public ColumnDefinition cCity = NewColumn("ColCity", "city", ColumnType.Text);
            public ColumnDefinition cCountry = NewColumn("ColCountry", "country", ColumnType.Text);
            public ColumnDefinition cMemo = NewColumn("ColMemo", "memo", ColumnType.Text);
            public ColumnDefinition cPhone = NewColumn("ColPhone", "phone", ColumnType.Text);
            public ColumnDefinition cFax = NewColumn("ColFax", "fax", ColumnType.Text);
            public ColumnDefinition cWeb = NewColumn("ColWeb", "web", ColumnType.Text);
            public ColumnDefinition cMail = NewColumn("ColMail", "email", ColumnType.Text);

            public string IndexName = "IDX_ADDR";
            /// <summary>
            /// Comma-separated field names with no spaces, indexed under IDX_ADDR.
            /// </summary>
            public string IndexColumns = "cID,cCustID";
        }

        public TablePersons _tPersons = new TablePersons();
        public class TablePersons : TableDefinition
        {
            public string TableName = SetTableName("PersonTable", "persons");
            public ColumnDefinition cID = NewColumn("ColID", "id", ColumnType.ID);
            /// <summary>
            /// Stores the address row id as an Integer8 column, which links a person to an entry in
            /// TableAddresses.
            /// </summary>
            public ColumnDefinition cAddrID = NewColumn("ColArtCode", "adrid", ColumnType.Integer8);
            public ColumnDefinition cTitle = NewColumn("ColArtCode", "title", ColumnType.Text);
            public ColumnDefinition cFirstName = NewColumn("ColFirstName", "firstname", ColumnType.Text);
            public ColumnDefinition cSurname = NewColumn("ColSurname", "surname", ColumnType.Text);
            public ColumnDefinition cPhone1 = NewColumn("ColPhone1", "phone1", ColumnType.Text);
            public ColumnDefinition cPhone2 = NewColumn("ColPhone2", "phone2", ColumnType.Text);
            public ColumnDefinition cFax = NewColumn("ColFax", "fax", ColumnType.Text);
            public ColumnDefinition cMobile1 = NewColumn("ColMobile1", "mobile1", ColumnType.Text);
            public ColumnDefinition cMobile2 = NewColumn("ColMobile2", "mobile2", ColumnType.Text);
            public ColumnDefinition cMail1 = NewColumn("ColMail1", "mail1", ColumnType.Text);
            public ColumnDefinition cMail2 = NewColumn("ColMail2", "mail2", ColumnType.Text);
            public ColumnDefinition cChat1 = NewColumn("ColChat1", "chat1", ColumnType.Text);
            public ColumnDefinition cChat2 = NewColumn("ColChat2", "chat2", ColumnType.Text);
            public ColumnDefinition cLetter = NewColumn("ColLetter", "letter", ColumnType.Text);
            public ColumnDefinition cMemo = NewColumn("ColMemo", "memo", ColumnType.Text);
            public ColumnDefinition cCardNo = NewColumn("ColCardNo", "cardno", ColumnType.Text);

            public string IndexName = "IDX_PERS";
            /// <summary>
            /// Indexed under IDX_PERS over the person id and the linked address id.
            /// </summary>
            public string IndexColumns = "cID,cAddrID";
        }

        public TableAccounts _tAccounts = new TableAccounts();
        /// <summary>
        /// Unlike the other tables, this one declares no IndexName or IndexColumns.
        /// </summary>
        public class TableAccounts : TableDefinition
        {
            public string TableName = SetTableName("AccountsTable", "accounts");
            public ColumnDefinition cID = NewColumn("ColID", "id", ColumnType.ID);
            public ColumnDefinition cCardNo = NewColumn("ColCardNo", "card_no", ColumnType.Integer8);
            public ColumnDefinition cCardTyp = NewColumn("ColCardType", "card_typ", ColumnType.Char, 2);
            public ColumnDefinition cCardSitecode = NewColumn("ColCardSitecode", "card_sc", ColumnType.Integer2);
            /// <summary>
            /// Value, remaining amount and limit all use Decimal with the extra arguments 11 and 3.
            /// </summary>
            public ColumnDefinition cValue = NewColumn("ColValue", "value_", ColumnType.Decimal, 11, 3);
            public ColumnDefinition cRemaining = NewColumn("ColRemaining", "remain", ColumnType.Decimal, 11, 3);
            public ColumnDefinition cPinCode = NewColumn("ColPinCode", "pincode", ColumnType.VarChar, 32);
            public ColumnDefinition cLimit = NewColumn("ColLimit", "_limit", ColumnType.Decimal, 11, 3);
            public ColumnDefinition cInhibit = NewColumn("ColInhibit", "inhibit", ColumnType.Char, 1);
            public ColumnDefinition cLastChangeDate = NewColumn("ColLastChangeDate", "change_date", ColumnType.Date);
            public ColumnDefinition cLastChangeTime = NewColumn("ColLastChangeTime", "change_time", ColumnType.Time);
        }

        /// <summary>
        /// Holds the four parts of an account ID; AccountID and the string constructor are inverses
        /// for IDs made by GetAccountID.
        /// </summary>
        public class Account
        {
            public uint CardNo;
            public udpCommunication.CardTypes CardType;
            public ushort SiteCode;
            public ushort SequentialNo;
            public Account(uint cardno, udpCommunication.CardTypes cardtype, ushort sitecode, ushort sequentialno)
            {
                this.CardNo = cardno;
                this.CardType = cardtype;
                this.SiteCode = sitecode;
                this.SequentialNo = sequentialno;
            }

            /// <summary>
            /// Parses by finding the first non-digit at index i: digits before it are the card
            /// number, the type string is 1 char if the next char is a digit and 2 otherwise, then
            /// exactly 5 digits of site code, and the rest is the sequence number. Example:
            /// "0000001234X009990007" gives i=10, count 1, CardNo 1234, site "00999"=999, sequence
            /// "0007"=7. A failed TryParse leaves the field at 0, and a string with no non-digit
            /// leaves every field at its default.
            /// </summary>
            public Account(string accountid)
            {
                if (accountid == null) throw new ArgumentNullException();
                for (int i = 0; i < accountid.Length; i++)
                {
                    if (!char.IsNumber(accountid[i]))
                    {
                        uint.TryParse(accountid.Substring(0, i), out this.CardNo);
                        int count = char.IsNumber(accountid[i + 1]) ? 1 : 2;
                        this.CardType = udpCommunication.GetCardType(accountid.Substring(i, count));
                        ushort.TryParse(accountid.Substring(i + count, 5), out this.SiteCode);
                        ushort.TryParse(accountid.Substring(i + count + 5), out this.SequentialNo);
                        break;
                    }
                }
            }
            public string AccountID
            {
                get
                {
                    return Account.GetAccountID(this.CardNo, this.CardType, this.SiteCode, this.SequentialNo);
                }
            }
            /// <summary>
            /// Pads the card number to 10 digits, the site code to 5 and the sequence number to at
            /// least 4, with the card-type text between number and site code. The fixed 5-digit
            /// site code is what lets the parser cut it out by position; a ushort never exceeds 5
            /// digits.
            /// </summary>
            public static string GetAccountID(uint cardno, udpCommunication.CardTypes cardtype, ushort sitecode, ushort sequentialno)
            {
                return string.Format("{0:D010}{1}{2:D05}{3:D04}",
                    cardno, udpCommunication.GetCardTypeString(cardtype), sitecode, sequentialno);
            }
            /// <summary>
            /// Builds a readable line that begins with the account ID followed by each part spelled
            /// out.
            /// </summary>
            public string ToString()
            {
                return this.AccountID + "=Nr.: " + this.CardNo + ", Type: " + udpCommunication.GetCardTypeString(this.CardType) +
                    ", SiteCode: " + this.SiteCode + ", SeqNo: " + this.SequentialNo;
            }
        }
    }
}
