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
                Assert.Equal(2, driver.Config.EDICs.Count);

                EDIC verarm = driver.Edic(100231);
                Assert.Equal(EdicType.ED_VERARM_B, verarm.Type);
                Assert.Equal("000100231", verarm.SerialNumberString);
                Assert.Equal("ED_VERARM_B S# 000100231", verarm.EdicId);
                Assert.Equal(new[] { "Bluetooth - Port: COM4", "USB" }, verarm.HostConnections.ConvertAll(c => c.ToString()));
                Assert.Equal(HostConType.BLUETOOTH, verarm.ActiveHostConnection.ConnectionType);
                Assert.True(verarm.IsBluetoothConnected);
                Assert.True(verarm.HasManuallyHandledConnection);

                HostConnection usb = verarm.GetHostConnections(HostConType.USB)[0];
                Assert.Equal(2u, usb.GetParamCount());
                Assert.Equal("2", usb.GetParamValue(0));
                Assert.Equal("0002", usb.GetHexParamValue(0, 4));

                EDIC wlan = driver.Edic(200014);
                Assert.Equal("Network / IP - 10.3.13.78", wlan.GetHostConnections(HostConType.NET_IP)[0].ToString());
                Assert.False(wlan.IsBluetoothConnected);
                Assert.True(wlan.CompareTo(verarm) > 0);
                Assert.True(verarm == driver.Reload(100231));
            }
            Assert.False(ConfigurationData.IsInitialized);
        }
    }
}
