using System;
using System.IO;
using Calrito.EDIC.ConfigData;
using Xunit;

// The EDIC driver keeps its state in static members: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Calrito.EDIC.ConfigData.Tests
{
    /// <summary>
    /// Starts the library on a data file of the test's own for the driver stand-in, and ends the
    /// driver session when disposed.
    /// </summary>
    internal sealed class Driver : IDisposable
    {
        public readonly ConfigurationData Config = new ConfigurationData();
        private readonly string file_ = Path.GetTempFileName();

        public Driver(params string[] lines)
        {
            File.WriteAllLines(file_, lines);
            Environment.SetEnvironmentVariable("EDICCONF7_DEVICES", file_);
            Assert.True(Config.Initialize());
        }

        public EDIC Edic(uint serialNumber)
        {
            return Config.EDICs.Find(e => serialNumber == e.SerialNumber);
        }

        /// <summary>Finds the EDICs again, as a configuration tool does after a change.</summary>
        public EDIC Reload(uint serialNumber)
        {
            Config.Initialize();
            return Edic(serialNumber);
        }

        public void Dispose()
        {
            Config.Dispose();
            Environment.SetEnvironmentVariable("EDICCONF7_DEVICES", null);
            File.Delete(file_);
        }
    }
}
