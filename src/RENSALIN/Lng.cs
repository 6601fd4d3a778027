/*
 * Exposes each text of the program as a static read-only property whose getter indexes Global.lng
 * with a fixed key string and returns whatever that lookup yields. Nothing is cached, so every
 * read performs a fresh lookup and reflects what Global.lng holds at that moment. Global.lng must
 * therefore be filled before any property here is first read, since no getter checks it. Reading a
 * property instead of indexing Global.lng directly keeps each key literal in one place, so
 * correcting a key means editing a single getter.
 */
namespace RENSALIN
{
    /// <summary>
    /// Declared without an access modifier, so the class is internal to its assembly. Every member
    /// is static, so callers never need an instance.
    /// </summary>
    class Lng
    {

        /// <summary>
        /// These seven getters read MsgBox_-prefixed keys. They are separate from the plain OK and
        /// Cancel keys further down, so the language data can give a message box button and another
        /// control different captions.
        /// </summary>
        public static string MsgBox_OK { get { return Global.lng["MsgBox_OK"]; } }
        public static string MsgBox_Yes { get { return Global.lng["MsgBox_Yes"]; } }
        public static string MsgBox_No { get { return Global.lng["MsgBox_No"]; } }
        public static string MsgBox_Abort { get { return Global.lng["MsgBox_Abort"]; } }
        public static string MsgBox_Cancel { get { return Global.lng["MsgBox_Cancel"]; } }
        public static string MsgBox_Retry { get { return Global.lng["MsgBox_Retry"]; } }
        public static string MsgBox_Ignore { get { return Global.lng["MsgBox_Ignore"]; } }

        /// <summary>
        /// ProgName and Prog read two different keys, so the language data must supply both entries
        /// even if they show the same text.
        /// </summary>
        public static string ProgName { get { return Global.lng["ProgName"]; } }

        public static string Prog { get { return Global.lng["Prog"]; } }
        public static string CopierNo { get { return Global.lng["CopierNo"]; } }
        public static string PcNo { get { return Global.lng["PcNo"]; } }
        public static string Service { get { return Global.lng["Service"]; } }
        public static string DevType { get { return Global.lng["DevType"]; } }
        /// <summary>
        /// SNMP_Copier, ClicksBoxOnly and PC read different keys from the Dev_SNMP_Copier,
        /// Dev_ClicksBoxOnly and Dev_PC getters below. Changing the text of one entry in the
        /// language data leaves its counterpart untouched.
        /// </summary>
        public static string SNMP_Copier { get { return Global.lng["SNMP_Copier"]; } }
        public static string SNMP_CopierWithClicksBox { get { return Global.lng["SNMP_CopierWithClicksBox"]; } }
        public static string ClicksBoxOnly { get { return Global.lng["ClicksBoxOnly"]; } }
        public static string PC { get { return Global.lng["PC"]; } }
        public static string Eco { get { return Global.lng["Eco"]; } }
        public static string ColorCopier { get { return Global.lng["ColorCopier"]; } }
        public static string DetailView { get { return Global.lng["DetailView"]; } }
        public static string InfoText { get { return Global.lng["InfoText"]; } }
        /// <summary>
        /// Pricelist, Pricelists and prPriceLists are three distinct keys. Code that needs one of
        /// these texts must pick the matching property, because each may hold different wording.
        /// </summary>
        public static string Pricelist { get { return Global.lng["Pricelist"]; } }
        public static string AdminName { get { return Global.lng["AdminName"]; } }
        public static string ClicksBox { get { return Global.lng["ClicksBox"]; } }
        public static string ClientPC { get { return Global.lng["ClientPC"]; } }
        public static string IPaddress { get { return Global.lng["IPaddress"]; } }
        public static string Interface { get { return Global.lng["Interface"]; } }
        public static string SNMPrequest { get { return Global.lng["SNMPrequest"]; } }
        public static string SNMPrequestOn { get { return Global.lng["SNMPrequestOn"]; } }
        public static string LoadCopierConfig { get { return Global.lng["LoadCopierConfig"]; } }
        public static string Modell { get { return Global.lng["Modell"]; } }
        public static string SingleColor { get { return Global.lng["SingleColor"]; } }
        public static string SingleColorSW { get { return Global.lng["SingleColorSW"]; } }
        public static string SingleColorColor { get { return Global.lng["SingleColorColor"]; } }
        public static string A3 { get { return Global.lng["A3"]; } }
        public static string A3A4 { get { return Global.lng["A3A4"]; } }
        public static string A3sep { get { return Global.lng["A3sep"]; } }
        public static string DoubleClick { get { return Global.lng["DoubleClick"]; } }
        public static string DoubleClickOff { get { return Global.lng["DoubleClickOff"]; } }
        public static string DoubleClickOn { get { return Global.lng["DoubleClickOn"]; } }
        public static string DoubleClickA3 { get { return Global.lng["DoubleClickA3"]; } }
        public static string AutoDetect { get { return Global.lng["AutoDetect"]; } }
        public static string Prints { get { return Global.lng["Prints"]; } }
        public static string PrintsCopies { get { return Global.lng["PrintsCopies"]; } }
        public static string PrintsSep { get { return Global.lng["PrintsSep"]; } }
        public static string CopierOverview { get { return Global.lng["CopierOverview"]; } }
        public static string Modify { get { return Global.lng["Modify"]; } }
        public static string QuitProg { get { return Global.lng["QuitProg"]; } }
        public static string SaveQuit { get { return Global.lng["SaveQuit"]; } }
        public static string QuitWithoutSave { get { return Global.lng["QuitWithoutSave"]; } }
        /// <summary>
        /// GlobSetting and GlobalSettings read separate keys, so renaming one entry in the language
        /// data requires updating only the getter that uses it.
        /// </summary>
        public static string GlobSetting { get { return Global.lng["GlobSetting"]; } }
        public static string Pricelists { get { return Global.lng["Pricelists"]; } }
        public static string AddCopier { get { return Global.lng["AddCopier"]; } }
        public static string SaveChanges { get { return Global.lng["SaveChanges"]; } }
        public static string AddDiscountStep { get { return Global.lng["AddDiscountStep"]; } }
        public static string RemoveDiscountStep { get { return Global.lng["RemoveDiscountStep"]; } }
        public static string RecalcDiscountStep { get { return Global.lng["RecalcDiscountStep"]; } }
        public static string RemoveCopierNo { get { return Global.lng["RemoveCopierNo"]; } }
        public static string RemoveCopier { get { return Global.lng["RemoveCopier"]; } }
        public static string RemoveCopierQu1 { get { return Global.lng["RemoveCopierQu1"]; } }
        public static string RemoveCopierQu2 { get { return Global.lng["RemoveCopierQu2"]; } }
        /// <summary>
        /// AutoDblClick reads a key of its own, separate from the DoubleClick, DoubleClickOff,
        /// DoubleClickOn and DoubleClickA3 keys above.
        /// </summary>
        public static string AutoDblClick { get { return Global.lng["AutoDblClick"]; } }
        public static string IniFilter { get { return Global.lng["IniFilter"]; } }
        public static string Error { get { return Global.lng["Error"]; } }
        public static string NoAlreadyUsed { get { return Global.lng["NoAlreadyUsed"]; } }
        public static string SaveAll { get { return Global.lng["SaveAll"]; } }
        public static string ChooseOtherCopier { get { return Global.lng["ChooseOtherCopier"]; } }
        public static string SaveConfig { get { return Global.lng["SaveConfig"]; } }
        public static string ProgEnd { get { return Global.lng["ProgEnd"]; } }
        public static string PlSaveError { get { return Global.lng["PlSaveError"]; } }
        public static string AddNewCopier { get { return Global.lng["AddNewCopier"]; } }
        public static string quAddCopier { get { return Global.lng["quAddCopier"]; } }
        public static string SaveCopierChanges { get { return Global.lng["SaveCopierChanges"]; } }
        public static string IntNoErr { get { return Global.lng["IntNoErr"]; } }
        public static string NoSave { get { return Global.lng["NoSave"]; } }
        public static string DiscardChanges { get { return Global.lng["DiscardChanges"]; } }
        public static string Dev_SNMP_Copier { get { return Global.lng["Dev_SNMP_Copier"]; } }
        public static string Dev_Canon { get { return Global.lng["Dev_Canon"]; } }
        public static string Dev_Canon2 { get { return Global.lng["Dev_Canon2"]; } }
        public static string Dev_Samsung { get { return Global.lng["Dev_Samsung"]; } }
        public static string Dev_ClicksBoxOnly { get { return Global.lng["Dev_ClicksBoxOnly"]; } }
        public static string Dev_SNMP_ClicksBox { get { return Global.lng["Dev_SNMP_ClicksBox"]; } }
        public static string Dev_PC { get { return Global.lng["Dev_PC"]; } }
        public static string prPriceLists { get { return Global.lng["prPriceLists"]; } }
        public static string Rename { get { return Global.lng["Rename"]; } }
        public static string Add { get { return Global.lng["Add"]; } }
        public static string Delete { get { return Global.lng["Delete"]; } }
        public static string AddCopy { get { return Global.lng["AddCopy"]; } }
        /// <summary>
        /// Times and the later DlgTimes use different keys, so they can carry different texts. The
        /// extra space before the brace has no effect on the lookup.
        /// </summary>
        public static string Times  { get { return Global.lng["Times"]; } }
        public static string TenthCent { get { return Global.lng["TenthCent"]; } }
        public static string BackDiscounts { get { return Global.lng["BackDiscounts"]; } }
        public static string SepA3Price { get { return Global.lng["SepA3Price"]; } }
        public static string SepDiscount { get { return Global.lng["SepDiscount"]; } }
        public static string SepPrintPrice { get { return Global.lng["SepPrintPrice"]; } }
        public static string IntDiscount { get { return Global.lng["IntDiscount"]; } }
        public static string PrintPlusCopy { get { return Global.lng["PrintPlusCopy"]; } }
        public static string PrSingleColor { get { return Global.lng["PrSingleColor"]; } }
        public static string PrSingleColorSW { get { return Global.lng["PrSingleColorSW"]; } }
        public static string PrSingleColorFull { get { return Global.lng["PrSingleColorFull"]; } }
        public static string PrSingleColorSep { get { return Global.lng["PrSingleColorSep"]; } }
        public static string PrintFlat { get { return Global.lng["PrintFlat"]; } }
        public static string ScanFlat { get { return Global.lng["ScanFlat"]; } }
        public static string UseFlat { get { return Global.lng["UseFlat"]; } }
        public static string ArticleNo { get { return Global.lng["ArticleNo"]; } }
        /// <summary>
        /// Cancel reads the "Cancel" key, not "MsgBox_Cancel". Switching a control between these
        /// two properties can change its caption even though the names look alike.
        /// </summary>
        public static string Cancel { get { return Global.lng["Cancel"]; } }
        public static string SaveAndClose { get { return Global.lng["SaveAndClose"]; } }
        /// <summary>
        /// Each dg-prefixed getter uses its own name as the key. Every dgCopy or dgPrint entry has
        /// a dgArtNo partner with a separate key, so both entries of a pair must exist in the
        /// language data.
        /// </summary>
        public static string dgCopyNo { get { return Global.lng["dgCopyNo"]; } }
        public static string dgCopyA4sw { get { return Global.lng["dgCopyA4sw"]; } }
        public static string dgArtNoCopyA4sw { get { return Global.lng["dgArtNoCopyA4sw"]; } }
        public static string dgCopyA3sw { get { return Global.lng["dgCopyA3sw"]; } }
        public static string dgArtNoCopyA3sw { get { return Global.lng["dgArtNoCopyA3sw"]; } }
        public static string dgCopyA41C { get { return Global.lng["dgCopyA41C"]; } }
        public static string dgArtNoCopyA41C { get { return Global.lng["dgArtNoCopyA41C"]; } }
        public static string dgCopyA31C { get { return Global.lng["dgCopyA31C"]; } }
        public static string dgArtNoCopyA31C { get { return Global.lng["dgArtNoCopyA31C"]; } }
        public static string dgCopyA4fc { get { return Global.lng["dgCopyA4fc"]; } }
        public static string dgArtNoCopyA4fc { get { return Global.lng["dgArtNoCopyA4fc"]; } }
        public static string dgCopyA3fc { get { return Global.lng["dgCopyA3fc"]; } }
        public static string dgArtNoCopyA3fc { get { return Global.lng["dgArtNoCopyA3fc"]; } }
        public static string dgPrintA4sw { get { return Global.lng["dgPrintA4sw"]; } }
        public static string dgArtNoPrintA4sw { get { return Global.lng["dgArtNoPrintA4sw"]; } }
        public static string dgPrintA3sw { get { return Global.lng["dgPrintA3sw"]; } }
        public static string dgArtNoPrintA3sw { get { return Global.lng["dgArtNoPrintA3sw"]; } }
        public static string dgPrintA4fc { get { return Global.lng["dgPrintA4fc"]; } }
        public static string dgArtNoPrintA4fc { get { return Global.lng["dgArtNoPrintA4fc"]; } }
        public static string dgPrintA3fc { get { return Global.lng["dgPrintA3fc"]; } }
        public static string dgArtNoPrintA3fc { get { return Global.lng["dgArtNoPrintA3fc"]; } }
        public static string dgScan { get { return Global.lng["dgScan"]; } }
        public static string dgArtNoScan { get { return Global.lng["dgArtNoScan"]; } }
        /// <summary>
        /// ArtScanFlat and ArtPrintFlat read keys distinct from ScanFlat and PrintFlat above, so
        /// each of the four needs its own entry.
        /// </summary>
        public static string ArtScanFlat { get { return Global.lng["ArtScanFlat"]; } }
        public static string ArtPrintFlat { get { return Global.lng["ArtPrintFlat"]; } }
        public static string OnlyHighestFlat { get { return Global.lng["OnlyHighestFlat"]; } }
        public static string GlobalSettings { get { return Global.lng["GlobalSettings"]; } }
        public static string DongleIP { get { return Global.lng["DongleIP"]; } }
        public static string CheckDongle { get { return Global.lng["CheckDongle"]; } }
        public static string CopiersPerPage { get { return Global.lng["CopiersPerPage"]; } }
        public static string MaxLines { get { return Global.lng["MaxLines"]; } }
        public static string MaxColumns { get { return Global.lng["MaxColumns"]; } }
        public static string Interval { get { return Global.lng["Interval"]; } }
        public static string UseDatabase { get { return Global.lng["UseDatabase"]; } }
        public static string Maximize { get { return Global.lng["Maximize"]; } }
        public static string AlwaysOnTop { get { return Global.lng["AlwaysOnTop"]; } }
        public static string CheckConnection { get { return Global.lng["CheckConnection"]; } }
        public static string ShowResetButtons { get { return Global.lng["ShowResetButtons"]; } }
        /// <summary>
        /// OK reads the bare "OK" key, which is independent of "MsgBox_OK".
        /// </summary>
        public static string OK { get { return Global.lng["OK"]; } }
        /// <summary>
        /// Lower-case keys such as "ms" and "email" are passed exactly as written. Whether a
        /// differently cased entry would still match depends on how Global.lng compares keys, so
        /// the exact spelling should be kept.
        /// </summary>
        public static string ms { get { return Global.lng["ms"]; } }
        public static string SecWindow { get { return Global.lng["SecWindow"]; } }
        public static string CopierTimeOut { get { return Global.lng["CopierTimeOut"]; } }
        public static string AutoRelease { get { return Global.lng["AutoRelease"]; } }
        public static string Reports { get { return Global.lng["Reports"]; } }
        public static string email { get { return Global.lng["email"]; } }
        /// <summary>
        /// These four property names use underscores, while their keys use hyphens, because a
        /// hyphen cannot appear in a C# identifier. Searching the language data for the property
        /// name will not find these entries; the hyphenated key is what is looked up.
        /// </summary>
        public static string email_sender { get { return Global.lng["email-sender"]; } }
        public static string smtp_server { get { return Global.lng["smtp-server"]; } }
        public static string smtp_user { get { return Global.lng["smtp-user"]; } }
        public static string smtp_password { get { return Global.lng["smtp-password"]; } }
        public static string ReportsDlg { get { return Global.lng["ReportsDlg"]; } }
        public static string Test { get { return Global.lng["Test"]; } }
        public static string RecalcDiscounts { get { return Global.lng["RecalcDiscounts"]; } }
        public static string WaitForCount { get { return Global.lng["WaitForCount"]; } }
        public static string ErrorPrintA3 { get { return Global.lng["ErrorPrintA3"]; } }


        /// <summary>
        /// The getters from here to the end follow the same pattern. Any new text is added by
        /// writing one more getter whose key literal matches the entry name in the language data
        /// character for character.
        /// </summary>
        public static string NameOfPricelist { get { return Global.lng["NameOfPricelist"]; } }
        public static string BasePrice { get { return Global.lng["BasePrice"]; } }
        public static string BaseTime { get { return Global.lng["BaseTime"]; } }
        public static string Surcharge { get { return Global.lng["Surcharge"]; } }
        public static string SurchargeTime { get { return Global.lng["SurchargeTime"]; } }
        public static string DlgTimes { get { return Global.lng["DlgTimes"]; } }

        public static string TestCopierConfig { get { return Global.lng["TestCopierConfig"]; } }

        public static string UserDatabase { get { return Global.lng["UserDatabase"]; } }
        public static string SetupDB { get { return Global.lng["SetupDB"]; } }
        /// <summary>
        /// server, dbtype, dbname, dbuser and dbpassword are all-lowercase keys, unlike most keys
        /// in this class. They must stay lowercase in the language data as well as here.
        /// </summary>
        public static string server { get { return Global.lng["server"]; } }
        public static string dbtype { get { return Global.lng["dbtype"]; } }
        public static string dbname { get { return Global.lng["dbname"]; } }
        public static string dbuser { get { return Global.lng["dbuser"]; } }
        public static string dbpassword { get { return Global.lng["dbpassword"]; } }
        public static string WarningSetupAddressDB { get { return Global.lng["WarningSetupAddressDB"]; } }

        /// <summary>
        /// HPosition, VPosition, Height and Width each return only the text stored under their key,
        /// whatever Global.lng holds for it.
        /// </summary>
        public static string HPosition { get { return Global.lng["HPosition"]; } }
        public static string VPosition { get { return Global.lng["VPosition"]; } }
        public static string Height { get { return Global.lng["Height"]; } }
        public static string Width { get { return Global.lng["Width"]; } }

        /// <summary>
        /// ResetCode is read the same way as every other property, with one lookup per access. Code
        /// that reads it repeatedly, for example inside a loop, repeats the lookup each time.
        /// </summary>
        public static string ResetCode { get { return Global.lng["ResetCode"]; } }

    }
}
