/*
 * Feeds the driver one EDIC with five connection entries and reads its info block back one
 * connection at a time, comparing each connection's text and parameters with an expected line. It
 * then reads block 0 as foreign connection types and probes the DriverParameter factory with types
 * it refuses. The search and info handles are closed in finally once every check has run.
 */
using System;
using Calrito.EDIC.ConfigData;
using Calrito.EDIC.ConfigIF;
using Xunit;
using static Calrito.EDIC.ConfigIF.edicconf7;

namespace Calrito.EDIC.ConfigData.Tests
{
    public class DriverParameterTests
    {
        [Fact]
        public void LoadsTheDriverParametersOfEachConnectionType()
        {
            using (Driver driver = new Driver("UNSUPPORTED 77 PCI=0x300,5,0xD0000,0x1000 PCMCIA=11,0xC8000,0x2000 USB=4 BLUETOOTH=COM9 NET_IP=edic-lab,1*"))
            {
                EDIC edic = driver.Edic(77);
                // Hex values come back in decimal, so 0x300 reads as 768 and 0xD0000 as 851968;
                // every line ends in a 2 that the spec entry does not give.
                string[] expected =
                {
                    "PCI - see details: 768 5 851968 4096 2",
                    "PCMCIA - see details: 11 819200 8192 2",
                    "USB: 4 2",
                    "Bluetooth - Port: COM9: COM9 2",
                    "Network / IP - edic-lab: edic-lab 1 2",
                };
                // The spec holds a single EDIC, so index 0 of the search is its info block.
                IntPtr edics = edicconf7.FindEdics();
                IntPtr info = edicconf7.GetEdicInfo(edics, 0);
                try
                {
                    for (uint i = 0; i < expected.Length; ++i)
                    {
                        HostConnection connection = new HostConnection(edicconf7.GetHostConType(info, i));
                        Assert.True(connection.Initialize(info, i, edic));
                        string text = connection + ":";
                        for (uint value = 0; value < connection.GetParamCount(); ++value)
                        {
                            text += " " + connection.GetParamValue(value);
                        }
                        Assert.Equal(expected[i], text);
                        // Only the NET_IP entry ends in an asterisk, and only its block, index 4,
                        // reads as the active connection.
                        Assert.Equal(4 == i, connection.IsActiveConnection);
                    }

                    // a block of another connection type is not there for this one
                    HostConnection usb = new HostConnection(HostConType.USB);
                    // Block 0 holds the PCI entry, so a USB connection read from it initializes
                    // but counts as not present.
                    Assert.True(usb.Initialize(info, 0, edic));
                    Assert.True(usb.IsNotPresent);
                    Assert.Equal("USB - not connected", usb.ToString());
                    foreach (HostConType type in new[] { HostConType.BLUETOOTH, HostConType.NET_IP })
                    {
                        HostConnection missing = new HostConnection(type);
                        Assert.True(missing.Initialize(info, 0, edic));
                        Assert.Equal("", missing.GetParamValue(0));
                    }

                    Assert.Throws<ArgumentException>(() => usb.GetDriverParameter().LoadConnectionInfo(edic, IntPtr.Zero, 0));
                }
                finally
                {
                    // The info handle was taken from the search handle and is closed before it.
                    edicconf7.CloseHEDICINFO(info);
                    edicconf7.CloseHFINDEDICS(edics);
                }
                Assert.Null(DriverParameter.CreateInstance(HostConType.NONE));
                Assert.Throws<ArgumentException>(() => DriverParameter.CreateInstance(HostConType.HOSTCON_LPT));
                Assert.Equal(HostConType.ConType_undefined, new HostConnection(HostConType.NONE).ConnectionType);
            }
        }
    }
}
