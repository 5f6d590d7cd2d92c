/*
 * Wraps one device record read through the edicconf7 native interface. Each public constructor
 * obtains an info handle, either by snapshot index or by a Bluetooth conflict lookup.
 * LoadEDICInformation copies the serial number, type and host connections out of that handle, and
 * the constructor then closes it. Nearly every public member calls CheckInitialized and throws
 * InvalidOperationException until loading has finished. Hardware parameters are created on the
 * first read of HWParameter and cached in hwParam_ until ClearHWParams or ReloadHWParams drops
 * them. Equality and hashing rest on type and serial number, while ordering compares the formatted
 * EdicId strings.
 */
using System;
using System.Collections.Generic;
using Calrito.EDIC.ConfigIF;
using edicconf7 = Calrito.EDIC.ConfigIF.edicconf7;

namespace Calrito.EDIC.ConfigData
{
	/// <remarks>
	/// This class represents an EDIC.
	/// </remarks>
    public class EDIC : IComparable
    {
		/// <summary>
		/// Holds one HostConnection per connection type that the device type supports, filled by
		/// PreloadHostConnectionList; an entry stays in the list even when the handle reports no
		/// connection of its type, so it may remain uninitialized.
		/// </summary>
		protected List<HostConnection> hostConns_ = new List<HostConnection>();

        public HostConnection ActiveHostConnection
        {
            get
            {
                CheckInitialized("ActiveHostConnection");

                // Returns the first entry flagged active, in list order (Bluetooth, net IP, LPT,
                // COM, USB), or null if none is flagged; this reads the cached list and makes no
                // native query.
                foreach (HostConnection hostCon in HostConnections)
                {
                    if (hostCon.IsActiveConnection)
                        return hostCon;
                }
                return null;
            }
        }

        public string EdicId
        {
            get
            {
                CheckInitialized("EdicId");

                // Placeholder 1 pads the serial number to nine digits, e.g. type EDIC_WLAN with
                // serial 1234 gives "EDIC_WLAN S# 000001234".
                string format = "S# {1,9:D9}";
                // For serial 0 or UInt32.MaxValue the number placeholder is dropped and fixed text
                // is used, so two such records of the same type produce the same EdicId.
                if (UInt32.MaxValue == serialNumber_ || 0 == serialNumber_)
                {
                    format = "- invalid serialnumber";
                }
                string edicIdFormat;
                // An undefined type value formats as its raw number behind the prefix text.
                if (!Enum.IsDefined(typeof(edicconf7.EdicType), type_))
                {
                    edicIdFormat = "undefined EDIC type No. {0} " + format;
                }
                else
                {
                    edicIdFormat = "{0} " + format;
                }
                return String.Format(edicIdFormat, type_, serialNumber_);
            }
        }

        public edicconf7.HardwareParType HardwareParameterType
        {
            get
            {
                CheckInitialized("HardwareParameterType");

                // Prefers the loaded parameter object; otherwise asks the native layer by type,
                // without creating the object.
                if (null != hwParam_)
                {
                    return hwParam_.HardwareParameterType;
                }
                return HardwareParameter.GetHardwareParameterType(type_);
            }
        }

        public bool HasHardwareParameters
        {
			get
            {
				CheckInitialized("HasHardwareParameters");

                // Evaluated once and cached; ClearHWParams does not reset these flags, so a reload
                // does not recompute the result.
                if (!hardwareParametersEvaluated_)
                {
                    // Reading HWParameter may create and initialize the parameter object, which
                    // calls the native layer and can throw.
                    HardwareParameter hwParameters = HWParameter;

                    if (null != hwParameters)
                    {
                        hasHardwareParameters_ = edicconf7.HardwareParType.HW_NONE != hwParameters.HardwareParameterType;
                    }
                    else
                    {
                        hasHardwareParameters_ = false;
                    }
                    hardwareParametersEvaluated_ = true;
                }
                return hasHardwareParameters_;
            }
        }

        public bool HasHardwareParameterChanged
        {
			get
			{
				CheckInitialized("HasHardwareParameterChanged");

				return null != hwParamNext_;
            }
        }

        public bool HasManuallyHandledConnection
        {
            get
            {
                CheckInitialized("HasManuallyHandledConnection");

                bool hasSomeManual = false;
                // Only connections that were actually initialized from the info handle count.
                foreach (HostConnection hostCon in hostConns_)
                {
                    if (hostCon.IsInitialized && hostCon.IsManuallyHandled)
                    {
                        hasSomeManual = true;
                        break;
                    }
                }
                return hasSomeManual;
            }
        }

        public List<HostConnection> HostConnections
        {
            get
            {
                CheckInitialized("HostConnections");

                // Returns the live list rather than a copy, so changes a caller makes to it affect
                // this instance.
                return hostConns_;
            }
        }

        public bool IsBluetoothConnected
        {
			get
			{
				CheckInitialized("IsBluetoothConnected");

                HostConnection activeHostCon = ActiveHostConnection;
                // Uses the cached active flag; ApproveActiveHostConnection is the path that
                // queries fresh device state.
                return null != activeHostCon && activeHostCon.ConnectionType.Equals(edicconf7.HostConType.HOSTCON_BLUETOOTH);
			}
        }

        /// <summary>
        /// Raised through OnHardwareParametersLoaded when a loader obtained from GetHWParamLoader
        /// reports completion, with this EDIC as sender.
        /// </summary>
        public event EventHandler HardwareParametersLoaded;

        public uint SerialNumber
        {
            get
            {
                CheckInitialized("SerialNumber");

                return serialNumber_;
            }
        }

		public string SerialNumberString
		{
			get
			{
				CheckInitialized("SerialNumberString");

                // "D9" pads with leading zeros, e.g. 42 becomes "000000042"; ten-digit values are
                // printed in full, not cut.
                return serialNumber_.ToString("D" + SERIAL_NUMBER_LENGTH);
			}
		}

        public edicconf7.EdicType Type
        {
			// The only property that skips CheckInitialized; before loading it returns
			// EDIC_TYPE_NONE.
			get
			{
				return type_;
			}
        }

        public HardwareParameter HWParameter
        {
			get
			{
				CheckInitialized("HWParameter");

                // hwParam_ is assigned before Initialize runs, so if Initialize throws, the object
                // stays cached and later reads return it without retrying; CreateInstance throws
                // ArgumentException for an unknown parameter type.
                if (null == hwParam_)
                {
                    hwParam_ = HardwareParameter.CreateInstance(HardwareParameter.GetHardwareParameterType(type_));
                    hwParam_.Initialize(this);
                }
                return hwParam_;
            }
        }

        /// <summary>
        /// Number of digits of the serial number.
        /// </summary>
        public const int SERIAL_NUMBER_LENGTH = 9;

        /// <summary>
        /// Constructor for vertificating a given configuration version.
        /// </summary>
        /// <param name="EdicType">The EDIC type in question</param>
        /// <param name="SerialNumber">The serial number in question</param>
        /// <param name="EdicDriverPars">A driver parameter set that is used to vertify a potential matching
        /// hostCon (up until now only a verification of bluetooth is supported).</param>
		/// <remarks>In Case a bluetoothAddress is given the bluetooth address
		/// is used to unlock legal and illegal use of one EDIC or another with
		/// that bluetooth address.</remarks>
        public EDIC(edicconf7.EdicType EdicType, uint SerialNumber, edicconf7.EdicDriverPars_blue_spp EdicDriverPars)
        {
            // Rejects the NONE type, enum values that are not defined, serial 0, a
            // driver-parameter status of UInt32.MaxValue and an empty COM port string.
            if (
                edicconf7.EdicType.EDIC_TYPE_NONE == EdicType ||
                !System.Enum.IsDefined(typeof(edicconf7.EdicType), EdicType) ||
                1 > SerialNumber ||
                UInt32.MaxValue == EdicDriverPars.status ||
                0 >= EdicDriverPars.szComPort.Length
                )
            {
                throw new ArgumentException(this.ToString() + ": Couldn't get access to an edic data set with this parameters: EDIC Type: " + EdicType.ToString() + ", SerialNumber: " + SerialNumber.ToString() + ", DriverParameter for Bluetooth: " + EdicDriverPars.ToString());
            }

            // The handle is needed only while LoadEDICInformation copies data out; all later reads
            // use the copied fields.
            IntPtr edicHandle = edicconf7.FindConflictBluetoothHostCon(EdicType, SerialNumber, EdicDriverPars);

            LoadEDICInformation(edicHandle);

			edicconf7.CloseHEDICINFO(edicHandle);
        }

        /// <summary>
        /// Constructor for retrieving an indexed EDIC from an existing EDIC Snapshot.
        /// </summary>
        /// <param name="Snapshot">Handle to a valid EDIC Snapshot</param>
        /// <param name="EdicIndex">Index of the retrieved EDIC within the Snapshot</param>
        public EDIC(IntPtr Snapshot, UInt32 EdicIndex)
        {
            // A zero handle means the index could not be resolved in the snapshot.
            IntPtr edicHandle = edicconf7.GetEdicInfo(Snapshot, EdicIndex);

            if (IntPtr.Zero == edicHandle)
            {
                throw new ArgumentException(this.ToString() + ": Couldn't get access to an edic data set with this parameters: snapshot handle: " + Snapshot.ToString() + ", EdicIndex: " + EdicIndex.ToString());
            }

            LoadEDICInformation(edicHandle);

            edicconf7.CloseHEDICINFO(edicHandle);
        }

        public edicconf7.Status AddNetIPConnection() 
        {
            // Reading HWParameter loads the parameters when they are not loaded yet.
            HardwareParsEWLAN ewlanHwParams = HWParameter as HardwareParsEWLAN;
            if (null == ewlanHwParams)
            {
                throw new InvalidOperationException("Called AddNetIPConnection() for an EDIC of wrong type; expected type '" + Calrito.EDIC.ConfigIF.edicconf7.EdicType.EDIC_WLAN.ToString() + "', current type '" + Type.ToString() + "'");
            }


            string tgtRef = "";
            if (ewlanHwParams.UseDHCP)
            {
                tgtRef = ewlanHwParams.DHCPName;
            }
            else
            {
                tgtRef = ewlanHwParams.IPv4AddressString;
            }

            edicconf7.Status success = edicconf7.AddEdicNetIPHostCon(new edicconf7.EdicDriverPars_net_ip(tgtRef, ewlanHwParams.UseDHCP), true);

			// On success, the first net IP entry is reloaded; if that reload fails, the loop stops
			// and no other flags are touched; otherwise the active flag of every other connection
			// type is cleared in the cache.
			if (edicconf7.Status.STATUS_OK.Equals(success))
			{
				foreach (HostConnection hostCon in hostConns_)
				{
					if (hostCon.ConnectionType.Equals(edicconf7.HostConType.HOSTCON_NET_IP))
					{
						if (!hostCon.ReloadData())	// check new hostcon is also there
						{
							break;
						}
						foreach (HostConnection otherHostCon in hostConns_)
						{
							if (!otherHostCon.ConnectionType.Equals(edicconf7.HostConType.HOSTCON_NET_IP))
							{
								otherHostCon.ResetActiveConnectionFlag();
							}
						}
						break;
					}
				}
			}
			return success;
        }

		/// <summary>
		/// GetCurrentActiveHostConnection never returns null, since failures yield an UNKNOWN
		/// placeholder, so this comparison is always reached; with that placeholder the result is
		/// true only for HOSTCON_UNKNOWN.
		/// </summary>
		public bool ApproveActiveHostConnection(edicconf7.HostConType HostConnectionType)
		{
            HostConnection ActiveConnection = GetCurrentActiveHostConnection();
            return (ActiveConnection.ConnectionType.Equals(HostConnectionType));
		}

        /// <summary>
        /// Takes a fresh snapshot under the shared configuration lock, builds a temporary EDIC for
        /// each index and matches it to this one through CompareTo, i.e. by EdicId.
        /// </summary>
        protected HostConnection GetCurrentActiveHostConnection()
        {
            if (!isInitialized_)
            {
                // Without loaded data there is nothing to match, so no native call is made.
                return new HostConnection(edicconf7.HostConType.HOSTCON_UNKNOWN);
            }

            IntPtr snapshot = IntPtr.Zero;
            lock (ConfigurationData.ConfigDataAccessLock)
			{
				try
				{
                    snapshot = edicconf7.FindEdics();

					if (IntPtr.Zero == snapshot)
					{
						return new HostConnection(edicconf7.HostConType.HOSTCON_UNKNOWN);
					}

					UInt32 numberOfEdics = edicconf7.GetNumEdics(snapshot);
					for (UInt32 edicIdx = 0; edicIdx < numberOfEdics; ++edicIdx)
					{
						EDIC aEdic = null;
						// An index whose EDIC construction throws is skipped and the search
						// continues.
						try
						{
                            aEdic = new EDIC(snapshot, edicIdx);
							if (0 == aEdic.CompareTo(this))
							{
								HostConnection hostCon = aEdic.ActiveHostConnection;
								if (null != hostCon)
								{
									return hostCon;
								}
								// A match without an active connection ends the search and falls
								// through to the placeholder.
								break;
							}
						}
						catch (Exception)
						{
						}
					}
				}
				finally
				{
                    // The finally block closes the snapshot on every path, including the early
                    // returns inside the loop.
                    edicconf7.CloseHFINDEDICS(snapshot);
				}
            }
			return new HostConnection(edicconf7.HostConType.HOSTCON_UNKNOWN);
        }

        /// <summary>
        /// Builds a new list, but its elements are the same HostConnection objects held by this
        /// instance.
        /// </summary>
        public List<HostConnection> GetHostConnections(edicconf7.HostConType HostConnectionType)
        {
            List<HostConnection> listOfHostCons = new List<HostConnection>();

            foreach (HostConnection hostCon in HostConnections)
            {
                if (hostCon.ConnectionType.Equals(HostConnectionType))
                {
                    listOfHostCons.Add(hostCon);
                }
            }
            return listOfHostCons;
        }

        /// <summary>
        /// Clears the EDIC internal hardware parameter store (recalled by HWParameter the next time)
        /// </summary>
        public void ClearHWParams()
        {
            // Only the cached object is dropped; the HasHardwareParameters result stays cached.
            hwParam_ = null;
        }

        /// <summary>
        /// This function remove the corresponding EDIC from database.
        /// </summary>
		/// <returns>See edicconf7.Status.</returns>
        public UInt32 Delete()
        {
			// Returns the native status as a number; the fields of this instance are not changed.
			return edicconf7.RemoveEdic(type_, serialNumber_);
        }

        /// <summary>
        /// Drops the stored hardware parameters and loads them again.
        /// </summary>
        public HardwareParameter ReloadHWParams()
        {
            ClearHWParams();
            // Reading HWParameter after clearing creates and initializes a new object from the
            // native layer.
            return HWParameter;
        }

        public HWParamLoader GetHWParamLoader()
        {
            // Each call creates a new loader and subscribes to it, so this EDIC re-raises that
            // loader's completion; the loader is never null here because this instance is passed.
            HWParamLoader loader = HardwareParameter.GetHWParamLoader(this);
            loader.HardwareParametersLoaded += OnHardwareParametersLoaded;
            return loader;
        }

        public void RemoveManualHostConnections()
        {
            // Calls Remove on every listed connection whether or not it is flagged as manually
            // handled; the list itself is not changed.
            foreach (HostConnection hostCon in HostConnections)
            {
                hostCon.Remove();
            }
        }

        /// <summary>
        /// Resets the current hardware parameters to their default values.
        /// </summary>
        public UInt32 ResetToDefaultParams()
        {
            UInt32 retval = 0;

            // Reading HWParameter may load the parameters first; hwParam_ is not dropped
            // afterwards, so cached values stay the pre-reset ones until ReloadHWParams.
            switch (HWParameter.HardwareParameterType)
            {
                case edicconf7.HardwareParType.HW_USB_BLUE:
                    {
                        retval = edicconf7.ResetEdicHardwarePars_USBBLUE(Type, SerialNumber);
                        break;
                    }
                case edicconf7.HardwareParType.HW_ETH_WLAN:
                    {
                        retval = edicconf7.ResetEdicHardwarePars_EWLAN(Type, SerialNumber);
                        break;
                    }
                default:
                    {
                        // HW_NONE and any other type return 0 without a native call.
                        retval = 0;//HW_NONE
                        break;
                    }
            }
            return retval;
        }

        /// <summary>
        /// Being private, it lets no code outside this class create an instance without going
        /// through a loading constructor.
        /// </summary>
        private EDIC()
        {
        }

        protected void CheckInitialized(string Context)
        {
            if (!isInitialized_)
            {
                throw new InvalidOperationException(Context + ": This EDIC instance is not yet initialized.");
            }
        }

        /// <summary>
        /// type_ must be set before PreloadHostConnectionList, because the support check there
        /// depends on it.
        /// </summary>
        protected void LoadEDICInformation(IntPtr edicHandle)
        {
            serialNumber_ = edicconf7.GetSerialNumber(edicHandle);
            type_ = edicconf7.GetEdicType(edicHandle);
            PreloadHostConnectionList();

            // Each native index initializes every listed entry of the same type, so if the handle
            // reports two connections of one type, the later index wins.
            uint hostConsCount = edicconf7.GetNumHostCons(edicHandle);
            for (uint currentIndex = 0; currentIndex < hostConsCount; ++currentIndex)
            {
                edicconf7.HostConType hostConType = edicconf7.GetHostConType(edicHandle, currentIndex);
                if (!hostConType.Equals(edicconf7.HostConType.HOSTCON_UNKNOWN))
                {
                    // An exception from one entry's Initialize abandons only the current index;
                    // loading continues with the next one.
                    try
                    {
                        foreach (HostConnection listedHostCon in hostConns_)
                        {
                            if (listedHostCon.ConnectionType.Equals(hostConType))
                            {
                                listedHostCon.Initialize(edicHandle, currentIndex, this);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Don't count the errored one
                    }
                }
            }
            // Set only after every step has finished; if an earlier native read throws, the
            // instance stays uninitialized.
            isInitialized_ = true;
        }

        protected void PreloadHostConnectionList()
        {
            // This order fixes the order of hostConns_, and with it which entry
            // ActiveHostConnection finds first.
            List<edicconf7.HostConType> AvailableHostConTypes = new List<edicconf7.HostConType>(5);
            AvailableHostConTypes.Add(edicconf7.HostConType.HOSTCON_BLUETOOTH);
            AvailableHostConTypes.Add(edicconf7.HostConType.HOSTCON_NET_IP);
            AvailableHostConTypes.Add(edicconf7.HostConType.HOSTCON_LPT);
            AvailableHostConTypes.Add(edicconf7.HostConType.HOSTCON_COM);
            AvailableHostConTypes.Add(edicconf7.HostConType.HOSTCON_USB);

            foreach (edicconf7.HostConType hostConT in AvailableHostConTypes)
            {
                if (edicconf7.IsSupported_EdicHostCon(type_, hostConT))
                {
                    hostConns_.Add(new HostConnection(hostConT));
                }
            }
        }

        protected edicconf7.EdicType type_ = edicconf7.EdicType.EDIC_TYPE_NONE;
        protected HardwareParameter hwParam_ = null;
        protected HardwareParameter hwParamNext_ = null;
        protected UInt32 serialNumber_ = 0;
        protected bool hasHardwareParameters_ = false;
        protected bool hardwareParametersEvaluated_ = false;
        protected bool hasHardwareParameterChanges_ = false;
        protected bool isInitialized_ = false;

        /// <summary>
        /// Both null gives true and exactly one null gives false; otherwise type and serial are
        /// compared, and SerialNumber throws if either side is not initialized.
        /// </summary>
        public static bool operator == (EDIC a, EDIC b)
        {
			if (Object.Equals(a, null) || Object.Equals(b, null))
			{
				return Object.Equals(a, b);
			}
			return ((a.Type == b.Type) && (a.SerialNumber == b.SerialNumber));
		}

        public static bool operator != (EDIC a, EDIC b)
        {
			// Mirrors the == operator, with each result negated.
			if (Object.Equals(a, null) || Object.Equals(b, null))
			{
				return !Object.Equals(a, b);
			}
			return ((a.Type != b.Type) || !(a.SerialNumber == b.SerialNumber));
		}

		#region implement IComparable
        /// <summary>
        /// Compares the EdicId strings with the culture-sensitive string comparison, so the type
        /// name decides first and the zero-padded serial second; a null or non-EDIC argument gives
        /// 1.
        /// </summary>
        public int CompareTo(object obj)
        {
            EDIC ToCompare = obj as EDIC;

            if (null != ToCompare)
            {
                return this.EdicId.CompareTo(ToCompare.EdicId);
            }
            return 1;
        }

		public override bool Equals(object obj)
		{
            EDIC ToCompare = obj as EDIC;
            // A non-EDIC argument becomes null here, and == then returns false.
            return (ToCompare == this);
		}

		public override int GetHashCode()
		{
			// Equal instances share type and serial, so they get the same sum.
			return SerialNumber.GetHashCode() + Type.GetHashCode();
		}
		#endregion

        /// <summary>
        /// Re-raises with this EDIC as sender, replacing the loader that sent the original event.
        /// </summary>
        protected void OnHardwareParametersLoaded(object sender, EventArgs e)
        {
            if (HardwareParametersLoaded != null)
            {
                HardwareParametersLoaded(this, new EventArgs());
            }
        }
    }
}
