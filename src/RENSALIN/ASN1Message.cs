///----------------------------------- ASN1Message.cs ---------------------------------------------
///-------------------------------------------------------------------------------------------
using System;
using System.Collections.Generic;
using RENSALIN;

///-------------------------------------------------------------------------------------------
namespace RENSALIN
{
///-------------------------------------------------------------------------------------------
public class ASN1Message
{   ///inhalt einer ASN Message
    /// <summary>
    /// Reads and writes a flat tag-length-value message: one type byte, a length field, then a run
    /// of child values, each with its own type byte, length field and content. The byte-array
    /// constructor parses that layout into Type and Values, and Binary and ToASN1Value rebuild it
    /// from them. Both directions rely on ASN1Value.GetLengthBytes and GetLength for the
    /// length-field format. Values is the only shared state, and Length and ValuesLength recompute
    /// their sums from it on every read.
    /// </summary>
    public ASN_PDU Type;
    public List<ASN1Value> Values = new List<ASN1Value>();
    //----------------------------------
    public ASN1Message() {}
    //----------------------------------
    public ASN1Message(params byte[] data)	/// erzeuge die Message aus Binärdaten
    {
        // Null or fewer than two bytes yields an empty message whose Type keeps its default value.
        if (data == null || data.Length < 2) return;
        // i starts just past the type byte and the outer length field, which is where the first
        // child value begins.
        int i = 1 + ASN1Value.GetLengthBytes(data, 1).Length;
        // The outer length must cover exactly the rest of the buffer, so trailing or missing bytes
        // throw before anything is parsed.
        if (data.Length != i + ASN1Value.GetLength(data, 1)) throw new ArgumentException("data enthält ungültige Daten");
        Type = (ASN_PDU)data[0];
        while (i < data.Length)
        {
            ASN1Value v = new ASN1Value();
            v.Type = (ASN_PDU)data[i++];
            byte[] lenbuf = ASN1Value.GetLengthBytes(data, i);
            int len = ASN1Value.GetLength(data, i);
            v.Value = new byte[len];
            // The length is read at i before i moves past the length field, so the content copy
            // starts right after it.
            i += lenbuf.Length;
            for (int j = 0; j < len; j++) v.Value[j] = data[i++];
            Values.Add(v);
        }
    }
    //----------------------------------
    public int Length
    {
        // One type byte, plus the size of the length field needed for ValuesLength, plus the
        // children's total length.
        get { return 1 + ASN1Value.GetLengthBytes(this.ValuesLength).Length + this.ValuesLength; }
    }
    //----------------------------------
    public int ValuesLength
    {
        get {
            int len = 0;
            foreach (ASN1Value v in Values)
                len += v.Length;
            return len;
        }
    }
    //----------------------------------
    public ASN1Value ToASN1Value()
    {
        List<byte> l = new List<byte>();
        foreach (ASN1Value v in this.Values)
            l.AddRange(v.Binary);
        // Wraps the concatenated child encodings as the content of a single value of this
        // message's Type, so the message can be nested inside another one.
        ASN1Value a = new ASN1Value();
        a.Type = this.Type;
        a.Value = l.ToArray();
        return a;
    }
    //----------------------------------
    public byte[] Binary
    {
        get {
            List<byte> l = new List<byte>();

            foreach (ASN1Value v in this.Values)
                l.AddRange(v.Binary);

            // The length is inserted before the type byte, so after both inserts the order is
            // type, length, content.
            l.InsertRange(0, ASN1Value.GetLengthBytes(l.Count));
            l.Insert(0, (byte)Type);
            return l.ToArray();
        }
    }
    //----------------------------------

}
//----------------------------------
}   ///namespace RENSALIN
