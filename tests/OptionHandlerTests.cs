/*
 * Checks that OptionHandler.SupportedDeviceTypes builds its list from subkeys under a driver
 * registry key. The test uses a throwaway Mono registry folder and removes it afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Calrito.EDIC.ConfigData;
using Microsoft.Win32;
using Xunit;
using static Calrito.EDIC.ConfigIF.edicconf7;

namespace Calrito.EDIC.ConfigData.Tests
{
    public class OptionHandlerTests
    {
        private const string DriverKey = @"Software\Calrito\EDICDriver\Product\ConfigDataTests";

        [Fact]
        public void ReadsTheSupportedDeviceTypesFromTheRegistry()
        {
            // Mono keeps the machine's registry in this folder when it is set before the first use.
            string registry = Path.Combine(Path.GetTempPath(), "ConfigDataTests-registry");
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
            try
            {
                using (RegistryKey driver = Registry.LocalMachine.CreateSubKey(DriverKey))
                {
                    // The subkeys mix EdicType-like and other names with "show" values of
                    // different kinds and numbers, so the assertion can tell the cases apart.
                    driver.CreateSubKey("ED_VERARM_B").SetValue("show", 1, RegistryValueKind.DWord);
                    driver.CreateSubKey("EDIC_WLAN").SetValue("show", 2, RegistryValueKind.DWord);
                    driver.CreateSubKey("ED_VERARM_C").SetValue("show", 0, RegistryValueKind.DWord);
                    driver.CreateSubKey("ED_VERARM_A").SetValue("show", "1", RegistryValueKind.String);
                    driver.CreateSubKey("NO_EDIC_TYPE").SetValue("show", 1, RegistryValueKind.DWord);
                }
                // Cleared before the read so the property starts from the uninitialized state and
                // picks up the keys just written.
                OptionHandler.initialized_ = false;
                List<EdicType> supported = OptionHandler.SupportedDeviceTypes;
                // Sorting keeps the comparison independent of the order in which subkeys come
                // back.
                supported.Sort();
                // ED_VERARM_C is excluded because its show is 0, ED_VERARM_A because its show is
                // the string "1", and NO_EDIC_TYPE is left out.
                Assert.Equal(new List<EdicType> { EdicType.ED_VERARM_B, EdicType.EDIC_WLAN }, supported);
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(DriverKey);
                // Cleared again so a later read also starts uninitialized instead of seeing this
                // test's state.
                OptionHandler.initialized_ = false;
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", null);
                if (Directory.Exists(registry))
                {
                    Directory.Delete(registry, true);
                }
            }
        }
    }
}
