///-------------------------------------------------------------------------------------------
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Data;
using System.Text;
using System.Net.NetworkInformation;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Security.Cryptography;
using System.IO.Compression;
using System.Security;

///-------------------------------------------------------------------------------------------
namespace RENSALIN
{
///-------------------------------------------------------------------------------------------
public class Tools
{
#region Speicherbereichs-Technik
    /// <summary>
    /// Static helpers for several areas: loading icons, bitmaps and native DLLs from embedded
    /// resources; culture-independent number and timestamp formats; key=value string conversion;
    /// rounded control shapes and colour shading; IP, drive, path and file lookups; and hex,
    /// Base64, gzip and Rijndael string conversions. Encryption chains several of these:
    /// StringEncrypt may gzip the text with StringCompress, encrypts it and returns uppercase hex.
    /// StringDecrypt reverses this with ConvertToByteArray and then StringDecompress.
    /// LoadEmbeddedDLL tries up to three assemblies in turn through _LoadEmbeddedDLL, which share
    /// one temp folder through the ref tmpPath and add it to PATH. The nested ByteList is a
    /// List&lt;byte&gt; that can take bytes or text.
    /// </summary>
    public class ByteList : List<byte>
    {
        public ByteList(params byte[] data) : base()
        { 
            this.AddRange(data);
        }

        public void AddRange(params byte[] data)
        {
            base.AddRange(data);
        }

        public void AddRange(string data)
        {
            // Each char is cast to byte, keeping only its low 8 bits: 'A' becomes 0x41, and a char
            // above 255 loses its high byte.
            if (data != null) for (int i = 0; i < data.Length; i++) Add((byte)data[i]); 
        }
    }
#endregion    

#region DLL-Loader
    ///------------------
    /// dynamische Dlls einbinden
    [DllImport("kernel32")]
    public static extern IntPtr LoadLibrary(String librayName);
    ///------------------
    public static void SetIcon(Form form, string iconname)
    {   // setzt das Icon aus der Ressource, deren Name auf iconname endet
        // The suffix test is case sensitive, and every resource that matches is applied in turn,
        // so the last match sets the icon.
        if (!iconname.EndsWith(".ico"))
            iconname += ".ico";
        foreach (string name in Assembly.GetEntryAssembly().GetManifestResourceNames())
            if (name.EndsWith(iconname))
            {
                Stream stream = Assembly.GetEntryAssembly().GetManifestResourceStream(name);
                try { form.Icon = new Icon(stream); }
                catch (Exception e) { Console.WriteLine("Error: {0}\n", e); }
                stream.Close();
            }
    }
    ///------------------
    public static Stream GetEmbeddedStream(string resourcename)
	{   // gibt ein Embedded Bild in einem Stream zurück
		
		// Matching ignores case and returns the first resource whose name ends with resourcename,
		// or null if none does; the caller owns the returned stream.
		foreach (string n in Assembly.GetEntryAssembly().GetManifestResourceNames() )
			if (n.ToLower().EndsWith(resourcename.ToLower())) 
				return Assembly.GetEntryAssembly().GetManifestResourceStream(n);
		return null; 
	}
    ///------------------
    public static Bitmap GetEmbeddedBitmap(string resourcename)
    {   // gibt ein Embedded Bild als Bitmap zurück
    
        Stream s = GetEmbeddedStream(resourcename);
        // A missing resource gives a 1x1 bitmap instead of null, so callers can draw it without a
        // null check.
        if (s == null)
            return new Bitmap(1, 1);
        else
            return (Bitmap)Bitmap.FromStream(s);
    }
    ///------------------
    private static bool _LoadEmbeddedDLL(ref string tmpPath, string dllName, System.Reflection.Assembly ass)
    {   // lädt eine embedded DLL, falls sie noch nicht vorhanden ist
        try
        {
            // First tries the normal DLL search path, which also finds a copy that an earlier call
            // extracted into a folder added to PATH.
            IntPtr handle = LoadLibrary(dllName);
            if (handle != IntPtr.Zero)
                return true;
        }
        catch { } // ist bereits geladen

        string[] names = ass.GetManifestResourceNames();

        foreach (string name in names)
            if (name.EndsWith(dllName))
            {
                // tmpPath is passed by ref, so the folder created on the first call is reused by
                // later calls and by the fallback assemblies.
                if (tmpPath == null || tmpPath.Trim().Length == 0)
                    tmpPath = Path.Combine(Path.GetTempPath(), ass.GetName().Name + "-" + Path.GetRandomFileName());

                if (!Directory.Exists(tmpPath))
                {
                    Directory.CreateDirectory(tmpPath);

                    string path = Environment.GetEnvironmentVariable("PATH");
                    // Appending the folder to this process's PATH lets later LoadLibrary calls by
                    // bare name, including the one at the top of this method, find the extracted
                    // DLL.
                    path = path + ";" + tmpPath + @"\";
                    Environment.SetEnvironmentVariable("PATH", path);
                }

                string dllFilename = Path.Combine(tmpPath, dllName);
                try
                {
                    using (Stream input = ass.GetManifestResourceStream(name))
                    {
                        // OpenOrCreate reuses an existing file of the same name and writes over it
                        // from the start.
                        using (Stream output = new FileStream(dllFilename, FileMode.OpenOrCreate))
                        {
                            byte[] buffer = new byte[4096];
                            while (true)
                            {
                                int length = input.Read(buffer, 0, 4096);
                                if (length < 1)
                                    break;
                                output.Write(buffer, 0, length);
                            }
                            output.Flush();
                        }
                    }
                    // Loads by full path; on failure or an exception the loop moves on to the next
                    // resource whose name ends with dllName, and false is returned if none loads.
                    IntPtr handle = Tools.LoadLibrary(dllFilename);
                    if (handle != IntPtr.Zero)
                        return true;
                }
                catch (Exception) { }
            }
        return false;
    }
    ///------------------
    public static void LoadEmbeddedDLL(ref string tmpPath, string dllName)
    {   // lädt eine DLL, die als embedded Ressource in diesem Assembly ist, ins Programmverzeichnis
        if (dllName == null) throw new Exception("No String with dll name given to 'LoadEmbeddedDLL'");
        if (dllName.Trim().Length == 0) throw new Exception("No dll name given to 'LoadEmbeddedDLL'");
        // ".dll" is added only when missing, so "foo" and "foo.dll" both look for "foo.dll".
        if (!dllName.EndsWith(".dll")) dllName += ".dll";
        // Lade aus den embedded Ressourcen des Hauptassemblys
        System.Reflection.Assembly ass = System.Reflection.Assembly.GetEntryAssembly();
        if (!_LoadEmbeddedDLL(ref tmpPath, dllName, ass))
        {   // ist im Hauptassembly keine dlls vorhanden, dann lade aus den embedded Ressourcen des rufenden Assemblys
            // Here the calling assembly is the one that called LoadEmbeddedDLL.
            ass = System.Reflection.Assembly.GetCallingAssembly();
            if (!_LoadEmbeddedDLL(ref tmpPath, dllName, ass))
            {   // sonst aus dem Assembly, das diese Methode enthält
                ass = System.Reflection.Assembly.GetExecutingAssembly();
                // If all three assemblies fail, the user sees a message box; nothing is thrown.
                if (!_LoadEmbeddedDLL(ref tmpPath, dllName, ass))
                    MessageBox.Show("Could not load '" + dllName + "'");
            }
        }
    }
#endregion

#region Numbers
    public static NumberFormatInfo InternalNumberFormat
    {   // gibt das Format für die interne Darstellung von Fließkommazahlen (immer 3 Stellen) zurück
        get
        {
            // Cloning the current culture keeps its other settings, such as the negative sign, and
            // each get returns a fresh copy that callers may change. With "N", 1234.5 becomes
            // "1234.500".
            NumberFormatInfo n = CultureInfo.CurrentCulture.NumberFormat.Clone() as NumberFormatInfo;
            n.CurrencyDecimalSeparator = ".";
            n.CurrencyGroupSeparator = "";
            n.CurrencyDecimalDigits = 3;

            n.NumberDecimalSeparator = ".";
            n.NumberGroupSeparator = "";
            n.NumberDecimalDigits = 3;

            n.PercentDecimalSeparator = ".";
            n.PercentGroupSeparator = "";
            n.PercentDecimalDigits = 3;
            return n;
        }
    }
#endregion


#region TimeStamp
    ///------------------
    public static string TimeStamp
    {   // gibt einen Zeitstempel zurück
        // Eight-digit date, a space, then 24-hour time with colons; the text sorts in time order.
        get { return DateTime.Now.ToString("yyyyMMdd HH:mm:ss"); }
    }
    ///------------------
    public static string TimeStampFileName
    {   // gibt einen Zeitstempel zurück
        // Same parts without the space and colons, since Windows file names cannot contain colons.
        get { return DateTime.Now.ToString("yyyyMMdd-HHmmss"); }
    }
#endregion

#region Text/Texterkennung
    ///------------------
    public static string Dictionary2String(Dictionary<string, string> dictionary)
    {   // erstellt aus einem Dictionary einen String der Art key; value=wert; key2=wert2...
        StringBuilder s = new StringBuilder();
        if (dictionary != null && dictionary.Count > 0)
            foreach (KeyValuePair<string, string> v in dictionary)
                if (v.Key != null)
                    s.Append((s.Length > 0 ? ";" : "") + v.Key + (v.Value != null ? "=" + v.Value : ""));
        return s.ToString();
    }
    ///------------------
    public static Dictionary<string, string> String2Dictionary(string text)
    {   // erstellt aus einem String der Art key; value=wert; key2=wert2...
        Dictionary<string, string> d = new Dictionary<string, string>();
        if (!string.IsNullOrEmpty(text))
        {
            string[] values = text.Split(';');
            if (values != null && values.Length > 0)
                foreach (string field in values)
                {
                    // The split is limited to two parts so '=' can appear in values: "x=y=z" gives
                    // key "x" and value "y=z".
                    string[] keyvalue = field.Split(new char[] { '=' }, 2);
                    // A bare key gets "" as its value, and for a repeated key the first value
                    // wins: "a=1;b;a=2" gives a="1", b="".
                    if (!d.ContainsKey(keyvalue[0])) d.Add(keyvalue[0], keyvalue.Length == 1 ? "" : keyvalue[1]);
                }
        }
        return d;
    }
#endregion

#region Graphics
    ///------------------
    public static void SetRoundCorners(Control c, ushort padding, ushort radius)
    {   // macht runde Ecken in ein Control c
        GraphicsPath gp = GetRoundedRect(0, 0, c.Width, c.Height, padding, radius);
        // The control is clipped to the rounded path, so pixels outside it are neither drawn nor
        // clickable.
        c.Region = Region.FromHrgn((new Region(gp)).GetHrgn(c.CreateGraphics())); 
    }
    ///------------------
    public static GraphicsPath GetRoundedRect(int Top, int Left, int Width, int Height, int Padding, int Radius)
    {   // erstellt ein GraphicsPath für SetRoundCorners
        int x = Padding;
        int y = Padding;
        // The -1 keeps the right and bottom edges inside the last pixel column and row.
        int w = Width - Padding - Padding - 1;
        int h = Height - Padding - Padding - 1;
        // Arcs are drawn in a 2*Radius square. With Width 100, Padding 2 and Radius 10: x=2, w=95,
        // d=20, so the top-right arc's box starts at x=77.
        int d = Radius << 1;

        GraphicsPath gp = new GraphicsPath();

        // Corners are added clockwise from the top-right, starting at 270 degrees, and CloseFigure
        // joins the four arcs with straight edges.
        gp.AddArc(x+w-d, y, d, d, 270, 90);
        gp.AddArc(x+w-d, y+h-d, d, d, 0, 90);
        gp.AddArc(x, y+h-d, d, d, 90, 90);
        gp.AddArc(x, y, d, d, 180, 90);
        gp.CloseFigure();
        return gp;
    }
    ///------------------
    public static Color ColorChange(Color color, float factor)
    {
        return ColorChange((int)color.R, (int)color.G, (int)color.B, factor);
    }
    ///------------------
    public static Color ColorChange(int r, int g, int b, float factor) 
    {   // Farbe (r, g, b) entweder mit einem Faktor heller (positiver faktor) oder dunkler (negativer faktor) machen
        // The factor is clamped to -1..1. For example, 2.5 becomes 1 (white) and -3 becomes -1
        // (black).
        float f = Math.Abs(factor) <= 1 ? factor : factor < 0 ? -1 : 1;
        int nr, ng, nb;
        if (f < 0)
        {
            // Darkening scales each channel toward 0: factor -0.5 turns 100 into 50.
            f = 1 + f;
            nr = (int)(r * f);
            ng = (int)(g * f);
            nb = (int)(b * f);
        }
        else
        {
            // Brightening moves each channel toward 255 by the given fraction of the gap: factor
            // 0.5 turns 100 into (155*0.5)+100 = 177.
            nr = (int)((255 - r) * f) + r;
            ng = (int)((255 - g) * f) + g;
            nb = (int)((255 - b) * f) + b;
        }
        return Color.FromArgb(nr, ng, nb);
    }
#endregion
#region Networking
    #region IPAddress Stuff
    ///------------------
    public static System.Net.IPAddress ParseIP(string ipString)
    {   // wandelt einen IP-String in eine IPAddress um
        byte[] ipBytes = new byte[4] {0,0,0,0};
        byte c = 0;
    	// Prefixing "0" turns an empty part into 0, and & 255 keeps the low byte, so "300" becomes
    	// 44; fewer than four parts leave the trailing bytes 0.
    	foreach (string ipValue in ipString.Split('.')) ipBytes[c++] = (byte)(Convert.ToUInt32("0" + ipValue) & 255);
        return new System.Net.IPAddress(ipBytes);
    }
    ///------------------
    public static int IP2Int32(System.Net.IPAddress ip)
    {   // wandelt eine IP in einen reinen Zahlenwert
        if (ip == null) return 0;
        byte[] ipBytes = ip.GetAddressBytes();
        return (ipBytes[0] << 24) | (ipBytes[1] << 16) | (ipBytes[2] << 8) | ipBytes[3];
    }
    ///------------------
    public static bool IsValidIP(System.Net.IPAddress ip)
    {   // gibt zurück, ob die IP gültig ist
        return (ip != null && IP2Int32(ip) != 0);
    }
    #endregion

    #region Path Stuff
    ///------------------
    public static bool IsLocalPath(string path)
    {   // Pfad ist nicht lokal, wenn er ein UNC-Pfad ist oder der Laufwerksbuchstabe nich in der Lokalen Liste enthalten ist
        // The first three characters, such as "C:\", are compared exactly with the drive root
        // names, so case matters.
        return !path.StartsWith(@"\\") && IsIn(path.Substring(0, 3), LocalDriveLetters);
    }
    ///------------------
    public static string[] LocalDriveLetters
    {   // Gibt die Pfade der lokalen Festplatten, RAMdisks und CDROm-Laufwerke zurück
        get
        {
            List<string> list = new List<string>();
            // Network and unknown drive types are left out.
            foreach (DriveInfo drive in System.IO.DriveInfo.GetDrives())
                if (IsIn(drive.DriveType, DriveType.Fixed, DriveType.CDRom, DriveType.Removable, DriveType.Ram))
                    list.Add(drive.Name);
            return list.ToArray();
        }
    }
    ///------------------
    public static string FindFile(string folder, string filename, int maxdepth)
    {   // sucht von einem Startpfad aus (folder) nach der Datei (filename)
    	// der Suchvorgang ist innerhalb der Ordnerstruktur auf maxdepth Ebenen beschränkt 
        try
        {
            // Files in the current folder are checked before any subfolder, and the name
            // comparison ignores case.
            foreach (string file in Directory.GetFiles(folder))
                if (Path.GetFileName(file).Equals(filename, StringComparison.InvariantCultureIgnoreCase))
                    return file;
        }
        catch { } // wenn ein Ordner problematisch ist, dann ignoriere ihn
        try
        {
            // The search is depth-first; maxdepth 0 searches only folder itself, and each level
            // down uses one from the count.
            if (maxdepth > 0)
                foreach (string dir in Directory.GetDirectories(folder))
                {
                    string file = FindFile(dir, filename, maxdepth - 1);
                    if (file != null) return file;
                }
        }
        catch { } // wenn ein Ordner problematisch ist, dann ignoriere ihn
        return null;
    }
    ///------------------
    public static string[] GetFiles(string dir)
    {   // gibt die nicht leeren Dateien des Ordners zurück
        // A zero span keeps every non-empty file whose last access lies in the past.
        return GetFiles(dir, TimeSpan.FromTicks(0));
    }
    ///------------------
    public static string[] GetFiles(string dir, TimeSpan lastaccess)
    {   // gibt die Dateien zurück, auf die seit der übergebenen Zeit nicht zugegriffen wurde
        try
        {
            // A missing folder gives null, but an error while reading it gives an empty array.
            if (!Directory.Exists(dir)) return null;
            List<string> list = new List<string>();
            foreach (string file in Directory.GetFiles(dir))
            {
                FileInfo fi = new FileInfo(file);
                if (fi.Length > 0)
                {
                    DateTime now = DateTime.Now;
                    TimeSpan ts = new TimeSpan(now.Ticks - fi.LastAccessTime.Ticks);
                    // Files accessed more recently than lastaccess are left out; empty files are
                    // left out in every case.
                    if (ts > lastaccess)
                        list.Add(file);
                }
            }
            return list.ToArray();
        }
        catch { return new string[] {}; }
    }
    ///------------------
    public static string[] ProgramFileDirs
    {   // gibt den Pfad zu den ProgrammFile-Verzeichnissen des Betriebssystems zurück
        get
        {
            unchecked
            {
                // Two folders are returned, the 32-bit one first, when the process is 64-bit or is
                // 32-bit on a 64-bit system, which sets PROCESSOR_ARCHITEW6432.
                if (8 == IntPtr.Size || !String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432")))
                    return new string[] { Environment.GetEnvironmentVariable("ProgramFiles(x86)"), Environment.GetEnvironmentVariable("ProgramFiles") };
            }
            return new string[] {Environment.GetEnvironmentVariable("ProgramFiles")};
        }
    }
    #endregion
    ///------------------
    public static uint GetMaskBits(System.Net.IPAddress netmask)
    {   // analysiert die Netmaske nach den Bits. Liefert Anzahl der Bits zurück
        // Maske in Netzwerk-Reihenfolge, invertiert: die Host-Bits stehen unten
        Int64 nm = ~(uint)System.Net.IPAddress.NetworkToHostOrder((int)netmask.Address);
        // zähle die Host-Bits
        uint x = 0;
        while (true)
        {
            if ((nm & 0x01) != 0) x++;
            else if (nm == 0) break;
            else throw new Exception("Not a valid netmask given to function 'GetMaskBits'");
            nm >>= 1;
        }
        return 32 - x;
    }
#endregion
#region other functions
    ///------------------
    public static bool IsIn<T>(T x, params T[] args)
    {   // true = x ist in einer der übergebenen Werte enthalten
        // The params array is treated as an IList<T>, so Contains uses T's default equality.
        return ((IList<T>)args).Contains(x);
    }
    ///------------------
    public static byte[] ConvertToByteArray(string hex)
    {   // convertiert einen HexString in ein Byte-Array
        // An odd-length string loses its last character.
        int l = hex.Length / 2;
        byte[] ba = new byte[l];

        unchecked
        {
            for (int i = 0; i < l; i++)
            {
                // Lowercase letters are above 'F' (subtract 0x57), uppercase letters above '9'
                // (subtract 0x37), and digits subtract 0x30. For example, "1f" and "1F" both give
                // 0x1F; other characters are not checked.
                ba[i] = (byte)((hex[2 * i] > 'F' ? hex[2 * i] - 0x57 : hex[2 * i] > '9' ? hex[2 * i] - 0x37 : hex[2 * i] - 0x30) << 4);
                ba[i] |= (byte)(hex[2 * i + 1] > 'F' ? hex[2 * i + 1] - 0x57 : hex[2 * i + 1] > '9' ? hex[2 * i + 1] - 0x37 : hex[2 * i + 1] - 0x30);
            }
        }
        return ba;
    }
    /// ------------------
    public static string ConvertToHexString(byte[] data)
    {   // convertiert ein Byte-Array in einen String
        
        int count = data.Length;
        char [] hex = new char[count * 2];

        unchecked
        {
            byte b;
            int j;

            // analysiere hi und lo Nibble
            for (int i = 0, k = 0; i < count; i++)
            {
                b = data[i];
                j = (b >> 4);
                // Nibbles 10 to 15 become 'A' to 'F', so the output is uppercase: 0x3C becomes
                // "3C".
                hex[k++] = (char)(j > 9 ? j + 0x37 : j + 0x30);
                j = (b & 0xF);
                hex[k++] = (char)(j > 9 ? j + 0x37 : j + 0x30);
            }
        }
        return new string(hex);
    }
    ///------------------
    public static string StringEncrypt(string text, string sKey, bool compress)
    {
        try
        {
            if (compress)
            {
                string c = StringCompress(text);
                // The compressed Base64 form is used only when it is shorter, so short texts are
                // encrypted as they are.
                if (c != null && c.Length < text.Length)
                    text = StringCompress(text);
            }
            byte[] dataStream1 = Encoding.UTF8.GetBytes(text);
    
            using (Rijndael r = Rijndael.Create())
            {
                // The key is padded with '#' and cut to 32 characters, giving a 256-bit key. The
                // IV comes from a fixed 16-character string, so the same text and key always give
                // the same output.
                ICryptoTransform encryptor = r.CreateEncryptor(Encoding.Default.GetBytes(sKey.PadRight(32, '#').Substring(0, 32)), Encoding.Default.GetBytes(" Sample company "));
                byte[] r3 = encryptor.TransformFinalBlock(dataStream1, 0, dataStream1.Length);
                // Removing BitConverter's dashes leaves plain uppercase hex, the form
                // ConvertToByteArray reads back in StringDecrypt.
                return BitConverter.ToString(r3).Replace("-", "");
            }
        }
        catch
        {	// Es ging irgendetwas nicht...
            // Any failure, such as a null text or key, gives null.
            return null;
        } 
    } 
    ///------------------
	public static string StringDecrypt(string text, string sKey)
	{
		try
		{
            byte[] r1 = ConvertToByteArray(text);
            using (Rijndael r = Rijndael.Create())
            {
                ICryptoTransform decryptor = r.CreateDecryptor(Encoding.Default.GetBytes(sKey.PadRight(32, '#').Substring(0, 32)), Encoding.Default.GetBytes(" Sample company "));
                string t = Encoding.UTF8.GetString(decryptor.TransformFinalBlock(r1, 0, r1.Length));
                // StringDecompress returns null when the text is not its Base64 format, so plain
                // text that was never compressed is returned as decrypted.
                string d = StringDecompress(t);
                return d != null ? d : t;
            }
        }
        catch
        {	// Es ging irgendetwas nicht...
            return null;
        }
    }
	///------------------
    public static string HexString_to_Base64(string text)
    {
        return System.Convert.ToBase64String(ConvertToByteArray(text));
    }
    ///------------------
    public static string Base64_to_HexString(string text)
    {
        return BitConverter.ToString(System.Convert.FromBase64String(text)).Replace("-", "");
    }
    ///------------------
	public static string StringCompress(string text)
	{
        try
        {
            byte[] textbytes = System.Text.Encoding.UTF8.GetBytes(text);

            using (MemoryStream ms = new MemoryStream())
            {
                // leaveOpen is true so ms is still usable after the GZipStream is disposed. The
                // dispose at the end of this block writes the last compressed bytes before ms is
                // read.
                using (GZipStream ds = new GZipStream(ms, CompressionMode.Compress, true))
                {
                    ds.Write(textbytes, 0, textbytes.Length);
                }
                ms.Position = 0;
                byte[] compressed = new byte[ms.Length + 4];
                // The first 4 bytes hold the uncompressed byte count, in this machine's byte
                // order, so StringDecompress can size its buffer.
                Buffer.BlockCopy(BitConverter.GetBytes(textbytes.Length), 0, compressed, 0, 4);
                ms.Read(compressed, 4, compressed.Length - 4);
                Base64FormattingOptions fo = Base64FormattingOptions.None;
                return System.Convert.ToBase64String(compressed, fo);
            }
        }
        catch { return null; }
    }
    ///------------------
	public static string StringDecompress(string text)
	{
        try
        {
            using (MemoryStream ms = new MemoryStream())
            {
                byte[] compressedbytes = System.Convert.FromBase64String(text);
                // The 4-byte prefix written by StringCompress sets the output size; the gzip data
                // starts at offset 4.
                byte[] decompressed = new byte[BitConverter.ToInt32(compressedbytes, 0)];
                ms.Write(compressedbytes, 4, compressedbytes.Length - 4);
                ms.Position = 0;
                GZipStream gs = new GZipStream(ms, CompressionMode.Decompress);
                gs.Read(decompressed, 0, decompressed.Length);
                return System.Text.Encoding.UTF8.GetString(decompressed);
            }
        }
        catch { return null; }
    }
#endregion
} // end class Tools
///-------------------------------------------------------------------------------------------
} // end namespace RENSALIN
