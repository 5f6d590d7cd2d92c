/*
 * Holds the Ethernet/WLAN hardware parameter set of one device. Initialize fetches the native
 * EdicHardwarePars_EWLAN struct for the device's type and serial number, checks its status and
 * copies its values into fields. Callers edit those fields, and SetParameters writes them back
 * into the stored struct and passes it to the native layer. The copy constructor duplicates a
 * loaded set, and CompareTo returns 0 only when every field it checks matches.
 */
using System;

using EDIC = Calrito.EDIC.ConfigData.EDIC;

namespace Calrito.EDIC.ConfigData
{
	public class HardwareParsEWLAN : HardwareParameter, IComparable
	{
		/// <summary>
		/// Static and shared by all instances; each constructor increments it, and the instance
		/// property reads and writes this same value.
		/// </summary>
		protected static UInt32 InstanceCounter_ = 0;

		public bool BatteryIsPresent
		{
			get
			{
				return batteryIsPresent_;
			}
		}

		public UInt32 InstanceCounter
		{
			get
			{
				return InstanceCounter_;
			}
			set
			{
				InstanceCounter_ = value;
			}
		}

		public string GatewayIPv4AddressString
		{
			get
			{
				// Bytes are printed from index 0 on, in the same order as IPv4AddressString.
				return String.Format("{0}.{1}.{2}.{3}",
					GatewayIPv4Address[0],
					GatewayIPv4Address[1],
					GatewayIPv4Address[2],
					GatewayIPv4Address[3]);
			}
		}

		public ConfigIF.edicconf7.EdicHardwarePars_EWLAN HWParams
		{
			get
			{
				return hwParams_;
			}
		}

		public string IPv4AddressString
		{
			get
			{
				return String.Format("{0}.{1}.{2}.{3}",
                                    IPv4Address[0],
                                    IPv4Address[1],
                                    IPv4Address[2],
                                    IPv4Address[3]);
			}
		}

		public UInt32 MaximumChannel
		{
			get
			{
				// queried once, then cached
				if (MaximumChannel_ == 0)
				{
					// Zero stands for "not yet queried", so a native result of 0 is queried again
					// on the next read.
					MaximumChannel_ = ConfigIF.edicconf7.GetMaxSupportedRadioChannel_EWLAN(EdicType_, SerialNumber_);
				}
				return MaximumChannel_;
			}
		}

		public string PIN
		{
			get
			{
				return PIN_;
			}
		}

		public string PINBaseString
		{
			get
			{
				// Returns the same stored value as PIN.
				return PIN_;
			}
		}

		public override ConfigIF.edicconf7.Status Status
		{
			get
			{
				return Status_;
			}
		}

		public UInt32 SubnetBitcount
		{
			get
			{
				return SubnetBitcount_;
			}
			set
			{
				// Values above 31 are replaced by 24 instead of throwing, e.g. 32 becomes 24;
				// writing the public SubnetBitcount_ field directly bypasses this check.
				if ((0 > value) || (31 < value))
				{
					SubnetBitcount_ = 24;	// set default
					return;
				}

				SubnetBitcount_ = value;
			}
		}

		// Fixed store for the device IPv4 address
		public byte[] IPv4Address = new byte[4];
		// Fixed store for the default gateway IPv4 address
		public byte[] GatewayIPv4Address = new byte[4];

		public UInt32 SubnetBitcount_ = 24;
		public UInt32 RadioChannel = 7;

		public HardwareParsEWLAN()
			:
			base()
		{
			InstanceCounter++;
			hardwareParameterType_ = Calrito.EDIC.ConfigIF.edicconf7.HardwareParType.HW_ETH_WLAN;
		}

		public HardwareParsEWLAN(HardwareParsEWLAN Original)
			:
			base()
		{
			InstanceCounter++;
			hardwareParameterType_ = Calrito.EDIC.ConfigIF.edicconf7.HardwareParType.HW_ETH_WLAN;
			// The address arrays below are copied element by element, so the copy does not share
			// byte arrays with Original; MaximumChannel_ is not copied and is queried again on
			// demand.
			hwParams_ = Original.hwParams_;
			Status_ = Original.Status_;
			SerialNumber_ = Original.SerialNumber_;
			EdicType_ = Original.EdicType_;

			batteryIsPresent_ = Original.BatteryIsPresent;

			BufferingIsEnabled = Original.BufferingIsEnabled;
			BufferTime = Original.BufferTime;

			WLANModuleIsPresent = Original.WLANModuleIsPresent;
			WLANActive = Original.WLANActive;
			SSID = Original.SSID;
			Topology = Original.Topology;

			Original.IPv4Address.CopyTo(IPv4Address, 0);
			Original.GatewayIPv4Address.CopyTo(GatewayIPv4Address, 0);

			SubnetBitcount_ = Original.SubnetBitcount_;
			RadioChannel = Original.RadioChannel;
			SecurityLevel = Original.SecurityLevel;

			UseDHCP = Original.UseDHCP;
			DHCPName = Original.DHCPName;

			PINIsValid = Original.PINIsValid;
			PINIsHex = Original.PINIsHex;
			PIN_ = Original.PIN_;
		}

        #region IComparable Members

        /// <summary>
        /// The first differing field decides, in the order written below; a null or non-EWLAN
        /// argument gives 1.
        /// </summary>
        public int CompareTo(object obj)
		{
			HardwareParsEWLAN ToCompare = obj as HardwareParsEWLAN;

			if (null == ToCompare) return 1;

			Int32 retVal = 0;

			retVal = SerialNumber_.CompareTo(ToCompare.SerialNumber_);
			if (0 != retVal)
			{
				return retVal;
			}

			retVal = EdicType_.CompareTo(ToCompare.EdicType_);
			if (0 != retVal)
			{
				return retVal;
			}

			retVal = Status_.CompareTo(ToCompare.Status_);
			if (0 != retVal)
			{
				return retVal;
			}

			retVal = BatteryIsPresent.CompareTo(ToCompare.BatteryIsPresent);
			if (0 != retVal)
			{
				return retVal;
			}

			retVal = BufferingIsEnabled.CompareTo(ToCompare.BufferingIsEnabled);
			if (0 != retVal)
			{
				return retVal;
			}

			retVal = BufferTime.CompareTo(ToCompare.BufferTime);
			if (0 != retVal)
			{
				return retVal;
			}

			retVal = WLANModuleIsPresent.CompareTo(ToCompare.WLANModuleIsPresent);
			if (0 != retVal)
			{
				return retVal;
			}

			retVal = WLANActive.CompareTo(ToCompare.WLANActive);
			if (0 != retVal)
			{
				return retVal;
			}

			retVal = SSID.CompareTo(ToCompare.SSID);
			if (0 != retVal)
			{
				return retVal;
			}

			retVal = Topology.CompareTo(ToCompare.Topology);
			if (0 != retVal)
			{
				return retVal;
			}

			// Addresses are compared byte by byte from index 0.
			for (int i = 0; i < 4; i++)
			{
				retVal = IPv4Address[i].CompareTo(ToCompare.IPv4Address[i]);
				if (0 != retVal)
				{
					return retVal;
				}
			}

			for (int i = 0; i < 4; i++)
			{
				retVal = GatewayIPv4Address[i].CompareTo(ToCompare.GatewayIPv4Address[i]);
				if (0 != retVal)
				{
					return retVal;
				}
			}

			retVal = SubnetBitcount_.CompareTo(ToCompare.SubnetBitcount_);
			if (0 != retVal)
			{
				return retVal;
			}

			retVal = RadioChannel.CompareTo(ToCompare.RadioChannel);
			if (0 != retVal)
			{
				return retVal;
			}

			retVal = SecurityLevel.CompareTo(ToCompare.SecurityLevel);
			if (0 != retVal)
			{
				return retVal;
			}

			retVal = UseDHCP.CompareTo(ToCompare.UseDHCP);
			if (0 != retVal)
			{
				return retVal;
			}

			retVal = DHCPName.CompareTo(ToCompare.DHCPName);
			if (0 != retVal)
			{
				return retVal;
			}

			retVal = PINIsValid.CompareTo(ToCompare.PINIsValid);
			if (0 != retVal)
			{
				return retVal;
			}

			retVal = PINIsHex.CompareTo(ToCompare.PINIsHex);
			if (0 != retVal)
			{
				return retVal;
			}

			retVal = PIN_.CompareTo(ToCompare.PIN_);
			if (0 != retVal)
			{
				return retVal;
			}
			return 0;
        }

        #endregion

		public override bool Initialize(EDIC Edic)
		{
			hwParams_ = ConfigIF.edicconf7.GetEdicHardwarePars_EWLAN(Edic.Type, Edic.SerialNumber);

			// Identity is set before the status check, so even a failed load keeps the type and
			// serial number needed for later native calls.
			SerialNumber_ = Edic.SerialNumber;
			EdicType_ = Edic.Type;

			// A status value that is not a defined enum member is stored as -1.
			if (Enum.IsDefined(typeof(ConfigIF.edicconf7.Status), hwParams_.status))
			{
				Status_ = (ConfigIF.edicconf7.Status)Enum.ToObject(typeof(ConfigIF.edicconf7.Status), hwParams_.status);
			}
			else
			{
				Status_ = unchecked((ConfigIF.edicconf7.Status)(-1));
			}

			// Throws before any value field is copied, so a failed load raises no loaded event.
			if ((UInt32)ConfigIF.edicconf7.Status.STATUS_OK != hwParams_.status)
			{
				throw new ErrorGettingHardwareParametersException("Tried to create a EDICwlan hardware parameters instance with invalid parameter content");
			}

			batteryIsPresent_ = (0 != hwParams_.battery_present);

			BufferingIsEnabled = (0 != hwParams_.buffering_enabled);
			// Buffer time is forced to 0 whenever buffering is disabled.
			if (BufferingIsEnabled)
			{
				BufferTime = hwParams_.bufferTime;
			}
			else
			{
				BufferTime = 0;
			}

			WLANModuleIsPresent = (0 != hwParams_.wlan_module_present);
			WLANActive = (0 != hwParams_.wlan_active);
			SSID = hwParams_.ssid;
			// An undefined topology value falls back to INFRATOPOLOGY.
			if (Enum.IsDefined(typeof(ConfigIF.edicconf7.Topology), hwParams_.topology))
			{
				Topology = hwParams_.topology;
			}
			else
			{
				Topology = ConfigIF.edicconf7.Topology.INFRATOPOLOGY;
			}

			SetIpAddress(IPv4Address, hwParams_.ip_address);
			SetIpAddress(GatewayIPv4Address, hwParams_.gateway_address);
			// Assigned through the property, so out-of-range values are replaced by 24.
			SubnetBitcount = hwParams_.subnet_bitcount;
			RadioChannel = hwParams_.radio_channel;

			

            // An undefined security value falls back to ENC_NONE_AUTH_NONE.
            if (Enum.IsDefined(typeof(ConfigIF.edicconf7.Sec_Enc_Auth), hwParams_.sec_enc_auth))
			{
				SecurityLevel = hwParams_.sec_enc_auth;
			}
			else
			{
		        SecurityLevel = ConfigIF.edicconf7.Sec_Enc_Auth.ENC_NONE_AUTH_NONE;
			}
			UseDHCP = (0 != hwParams_.use_dhcp);
			DHCPName = hwParams_.dhcp_name;
			PINIsValid = (0 != hwParams_.pin_valid);
			PINIsHex = (0 != hwParams_.pin_is_hex);

			// An invalid PIN is stored as an empty string.
			if (PINIsValid)
			{
				PIN_ = hwParams_.pin;
			}
			else
			{
				PIN_ = "";
			}
			OnHardwareParametersLoaded();
			// Always true here, because any status other than OK has already thrown.
			return (ConfigIF.edicconf7.Status.STATUS_OK == Status_);
		}

		public override UInt32 SetParameters()
        {
            // Status is always written as OK, and battery presence is sent back as it was read,
            // since it has no public setter.
            hwParams_.status = (UInt32)ConfigIF.edicconf7.Status.STATUS_OK;
            hwParams_.battery_present = Convert.ToUInt32(BatteryIsPresent);
			hwParams_.buffering_enabled = Convert.ToUInt32(BufferingIsEnabled);
			if (BufferingIsEnabled)
			{
				hwParams_.bufferTime = BufferTime;
			}
			else
			{
				hwParams_.bufferTime = 0;
			}
            hwParams_.wlan_module_present = Convert.ToUInt32(WLANModuleIsPresent);
            hwParams_.wlan_active = Convert.ToUInt32(WLANActive);
            // SSID and DHCP name are cut to at most 260 characters before they are sent.
            hwParams_.ssid = SSID.Substring(0, Math.Min(SSID.Length, 260));
            hwParams_.topology = this.Topology;
            hwParams_.ip_address = GetIpAddressValue(IPv4Address);
            hwParams_.gateway_address = GetIpAddressValue(GatewayIPv4Address);
            hwParams_.subnet_bitcount = SubnetBitcount;
            hwParams_.radio_channel = RadioChannel;
            hwParams_.sec_enc_auth = SecurityLevel;
            hwParams_.use_dhcp = Convert.ToUInt32(UseDHCP);
            hwParams_.dhcp_name = DHCPName.Substring(0, Math.Min(DHCPName.Length, 260));
            hwParams_.pin_valid = Convert.ToUInt32(PINIsValid);
            hwParams_.pin_is_hex = Convert.ToUInt32(PINIsHex);
            hwParams_.pin = PIN_;

            // Returns the native result; the stored struct keeps the written values either way.
            return ConfigIF.edicconf7.SetEdicHardwarePars_EWLAN(EdicType_, SerialNumber_, hwParams_);
        }

		/// <summary>
		/// PINIsValid is left unchanged and must be set separately.
		/// </summary>
		public void SetPIN(string PIN, bool IsHex)
		{
			PINIsHex = IsHex;
			PIN_ = PIN;
		}

		private void SetIpAddress(byte[] IPv4Address, UInt32 IPAddressBinary)
		{
			// An IPv4 address has 4 bytes.
			if (4 > IPv4Address.Length)
			{
				throw new ArgumentException("The provided IPv4Address Byte array is too " +
                    "short to contain a valid IPv4 address.");
			}
            // The lowest byte goes to index 0, e.g. 0x0A00A8C0 gives {192, 168, 0, 10}.
            IPv4Address[0] = (byte)(IPAddressBinary & 0x000000ff);
            IPv4Address[1] = (byte)((IPAddressBinary >> 8) & 0x000000ff);
            IPv4Address[2] = (byte)((IPAddressBinary >> 16) & 0x000000ff);
            IPv4Address[3] = (byte)((IPAddressBinary >> 24) & 0x000000ff);
		}

        private UInt32 GetIpAddressValue(byte[] IPv4Address)
        {
            // Inverse of SetIpAddress: index 3 becomes the highest byte, so {192, 168, 0, 10}
            // gives 0x0A00A8C0.
            return ((UInt32)IPv4Address[3] << 24) +
                   ((UInt32)IPv4Address[2] << 16) +
                   ((UInt32)IPv4Address[1] << 8) +
                    (UInt32)IPv4Address[0];
        }

		protected ConfigIF.edicconf7.EdicHardwarePars_EWLAN hwParams_;
		protected ConfigIF.edicconf7.Status Status_;
		protected UInt32 SerialNumber_;
		protected ConfigIF.edicconf7.EdicType EdicType_;
		// Alternative device/channel relevant parameters
		protected UInt32 MaximumChannel_ = 0;

		protected bool batteryIsPresent_ = false;

		public bool BufferingIsEnabled = false;
		public UInt32 BufferTime;

		public bool WLANModuleIsPresent = false;
		public bool WLANActive = false;
		public string SSID;
		public ConfigIF.edicconf7.Topology Topology;

		public ConfigIF.edicconf7.Sec_Enc_Auth SecurityLevel;

		public bool UseDHCP = false;
		public string DHCPName;

		public bool PINIsValid = false;
		public bool PINIsHex = false;
		protected string PIN_;

		/// <summary>
		/// Limits for BufferTime that this class does not enforce itself.
		/// </summary>
		public const UInt32 MinBufferTime = 20;
		public const UInt32 MaxBufferTime = 60;
	}
}
