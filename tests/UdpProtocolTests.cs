using System.Net;
using Xunit;

namespace RENSALIN.Tests
{
    public class UdpProtocolTests
    {
        static readonly IPAddress Box = IPAddress.Parse("127.0.0.3");

        // What the receiving side holds: the datagram as udpSocket hands it on.
        static udpBuffer Received(udpBuffer sent)
        {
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
            Assert.NotEqual(data, r.GetDataBytes(0, 8));
            Assert.True(r.DecodePacket(1234));
            Assert.Equal(0xE021, r.GetCommand());
            Assert.Equal(8u, r.DataLength);
            Assert.Equal(data, r.GetDataBytes(0, 8));
        }

        [Theory, InlineData(1), InlineData(2)]
        public void AuthAnswerAcceptedWrongRefused(byte proto)
        {
            var uc = new udpCommunication(null);
            byte[] rnd = null;
            var dev = Received(uc.CreateAuthenticationPacket(Box, 999, ref rnd));
            Assert.True(dev.DecodePacket(999));
            // The device's answer, made from the request as it arrived.
            var a = new udpBuffer(Box, 999, udpCommand.DATA, 0, 5);
            a.DataLength = 24;
            a.buffer[7] = proto;
            byte[] v = { 2, 2, 0, 0x50, 0xC2, 1, 2, 3, 5, 0 };
            for (int i = 1; i < 24; i++)
            {
                int q = dev.buffer[7 + i], x = q ^ 0x5A;
                a.buffer[7 + i] = (byte)(proto == 2 && i > 13 ? v[i - 14] + q : x << 4 | x >> 4);
            }
            var ans = Received(a);
            Assert.True(ans.DecodePacket(999));
            var wrong = new udpBuffer { buffer = (byte[])ans.buffer.Clone() };
            wrong.buffer[9] ^= 1;
            var dai = uc.CheckAuthenticationAnswer(Box, 999, rnd, ans);
            Assert.Equal(proto == 2 ? "0050C2010203" : "NoMAC", dai.MAC_Address);
            Assert.Equal(proto == 2 ? 5u : 0u, dai.DeviceNo);
            Assert.Null(uc.CheckAuthenticationAnswer(Box, 999, rnd, wrong));
        }
    }
}
