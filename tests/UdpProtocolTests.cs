/*
 * Checks the UDP packet layer without sending anything. Received encodes a packet and rebuilds it
 * from the raw bytes the way the receiving socket's event arguments do, so each test can decode
 * what a device would get. The tests cover keyed encoding and decoding, the authentication
 * exchange answered by hand, long packets, data limits, the 16-bit command split, value reading,
 * and card transactions read back from their bytes.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace RENSALIN.Tests
{
    public class UdpProtocolTests
    {
        static readonly IPAddress Box = IPAddress.Parse("127.0.0.3");

        // What the receiving side holds: the datagram as udpSocket hands it on.
        static udpBuffer Received(udpBuffer sent)
        {
            // Encodes in place, so the bytes read from sent.buffer are the encoded ones.
            sent.EncodePacket();
            return new udpEventArgs(new IPEndPoint(Box, 60970), sent.buffer).packetData;
        }

        [Fact]
        public void SiteCodePacketDecodesBack()
        {
            byte[] data = { 11, 1, 2, 3, 4, 0x10, 0x27, 0 };
            var p = new udpBuffer(Box, 1234, udpCommand.WRIT, 0xE0, 0x21);
            p.SetData(0, data);
            p.DataLength = 8;
            var r = Received(p);
            // Before decoding, the payload differs from the plain data; DecodePacket with the same
            // key, 1234, restores it.
            Assert.NotEqual(data, r.GetDataBytes(0, 8));
            Assert.True(r.DecodePacket(1234));
            // Group 0xE0 and command 0x21 read back as one value, with the group in the high byte.
            Assert.Equal(0xE021, r.GetCommand());
            Assert.Equal(8u, r.DataLength);
            Assert.Equal(data, r.GetDataBytes(0, 8));
        }

        [Theory, InlineData(1), InlineData(2)]
        public void AuthAnswerAcceptedWrongRefused(byte proto)
        {
            var uc = new udpCommunication(null);
            byte[] rnd = null;
            // rnd is filled by ref with the request's random part, which the answer check needs
            // later.
            var dev = Received(uc.CreateAuthenticationPacket(Box, 999, ref rnd));
            Assert.True(dev.DecodePacket(999));
            // The device's answer, made from the request as it arrived.
            var a = new udpBuffer(Box, 999, udpCommand.DATA, 0, 5);
            a.DataLength = 24;
            // Protocol byte, either 1 or 2.
            a.buffer[7] = proto;
            // The check reads these back: bytes 00 50 C2 01 02 03 as the MAC, and 5 as the device
            // number.
            byte[] v = { 2, 2, 0, 0x50, 0xC2, 1, 2, 3, 5, 0 };
            for (int i = 1; i < 24; i++)
            {
                int q = dev.buffer[7 + i], x = q ^ 0x5A;
                // Example for protocol 1: request byte 0x12 XOR 0x5A gives 0x48, and swapping its
                // nibbles gives 0x84. For protocol 2, the bytes from index 14 on instead carry v
                // plus the request byte.
                a.buffer[7 + i] = (byte)(proto == 2 && i > 13 ? v[i - 14] + q : x << 4 | x >> 4);
            }
            var ans = Received(a);
            Assert.True(ans.DecodePacket(999));
            var wrong = new udpBuffer { buffer = (byte[])ans.buffer.Clone() };
            // One flipped bit in the answer must make the check return null.
            wrong.buffer[9] ^= 1;
            var dai = uc.CheckAuthenticationAnswer(Box, 999, rnd, ans);
            Assert.Equal(proto == 2 ? "0050C2010203" : "NoMAC", dai.MAC_Address);
            Assert.Equal(proto == 2 ? 5u : 0u, dai.DeviceNo);
            Assert.Null(uc.CheckAuthenticationAnswer(Box, 999, rnd, wrong));
        }

        [Fact]
        public void LongPacketEncodesAndDecodesBack()
        {
            var p = new udpBuffer(Box, 1234, udpCommand.DATA, 0, 1, 250);
            p.SetData(0, new byte[] { 1, 2, 3 });
            // Encoding and decoding run on tasks with a 3 second limit, so a hang fails the test
            // instead of blocking the run.
            Task t = Task.Run(() => p.EncodePacket());
            Assert.True(SnmpTests.Until(() => t.IsCompleted, 3000));
            // A copy with the sender's IP set, as the receiving side would hold it.
            var r = new udpBuffer { buffer = (byte[])p.buffer.Clone(), ip = Box };
            bool ok = false;
            t = Task.Run(() => ok = r.DecodePacket(1234));
            Assert.True(SnmpTests.Until(() => t.IsCompleted, 3000) && ok);
            Assert.Equal(new byte[] { 1, 2, 3 }, r.GetDataBytes(0, 3));
        }

        [Fact]
        public void LowerCaseCommandDataStaysInItsBuffer()
        {
            string s = "abcdefghijklmnopqrstuv";
            var p = new udpBuffer(Box, udpCommand.writ, 1, 2);
            p.SetData(0, new byte[22]);
            // With the lower-case command, 22 bytes offered give a limit of 21.
            Assert.Equal(21u, p.MaxDataLength);
            p.SetData(s);
            // The string overload without an offset keeps 20 characters, and the one with offset 0
            // keeps 21.
            Assert.Equal(s.Substring(0, 20), p.GetDataString());
            p.SetData(0, s);
            Assert.Equal(s.Substring(0, 21), p.GetDataString());
        }

        [Fact]
        public void SixteenBitCommandIsGroupThenCommand()
        {
            var p = new udpBuffer();
            p.SetCommand(udpCommand.READ, (ushort)0xE001);
            Assert.Equal(0xE001, p.GetCommand());
            var u = new UDP();
            u.SetCommand("READ", (ushort)0xE001);
            // 0xE001 splits into group 0xE0 and command 0x01.
            Assert.Equal(new byte[] { 0xE0, 1 }, new[] { u.Group, u.Command });
        }

        [Fact]
        public void FourByteNegativeValue()
        {
            // Bytes are read low byte first: 01 00 00 80 is 0x80000001, and with the last argument
            // true it reads as a negative int.
            Assert.Equal(unchecked((int)0x80000001), udpBuffer.GetValue(new byte[] { 1, 0, 0, 0x80 }, 0, 4, true));
        }

        [Fact]
        public void TransactionReadsBackFromItsBytes()
        {
            var t = new udpCommunication.CardTransaction { CardType = udpCommunication.CardTypes.OnlineKST, No = 513, CostCentre = 4711, TransactionTime = new DateTime(2026, 12, 24, 15, 30, 0) };
            // Parsing Binary must give back the fields that this card type carries.
            var r = new udpCommunication.CardTransaction(t.Binary);
            Assert.Equal(4711u, r.CostCentre);
            Assert.Equal(t.TransactionTime, r.TransactionTime);
            t = new udpCommunication.CardTransaction { CardType = udpCommunication.CardTypes.gMinus, No = 513, dValueOld = 1.5m, dValueNew = 1.25m };
            r = new udpCommunication.CardTransaction(t.Binary);
            Assert.Equal(new[] { 1.5m, 1.25m }, new[] { r.dValueOld, r.dValueNew });
        }

        [Fact]
        public void UdpPacketValuesReadBackAndPostIsReported()
        {
            var u = new UDP(61100) { IP_Address = IPAddress.Loopback };
            u.SetData(0, (ushort)0x1234);
            Assert.Equal(0x1234, u.GetData(0, 2));
            // A value above 16 bits must be kept whole.
            u.CardNumber32 = 0x18001;
            Assert.Equal(0x18001, u.CardNumber32);
            u.CardNumber32 = 0x8001;
            u.FillCardData(ref u.Buffer);
            // After the smaller number is filled in, byte 15 of the buffer stays 0.
            Assert.Equal(0, u.Buffer[15]);
            Assert.True(u.PostPacket());
        }
    }
}
