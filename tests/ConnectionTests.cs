/*
 * Tests adding, changing, checking and removing host connections through ConfigurationData and
 * EDIC. The list holds two WLAN EDICs and one Bluetooth EDIC, and its comments give the address or
 * host name each WLAN EDIC answers at, which the network tests rely on. Changes are made through
 * the library and read back after driver.Reload, except where a test checks what an EDIC object
 * sees without reloading.
 */
using System;
using System.Diagnostics;
using Calrito.EDIC.ConfigData;
using Xunit;
using static Calrito.EDIC.ConfigIF.edicconf7;

namespace Calrito.EDIC.ConfigData.Tests
{
    public class ConnectionTests
    {
        private static readonly string[] Edics =
        {
            "EDIC_WLAN 200014 USB*",           // answers at 10.3.13.78 and as EDIC_WLAN-000200014
            "EDIC_WLAN 200015 USB NET_IP=10.3.13.78,0*",   // answers at 10.3.13.79
            "ED_VERARM_B 100231 USB BLUETOOTH=COM4*",
        };

        [Fact]
        public void AddsANetworkConnectionByAddressAndByName()
        {
            using (Driver driver = new Driver(Edics))
            {
                // The address is matched to 200014 because that EDIC answers there. 200015's
                // listed connection to the same target loses its active state.
                Assert.Equal(Status.OK, ConfigurationData.AddNetIPConnection("10.3.13.78", false));
                EDIC wlan = driver.Reload(200014);
                Assert.Equal("Network / IP - 10.3.13.78", wlan.ActiveHostConnection.ToString());
                // the connection is taken over from the other EDIC that had the same target
                Assert.Null(driver.Edic(200015).ActiveHostConnection);

                // The host name is accepted regardless of case and is kept as typed in the
                // connection's text.
                Assert.Equal(Status.OK, ConfigurationData.AddNetIPConnection("edic_wlan-000200014", true));
                Assert.Equal("Network / IP - edic_wlan-000200014", driver.Reload(200014).ActiveHostConnection.ToString());
            }
        }

        [Fact]
        public void AddsTheNetworkConnectionFromTheEdicsOwnWlanSettings()
        {
            using (Driver driver = new Driver("EDIC_WLAN 200014 USB*", "EDIC_WLAN 200015 USB* NET_IP=10.3.13.78,0", "ED_VERARM_B 100231 USB*"))
            {
                // a loaded network connection is refreshed in place and becomes the only active one
                EDIC wlan = driver.Edic(200015);
                Assert.Equal(Status.OK, wlan.AddNetIPConnection());
                Assert.Equal("Network / IP - 10.3.13.79", wlan.ActiveHostConnection.ToString());
                Assert.False(wlan.GetHostConnections(HostConType.USB)[0].IsActiveConnection);

                // 200014 has no network connection yet, so one is created from its own settings.
                Assert.Equal(Status.OK, driver.Edic(200014).AddNetIPConnection());
                Assert.Equal("Network / IP - 10.3.13.78", driver.Reload(200014).ActiveHostConnection.ToString());

                // An ED_VERARM_B has no WLAN settings to take an address from, so the call throws
                // instead of returning a Status.
                Assert.Throws<InvalidOperationException>(() => driver.Edic(100231).AddNetIPConnection());
            }
        }

        [Fact]
        public void ATargetThatAnswersNothingIsTriedTwice()
        {
            using (Driver driver = new Driver(Edics))
            {
                Stopwatch watch = Stopwatch.StartNew();
                // An address that nothing answers at takes at least 450 ms before
                // TARGET_NOT_REACHABLE is returned. An empty target is refused at once, without
                // any attempt.
                Assert.Equal(Status.TARGET_NOT_REACHABLE, ConfigurationData.AddNetIPConnection("10.3.14.1", false));
                Assert.InRange(watch.ElapsedMilliseconds, 450, 5000);

                watch.Restart();
                Assert.Equal(Status.INVALID_PARAMETER, ConfigurationData.AddNetIPConnection("", false));
                Assert.InRange(watch.ElapsedMilliseconds, 0, 450);
            }
        }

        [Fact]
        public void ChangesTheTargetOfANetworkConnection()
        {
            using (Driver driver = new Driver(Edics))
            {
                HostConnection netIP = driver.Edic(200015).ActiveHostConnection;
                // With true, the target becomes a host name, and the connection's parameter at
                // index 1 then reads "1". The change is still there after a reload.
                Assert.True(netIP.ChangeDriverParameter(true, "EDIC_WLAN-000200015"));
                Assert.Equal("Network / IP - EDIC_WLAN-000200015", netIP.ToString());
                Assert.Equal("1", netIP.GetParamValue(1));
                Assert.Equal("Network / IP - EDIC_WLAN-000200015", driver.Reload(200015).ActiveHostConnection.ToString());

                // An empty target is refused with false, while a USB connection, which has no
                // target to change, throws.
                Assert.False(netIP.ChangeDriverParameter(false, ""));
                Assert.Throws<ArgumentException>(() => driver.Edic(200015).GetHostConnections(HostConType.USB)[0].ChangeDriverParameter(false, "10.3.13.79"));
            }
        }

        [Fact]
        public void RemovesTheConnectionsAddedByHand()
        {
            using (Driver driver = new Driver(Edics))
            {
                // Removing the network connection leaves it in the list as uninitialized rather
                // than deleting it.
                Assert.Equal(Status.OK, driver.Edic(200015).ActiveHostConnection.Remove());
                Assert.Equal("connection not yet initialized", driver.Reload(200015).GetHostConnections(HostConType.NET_IP)[0].ToString());

                EDIC verarm = driver.Edic(100231);
                // RemoveManualHostConnections drops the Bluetooth connection added by hand and
                // leaves USB in place.
                verarm.RemoveManualHostConnections();
                verarm = driver.Reload(100231);
                Assert.False(verarm.HasManuallyHandledConnection);
                Assert.Equal("USB", verarm.GetHostConnections(HostConType.USB)[0].ToString());

                // a connection that is not there, or not added by hand, is left to the driver's answer
                Assert.Equal(Status.INVALID_PARAMETER, driver.Config.RemoveHostConnection(verarm, HostConType.BLUETOOTH));
                // USB cannot be removed this way, yet GetHostConnections still returns a Bluetooth
                // entry, and removing that entry directly succeeds.
                Assert.Equal(Status.NOT_SUPPORTED, driver.Config.RemoveHostConnection(verarm, HostConType.USB));
                Assert.Equal(Status.OK, verarm.GetHostConnections(HostConType.BLUETOOTH)[0].Remove());
            }
        }

        [Fact]
        public void ForgetsAnEdic()
        {
            using (Driver driver = new Driver(Edics))
            {
                // Delete returns the status as uint; afterwards the EDIC is no longer found and
                // two EDICs remain.
                Assert.Equal((uint)Status.OK, driver.Edic(100231).Delete());
                Assert.Null(driver.Reload(100231));
                Assert.Equal(2, driver.Config.EDICs.Count);
            }
        }

        [Fact]
        public void ChecksTheActiveConnectionAgainstTheDriver()
        {
            using (Driver driver = new Driver(Edics))
            {
                EDIC wlan = driver.Edic(200014);
                // ApproveActiveHostConnection compares the given type with the one the driver uses
                // now, not with the object's own state, so the result changes without a reload.
                Assert.True(wlan.ApproveActiveHostConnection(HostConType.USB));
                Assert.Equal(Status.OK, ConfigurationData.AddNetIPConnection("10.3.13.78", false));
                // without reloading the EDIC: the driver now uses the network connection
                Assert.False(wlan.ApproveActiveHostConnection(HostConType.USB));
                Assert.True(wlan.ApproveActiveHostConnection(HostConType.NET_IP));
                // Passing HOSTCON_UNKNOWN is approved for 200015.
                Assert.True(driver.Edic(200015).ApproveActiveHostConnection(HostConType.HOSTCON_UNKNOWN));
            }
        }
    }
}
