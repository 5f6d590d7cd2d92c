using System;
using System.Collections.Generic;
using System.Threading;

using Calrito.EDIC.ConfigIF;
using static Calrito.EDIC.ConfigIF.edicconf7;

namespace Calrito.EDIC.ConfigData
{
   public class ConfigurationData : IDisposable
   {
      protected IntPtr snapshot_ = IntPtr.Zero;
      protected List<EDIC> edics_ = new List<EDIC>();

      /// <summary>
      /// The lock is static, so snapshot enumeration is serialized across all instances.
      /// </summary>
      public static object ConfigDataAccessLock = new object();

      /// <summary>
      /// Returns the EDIC driver package version
      /// </summary>
      public static string EdicDriverPackageVersion { get { return edicconf7.GetEdicDriverPackageVersionString(); } }

      public List<EDIC> EDICs { get { return edics_; } }

      public static List<edicconf7.BtEdicInfo> BtEdics
      {
         get
         {
            IntPtr snapshot = IntPtr.Zero;

            List<edicconf7.BtEdicInfo> BtEdics = new List<edicconf7.BtEdicInfo>();

            try
            {
               // Each call starts a new driver search. The returned snapshot must be closed with
               // CloseHBtFind, and the finally block below does that.
               snapshot = edicconf7.FindBtEdics(10000);

               if (snapshot.Equals(IntPtr.Zero))
               {
                  return BtEdics;
               }

               uint numBtEdics = edicconf7.GetNumBtEdics(snapshot);

               for (uint i = 0; i < numBtEdics; ++i)
               {
                  // get the next BtEdic
                  edicconf7.BtEdicInfo info;

                  info = edicconf7.GetBtEdicInfo(snapshot, i);

                  // Entries whose own status is not Ok are left out, so the list can be shorter
                  // than GetNumBtEdics reports.
                  if (info.status.Equals((uint)edicconf7.Status.Ok))
                  {
                     BtEdics.Add(info);
                  }
               }
            }
            finally
            {
               // The snapshot is closed even when reading an entry throws. A zero snapshot was
               // never opened and is not closed.
               if (!snapshot.Equals(IntPtr.Zero))
               {
                  edicconf7.CloseHBtFind(snapshot);
               }
            }
            return BtEdics;
         }
      }

      /// <summary>
      /// Returns a ist with all serial port info.
      /// </summary>
      public List<edicconf7.PortInfo> COMPorts
      {
         get
         {
            IntPtr snapshot = IntPtr.Zero;

            List<edicconf7.PortInfo> COMPorts = new List<edicconf7.PortInfo>();

            try
            {
               snapshot = edicconf7.FindCOMPorts();

               if (snapshot.Equals(IntPtr.Zero))
               {
                  return COMPorts;
               }

               uint numCom = edicconf7.GetNumComPorts(snapshot);

               for (uint i = 0; i < numCom; ++i)
               {
                  // get the port info
                  edicconf7.PortInfo info = edicconf7.GetComPortInfo(snapshot, i);

                  // As with BtEdics, ports that report a non-Ok status are skipped.
                  if (info.status.Equals((uint)edicconf7.Status.Ok))
                  {
                     COMPorts.Add(info);
                  }
               }
            }
            finally
            {
               if (!snapshot.Equals(IntPtr.Zero))
               {
                  edicconf7.CloseHCOMPORTINFO(snapshot);
               }
            }
            return COMPorts;
         }
      }

      public static bool IsInitialized
      {
         get
         {
            return edicconf7.IsInitialized;
         }
      }
            
      #region Constructors/Destructors

      /// <summary>
      /// Standard destructor
      /// </summary>
      ~ConfigurationData()
      {
         Dispose(false);
      }

      /// <summary>
      /// Standard dispose pattern implementation
      /// </summary>
      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }

      /// <summary>
      /// Standard dispose pattern implementation.
      /// </summary>
      private void Dispose(bool disposing)
      {
         // End is called only on Dispose while the driver is initialized. It takes no per-instance
         // handle, so disposing any instance ends the driver session for all of them; a finalized
         // instance leaves the session to the others.
         if (disposing && edicconf7.IsInitialized)
         {
            End();
         }
      }

      #endregion

      #region Public API functions calling config_edic7 library

      public bool Initialize()
      {
         bool retVal = false;

         // Clearing first keeps a repeated Initialize from adding the same EDICs twice.
         if (edics_.Count > 0)
         {
            edics_.Clear();
         }
         try
         {
            // All exceptions, including a missing driver DLL, are swallowed here, and the caller
            // only sees false.
            retVal = LoadData();
         }
         catch (System.DllNotFoundException)
         {
         }
         catch (System.Exception)
         {
         }

         return retVal;
      }

      public void End()
      {
         edicconf7.End();
      }

      /// <summary>
      /// Conenct to an EDIC using Bluetooth SPP
      /// </summary>
      /// <param name="ComPort">Name of the serial port to use for Bluetooth connectivity.</param>
      /// <returns>
      ///    OK: New connection to the EDIC was established.
      ///    NO_BT_EDIC: No EDIC found linked to the given COM port.
      ///    COMPORT_ERROR: Cannot open COM port.
      ///    
      ///  Generic Failures:
      ///    INVALID_PARAMETER: Invalid input parameter.
      ///    EDIC_DRIVER_NOT_LOADED: EDIC driver is not loaded.
      /// </returns>
      public static edicconf7.Status AddBluetoothConnection(string ComPort, bool RemoveConflicts)
      {
         edicconf7.EdicDriverPars_blue_spp hostconnectionconf = new edicconf7.EdicDriverPars_blue_spp();
         // The status field of the driver parameter block is preset to Ok before the block is
         // handed to the driver.
         hostconnectionconf.status = (uint)edicconf7.Status.Ok;
         hostconnectionconf.szComPort = ComPort;

         return edicconf7.AddEdicBluetoothHostCon(hostconnectionconf, RemoveConflicts);
      }

      /// <summary>
      /// Conenct to an EDIC using native Bluetooth API
      /// </summary>
      /// <param name="SerialNumber">Serial number of the EDIC.</param>
      /// <param name="BluetoothDeviceName">Name of the Bluetooth device.</param>
      /// <param name="PIN">Bluetooth pin used for authentication.</param>
      /// <returns>
      ///    OK:    New connection to the EDIC was established.
      ///    
      ///    MULTIPLE_BT_EDICS: Multiple EDICs share the given name and EDICs serial number. 
      ///    NO_BT_EDIC: Neither the specified EDIC nor any other BT-Edic was found (e.g. device off).
      ///    INVALID_PARAMETER: Invalid input parameter.
      ///    INVALID_PIN: PIN is too long (> 16). 
      ///    BT_API_ALREADY_INIT: Bluetooth api was already initialized by another process.
      ///    BT_API_USED_BY_OTHER: The Bluetooth API is in use by another host application.
      ///    BT_ADD_DEVICE_FAILED: Adding the EDIC to the target system failed.
      ///    SDK_BT_INIT_FAILED: Initialization of internal Bluetooth structures failed.
      ///    NO_IO_CAPABILITY: No IOCapability corresponds to the local devices capability of input/output.
      ///    EDIC_DRIVER_NOT_LOADED: EDIC driver is not loaded.
      /// </returns>
      public static edicconf7.Status AddBluetoothConnection(uint SerialNumber, string BluetoothDeviceName, string PIN)
      {
         // always remove conflicts here, since a user can't influence where to connect via BT API

         return edicconf7.AddEdicBluetoothHostCon_BTAPI(SerialNumber, BluetoothDeviceName, PIN, 0, true);
      }

      /// <summary>
      /// Unlike the three-argument overload, this one lets the caller decide whether conflicting
      /// EDICs are removed.
      /// </summary>
      public static edicconf7.Status AddBluetoothConnection(uint SerialNumber, string BluetoothDeviceName, string PIN, bool RemoveConflictingEdics)
      {
         return edicconf7.AddEdicBluetoothHostCon_BTAPI(SerialNumber, BluetoothDeviceName, PIN, 0, RemoveConflictingEdics);
      }

      /// <summary>
      /// The PIN is derived from the type and serial number. The call then goes through the
      /// overload that always removes conflicting connections.
      /// </summary>
      public static edicconf7.Status AddDefaultBluetoothConnection(edicconf7.EdicType EdicType, uint SerialNumber, string BluetoothDeviceName)
      {
         // derive default Bluetooth PIN
         string PIN = Calrito.EDIC.ConfigData.HardwareParsUSBBlue.GenerateStdPin(EdicType, SerialNumber);

         // connect
         return ConfigurationData.AddBluetoothConnection(SerialNumber, BluetoothDeviceName, PIN);
      }

      /// <summary>
      /// Add a network/IP connection to an Edic. All Edics supported by the driver in the network will be considered.
      /// </summary>
      public static edicconf7.Status AddNetIPConnection(string TargetID, bool IsName)
      {
         // connect to edic
         edicconf7.Status status = edicconf7.Status.Ok;

         // try 2 times
         uint count = 2;

         do
         {
            // status starts as Ok, so the first attempt runs without delay. The single 500 ms wait
            // happens only before the retry.
            if (edicconf7.Status.Ok != status)
            {
               // wait 500 ms
               Thread.Sleep(500);
            }

            // At most two attempts are made. count starts at 2, and the first check drops it to 1,
            // so a retry is allowed. The second check drops it to 0 and the loop stops. Only
            // UNSPEC_FAILURE and TARGET_NOT_REACHABLE trigger the retry. Any other status,
            // including Ok, is returned at once.
            status = edicconf7.AddEdicNetIPHostCon(new edicconf7.EdicDriverPars_net_ip(TargetID, IsName), true);
         } while (--count > 0 && (status == Status.UNSPEC_FAILURE || status == Status.TARGET_NOT_REACHABLE));

         return status;
      }

      /// <summary>
      /// Looks for correspndents of the given Bluetooth Identification.
      /// </summary>
      public static bool CheckForBluetoothDevice(ref edicconf7.BtEdicInfo BtIdent)
      {
         // UInt32.MaxValue marks "not found". It stays in BtIdent when no entry matches, so the
         // caller sees a non-Ok status.
         BtIdent.status = UInt32.MaxValue; // invalid status

         uint i = 0;

         // Each read of BtEdics runs a fresh Bluetooth search through the driver, so this call
         // blocks for the length of that search.
         foreach (edicconf7.BtEdicInfo bte in BtEdics)
         {
            ++i;

            // Both the serial number and the device name must match. BtIdent.szDevName is
            // dereferenced here, so it must not be null.
            if ((bte.serialNumber == BtIdent.serialNumber) && (BtIdent.szDevName.Equals(bte.szDevName)))
            {
               // hit
               BtIdent.status = (uint)edicconf7.Status.Ok;
               break;
            }
         }

         return BtIdent.status.Equals((uint)edicconf7.Status.Ok);
      }
      /// <summary>
      /// Close an context handle.
      /// </summary>
      /// <param name="contextHandle">The context handle that should be closed.</param>
      public static void CloseContextHandle(uint contextHandle)
      {
         edicconf7.CloseContinueContext(contextHandle);
      }

      /// <summary>
      /// Continue a process thats result is still not fetched from the EDIC driver library.
      /// </summary>
      /// <param name="contextHandle">Handle to process context.</param>
      /// <returns>The status of the continue context.</returns>
      public static uint Continue(uint contextHandle)
      {
         return edicconf7.Continue(contextHandle);
      }

      /// <summary>
      /// Creates an EDIC description for the given type and serial number using a Bluetooth SPP
      /// connection on the given COM port.
      /// </summary>
      /// <param name="EdicType">The type of the Edic.</param>
      /// <param name="SerialNumber">The serial number of the Edic.</param>
      /// <param name="ComPort">The COM port of the Bluetooth SPP connection.</param>
      public EDIC FindConflictingHostConnection(edicconf7.EdicType EdicType, uint SerialNumber, string ComPort)
      {
         // This only builds a local EDIC description. The driver is not queried.
         edicconf7.EdicDriverPars_blue_spp spp = new edicconf7.EdicDriverPars_blue_spp(ComPort);
         return new EDIC(EdicType, SerialNumber, spp);
      }

      /// <summary>
      /// Get the status code from the process that the handle is representing.
      /// </summary>
      /// <param name="contextHandle">The handle that represents the process.</param>
      /// <returns>The status code.</returns>
      public static edicconf7.Status GetContinueStatus(uint contextHandle)
      {
         return edicconf7.GetContinueStatus(contextHandle);
      }

      public static edicconf7.HardwareParType GetEdicHardwareParameterType(edicconf7.EdicType EdicType)
      {
         return edicconf7.GetEdicHardwareParType(EdicType);
      }

      public static uint GetSerialNumberBehindBluetoothConnection(string ComPort)
      {
         edicconf7.EdicDriverPars_blue_spp hostconnection = new edicconf7.EdicDriverPars_blue_spp();
         edicconf7.EdicType EdicType = edicconf7.EdicType.UNSUPPORTED;
         UInt32 SerialNumber = 0;

         // fill the host connection config
         hostconnection.status = (uint)edicconf7.Status.Ok;
         hostconnection.szComPort = ComPort;

         edicconf7.GetSerialNumberBluetoothHostCon(hostconnection, out EdicType, out SerialNumber);

         return SerialNumber;
      }

      public edicconf7.Status RemoveHostConnection(EDIC Edic, edicconf7.HostConType HostConnectionType)
      {
         return edicconf7.RemoveEdicHostCon(Edic.Type, Edic.SerialNumber, HostConnectionType);
      }
      #endregion

      #region Protected functions

      protected bool LoadData()
      {
         bool retVal = false;

         try
         {
            if (!edicconf7.IsInitialized)
            {
               retVal = edicconf7.Init();
            }
            else
            {
               retVal = true;
            }

            // The snapshot is created, read and closed under the shared lock. This keeps other
            // users of ConfigDataAccessLock from running during enumeration.
            lock (ConfigDataAccessLock)
            {
               try
               {
                  // get a snapshot of the enumerated EDICs
                  snapshot_ = edicconf7.FindEdics();

                  // When no snapshot can be taken, the driver is ended before returning false.
                  if (IntPtr.Zero == snapshot_)
                  {
                     // could not create a snapshot of the current enumerated EDICs
                     // (memory problem?)
                     End();
                     return false;
                  }

                  uint numEdics = edicconf7.GetNumEdics(snapshot_);

                  // get all available info for every EDIC
                  for (uint i = 0; i < numEdics; ++i)
                  {
                     // get the next Edic
                     try
                     {
                        // An EDIC whose constructor throws is skipped. EDICs can then hold fewer
                        // entries than GetNumEdics returned.
                        EDIC e = new EDIC(snapshot_, i);
                        edics_.Add(e);
                     }
                     catch (Exception)
                     {
                        continue;
                     }
                  }
               }
               finally
               {
                  // The snapshot handle is closed on every path out of the enumeration, including
                  // the early return.
                  edicconf7.CloseHFINDEDICS(snapshot_);
               }
            }
         }
         catch (System.DllNotFoundException)
         {
         }
         catch (System.Exception)
         {
         }

         return retVal;
      }

      #endregion
   }
}
