/*
 * Builds a Driver from spec lines in each test, then checks what ConfigurationData and its EDIC
 * and HostConnection objects report: identity texts, connection lists, parameter formatting and
 * ordering. ConfigurationData.IsInitialized is true while a Driver is in use and false again once
 * it is disposed. Other tests check that the driver survives extra Initialize calls and a
 * collected second instance, fails without its data file, and answers static and asynchronous
 * queries.
 */
using System;
using System.Runtime.CompilerServices;
using Calrito.EDIC.ConfigData;
using Xunit;
using static Calrito.EDIC.ConfigIF.edicconf7;

namespace Calrito.EDIC.ConfigData.Tests
{
    public class FindEdicsTests
    {
        [Fact]
        public void FindsTheEdicsOfTheDataFileWithTheirConnections()
        {
            using (Driver driver = new Driver(
                "ED_VERARM_B 100231 USB=2 BLUETOOTH=COM4*",
                "EDIC_WLAN 200014 USB=1* NET_IP=10.3.13.78,0",
                "ED_VERARM_A 300112"))
            {
                // Three entries are given but only two EDICs are listed; ED_VERARM_A names no
                // connection.
                Assert.Equal(2, driver.Config.EDICs.Count);

                EDIC verarm = driver.Edic(100231);
                Assert.Equal(EdicType.ED_VERARM_B, verarm.Type);
                // The serial number is left-padded with zeros to nine digits: 100231 becomes
                // 000100231.
                Assert.Equal("000100231", verarm.SerialNumberString);
                Assert.Equal("ED_VERARM_B S# 000100231", verarm.EdicId);
                // The list puts Bluetooth before USB although the spec names USB first, and the
                // asterisk on COM4 makes Bluetooth the active connection.
                Assert.Equal(new[] { "Bluetooth - Port: COM4", "USB" }, verarm.HostConnections.ConvertAll(c => c.ToString()));
                Assert.Equal(HostConType.BLUETOOTH, verarm.ActiveHostConnection.ConnectionType);
                Assert.True(verarm.IsBluetoothConnected);
                Assert.True(verarm.HasManuallyHandledConnection);

                HostConnection usb = verarm.GetHostConnections(HostConType.USB)[0];
                Assert.Equal(2u, usb.GetParamCount());
                Assert.Equal("2", usb.GetParamValue(0));
                // The parameter is rewritten as hex padded to the given width: 2 with width 4
                // gives 0002.
                Assert.Equal("0002", usb.GetHexParamValue(0, 4));

                EDIC wlan = driver.Edic(200014);
                Assert.Equal("Network / IP - 10.3.13.78", wlan.GetHostConnections(HostConType.NET_IP)[0].ToString());
                Assert.False(wlan.IsBluetoothConnected);
                Assert.True(wlan.CompareTo(verarm) > 0);
                // Reloading the same serial number gives an EDIC that == finds equal to the one
                // fetched earlier.
                Assert.True(verarm == driver.Reload(100231));

                // the running driver serves a second Initialize and a second instance, and that
                // instance, left to the garbage collector, does not end it for the first
                Assert.True(driver.Config.Initialize());
                Assert.True(InitializeAndForgetASecondInstance());
                // Collecting and waiting for finalizers runs the forgotten instance's cleanup
                // before the driver state is checked.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                Assert.True(ConfigurationData.IsInitialized);
            }
            // Disposing the Driver ends the driver even after the extra Initialize on
            // driver.Config.
            Assert.False(ConfigurationData.IsInitialized);
        }

        /// <summary>
        /// Not inlining keeps the second instance's only reference in this method's frame, so once
        /// it returns the collector can reclaim it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool InitializeAndForgetASecondInstance()
        {
            return new ConfigurationData().Initialize();
        }

        [Fact]
        public void IdentityAndConnectionTextsOfUnusualEdics()
        {
            using (Driver driver = new Driver(
                "ED_VERARM_C 0 USB*",
                "9 77 USB*",
                "EDIC_WLAN 200014 USB* NET_IP"))
            {
                EDIC noSerial = driver.Edic(0);
                // Serial number 0 replaces the S# part with an invalid-serialnumber text.
                Assert.Equal("ED_VERARM_C - invalid serialnumber", noSerial.EdicId);
                Assert.Equal("connection not yet initialized", noSerial.HostConnections[0].ToString());

                EDIC undefinedType = driver.Edic(77);
                // This EDIC lists no connections even though its spec has a USB entry.
                Assert.Equal("undefined EDIC type No. 9 S# 000000077", undefinedType.EdicId);
                Assert.Empty(undefinedType.HostConnections);
                Assert.False(undefinedType.HasManuallyHandledConnection);
                Assert.NotEqual(undefinedType, noSerial);
                Assert.Equal(1, noSerial.CompareTo(null));

                HostConnection netIP = driver.Edic(200014).GetHostConnections(HostConType.NET_IP)[0];
                // A NET_IP entry without values gives a not-configured text, no active flag and an
                // empty hex value.
                Assert.Equal("Network / IP - not configured", netIP.ToString());
                Assert.False(netIP.IsActiveConnection);
                Assert.Equal("", netIP.GetHexParamValue(0, 4));
            }
        }

        [Fact]
        public void GetHexParamValueLeavesTextThatIsNoNumber()
        {
            using (Driver driver = new Driver("EDIC_WLAN 200014 NET_IP=edic-lab,1*"))
            {
                HostConnection netIP = driver.Edic(200014).ActiveHostConnection;
                // Text that is not a number comes back unchanged, while 1 with width 8 becomes
                // 00000001.
                Assert.Equal("edic-lab", netIP.GetHexParamValue(0, 4));
                Assert.Equal("00000001", netIP.GetHexParamValue(1, 8));
            }
        }

        [Fact]
        public void InitializeFailsWithoutTheDriversData()
        {
            // Pointing EDICCONF7_DEVICES at a missing file makes Initialize fail and leaves the
            // EDIC list empty; setting it to null afterwards removes the variable.
            Environment.SetEnvironmentVariable("EDICCONF7_DEVICES", "/nonexistent/edics.txt");
            using (ConfigurationData config = new ConfigurationData())
            {
                Assert.False(config.Initialize());
                Assert.Empty(config.EDICs);
                Assert.False(ConfigurationData.IsInitialized);
            }
            Environment.SetEnvironmentVariable("EDICCONF7_DEVICES", null);
        }

        [Fact]
        public void DriverFacts()
        {
            Assert.False(ConfigurationData.IsInitialized);
            // The package version and the hardware parameter type of an EDIC type are available
            // before any driver is loaded.
            Assert.False(string.IsNullOrEmpty(ConfigurationData.EdicDriverPackageVersion));
            Assert.Equal(HardwareParType.HW_ETH_WLAN, ConfigurationData.GetEdicHardwareParameterType(EdicType.EDIC_WLAN));
            Assert.Equal(HardwareParType.HW_USB_BLUE, ConfigurationData.GetEdicHardwareParameterType(EdicType.ED_VERARM_C));
            using (new Driver())
            {
                Assert.True(ConfigurationData.IsInitialized);
            }
        }

        [Fact]
        public void ListsTheSerialPortsOfTheHost()
        {
            using (Driver driver = new Driver("COMPORT COM1", "COMPORT COM4 100231"))
            {
                // Only the port names are compared, in the order given.
                Assert.Equal(new[] { "COM1", "COM4" }, driver.Config.COMPorts.ConvertAll(p => p.szPortName));
            }
        }

        [Fact]
        public void AsynchronousOperationsArePassedToTheDriver()
        {
            // Without a loaded driver Continue reports EDIC_DRIVER_NOT_LOADED; once loaded,
            // context handle 1 is unknown and reported as INVALID_PARAMETER.
            Assert.Equal((uint)Status.EDIC_DRIVER_NOT_LOADED, ConfigurationData.Continue(1));
            using (new Driver())
            {
                Assert.Equal((uint)Status.INVALID_PARAMETER, ConfigurationData.Continue(1));
                Assert.Equal(Status.INVALID_PARAMETER, ConfigurationData.GetContinueStatus(1));
                ConfigurationData.CloseContextHandle(1);
            }
        }
    }
}
