/*
 * Tests the Bluetooth side of ConfigurationData against a device list written for each test. The
 * tests check which EDICs are found as Bluetooth devices and how connections are added by name and
 * serial number or by serial port. They also check the standard PIN and name for each device type
 * and which requests are refused with which Status. After a change, the tests call driver.Reload
 * so the EDIC objects show the driver's new state.
 */
using Calrito.EDIC.ConfigData;
using Calrito.EDIC.ConfigIF;
using Xunit;
using static Calrito.EDIC.ConfigIF.edicconf7;

namespace Calrito.EDIC.ConfigData.Tests
{
    public class BluetoothTests
    {
        /// <summary>
        /// Each line lists a device type, a serial number and its connections. COMPORT lines list
        /// serial ports; the second port is followed by the serial number of the EDIC reachable
        /// through it.
        /// </summary>
        private static readonly string[] Edics =
        {
            "ED_VERARM_B 100231 USB*",
            "ED_VERARM 4711",
            "EDIC_WLAN 200014 USB*",
            "COMPORT COM1",
            "COMPORT COM5 4711",
        };

        [Fact]
        public void FindsTheBluetoothEdicsInRange()
        {
            using (new Driver(Edics))
            {
                // Only the two ED_VERARM types come back as Bluetooth EDICs, in list order; the
                // WLAN EDIC is not among them.
                Assert.Equal(new[] { "ED_VERARM_B 100231", "ED_VERARM 4711" },
                    ConfigurationData.BtEdics.ConvertAll(b => b.szDevName + " " + b.serialNumber));

                // CheckForBluetoothDevice matches on both name and serial number and writes its
                // result into the struct's status field, so the struct is passed by ref.
                edicconf7.BtEdicInfo known = new edicconf7.BtEdicInfo { serialNumber = 4711, szDevName = "ED_VERARM" };
                Assert.True(ConfigurationData.CheckForBluetoothDevice(ref known));
                Assert.Equal((uint)Status.OK, known.status);

                // The serial number exists, but under another device name, so there is no match:
                // the call returns false and status is uint.MaxValue.
                edicconf7.BtEdicInfo missing = new edicconf7.BtEdicInfo { serialNumber = 4711, szDevName = "ED_VERARM_B" };
                Assert.False(ConfigurationData.CheckForBluetoothDevice(ref missing));
                Assert.Equal(uint.MaxValue, missing.status);
            }
        }

        [Fact]
        public void ConnectsThroughTheBluetoothApi()
        {
            using (Driver driver = new Driver(Edics))
            {
                // AddDefaultBluetoothConnection takes no PIN, only the type, serial number and the
                // standard name, which for ED_VERARM_B is the type name.
                string name = HardwareParsUSBBlue.GenerateStdBluetoothName(EdicType.ED_VERARM_B);
                Assert.Equal(Status.OK, ConfigurationData.AddDefaultBluetoothConnection(EdicType.ED_VERARM_B, 100231, name));
                Assert.Equal(Status.OK, ConfigurationData.AddBluetoothConnection(4711, "ED_VERARM", "0000", false));

                // Reload runs Initialize again so the new connections appear. The connection added
                // first gets COM6 and the second gets COM7.
                EDIC verarm = driver.Reload(100231);
                Assert.True(verarm.IsBluetoothConnected);
                Assert.Equal("Bluetooth - Port: COM6", verarm.ActiveHostConnection.ToString());
                Assert.Equal("Bluetooth - Port: COM7", driver.Edic(4711).ActiveHostConnection.ToString());
                // The port can be traced back to the serial number of the EDIC reachable through
                // it.
                Assert.Equal(4711u, ConfigurationData.GetSerialNumberBehindBluetoothConnection("COM7"));
            }
        }

        [Fact]
        public void StandardPinsAndNamesFollowTheDeviceType()
        {
            // ED_VERARM_B and ED_VERARM_C use the serial number padded with zeros to nine digits
            // as their PIN, so 42 becomes 000000042. ED_VERARM_A uses 0000 whatever its serial
            // number.
            Assert.Equal("000100231", HardwareParsUSBBlue.GenerateStdPin(EdicType.ED_VERARM_B, 100231));
            Assert.Equal("000000042", HardwareParsUSBBlue.GenerateStdPin(EdicType.ED_VERARM_C, 42));
            Assert.Equal("0000", HardwareParsUSBBlue.GenerateStdPin(EdicType.ED_VERARM_A, 100231));
            Assert.Equal("ED_VERARM_A", HardwareParsUSBBlue.GenerateStdBluetoothName(EdicType.ED_VERARM_A));
            // Types without a standard Bluetooth name get an empty string.
            Assert.Equal("", HardwareParsUSBBlue.GenerateStdBluetoothName(EdicType.ED_VERARM_C));
            Assert.Equal("", HardwareParsUSBBlue.GenerateStdBluetoothName(EdicType.EDIC_WLAN));
        }

        [Fact]
        public void TheBluetoothApiRefusesUnknownEdicsAndWrongPins()
        {
            using (Driver driver = new Driver(Edics))
            {
                // An unknown serial number, or a type that is not Bluetooth capable, gives
                // NO_BT_EDIC. A known EDIC with the wrong PIN gives INVALID_PIN.
                Assert.Equal(Status.NO_BT_EDIC, ConfigurationData.AddBluetoothConnection(4712, "ED_VERARM", "0000"));
                Assert.Equal(Status.NO_BT_EDIC, ConfigurationData.AddDefaultBluetoothConnection(EdicType.EDIC_WLAN, 200014, "EDIC_WLAN"));
                Assert.Equal(Status.INVALID_PIN, ConfigurationData.AddBluetoothConnection(4711, "ED_VERARM", "1234"));
                // the default PIN of an ED_VERARM_B is its serial number, not 0000
                Assert.Equal(Status.INVALID_PIN, ConfigurationData.AddBluetoothConnection(100231, "ED_VERARM_B", "0000"));
                // After the refusals, 4711 is still not among the EDICs found and 100231 still has
                // no Bluetooth connection.
                Assert.Null(driver.Reload(4711));
                Assert.False(driver.Edic(100231).IsBluetoothConnected);
            }
        }

        [Fact]
        public void ConnectsThroughASerialPortAndFindsTheConflict()
        {
            // 100231 already has a Bluetooth connection on COM5, while the COMPORT line puts 4711
            // behind the same port.
            using (Driver driver = new Driver(
                "ED_VERARM_B 100231 USB BLUETOOTH=COM5*",
                "ED_VERARM 4711",
                "COMPORT COM5 4711"))
            {
                // COM5 is now paired to 4711, while 100231 still holds it
                Assert.Equal(4711u, ConfigurationData.GetSerialNumberBehindBluetoothConnection("COM5"));
                // With false, 4711 gets a connection on COM5 while 100231 keeps its own, so both
                // now use the port.
                Assert.Equal(Status.OK, ConfigurationData.AddBluetoothConnection("COM5", false));
                Assert.True(driver.Reload(4711).IsBluetoothConnected);

                // FindConflictingHostConnection returns the other EDIC that uses the same port.
                EDIC conflict = driver.Config.FindConflictingHostConnection(EdicType.ED_VERARM, 4711, "COM5");
                Assert.Equal(driver.Edic(100231), conflict);
                Assert.True(conflict.IsBluetoothConnected);

                // With true, the port is taken from 100231: its connection is left uninitialized,
                // it has no active connection, and looking for a conflict then throws
                // ArgumentException.
                Assert.Equal(Status.OK, ConfigurationData.AddBluetoothConnection("COM5", true));
                EDIC verarm = driver.Reload(100231);
                Assert.Null(verarm.ActiveHostConnection);
                Assert.Equal("connection not yet initialized", verarm.HostConnections[0].ToString());
                Assert.Throws<System.ArgumentException>(() => driver.Config.FindConflictingHostConnection(EdicType.ED_VERARM, 4711, "COM5"));
            }
        }

        [Fact]
        public void SerialPortsThatLeadToNoEdicAreRefused()
        {
            using (new Driver(Edics))
            {
                // COM1 is listed but leads to no EDIC, which gives NO_BT_EDIC and serial number 0.
                // COM9 is not listed at all and gives COMPORT_ERROR.
                Assert.Equal(Status.NO_BT_EDIC, ConfigurationData.AddBluetoothConnection("COM1", true));
                Assert.Equal(Status.COMPORT_ERROR, ConfigurationData.AddBluetoothConnection("COM9", true));
                Assert.Equal(0u, ConfigurationData.GetSerialNumberBehindBluetoothConnection("COM1"));
            }
        }
    }
}
