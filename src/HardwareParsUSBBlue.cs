/*
 * Holds the USB Bluetooth hardware parameter struct of one device, and validates new values and
 * writes them back to the device. Initialize reads the struct through edicconf7 by device type and
 * serial number, and the properties expose its fields. Status maps the raw status number onto the
 * Status enum. SetParameters checks the timers, name, PIN and security mode, builds a fresh struct
 * and sends it to the device. The static helpers derive the default PIN and Bluetooth name from
 * the device type and serial number.
 */
using System;
using System.Text;
using Calrito.EDIC.ConfigIF;
using static Calrito.EDIC.ConfigIF.edicconf7;

namespace Calrito.EDIC.ConfigData
{
    public class HardwareParsUSBBlue : HardwareParameter
    {
        /// <summary>
        /// Use this method to generate the standard PIN for connecting the
        /// verarm via bluetooth to the host. This PIN is printed on the outside of the device.
        /// </summary>
        /// <param name="EdicType">Type of the Device</param>
        /// <param name="SerialNumber">Serialnumber of the Device</param>
        /// <returns>typical PIN for this device ('0000' for older devices)</returns>
        public static string GenerateStdPin(EdicType EdicType, uint SerialNumber)
        {
            // Device types other than ED_VERARM_B and ED_VERARM_C keep this default.
            string StdPin = "0000";
            if ((EdicType == EdicType.ED_VERARM_B) || (EdicType == EdicType.ED_VERARM_C))
            {
                // "D9" pads with leading zeros to at least nine digits: serial 12345 gives
                // "000012345", and a ten-digit serial stays ten digits.
                StdPin = SerialNumber.ToString("D9");
            }
            return StdPin;
        }

        /// <summary>
        /// Use this method to generate the standard name for connecting the
        /// verarm via bluetooth to the host. This name is printed on the outside of the device.
        /// </summary>
        /// <param name="EdicType">Type of the Device</param>
        /// <returns>typical name for this device</returns>
        public static string GenerateStdBluetoothName(EdicType EdicType)
        {
            string StdBluetoothName = "";
            // Only ED_VERARM, ED_VERARM_A and ED_VERARM_B get a name, which is their enum member
            // name; every other type gets the empty string.
            switch (EdicType)
            {
                case EdicType.ED_VERARM:
                case EdicType.ED_VERARM_A:
                case EdicType.ED_VERARM_B:
                    StdBluetoothName = EdicType.ToString();
                    break;
                default:
                    break;
            }
            return StdBluetoothName;
        }

        #region Bluetooth Reconnect handling for all EDIC_USB_BLUETOOTH
        public readonly uint ReconnectIntermediateTime = 10;
        #endregion Bluetooth Reconnect handling for all EDIC_USB_BLUETOOTH

        #region class member variables
        /// <summary>
        /// Filled by Initialize or by the protected constructor; until then its fields hold the
        /// struct's defaults.
        /// </summary>
        protected edicconf7.EdicHardwarePars_USBBLUE hwParams_;
        protected System.Threading.Thread hwParamQuery_;

        /// <summary>
        /// Rebuilt by each SetParameters call; it is empty when every check passed.
        /// </summary>
        public string ErrorLog;
        public override Status Status
        {
            get
            {
                // A raw status with no matching Status member is returned as (Status)uint.MaxValue
                // instead of being cast directly.
                if (Enum.IsDefined(typeof(Status), hwParams_.status))
                {
                    return (Status)Enum.ToObject(typeof(Status), hwParams_.status);
                }
                return (Status)uint.MaxValue;
            }
        }

        // Timer Params
        public ushort TimerBuzzer { get { return hwParams_.timerBuzzer; } }
        /// <summary>
        /// Used by CheckTimerValue together with the maximum; besides the range 15 to 65535, the
        /// value 0 is also accepted.
        /// </summary>
        public ushort TimerBuzzerMin { get { return 15; } }
        public ushort TimerBuzzerMax { get { return 65535; } }

        public ushort TimerPowerOff { get { return hwParams_.timerPowerOff; } }
        public ushort TimerPowerOffMin { get { return 15; } }
        public ushort TimerPowerOffMax { get { return 65535; } }

        public bool HasBtParameters { get { return hwParams_.hasBtPars; } }

        public ushort SecurityMode { get { return hwParams_.bt_pars.secMode; } }
        public string Pin { get { return hwParams_.bt_pars.szPin; } }
        public string DeviceName { get { return hwParams_.bt_pars.szDevName; } }
        public uint SerialNumber { get { return hwParams_.bt_pars.serialNumber; } }

        /// <summary>
        /// MaxNameLength and MaxPINLength are the limits that SetParameters enforces.
        /// </summary>
        static public readonly uint MaxChangeableNameLength = 17;
        static public readonly uint MaxChangablePINLength = 16;
        static public readonly uint MaxNameLength = 30;
        static public readonly uint MaxPINLength = MaxChangablePINLength;
        #endregion class member variables

        public HardwareParsUSBBlue()
        {
            hardwareParameterType_ = HardwareParType.TypeUSBBluetooth;
        }

        public override bool Initialize(EDIC Edic)
        {
            // Replaces any earlier values with what the device reports for this type and serial
            // number.
            hwParams_ = GetEdicHardwarePars_USBBLUE(Edic.Type, Edic.SerialNumber);
            // Initialization succeeds only when the device reports the status OK.
            if ((uint)Status.OK == hwParams_.status)
            {
                OnHardwareParametersLoaded();
                return true;
            }
            return false;
        }


        // the complete change of parameters including all tests for the device
        public uint SetParameters(EDIC Edic, ushort BuzzerTime, ushort PowerOffTime, string DeviceName, string PIN, ushort SecurityMode)
        {
            // Every check runs, so ErrorLog collects all failures before 0 is returned; each
            // failure goes on its own line, starting with a newline. DeviceName and PIN must not
            // be null, because their lengths are read before any check.
            ErrorLog = "";
            bool err = false;

            if (!CheckTimerValue(BuzzerTime, TimerBuzzerMin, TimerBuzzerMax))
            {
                err = true;
                ErrorLog += Environment.NewLine + "Invalid BuzzerTime not in range 0, [" + TimerBuzzerMin + ".." + TimerBuzzerMax + "]: '" + BuzzerTime.ToString() + "'";
            }

            if (!CheckTimerValue(PowerOffTime, TimerPowerOffMin, TimerPowerOffMax))
            {
                err = true;
                ErrorLog += Environment.NewLine + "Invalid PowerOffTime not in range 0, [" + TimerPowerOffMin + ".." + TimerPowerOffMax + "]: '" + PowerOffTime.ToString() + "'";
            }

            // The Bluetooth values are checked and written only when both the name and the PIN are
            // non-empty. If either is empty, all three are skipped and hasBtPars stays false in
            // the new struct.
            if ((0 < DeviceName.Length) && (0 < PIN.Length))
            {
                if (!CheckString(DeviceName, MaxNameLength))
                {
                    err = true;
                    ErrorLog += Environment.NewLine + "Invalid DeviceName longer than allowed " + MaxNameLength + " characters: '" + DeviceName + "'";
                }

                if (!CheckString(PIN, MaxPINLength))
                {
                    err = true;
                    ErrorLog += Environment.NewLine + "Invalid Passkey longer than allowed " + MaxPINLength + " characters: '" + PIN + "'";
                }

                if (!CheckSecurityMode(SecurityMode))
                {
                    err = true;
                    ErrorLog += Environment.NewLine + "Invalid SecurityMode: '" + SecurityMode.ToString() + "'";
                }

            }

            if (err)
            {
                return 0;
            }

            // A new struct is built instead of editing hwParams_, so fields not set here keep the
            // struct defaults.
            edicconf7.EdicHardwarePars_USBBLUE tmpHWPars = new edicconf7.EdicHardwarePars_USBBLUE();

            tmpHWPars.timerBuzzer = BuzzerTime;
            tmpHWPars.timerPowerOff = PowerOffTime;
            if ((0 < DeviceName.Length) && (0 < PIN.Length))
            {
                tmpHWPars.hasBtPars = true;
                tmpHWPars.bt_pars.szDevName = DeviceName;
                tmpHWPars.bt_pars.szPin = PIN;
                tmpHWPars.bt_pars.secMode = SecurityMode;
            }
            // Marks the struct as valid, matching the status OK that Initialize treats as success.
            tmpHWPars.status = (uint)Status.OK;

            if (RunTimeTools.DebugModeOfCaller())
            {
                HardwareParsUSBBlue debugHWPars = new HardwareParsUSBBlue(tmpHWPars);
            }
            // The write uses the type and serial number of Edic. hwParams_ is not updated, so
            // Initialize must run again before the properties show the new values.
            return edicconf7.SetEdicHardwarePars_USBBLUE(Edic.Type, Edic.SerialNumber, tmpHWPars);
        }

        #region protected member functions
        protected HardwareParsUSBBlue(edicconf7.EdicHardwarePars_USBBLUE USBBlueParameter)
        {
            hwParams_ = USBBlueParameter;
        }

        /// <summary>
        /// Accepts only 1, 2, 3 and 131; every other mode fails validation.
        /// </summary>
        protected bool CheckSecurityMode(ushort SecurityMode)
        {
            switch (SecurityMode)
            {
                case 1:
                case 2:
                case 3:
                case 131:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Null fails, and a length equal to MaxLength passes: with MaxNameLength 30, a
        /// 30-character name passes and a 31-character name fails.
        /// </summary>
        protected bool CheckString(string Data, uint MaxLength)
        {
            return ((null != Data) && !(MaxLength < Data.Length));
        }

        /// <summary>
        /// 0 always passes; any other Time must lie in TimerMin..TimerMax inclusive. With a minimum
        /// of 15, 0 and 15 pass and 14 fails.
        /// </summary>
        protected bool CheckTimerValue(ushort Time, ushort TimerMin, ushort TimerMax)
        {
            return ((0 == Time) || ((TimerMin <= Time) && !(TimerMax < Time)));
        }
        #endregion protected member functions

        /// <summary>
        /// Writes the struct type name, then one tab-indented line per field. Without Bluetooth
        /// values only the hasBtPars flag is listed; otherwise the serial number, security mode,
        /// PIN and device name follow.
        /// </summary>
        public override string ToString()
        {
            StringBuilder retVal = new StringBuilder();

            retVal.Append(hwParams_.GetType().ToString()).AppendLine(": ");
            retVal.Append("\t").Append("Status      ").Append(": '").Append(hwParams_.status.ToString()).AppendLine("'");
            retVal.Append("\t").Append("BuzzerTime  ").Append(": '").Append(hwParams_.timerBuzzer.ToString()).AppendLine("'");
            retVal.Append("\t").Append("PowerOffTime").Append(": '").Append(hwParams_.timerPowerOff.ToString()).AppendLine("'");
            if (!hwParams_.hasBtPars)
            {
                retVal.Append("\t").Append("BtPars      ").Append(": '").Append(hwParams_.hasBtPars.ToString()).AppendLine("'");
            }
            else
            {
                retVal.Append("\t").Append("SerialNumber").Append(": '").Append(hwParams_.bt_pars.serialNumber.ToString()).AppendLine("'");
                retVal.Append("\t").Append("SecurityMode").Append(": '").Append(hwParams_.bt_pars.secMode.ToString()).AppendLine("'");
                retVal.Append("\t").Append("Passkey     ").Append(": '").Append(hwParams_.bt_pars.szPin.ToString()).AppendLine("'");
                retVal.Append("\t").Append("DeviceName  ").Append(": '").Append(hwParams_.bt_pars.szDevName.ToString()).AppendLine("'");
            }
            return retVal.ToString();
        }

    }
}
