using System;
using System.Windows.Forms;
using System.Net;
using System.Net.Sockets;

namespace RENSALIN
{
    /// <summary>
    /// Открытый класс для работы с сокетом. Позволяет открывать, прослушивать и закрывать UDP-сокеты.
    /// Дает возможность отправлять данные.
    /// </summary>
    public class snmpSocket : SocketTemplate
    {
        /// <summary>
        /// Stores the delegate behind OnReceive. PacketReceived reads this field directly.
        /// </summary>
        private EventDelegate receiveHandler;

        /// <summary>
        /// Конструктор.
        /// </summary>
        public snmpSocket() { ConnectSocket(); }

        private void ConnectSocket()
        {
            // Opens the socket with no fixed port. The two numbers are passed to the base class
            // overload as a pair of port bounds.
            ConnectSocket(60970, 61183);
        }

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="localport">Порт, по которому будет происходить общение с серверами.</param>
        public snmpSocket(int localport) { ConnectSocket(localport); }

        /// <summary>
        /// Виртуальная функция. Вызывается при поступлении данных на клиентский порт
        /// </summary>
        /// <param name="ep">Адрес, с которого пришел пакет.</param>
        /// <param name="OwnIP">Флаг, указывающий на то, является ли этот сервер источником пакета.</param>
        /// <param name="packetdata">Данные.</param>
        protected override void PacketReceived(IPEndPoint ep, Boolean OwnIP, Byte[] packetdata)
        {
            // Packets sent by this host are dropped, and nothing happens when there are no
            // subscribers.
            if ((receiveHandler != null) && (!OwnIP))
            {
                // Any exception thrown by a handler is swallowed here, so a failing subscriber
                // never reaches the base receive path. It also means handler errors go unseen.
                try
                {
                    receiveHandler(this, new snmpEventArgs(ep, packetdata));
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Событие. Вызывается при получении данных.
        /// </summary>
        public event EventDelegate OnReceive { add { receiveHandler += value; } remove { receiveHandler -= value; } }

        /// <summary>
        /// Метод для отправки пакетов на заданный сервер по порту 161.
        /// </summary>
        /// <param name="ip">IP-адрес сервера, на который отправлять пакет.</param>
        /// <param name="packet">Данные для отправки.</param>
        /// <returns>true, если данные отправлены успешно, иначе false.</returns>
        public bool SendPacket(IPAddress ip, Byte[] packet)
        {
            // Port 161 is the standard SNMP agent port.
            return SendPacket(ip, 161, packet);
        }

        /// <summary>
        /// Метод для отправки пакетов на заданный сервер по определённому порту.
        /// </summary>
        /// <param name="ip">IP-адрес сервера, на который отправлять пакет.</param>
        /// <param name="port">Порт на сервере, на который отправляются данные.</param>
        /// <param name="packet">Данные для отправки.</param>
        public new bool SendPacket(IPAddress ip, int port, Byte[] packet)
        {
            // An address that converts to zero is refused before any socket work, and the call
            // returns false.
            if (Tools.IP2Int32(ip) == 0) return false;

            // Binds again when the socket is gone or was never bound, so a send can follow a
            // closed socket. The rebind always uses the default constructor's port pair, even if
            // the object was built with an explicit local port.
            if (_s == null || !(_s.IsBound))
                ConnectSocket();

            try
            {
                int n = base.SendPacket(ip, port, packet);

                // A partial send counts as a failure, because an SNMP request has to go out as one
                // datagram.
                if (n != packet.Length) return false;
            }
            catch (SocketException p)
            {
                // Socket errors are only written to the console, and the caller sees just false.
                System.Console.WriteLine("SocketException caught!!!");
                System.Console.WriteLine("Source : " + p.Source);
                System.Console.WriteLine("Message : " + p.Message);
                return false;
            }
            catch (Exception p)
            {
                System.Console.WriteLine("Error: {0} (IP: {1})", p.Message, ip);
                return false;
            }

            return true;
        }

        public delegate void EventDelegate(object sender, snmpEventArgs e);
    }

    /// <summary>
    /// Класс для хранения принятых данных и адреса источника данных.
    /// </summary>
    public class snmpEventArgs : EventArgs
    {
        ///<summary>Принятые данные.</summary>
        public byte[] Data;

        /// <summary>
        /// Handled is never set in this file. Receivers may use it to mark a packet as consumed.
        /// </summary>
        public bool Handled;

        /// <summary>IP источника данных.</summary>
        public IPAddress ip;
        /// <summary>Порт источника данных.</summary>
        public int port;

        /// <summary>Конструктор</summary>
        /// <param name="_device">Адрес источника данных.</param>
        /// <param name="_data">Принятые данные.</param>
        public snmpEventArgs(EndPoint _device, byte[] _data)
        {
            // _device must be an IPEndPoint. Any other EndPoint makes the "as" cast return null,
            // and the property access then throws.
            ip = (_device as IPEndPoint).Address;
            port = (_device as IPEndPoint).Port;
            // The data is cloned, so the receive buffer can be reused without changing what
            // handlers see.
            this.Data = _data.Clone() as byte[];
        }

        /// <summary>
        /// Builds Data with exactly "number" bytes. For example, with number 10 and 6 bytes of
        /// input, the last 4 bytes stay zero. With 20 bytes of input, only the first 10 are kept.
        /// </summary>
        public snmpEventArgs(EndPoint _device, byte[] _data, int number)
        {
            ip = (_device as IPEndPoint).Address;
            port = (_device as IPEndPoint).Port;
            this.Data = new byte[number];
            for (int i = 0; i < ((_data.Length < number) ? (_data.Length) : number); i++)
                this.Data[i] = _data[i];
        }

    }
}
