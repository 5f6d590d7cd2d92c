/*
 * Prints the driver package version, then opens a ConfigurationData session and, only if it
 * initializes, walks every EDIC it reports with that EDIC's host connections and hardware
 * parameters, and then lists the serial ports and Bluetooth EDICs. The supported device types are
 * printed after the session has been disposed. The exit code is 1 when initialization fails and 0
 * otherwise.
 */
using System;
using Calrito.EDIC.ConfigData;
using static Calrito.EDIC.ConfigIF.edicconf7;

namespace ListEdics
{
    /// <summary>
    /// Lists what a configuration tool shows: the EDICs the driver finds, their connections and
    /// hardware parameters, the host's serial ports, the Bluetooth EDICs in range and the device
    /// types the registry offers.
    /// </summary>
    internal static class Program
    {
        private static int Main()
        {
            Console.WriteLine("EDIC driver: " + ConfigurationData.EdicDriverPackageVersion);

            using (ConfigurationData config = new ConfigurationData())
            {
                // On failure the method returns 1 from inside the using block, so the config
                // object is still disposed.
                if (!config.Initialize())
                {
                    Console.WriteLine("The EDIC driver could not be started.");
                    return 1;
                }

                foreach (EDIC edic in config.EDICs)
                {
                    Console.WriteLine();
                    Console.WriteLine(edic.EdicId);
                    foreach (HostConnection connection in edic.HostConnections)
                    {
                        // The first column holds "*" for the active connection and a space
                        // otherwise, which keeps the connection lines aligned. The connection text
                        // itself comes from its ToString.
                        Console.WriteLine("  {0} {1}", connection.IsActiveConnection ? "*" : " ", connection);
                    }
                    // WLAN parameters are printed field by field. Any other kind of hardware
                    // parameter falls back to its own string form.
                    if (edic.HWParameter is HardwareParsEWLAN ewlan)
                    {
                        Console.WriteLine("  WLAN '{0}', {1}/{2}, DHCP {3} ('{4}')", ewlan.SSID, ewlan.IPv4AddressString, ewlan.SubnetBitcount, ewlan.UseDHCP, ewlan.DHCPName);
                    }
                    else
                    {
                        Console.Write("  " + edic.HWParameter);
                    }
                }

                Console.WriteLine();
                Console.WriteLine("Serial ports: " + string.Join(", ", config.COMPorts.ConvertAll(p => p.szPortName)));
                Console.WriteLine("Bluetooth EDICs in range: " + string.Join(", ", ConfigurationData.BtEdics.ConvertAll(b => b.szDevName + " S# " + b.serialNumber)));
            }
            Console.WriteLine("Supported device types: " + string.Join(", ", OptionHandler.SupportedDeviceTypes));
            return 0;
        }
    }
}
