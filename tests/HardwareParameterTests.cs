/*
 * Tests reading, writing, converting and resetting EDIC hardware parameters, and loading them in
 * the background. Each test casts an EDIC's HWParameter to the class for its type, changes values
 * with SetParameters and reads them back with ReloadHWParams. The background tests put
 * HWParamLoader workers in a list of the test's own, so they control the run order and which
 * loaders are skipped.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Calrito.EDIC.ConfigData;
using Xunit;
using static Calrito.EDIC.ConfigIF.edicconf7;

namespace Calrito.EDIC.ConfigData.Tests
{
    public class HardwareParameterTests
    {
        /// <summary>
        /// The third type has no hardware parameters; the tests use it for that case.
        /// </summary>
        private static readonly string[] Edics =
        {
            "ED_VERARM_B 100231 USB*",
            "EDIC_WLAN 200014 USB*",
            "UNSUPPORTED 77 USB*",
        };

        #region USB/Bluetooth

        [Fact]
        public void ReadsWritesAndResetsUsbBluetoothParameters()
        {
            using (Driver driver = new Driver(Edics))
            {
                EDIC edic = driver.Edic(100231);
                // For an ED_VERARM_B, the defaults are a PIN made of the serial number padded to
                // nine digits and the type name as device name.
                HardwareParsUSBBlue pars = (HardwareParsUSBBlue)edic.HWParameter;
                Assert.Equal(Status.OK, pars.Status);
                Assert.Equal("000100231", pars.Pin);
                Assert.Equal("ED_VERARM_B", pars.DeviceName);

                // SetParameters returns 1 on success and 0 on failure. The arguments are buzzer
                // time, power-off time, device name, passkey and security mode, and ErrorLog holds
                // only the messages from the last call.
                Assert.Equal(1u, pars.SetParameters(edic, 0, 900, "Lab EDIC", "4321", 131));
                Assert.Equal("", pars.ErrorLog);
                // The new values are seen only after ReloadHWParams reads them back; SerialNumber
                // stays as it was.
                pars = (HardwareParsUSBBlue)edic.ReloadHWParams();
                Assert.Equal(new object[] { (ushort)0, (ushort)900, "Lab EDIC", "4321", (ushort)131, 100231u },
                    new object[] { pars.TimerBuzzer, pars.TimerPowerOff, pars.DeviceName, pars.Pin, pars.SecurityMode, pars.SerialNumber });
                Assert.Contains("Passkey     : '4321'", pars.ToString());

                // ResetToDefaultParams brings the PIN back to the serial-number default.
                Assert.Equal(1u, edic.ResetToDefaultParams());
                Assert.Equal("000100231", ((HardwareParsUSBBlue)edic.ReloadHWParams()).Pin);
            }
        }

        [Fact]
        public void SetParametersRefusesValuesOutOfRangeAndLogsThem()
        {
            using (Driver driver = new Driver(Edics))
            {
                EDIC edic = driver.Edic(100231);
                HardwareParsUSBBlue pars = (HardwareParsUSBBlue)edic.HWParameter;

                // The values are just outside their limits: buzzer 14 is below 15 (0 is allowed),
                // the name has 31 of 30 characters, the passkey 17 of 16, and the security mode is
                // 4. Each gets one log line in argument order, while a power-off time of 65535 is
                // accepted.
                Assert.Equal(0u, pars.SetParameters(edic, 14, 65535, new string('n', 31), new string('7', 17), 4));
                string[] log = pars.ErrorLog.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                Assert.Equal(4, log.Length);
                Assert.Equal("Invalid BuzzerTime not in range 0, [15..65535]: '14'", log[0]);
                Assert.StartsWith("Invalid DeviceName longer than allowed 30 characters", log[1]);
                Assert.Equal("Invalid Passkey longer than allowed 16 characters: '77777777777777777'", log[2]);
                Assert.Equal("Invalid SecurityMode: '4'", log[3]);
                // Nothing is written when any value is refused, so the buzzer time read back is
                // still 30.
                Assert.Equal(30, ((HardwareParsUSBBlue)edic.ReloadHWParams()).TimerBuzzer);

                Assert.Equal(0u, pars.SetParameters(edic, 15, 14, "Lab EDIC", "4321", 1));
                // Each log message begins with a line break, which is why the first test split the
                // log with RemoveEmptyEntries.
                Assert.StartsWith(Environment.NewLine + "Invalid PowerOffTime", pars.ErrorLog);
                // without a name the Bluetooth values are neither checked nor written
                Assert.Equal(1u, pars.SetParameters(edic, 15, 15, "", new string('7', 17), 4));
                pars = (HardwareParsUSBBlue)edic.ReloadHWParams();
                Assert.Equal(15, pars.TimerBuzzer);
                Assert.Equal("000100231", pars.Pin);

                // The limits themselves are accepted: 30 name characters, 16 passkey characters
                // and zero for both timers.
                Assert.Equal(1u, pars.SetParameters(edic, 0, 0, new string('n', 30), new string('7', 16), 1));
            }
        }

        #endregion

        #region Ethernet/WLAN

        [Fact]
        public void ChangesCopiesAndResetsWlanParameters()
        {
            using (Driver driver = new Driver(Edics))
            {
                EDIC edic = driver.Edic(200014);
                HardwareParsEWLAN pars = (HardwareParsEWLAN)edic.HWParameter;
                // These are the WLAN EDIC's defaults: address, gateway and a highest channel of
                // 13.
                Assert.Equal("10.3.13.78", pars.IPv4AddressString);
                Assert.Equal("10.3.13.1", pars.GatewayIPv4AddressString);
                Assert.Equal(13u, pars.MaximumChannel);

                // The copy constructor gives an object that compares equal (CompareTo returns 0)
                // and has the same parameter type.
                HardwareParsEWLAN copy = new HardwareParsEWLAN(pars);
                Assert.Equal(0, copy.CompareTo(pars));
                Assert.Equal(HardwareParType.HW_ETH_WLAN, copy.HardwareParameterType);

                copy.IPv4Address = new byte[] { 10, 3, 14, 20 };
                copy.SSID = "lab";
                copy.RadioChannel = copy.MaximumChannel;
                copy.SecurityLevel = Sec_Enc_Auth.ENCRYPTION_WPS_2ENH_AES;
                copy.PINIsValid = true;
                copy.SetPIN("lab passphrase", false);
                Assert.NotEqual(0, copy.CompareTo(pars));
                // SetParameters on the copy writes its values to the EDIC the original was read
                // from, so the reload then matches the copy.
                Assert.Equal(1u, copy.SetParameters());

                HardwareParsEWLAN changed = (HardwareParsEWLAN)edic.ReloadHWParams();
                Assert.Equal(0, changed.CompareTo(copy));
                Assert.Equal("10.3.14.20", changed.IPv4AddressString);
                // EDICWLANSecurityDetails is indexed by security level. Each entry gives a
                // description and the allowed passphrase length, and the stored PIN must fall
                // within that length.
                EDICWLANSecurityDetail security = new EDICWLANSecurityDetails()[changed.SecurityLevel];
                Assert.Equal("WPA2 AES", security.LevelDescription);
                Assert.InRange((uint)changed.PIN.Length, security.MinPassPhraseSize, security.MaxPassPhraseSize);

                // After the reset, the parameters compare equal to those read at the start.
                Assert.Equal(1u, edic.ResetToDefaultParams());
                Assert.Equal(0, ((HardwareParsEWLAN)edic.ReloadHWParams()).CompareTo(pars));
            }
        }

        [Fact]
        public void WlanValuesAreConvertedBetweenDeviceAndProperties()
        {
            using (Driver driver = new Driver(Edics))
            {
                EDIC edic = driver.Edic(200014);
                HardwareParsEWLAN pars = (HardwareParsEWLAN)edic.HWParameter;
                // the first byte of the address is the lowest of the device's value, both ways
                Assert.Equal(0x4E0D030Au, pars.HWParams.ip_address);
                // Writing into the array returned by IPv4Address is enough for SetParameters to
                // pick up the change.
                pars.IPv4Address[3] = 79;
                pars.SetParameters();
                Assert.Equal(0x4F0D030Au, pars.HWParams.ip_address);

                // 31 is kept, but setting 32 reads back as 24, neither 32 nor the 31 set before.
                pars.SubnetBitcount = 31;
                Assert.Equal(31u, pars.SubnetBitcount);
                pars.SubnetBitcount = 32;
                Assert.Equal(24u, pars.SubnetBitcount);

                // While buffering is off, 0 goes to the device as buffer time. The 30 kept in the
                // object is sent once BufferingIsEnabled is true.
                pars.BufferTime = 30;
                pars.SetParameters();
                Assert.Equal(0u, pars.HWParams.bufferTime);
                pars.BufferingIsEnabled = true;
                pars.SetParameters();
                Assert.Equal(30u, ((HardwareParsEWLAN)edic.ReloadHWParams()).BufferTime);

                Assert.Equal(1, pars.CompareTo(edic));
                // An address array of three bytes makes Initialize throw ArgumentException. An
                // EDIC of another parameter type makes it throw
                // ErrorGettingHardwareParametersException. An unknown security level gives null
                // from the details list.
                pars.IPv4Address = new byte[3];
                Assert.Throws<ArgumentException>(() => pars.Initialize(edic));
                Assert.Throws<ErrorGettingHardwareParametersException>(() => new HardwareParsEWLAN().Initialize(driver.Edic(100231)));
                Assert.Null(new EDICWLANSecurityDetails()[(Sec_Enc_Auth)99]);
            }
        }

        #endregion

        #region In the background

        /// <summary>
        /// The loader gets a worker list of the test's own and joins it, so it queues only among
        /// this test's loaders, in the order Queue was called.
        /// </summary>
        private static HWParamLoader Queue(List<HWParamLoader> queue, EDIC edic)
        {
            HWParamLoader loader = edic.GetHWParamLoader();
            loader.BackgroundWorkerList = queue;
            queue.Add(loader);
            return loader;
        }

        [Fact]
        public void LoadsHardwareParametersInTheBackgroundOneEdicAfterTheOther()
        {
            using (Driver driver = new Driver(Edics))
            {
                List<object> loaded = new List<object>();
                // Only verarm and wlan have the handler, so two signals are expected.
                CountdownEvent done = new CountdownEvent(2);
                EventHandler onLoaded = (sender, e) => { lock (loaded) { loaded.Add(sender); } done.Signal(); };
                EDIC verarm = driver.Edic(100231), wlan = driver.Edic(200014);
                verarm.HardwareParametersLoaded += onLoaded;
                wlan.HardwareParametersLoaded += onLoaded;

                List<HWParamLoader> queue = new List<HWParamLoader>();
                // The loader for the EDIC without parameters is queued first and cancelled, so it
                // must not hold back the loaders behind it.
                HWParamLoader skipped = Queue(queue, driver.Edic(77));
                HWParamLoader first = Queue(queue, verarm), second = Queue(queue, wlan);
                skipped.Cancel();
                // second is started first but stands behind first in the list, so nothing loads
                // until first is started.
                second.RunWorkerAsync();
                Thread.Sleep(300);
                Assert.Empty(loaded);   // waits for the first
                first.RunWorkerAsync();

                Assert.True(done.Wait(10000));
                Assert.Contains(verarm, loaded);
                Assert.Contains(wlan, loaded);
                // The cancelled loader never ran and does not report IsDone.
                Assert.True(first.IsDone && second.IsDone && !skipped.IsDone);
                Assert.True(verarm.HasHardwareParameters);
                Assert.Equal(HardwareParType.HW_ETH_WLAN, wlan.HardwareParameterType);
            }
        }

        [Fact]
        public void AnEdicWithoutHardwareParametersLoadsNothing()
        {
            using (Driver driver = new Driver(Edics))
            {
                EDIC edic = driver.Edic(77);
                Assert.False(edic.HasHardwareParameters);
                Assert.Equal(HardwareParType.HW_NONE, edic.HardwareParameterType);
                // An EDIC without parameters has nothing to reset, so the call returns 0.
                Assert.Equal(0u, edic.ResetToDefaultParams());

                // error starts as an exception so the check can tell a completion without error
                // apart from no completion at all.
                Exception error = new Exception("not completed");
                ManualResetEvent completed = new ManualResetEvent(false);
                HWParamLoader loader = Queue(new List<HWParamLoader>(), edic);
                loader.RunWorkerCompleted += (sender, e) => { error = e.Error; completed.Set(); };
                loader.RunWorkerAsync();
                Assert.True(completed.WaitOne(10000));
                // Loading for an EDIC without parameters completes with no error rather than
                // failing.
                Assert.Null(error);
            }
        }

        [Fact]
        public void HardwareParametersTellWhenTheyAreLoaded()
        {
            using (Driver driver = new Driver(Edics))
            {
                EDIC edic = driver.Edic(100231);
                // HWParameter is read once and kept until ClearHWParams, after which a new object
                // is created.
                HardwareParameter first = edic.HWParameter;
                Assert.Same(first, edic.HWParameter);
                edic.ClearHWParams();
                Assert.NotSame(first, edic.HWParameter);

                int raised = 0;
                EventHandler count = (sender, e) => raised++;
                HardwareParsUSBBlue usbBlue = new HardwareParsUSBBlue();
                HardwareParsEWLAN ewlan = new HardwareParsEWLAN();
                usbBlue.HardwareParametersLoaded += count;
                ewlan.HardwareParametersLoaded += count;
                // Initialize returns whether the EDIC's parameter type matches the class, and the
                // event is raised only when it succeeds: two raises for three calls.
                Assert.True(usbBlue.Initialize(edic));
                Assert.False(usbBlue.Initialize(driver.Edic(200014)));
                Assert.True(ewlan.Initialize(driver.Edic(200014)));
                Assert.Equal(2, raised);
            }
        }

        #endregion
    }
}
