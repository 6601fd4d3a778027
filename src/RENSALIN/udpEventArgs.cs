/*
 * Wraps a received packet for an event: copies the sender's IP address and the first data bytes,
 * up to packetData.buffer's length, into packetData; longer data is cut off.
 */
using System;
using System.Net;

namespace RENSALIN
{
    public class udpEventArgs : EventArgs
    {
        public udpBuffer packetData = new udpBuffer();
        public bool Handled;

        public udpEventArgs(EndPoint _device, byte[] _data)
        {
            packetData.ip = (_device as IPEndPoint).Address;
            for (int i = 0; i < Math.Min(_data.Length, packetData.buffer.Length); i++)
            {
                packetData.buffer[i] = _data[i];
            }
        }
    }
}
