/*
 * Builds the list of device types to offer by reading the driver's product key under
 * HKEY_LOCAL_MACHINE. Init walks each driver subkey and each device subkey below it. A device type
 * is added when its key name matches an EdicType member and its "show" value is a positive DWORD.
 * The lists are static and shared by all instances, and SupportedDeviceTypes and the constructor
 * keep calling Init until one run succeeds.
 */
using System;
using System.Collections.Generic;
using static Calrito.EDIC.ConfigIF.edicconf7;
using Microsoft.Win32;

namespace Calrito.EDIC.ConfigData
{
    public class OptionHandler
    {
        #region class member variables
        protected static List<EdicType> supportedDevices_ = new List<EdicType>();
        protected static Dictionary<string, EdicType> availableDeviceTypes_ = null;
        protected static RegistryKey optionsBaseKey_ = null;
        public static bool initialized_ = false;

        #endregion class member variables

        #region properties
        /// <summary>
        /// Built once on first use from every EdicType member name, and not changed afterwards.
        /// </summary>
        internal static Dictionary<string, EdicType> AvailableDeviceTypes
        {
            get
            {
                if (null == availableDeviceTypes_)
                {
                    EdicType[] enumVals = (EdicType[])(Enum.GetValues(typeof(EdicType)));
                    // Registry key names are case-insensitive, and so is this lookup.
                    availableDeviceTypes_ = new Dictionary<string, EdicType>(StringComparer.OrdinalIgnoreCase);
                    foreach (EdicType curVal in enumVals)
                    {
                        availableDeviceTypes_.Add(Enum.GetName(typeof(EdicType), curVal), curVal);
                    }
                }
                return availableDeviceTypes_;
            }
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the shared list.
        /// </summary>
        public static List<EdicType> SupportedDeviceTypes
        {
            get
            {
                if (!initialized_)
                {
                    Init();
                }
                return new List<EdicType>(supportedDevices_);
            }
        }
        #endregion properties

        #region initialization
        public OptionHandler()
        {
            if (!initialized_)
            {
                Init();
            }
        }

        /// <summary>
        /// Any exception, such as a missing base key, returns false and leaves initialized_ false,
        /// so the next access tries again. The list is cleared first, so a failure partway through
        /// keeps only the device types found before it.
        /// </summary>
        public static bool Init()
        {
            try
            {
                using (optionsBaseKey_ = Registry.LocalMachine.OpenSubKey("Software\\Calrito\\EDICDriver\\Product"))
                {
                    supportedDevices_.Clear();
                    string[] DriverNames = optionsBaseKey_.GetSubKeyNames();

                    foreach (string driver in DriverNames)
                    {
                        using (RegistryKey DriverKey = optionsBaseKey_.OpenSubKey(driver))
                        {
                            String[] DeviceNames = DriverKey.GetSubKeyNames();

                            foreach (string deviceType in DeviceNames)
                            {
                                if (AvailableDeviceTypes.ContainsKey(deviceType))
                                {
                                    using (RegistryKey DeviceKey = DriverKey.OpenSubKey(deviceType))
                                    {
                                        string valueName = "show";
                                        // GetValueKind throws if "show" is missing, so it is asked
                                        // only when "show" is there. A device type counts as
                                        // supported only when "show" is a DWORD greater than 0.
                                        bool haveShow = (null != DeviceKey.GetValue(valueName)) &&
                                            DeviceKey.GetValueKind(valueName).Equals(RegistryValueKind.DWord);

                                        if (haveShow)
                                        {
                                            Object val = DeviceKey.GetValue(valueName, 0);
                                            // A DWORD is read as a signed Int32, so a stored value
                                            // above 0x7FFFFFFF counts as negative and does not
                                            // make the type supported. A device type listed under
                                            // several drivers is added only once.
                                            if ((null != val) && (0 < (Int32)val) &&
                                                (!supportedDevices_.Contains(AvailableDeviceTypes[deviceType])))
                                            {
                                                supportedDevices_.Add(AvailableDeviceTypes[deviceType]);
                                            }
                                        }
                                        DeviceKey.Close();
                                    }
                                }
                            }
                            DriverKey.Close();
                        }
                    }
                    optionsBaseKey_.Close();
                }
            }
            catch (System.Exception)
            {
                return false;
            }
            initialized_ = true;
            return true;
        }
        #endregion initialization
    }
}
