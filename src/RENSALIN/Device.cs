/*
 * Models one networked card device reached through a UDP socket that several devices may share,
 * and filters incoming packets by this device's IP. The constructor subscribes to the socket,
 * creates a udpCommunication helper and starts a one-second timer. Initialisation is a chain:
 * CheckUnrequested sends one READ for the first value still unset (site code, device number, name,
 * MAC, software version, authentication, then 16 prices), and each matching reply handled in
 * _s_OnReceive stores the value and calls it again. Once CheckUnrequested sends nothing, the timer
 * polls card info and raises inserted, value-changed and removed events by comparing with the last
 * card seen. Card operations pass this device's IP and site code to udpCommunication.
 */
using System;
using System.Net;
using System.Timers;
using System.Threading;

namespace RENSALIN
{
	public class Device : IComparable<Device>
	{
		/// <summary>
		/// Only received packets whose source equals this address are handled by _s_OnReceive.
		/// </summary>
		public System.Net.IPAddress IP;

        public const ushort NoLimit = 65535; //UInt16.MaxValue;
        /// <summary>
        /// These sentinels mean "not yet read"; CheckUnrequested compares fields against them to
        /// pick the next request.
        /// </summary>
        private const ushort defaultDevNo = 65535; //UInt16.MaxValue;
        private const ushort defaultSiteCode = 65535; //UInt16.MaxValue;
        private const uint defaultCardNo = 0xffffffff; //0xffffffff;
        private const ushort AuthTimeOutHours = 24;
        /// <summary>
        /// Marks an unknown card value and each unread price slot; a price reply with no data
        /// stores -9999 instead, so that slot counts as read.
        /// </summary>
        private const decimal defaultValue = -999999;
        private const byte defaultDecimalPositions = Byte.MaxValue; //System.Byte
        private const byte defaultProtocolVersion = Byte.MaxValue; //System.Byte

        public string FoundHere = "";
        /// <summary>
        /// IsAuthenticated compares the last accepted answer plus this many minutes with now; 1440
        /// minutes is one day.
        /// </summary>
        public UInt32 AuthenticationLifetime = 1440; //minutes
        /// <summary>
        /// After this many authentication packets without an accepted answer, CheckUnrequested
        /// stops sending until AuthenticationRetryTimeout minutes have passed since
        /// LastAuthenticationTry.
        /// </summary>
        public UInt16 AuthenticationTries = 3;
        private UInt16 _authTries = 0;
        public DateTime LastAuthenticationTry = new DateTime(0);
        public UInt32 AuthenticationRetryTimeout = 30; //minutes

        /// <summary>
        /// Each instance gets its own random 64-character hex string from GetID.
        /// </summary>
        public string device_id = GetID();
		public delegate void CardInserted(udpCommunication.CardInfo cardinfo);
		public delegate void CardRemoved();
        public delegate void CardValueChanged(udpCommunication.CardInfo cardinfo);

        private ushort _uiDevNo = defaultDevNo;
        private ushort _uiSC = defaultSiteCode;

        private DateTime _lstAuth = new DateTime(0);
        private uint _lstCardNo = defaultCardNo;
        private decimal _lstCardValue = defaultValue;
        private byte _decPos = defaultDecimalPositions;
        private byte _protocolVersion = defaultProtocolVersion;
        /// <summary>
        /// Filled through ref by CreateAuthenticationPacket and handed to
        /// CheckAuthenticationAnswer, so a reply is checked against the most recently sent packet.
        /// </summary>
        private byte[] _authRandom;

        public udpCommunication udpCom
        {
            get { return _uc; }
        }
        protected udpSocket _s;
        protected udpCommunication _uc;
        /// <summary>
        /// Set by CheckUnrequested once every price slot holds a read value; no shown code clears
        /// it.
        /// </summary>
        private bool _bInitFinished;
        private System.Timers.Timer _t;

        /// <summary>
        /// Sixteen price slots; replies write slot Command - 1, and CheckUnrequested requests slot
        /// i by adding i to the low byte of GROUP_1_PRICE_COMMUNICATION_1.
        /// </summary>
        private decimal[] _prices = { defaultValue, defaultValue, defaultValue, defaultValue,
            defaultValue, defaultValue, defaultValue, defaultValue,
            defaultValue, defaultValue, defaultValue, defaultValue,
            defaultValue, defaultValue, defaultValue, defaultValue
        };

        public ushort DeviceNo
        {
            get { return _uiDevNo; }
            // Accepts 1 to 1023 and throws otherwise; replies in _s_OnReceive write _uiDevNo
            // directly without this check.
            set
            {
                if (value > 0 && value < 1024)
                {
                    _uiDevNo = value;
                }
                else
                {
                    throw new System.ArgumentOutOfRangeException();
                }
            }
        }

        public ushort SiteCode
        {
            get { return _uiSC; }
            set { _uiSC = value; }
        }

        private string _swVersion;
        public string SoftwareVersion
        {
            get { return _swVersion; }
        }

        private string _name;
        public string DeviceName
        {
            get { return _name; }
        }

        private string _MAC; 
        public string MAC
        {
            get { return _MAC; }
        }

        /// <summary>
        /// Returns the same string as MAC.
        /// </summary>
        public string SerialNo
        {
            get { return _MAC; }
        }

        public bool InitFinished
        {
            get { return _bInitFinished; }
        }

        /// <summary>
        /// Zero stops polling; any other value sets the interval in milliseconds and starts the
        /// timer.
        /// </summary>
        public int PollInterval
        {
            get
            {
                return (int)(_t.Interval);
            }
            set
            {
                if (value == 0)
                {
                    _t.Stop();
                }
                else
                {
                    _t.Interval = value;
                    _t.Start();
                }
            }
        }

        public event CardInserted OnCardInserted;

        public event CardValueChanged OnCardValueChanged;

        public event CardRemoved OnCardRemoved;

        public Device()
		{
		}

        /// <summary>
        /// The handler is attached before the first request goes out so no reply is missed.
        /// </summary>
        public Device(System.Net.IPAddress ip, udpSocket socket)
		{
			IP = ip;
			_s = socket;

			_authTries = 0;
            _s.OnReceive += new udpSocket.OnReceiveEvent(_s_OnReceive);

			// The udpCommunication instance is created before the first initialisation request is
			// sent, so that a fast reply finds it.
			_uc = new udpCommunication(_s);

			// Sends the site code request; every later initialisation request is triggered by a
			// reply or a timer tick.
			CheckUnrequested();

			// Starts before initialisation ends; each tick polls cards only after CheckUnrequested
			// has nothing left to send.
			_t = new System.Timers.Timer(1000);
			_t.Elapsed += new ElapsedEventHandler(_t_Elapsed);
			_t.Start();
		}

        /// <summary>
        /// Stops its timer for the duration of the tick so ticks cannot overlap, and restarts it in
        /// finally even if a call throws.
        /// </summary>
        private void _t_Elapsed(object sender, EventArgs e)				// Read card info
		{
            (sender as System.Timers.Timer).Stop();
		
			try
			{
				// Calling CheckUnrequested on every tick also resends a pending initialisation
				// request, so a lost reply is retried once per second.
				if (!CheckUnrequested() && ((OnCardInserted != null) || (OnCardRemoved != null)))
				{
					// A null reply lowers CardInfoError and a successful one resets it to 3; with
					// a card present, three failed polls go 3, 2, 1, 0 and trigger removal.
					udpCommunication.CardInfo ci = GetCardInfo();
					if (ci == null)
					{
						if (CardInfoError > 0)
						{
							CardInfoError--;
						}
					}
					else
					{
						CardInfoError = 3;
					}

					// A usable card number is above zero and not the all-ones default.
					if ((ci != null) && (ci.No > 0) && (ci.No != defaultCardNo))
					{
						// A different number raises OnCardInserted even when another card was
						// present, with no OnCardRemoved in between.
						if (ci.No != _lstCardNo)
						{
							_lstCardNo = ci.No;
							_lstCardValue = ci.Value;
							if (OnCardInserted != null)
							{
								OnCardInserted(ci);
							}
						}
						else if (_lstCardValue != ci.Value)
						{
							_lstCardValue = ci.Value;
							if (OnCardValueChanged != null)
							{
								OnCardValueChanged(ci);
							}
						}
					}

					// Removal fires after three failed polls or a reply with an empty card number,
					// but only if a card was recorded, and resets _lstCardNo so reinserting the
					// same card raises OnCardInserted again.
					if ((CardInfoError == 0) || ((ci != null) && ((ci.No <= 0) || (ci.No == defaultCardNo))))
					{
						if (_lstCardNo > 0 && (_lstCardNo != defaultCardNo))
						{
							_lstCardNo = defaultCardNo;
							if (OnCardRemoved != null)
							{
								OnCardRemoved();
							}
						}
					}
				}
			}
			finally
			{
				(sender as System.Timers.Timer).Start();
			}
		}

		private void _s_OnReceive(object sender, udpEventArgs e)
		{
            // Packets from other devices on the shared socket are ignored.
            if (!e.packetData.ip.Equals(IP))
			{
				return;
			}

			UInt32 dl = e.packetData.DataLength;
			switch (e.packetData.GetCommand())
			{
				case (int)udpCommand.READ_NAME:
					if (dl > 0)
					{
						_name = e.packetData.GetDataString();
					}
					break;
				case (int)udpCommand.READ_MAC_ADDRESS:
					if (dl > 0)
					{
						_MAC = e.packetData.GetDataString();
					}
					// An empty MAC reply becomes "NoMAC" so the chain can move on; the
					// authentication check accepts that value.
					if (dl == 0)
					{
						_MAC = "NoMAC";
					}
					break;
				case (int)udpCommand.READ_SOFTWARE_VERSION:
					if (dl > 0)
					{
						_swVersion = e.packetData.GetDataString();
					}
					break;
				case (int)udpCommand.READ_PROTOCOL_VERSION:
					// The protocol version is only taken from a one-byte reply.
					if (dl == 1)
					{
						_protocolVersion = (byte)e.packetData.GetData(0, 1);
					}
					break;
				case (int)udpCommand.READ_BASE_GROUP_COMPUTER_ADDRESS:
					if (dl == 2)
					{
						// Stored as reply plus one, so 4 becomes 5; an empty reply stores 0, which
						// differs from the default, so the chain continues.
						_uiDevNo = (ushort)(e.packetData.GetData(0, 2) + 1);
					}
					if (dl == 0)
					{
						_uiDevNo = 0;
					}
					break;
				// Replies with this command are checked as authentication answers.
				case 5:
					udpCommunication.DeviceAuthentificationInfo dai = _uc.CheckAuthenticationAnswer(IP, _uiSC, _authRandom, e.packetData);
					if (dai != null && dai.MAC_Address != null)
					{
						// An answer is accepted only if its MAC has at least 12 characters once
						// trimmed, or is "NoMAC", equals the MAC read earlier, and its device
						// number matches; it then resets the try counter and supplies decimal
						// positions and protocol version.
						if (dai.MAC_Address.Trim().Length >= 12 || (dai.MAC_Address == "NoMAC"))
						{
							if (dai.MAC_Address.Equals(_MAC) && dai.DeviceNo == _uiDevNo)
							{
								_lstAuth = DateTime.Now;
								_authTries = 0;
								_decPos = (byte)dai.DecimalPositions;
								_protocolVersion = (byte)dai.ProtocolVersion;
							}
						}
					}
					break;
				case (int)udpCommand.GROUP_1_PRICE_COMMUNICATION_1:
				case (int)udpCommand.GROUP_1_PRICE_COMMUNICATION_2:
				case (int)udpCommand.GROUP_1_PRICE_COMMUNICATION_3:
				case (int)udpCommand.GROUP_1_PRICE_COMMUNICATION_4:
				case (int)udpCommand.GROUP_2_PRICE_COMMUNICATION_1:
				case (int)udpCommand.GROUP_2_PRICE_COMMUNICATION_2:
				case (int)udpCommand.GROUP_2_PRICE_COMMUNICATION_3:
				case (int)udpCommand.GROUP_2_PRICE_COMMUNICATION_4:
				case (int)udpCommand.GROUP_3_PRICE_COMMUNICATION_1:
				case (int)udpCommand.GROUP_3_PRICE_COMMUNICATION_2:
				case (int)udpCommand.GROUP_3_PRICE_COMMUNICATION_3:
				case (int)udpCommand.GROUP_3_PRICE_COMMUNICATION_4:
				case (int)udpCommand.GROUP_4_PRICE_COMMUNICATION_1:
				case (int)udpCommand.GROUP_4_PRICE_COMMUNICATION_2:
				case (int)udpCommand.GROUP_4_PRICE_COMMUNICATION_3:
				case (int)udpCommand.GROUP_4_PRICE_COMMUNICATION_4:
					// Two data bytes are read as an unsigned 16-bit price; an empty reply stores
					// -9999.
					if (dl == 2)
					{
						_prices[e.packetData.Command - 1] = (decimal)(ushort)e.packetData.GetData(0, 2);
					}
					if (dl == 0)
					{
						_prices[e.packetData.Command - 1] = (decimal)-9999;
					}
					break;
				case (int)udpCommand.READ_SITE_CODE:
					// Needs an even length of at least two bytes; only the first two are used, and
					// the value is also copied to the udpCommunication helper.
					if (dl >= 2 && ((dl % 2) == 0))
					{
						_uiSC = (ushort)e.packetData.GetData(0, 2);
						udpCom.SiteCode = _uiSC;
					}
					break;
			}
			// Every packet from this device moves the initialisation chain one step.
			CheckUnrequested();
		}

		/// <summary>
		/// Serialises CheckUnrequested between the timer thread and the receive handler so they
		/// cannot pick and send requests at the same time.
		/// </summary>
		private System.Threading.Mutex m = new System.Threading.Mutex();

        /// <summary>
        /// Returns true when a request was sent, false when initialisation is complete or
        /// authentication is paused.
        /// </summary>
        private bool CheckUnrequested()
		{
			try
			{
				m.WaitOne();

				if (_uiSC == defaultSiteCode)
				{
                    // The READ packet carries the command code split into its high and low byte.
                    _s.SendPacket(new udpBuffer(IP, udpCommand.READ, (byte)((int)udpCommand.READ_SITE_CODE >> 8), (byte)((int)udpCommand.READ_SITE_CODE & 0xff)));
					return true;
				}
                if (_uiDevNo == defaultDevNo)
				{
                    _s.SendPacket(new udpBuffer(IP, udpCommand.READ, (byte)((int)udpCommand.READ_BASE_GROUP_COMPUTER_ADDRESS >> 8), (byte)((int)udpCommand.READ_BASE_GROUP_COMPUTER_ADDRESS & 0xff)));
					return true;
				}
                if (_name == null || _name.Trim().Length == 0)
				{
                    _s.SendPacket(new udpBuffer(IP, udpCommand.READ, (byte)((int)udpCommand.READ_NAME >> 8), (byte)((int)udpCommand.READ_NAME & 0xff)));
					return true;
				}
                if (_MAC == null || _MAC.Trim().Length == 0)
				{
                    _s.SendPacket(new udpBuffer(IP, udpCommand.READ, (byte)((int)udpCommand.READ_MAC_ADDRESS >> 8), (byte)((int)udpCommand.READ_MAC_ADDRESS & 0xff)));
					return true;
				}
                if (_swVersion == null || _swVersion.Trim().Length == 0)
				{
                    _s.SendPacket(new udpBuffer(IP, udpCommand.READ, (byte)((int)udpCommand.READ_SOFTWARE_VERSION >> 8), (byte)((int)udpCommand.READ_SOFTWARE_VERSION & 0xff)));
					return true;
				}
                // Runs when decimal positions are unknown or authentication has expired, so after
                // AuthenticationLifetime the next tick re-authenticates. With 3 tries and 30
                // minutes, a third failed try pauses sending until 30 minutes after it, then the
                // counter resets.
                if (_decPos == defaultDecimalPositions || !IsAuthenticated)
				{
					if (_authTries >= AuthenticationTries)
					{
						if (LastAuthenticationTry.AddMinutes(AuthenticationRetryTimeout) < DateTime.Now)
						{
							_authTries = 0;
						}
						else
						{
							return false;
						}
					}

					LastAuthenticationTry = DateTime.Now;
					_authTries++;
                    _s.SendPacket(_uc.CreateAuthenticationPacket(IP, _uiSC, ref _authRandom));
					return true;
				}

				for (int i = 0; i < _prices.Length; ++i)
				{
					if (_prices[i] == defaultValue)
					{
						// For slot 3 the low byte is the GROUP_1_PRICE_COMMUNICATION_1 low byte
						// plus 3.
						_s.SendPacket(new udpBuffer(IP, udpCommand.READ, (byte)((int)udpCommand.GROUP_1_PRICE_COMMUNICATION_1 >> 8), (byte)(((int)udpCommand.GROUP_1_PRICE_COMMUNICATION_1 & 0xff) + i)));
						return true;
					}
				}
				_bInitFinished = true;
				return false;
			}
			finally
			{
				m.ReleaseMutex();
			}
		}

		/// <summary>
		/// Clears the counter so the next CheckUnrequested call sends authentication at once,
		/// ignoring the retry timeout.
		/// </summary>
		public void RetryAuthentication()
		{
			_authTries = 0;
		}

		public System.Net.IPAddress GetIPAddress(ushort grp_com)
		{
            // High byte is the group, low byte the address: 0x0203 gives group 2, address 3.
            return GetIPAddress((byte)((grp_com >> 8) & 0xff), (byte)(grp_com & 0xff));
		}
		public System.Net.IPAddress GetIPAddress(byte grp, byte com)
		{
			return GetIPAddress(_uiSC, grp, com);
		}
		public System.Net.IPAddress GetIPAddress(ushort SiteCode, byte grp, byte com)
		{
			return _uc.GetIPAddress(IP, SiteCode, grp, com);
		}

        public System.Net.IPAddress SetIPAddress(ushort grp_com, System.Net.IPAddress value)
		{
			return SetIPAddress((byte)((grp_com >> 8) & 0xff), (byte)(grp_com & 0xff), value);
		}
		public System.Net.IPAddress SetIPAddress(byte grp, byte com, System.Net.IPAddress value)
		{
			return SetIPAddress(_uiSC, grp, com, value);
		}
		public System.Net.IPAddress SetIPAddress(ushort SiteCode, byte grp, byte com, System.Net.IPAddress value)
		{
			return _uc.SetIPAddress(IP, SiteCode, grp, com, value);
		}

		/// <summary>
		/// Holds the result of the latest GetCardInfo call from either the timer or a caller,
		/// including null after a failed poll.
		/// </summary>
		private udpCommunication.CardInfo _ci;
		public udpCommunication.CardInfo CurrentCardInfo
		{
			get
			{
				return _ci;
			}
		}

		private int CardInfoError = 0;
		public udpCommunication.CardInfo GetCardInfo()
		{
			return GetCardInfo(_uiSC);
		}
		public udpCommunication.CardInfo GetCardInfo(ushort SiteCode)
		{
            _ci = _uc.GetCardInfo(IP, SiteCode);
			return _ci;
		}

		public udpCommunication.CardErrorInfo GetCardErrorInfo()
		{
			return GetCardErrorInfo(_uiSC);
		}
		public udpCommunication.CardErrorInfo GetCardErrorInfo(ushort SiteCode)
		{
			return _uc.GetCardErrorInfo(IP, SiteCode);
		}

		public udpCommunication.CardInfo SetCardValue(udpCommunication.CardInfo cardinfo)
		{
			// Uses the card's own Value as the amount, as do the one-argument SubCardValue and
			// AddCardValue overloads.
			return SetCardValue(cardinfo, cardinfo.Value);
		}
		public udpCommunication.CardInfo SetCardValue(udpCommunication.CardInfo cardinfo, Decimal set_value)
		{
			return SetCardValue(_uiSC, cardinfo, set_value);
		}
		public udpCommunication.CardInfo SetCardValue(ushort SiteCode, udpCommunication.CardInfo cardinfo, Decimal set_value)
		{
            return _uc.SetCardValue(IP, SiteCode, cardinfo, set_value);
		}

		public udpCommunication.CardInfo SubCardValue(udpCommunication.CardInfo cardinfo)
		{
			return SubCardValue(cardinfo, cardinfo.Value);
		}
		public udpCommunication.CardInfo SubCardValue(udpCommunication.CardInfo cardinfo, Decimal sub_value)
		{
			return SubCardValue(_uiSC, cardinfo, sub_value);
		}
		public udpCommunication.CardInfo SubCardValue(ushort SiteCode, udpCommunication.CardInfo cardinfo, Decimal sub_value)
		{
			return _uc.SubCardValue(IP, SiteCode, cardinfo, sub_value);
		}

        public udpCommunication.CardInfo AddCardValue(udpCommunication.CardInfo cardinfo)
        {
            return AddCardValue(cardinfo, cardinfo.Value);
        }
        public udpCommunication.CardInfo AddCardValue(udpCommunication.CardInfo cardinfo, Decimal add_value)
        {
            return AddCardValue(_uiSC, cardinfo, add_value);
        }
        public udpCommunication.CardInfo AddCardValue(ushort SiteCode, udpCommunication.CardInfo cardinfo, Decimal add_value)
        {
            return _uc.AddCardValue(IP, SiteCode, cardinfo, add_value);
        }

        public decimal TestCharge(udpCommunication.CardInfo cardinfo, Decimal sub_value)
        {
            return TestCharge(_uiSC, cardinfo, sub_value);
        }
        public decimal TestCharge(ushort SiteCode, udpCommunication.CardInfo cardinfo, Decimal sub_value)
        {
            return _uc.TestCharge(IP, SiteCode, cardinfo, sub_value);
        }

        public bool ReturnCard()
        {
            return ReturnCard(_uiSC);
        }
        public bool ReturnCard(ushort SiteCode)
        {
            return _uc.ReturnCard(IP, SiteCode);
        }

		public bool IsAuthenticated
		{
			get
			{
				// False until an answer is accepted, because _lstAuth starts at tick zero.
				return _lstAuth.AddMinutes(AuthenticationLifetime) > DateTime.Now;
			}
		}

        /// <summary>
        /// Asks synchronously through DoPacket and returns 0 without an IP, -1 when DoPacket fails,
        /// otherwise DeviceNo.
        /// </summary>
        public int RequestDeviceNo()
        {
            if (IP == null)
            {
                return 0;
            }
            udpBuffer pd = new udpBuffer(IP, udpCommand.READ, (byte)((int)udpCommand.READ_BASE_GROUP_COMPUTER_ADDRESS >> 8), (byte)((int)udpCommand.READ_BASE_GROUP_COMPUTER_ADDRESS & 0xff));
            if (_s.DoPacket(IP, 60970, ref pd))
            {
                if (pd.DataLength > 0)
                {
                    // Goes through the checked setter, so a reply of 1023 becomes 1024 and throws;
                    // an empty reply leaves DeviceNo unchanged.
                    DeviceNo = (ushort)(pd.GetData(0, 2) + 1);
                }
                return DeviceNo;
            }
            return -1;
        }

        /// <summary>
        /// 32 random non-zero bytes become 64 uppercase hex characters once BitConverter's dashes
        /// are removed.
        /// </summary>
        static private string GetID()
        {
            byte[] data = new byte[32];
            System.Security.Cryptography.RNGCryptoServiceProvider rng = new System.Security.Cryptography.RNGCryptoServiceProvider();
            rng.GetNonZeroBytes(data);
            return BitConverter.ToString(data).Replace("-", "");

        }


        /// <summary>
        /// Returns 0 only for the same instance and 1 for any other, including null, so devices are
        /// not ordered by any field.
        /// </summary>
        public int CompareTo(Device other)
        {
            if (Object.ReferenceEquals(this, other))
                return 0;
            else
                return 1;
        }

    }
}
