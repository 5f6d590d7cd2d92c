/*
 * Wraps one host connection of a device: the driver parameters for its connection type, plus flags
 * for whether it is active, available and manually handled. Initialize fills these from a native
 * EdicInfo handle and a connection index. ReloadData finds the same device and connection type
 * again through edicconf7 and calls Initialize with fresh data. Remove and ChangeDriverParameter
 * change the connection on the device, and two connections count as equal when their type and
 * parent device match.
 */
using System;
using static Calrito.EDIC.ConfigIF.edicconf7;

namespace Calrito.EDIC.ConfigData
{
    public class HostConnection
    {
        #region class member variables
        /// <summary>
        /// Created in the constructor; every property except ConnectionType reads it without a null
        /// check.
        /// </summary>
        protected DriverParameter driverParam_;     // Hostconnection paramaters of the driver

        protected bool activeConnection_;           // housekeeping flags to handle real usage
        protected bool isAvailable_;
        protected bool manualHandling_;

        /// <summary>
        /// Set by Initialize; ReloadData, Remove, the equality operators and ChangeDriverParameter
        /// use it to identify the device.
        /// </summary>
        protected EDIC parentEdic_;                 // and an additional parentlink
        #endregion class member variables

        #region properties
        public bool IsActiveConnection { get { return activeConnection_; } }
        public bool IsAvailable { get { return isAvailable_; } }

        /// <summary>
        /// Returns ConType_undefined instead of throwing when driverParam_ is null.
        /// </summary>
        public HostConType ConnectionType
        {
            get
            {
                if (null != driverParam_)
                {
                    return driverParam_.ConnectionType;
                }
                return HostConType.ConType_undefined;
            }
        }

        public bool IsConfigurable { get { return driverParam_.IsConfigurable; } }
        public bool IsInitialized { get { return driverParam_.IsInitialized; } }
        public bool IsLoaded { get { return driverParam_.IsLoaded; } }
        public bool IsManuallyHandled { get { return manualHandling_; } }
        /// <summary>
        /// NOT_SUPPORTED is the driver status that this class reads as "not present".
        /// </summary>
        public bool IsNotPresent { get { return (Status.NOT_SUPPORTED == driverParam_.Status); } }
        #endregion properties

        #region access to the driverParams
        public uint GetParamCount()
        {
            return driverParam_.GetValueCount();
        }
        public string GetParamValue(uint Index)
        {
            return driverParam_.GetValue(Index);
        }
        /// <summary>
        /// Reads the value as a decimal number and writes it as upper-case hex, padded to
        /// StuffingSize digits: "255" with 4 gives "00FF", and with 0 gives "FF". A value that does
        /// not parse, such as text or a negative number, is returned unchanged.
        /// </summary>
        public string GetHexParamValue(uint Index, uint StuffingSize)
        {
            string tmpResult = driverParam_.GetValue(Index);
            string hexString = "";
            try
            {
                hexString = UInt64.Parse(tmpResult).ToString("X" + StuffingSize.ToString());
            }
            catch (System.Exception)
            {
                return tmpResult;
            }

            return hexString;
        }
        #endregion access to the driverParams

        #region consructors and host connection detail handling
        public HostConnection(HostConType ConnectionType)
        {
            driverParam_ = DriverParameter.CreateInstance(ConnectionType);
        }
        public DriverParameter GetDriverParameter()
        {
            return driverParam_;
        }

        /// <summary>
        /// The connection is active when ConnIndex equals the device's active host connection
        /// index, and available when its status is OK. manualHandling_ records whether edicconf7
        /// lets this connection type be added to this device type. The return value is that of
        /// LoadConnectionInfo.
        /// </summary>
        public bool Initialize( IntPtr EdicInfo, uint ConnIndex, EDIC Edic )
        {
            activeConnection_ = ConnIndex.Equals(GetActiveHostConIndex(EdicInfo));
            parentEdic_ = Edic;
            manualHandling_ = CanAdd_EdicHostCon(Edic.Type , ConnectionType);
            isAvailable_ = GetHostConStatus(EdicInfo, ConnIndex).Equals(Status.OK);

            return driverParam_.LoadConnectionInfo( Edic, EdicInfo, ConnIndex );
        }

        /// <summary>
        /// Reloads all relevant host connection data:
        /// 1) use GetEdicInfo and GetHostConStatus to obtain actual information on the
        ///    availabilityof the device
        /// 2) use DriverParameter.LoadConnectionInfo() to refresh the contents of
        ///    the EdicInfo data for the corresponding host connection    
        /// </summary>
        /// <returns>
        /// true if all the connection related data CAN be updated
        /// false if there wasen't found the host connection by these details    
        /// </returns>
        internal bool ReloadData()
        {
            IntPtr pEdicFindings = IntPtr.Zero;
            bool retVal = true;
            bool reloaded = false;

            // Holds ConfigurationData.ConfigDataAccessLock for the whole search and reload; other
            // code taking that lock waits until the handles are closed.
            lock (ConfigurationData.ConfigDataAccessLock)
            {
                try
                {
                    pEdicFindings = FindEdics();

                    // Without a device list there is nothing to reload.
                    if (IntPtr.Zero == pEdicFindings)
                    {
                        return false;
                    }

                    uint amountOfFoundEdics = GetNumEdics(pEdicFindings);
                    for (uint curEdicIndex = 0; curEdicIndex < amountOfFoundEdics; curEdicIndex++)
                    {
                        IntPtr pEdicInfo = IntPtr.Zero;
                        try
                        {
                            pEdicInfo = GetEdicInfo(pEdicFindings, curEdicIndex);
                            uint serialNumber = GetSerialNumber(pEdicInfo);
                            EdicType edicType = GetEdicType(pEdicInfo);

                            // A device matches when both its serial number and its type equal
                            // those of the parent device.
                            if (parentEdic_.SerialNumber.Equals(serialNumber))
                            {
                                if (parentEdic_.Type.Equals(edicType))
                                {
                                    uint numHostCons = GetNumHostCons(pEdicInfo);
                                    for (uint curHCIndex = 0; curHCIndex < numHostCons; curHCIndex++)
                                    {
                                        // The first connection of the same type is reloaded. If
                                        // its Initialize throws, retVal becomes false and the
                                        // search goes on with the next connection of that type.
                                        if (GetHostConType(pEdicInfo, curHCIndex).Equals(ConnectionType))
                                        {
                                            try
                                            {
                                                reloaded = Initialize(pEdicInfo, curHCIndex, parentEdic_);
                                                break;
                                            }
                                            catch (System.Exception)
                                            {
                                                retVal = false;
                                            }
                                        }
                                    }
                                    // After the matching device is found, the remaining devices
                                    // are not checked, even when no connection matched; nothing
                                    // is then reloaded and the result is false.
                                    break;
                                }
                            }
                        }
                        catch (System.Exception)
                        {
                            // An error on one device makes the result false, but the remaining
                            // devices are still checked; finally closes that device's handle in
                            // either case.
                            retVal = false;
                            continue;
                        }
                        finally
                        {
                            CloseHEDICINFO(pEdicInfo);
                        }
                    }
                }
                finally
                {
                    // The find handle is closed on every path, including the early return.
                    CloseHFINDEDICS(pEdicFindings);
                }
            }
            // True only when a matching connection was reinitialized successfully and no error
            // occurred along the way.
            return retVal && reloaded;
        }
        #endregion consructors and host connection detail handling

        #region manual modification of the host connections
        /// <summary>
        /// Only connections that are initialized and manually handled are removed on the device;
        /// for any other connection nothing is sent and OK is returned.
        /// </summary>
        public Status Remove()
        {
            if (IsInitialized && IsManuallyHandled)
            {
                return RemoveEdicHostCon(parentEdic_.Type, parentEdic_.SerialNumber, ConnectionType);
            }
            return Status.OK;
        }
        /// <summary>
        /// Clears only the local flag; nothing is sent to the device.
        /// </summary>
        public void ResetActiveConnectionFlag()
        {
            activeConnection_ = false;
        }
        #endregion manual modification of the host connections

        #region String Conversion
        /// <summary>
        /// When initialized, gives "name - params"; when the main parameters are empty, gives "name
        /// - not configured" or just "name", depending on IsConfigurable. When only loaded, gives
        /// "not configured" or "not connected". Otherwise the text is fixed.
        /// </summary>
        public override string ToString()
        {
            string retVal = "{0} - {1}";
            if (IsInitialized)
            {
                if (string.IsNullOrEmpty(driverParam_.MainConnectionParams))
                {
                    if (IsConfigurable)
                    {
                        retVal = "{0} - not configured";
                        return string.Format(retVal, driverParam_.ConnectionName);
                    }
                    retVal = "{0}";
                    return string.Format(retVal, driverParam_.ConnectionName);
                }
                return string.Format(retVal, driverParam_.ConnectionName, driverParam_.MainConnectionParams);
            }
            if (IsLoaded)
            {
                if (IsConfigurable)
                {
                    retVal = "{0} - not configured";
                }
                else
                {
                    retVal = "{0} - not connected";
                }

                return string.Format(retVal, driverParam_.ConnectionName);
            }
            return "connection not yet initialized";
        }
        #endregion String Conversion

        #region Equlaity and Comparison functions
        /// <summary>
        /// The null checks go through Object.Equals so that this operator does not call itself: two
        /// nulls are equal, and a single null is not. Otherwise connections match on connection
        /// type and on parent device, compared with EDIC's == operator.
        /// </summary>
        public static bool operator ==(HostConnection a, HostConnection b)
        {
            if (Object.Equals(a, null) || Object.Equals(b, null))
            {
                return (Object.Equals(a, b));
            }
            return ((a.ConnectionType == b.ConnectionType) && (a.parentEdic_ == b.parentEdic_));
        }

        public static bool operator !=(HostConnection a, HostConnection b)
        {
            if (Object.Equals(a, null) || Object.Equals(b, null))
            {
                return !(Object.Equals(a, b));
            }
            return ((a.ConnectionType != b.ConnectionType) || (a.parentEdic_ != b.parentEdic_));
        }

        /// <summary>
        /// An obj that is not a HostConnection becomes null, so the result for it is false.
        /// </summary>
        public override bool Equals(object obj)
        {
            return (obj as HostConnection) == this;
        }

        /// <summary>
        /// Uses only ConnectionType, which equal connections always share, so equal objects get
        /// equal hash codes.
        /// </summary>
        public override int GetHashCode()
        {
            return (ConnectionType.GetHashCode());
        }
        #endregion Equlaity and Comparison functions

        /// <summary>
        /// Works only for net IP connections; any other type throws ArgumentException. UseDHCP sets
        /// isName to 1, otherwise it is 0.
        /// </summary>
        public bool ChangeDriverParameter(bool UseDHCP, string DeviceID)
        {
            if (!ConnectionType.Equals(HostConType.ConType_net_ip))
            {
                throw new ArgumentException("Invalid edic type to change net ip parameters");
            }

            EdicDriverPars_net_ip newParams = new EdicDriverPars_net_ip();

            newParams.isName = (uint)(UseDHCP ? 1 : 0);
            newParams.szTarget = DeviceID;
            newParams.Status = Status.OK;

            Status retVal = ChangeEdicNetIPHostCon(parentEdic_.Type, parentEdic_.SerialNumber, newParams, true);

            // Runs whatever the change returned, so the local state follows the device; its own
            // result is not checked and does not affect the return value.
            ReloadData();
            
            return (retVal.Equals(Status.OK));
        }
    }
}
