// Stand-in for the EDIC driver (config_edic7) and its interface class edicconf7: a managed
// simulation of the EDICs, connections and serial ports listed in edics.txt (see README.md),
// written from the calls of Calrito.EDIC.ConfigData. It keeps its state in memory until End().
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;

namespace Calrito.EDIC.ConfigIF
{
   public static partial class edicconf7
   {
      #region State

      private sealed class Connection
      {
         public HostConType Type;
         public object Pars;   // boxed EdicDriverPars_*, replaced and never changed in place
      }

      private sealed class Device
      {
         public EdicType Type;
         public uint Serial;
         public List<Connection> Connections = new List<Connection>();
         public Connection Active;
         public EdicHardwarePars_USBBLUE UsbBlue;
         public EdicHardwarePars_EWLAN Ewlan;
      }

      /// <summary>What GetEdicInfo hands out: a copy of an EDIC as it was when the handle was taken.</summary>
      private sealed class EdicInfo
      {
         public EdicType Type;
         public uint Serial;
         public Connection[] Connections;
         public int Active;
      }

      private sealed class Port
      {
         public string Name;
         public uint PairedSerial;   // 0: paired to no EDIC
      }

      private const uint MaxRadioChannel = 13;

      private static readonly object lock_ = new object();
      private static List<Device> devices_;   // null while the driver is not initialized
      private static List<Port> ports_;
      private static readonly Dictionary<IntPtr, object> handles_ = new Dictionary<IntPtr, object>();
      private static long nextHandle_ = 0x1000;

      #endregion

      #region Driver session

      public static bool IsInitialized
      {
         get { lock (lock_) { return null != devices_; } }
      }

      /// <summary>
      /// Loads the devices from the file named by EDICCONF7_DEVICES, else edics.txt beside this
      /// assembly.
      /// </summary>
      public static bool Init()
      {
         string path = Environment.GetEnvironmentVariable("EDICCONF7_DEVICES");
         if (string.IsNullOrEmpty(path))
         {
            string dir = Path.GetDirectoryName(new Uri(typeof(edicconf7).Assembly.CodeBase).LocalPath);
            path = Path.Combine(dir, "edics.txt");
         }
         if (!File.Exists(path))
         {
            return false;
         }

         List<Device> devices = new List<Device>();
         List<Port> ports = new List<Port>();
         foreach (string fileLine in File.ReadAllLines(path))
         {
            string line = fileLine;
            int comment = line.IndexOf('#');
            if (comment >= 0)
            {
               line = line.Substring(0, comment);
            }
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (0 == words.Length)
            {
               continue;
            }
            if ("COMPORT" == words[0])
            {
               ports.Add(new Port { Name = words[1], PairedSerial = words.Length > 2 ? ParseNumber(words[2]) : 0 });
               continue;
            }

            Device device = new Device { Type = (EdicType)Enum.Parse(typeof(EdicType), words[0]), Serial = ParseNumber(words[1]) };
            SetFactoryParameters(device);
            for (int i = 2; i < words.Length; ++i)
            {
               string word = words[i];
               bool active = word.EndsWith("*");
               string[] typeAndValues = word.TrimEnd('*').Split(new char[] { '=' }, 2);
               Connection con = new Connection { Type = (HostConType)Enum.Parse(typeof(HostConType), typeAndValues[0], true) };
               con.Pars = MakeDriverPars(con.Type, typeAndValues.Length > 1 ? typeAndValues[1].Split(',') : new string[0]);
               device.Connections.Add(con);
               if (active)
               {
                  device.Active = con;
               }
            }
            devices.Add(device);
         }

         lock (lock_)
         {
            devices_ = devices;
            ports_ = ports;
         }
         return true;
      }

      public static void End()
      {
         lock (lock_)
         {
            devices_ = null;
            ports_ = null;
            handles_.Clear();
         }
      }

      public static string GetEdicDriverPackageVersionString()
      {
         return "EDIC driver stand-in " + typeof(edicconf7).Assembly.GetName().Version;
      }

      #endregion

      #region Device types

      public static HardwareParType GetEdicHardwareParType(EdicType type)
      {
         switch (type)
         {
            case EdicType.ED_VERARM:
            case EdicType.ED_VERARM_A:
            case EdicType.ED_VERARM_B:
            case EdicType.ED_VERARM_C:
               return HardwareParType.HW_USB_BLUE;
            case EdicType.EDIC_WLAN:
               return HardwareParType.HW_ETH_WLAN;
            default:
               return HardwareParType.HW_NONE;
         }
      }

      public static bool IsSupported_EdicHostCon(EdicType type, HostConType conType)
      {
         switch (GetEdicHardwareParType(type))
         {
            case HardwareParType.HW_USB_BLUE:
               return HostConType.USB == conType || HostConType.BLUETOOTH == conType;
            case HardwareParType.HW_ETH_WLAN:
               return HostConType.USB == conType || HostConType.NET_IP == conType;
            default:
               return false;
         }
      }

      /// <summary>Bluetooth and network/IP connections are the ones added and removed by hand.</summary>
      public static bool CanAdd_EdicHostCon(EdicType type, HostConType conType)
      {
         return IsSupported_EdicHostCon(type, conType) && (HostConType.BLUETOOTH == conType || HostConType.NET_IP == conType);
      }

      #endregion

      #region EDIC search and EDIC info

      public static IntPtr FindEdics()
      {
         return NewFindHandle(() => devices_.FindAll(d => d.Connections.Count > 0).ConvertAll(Snapshot));
      }

      public static uint GetNumEdics(IntPtr findEdics)
      {
         return CountOf<EdicInfo>(findEdics);
      }

      public static IntPtr GetEdicInfo(IntPtr findEdics, uint index)
      {
         lock (lock_)
         {
            List<EdicInfo> found = Get<List<EdicInfo>>(findEdics);
            return index < found.Count ? NewHandle(found[(int)index]) : IntPtr.Zero;
         }
      }

      public static void CloseHFINDEDICS(IntPtr findEdics)
      {
         CloseHandle(findEdics);
      }

      public static void CloseHEDICINFO(IntPtr edicInfo)
      {
         CloseHandle(edicInfo);
      }

      public static uint GetSerialNumber(IntPtr edicInfo)
      {
         lock (lock_) { return Get<EdicInfo>(edicInfo).Serial; }
      }

      public static EdicType GetEdicType(IntPtr edicInfo)
      {
         lock (lock_) { return Get<EdicInfo>(edicInfo).Type; }
      }

      public static uint GetNumHostCons(IntPtr edicInfo)
      {
         lock (lock_) { return (uint)Get<EdicInfo>(edicInfo).Connections.Length; }
      }

      public static HostConType GetHostConType(IntPtr edicInfo, uint index)
      {
         lock (lock_)
         {
            EdicInfo info = Get<EdicInfo>(edicInfo);
            return index < info.Connections.Length ? info.Connections[index].Type : HostConType.HOSTCON_UNKNOWN;
         }
      }

      public static Status GetHostConStatus(IntPtr edicInfo, uint index)
      {
         lock (lock_)
         {
            return index < Get<EdicInfo>(edicInfo).Connections.Length ? Status.OK : Status.INVALID_PARAMETER;
         }
      }

      /// <summary>The index of the active connection, uint.MaxValue when none is active.</summary>
      public static uint GetActiveHostConIndex(IntPtr edicInfo)
      {
         lock (lock_)
         {
            int active = Get<EdicInfo>(edicInfo).Active;
            return active < 0 ? uint.MaxValue : (uint)active;
         }
      }

      public static EdicDriverPars_usb GetEdicDriverPars_usb(IntPtr edicInfo, uint index)
      {
         return GetDriverPars<EdicDriverPars_usb>(edicInfo, index, HostConType.USB);
      }

      public static EdicDriverPars_pci GetEdicDriverPars_pci(IntPtr edicInfo, uint index)
      {
         return GetDriverPars<EdicDriverPars_pci>(edicInfo, index, HostConType.PCI);
      }

      public static EdicDriverPars_pcmcia GetEdicDriverPars_pcmcia(IntPtr edicInfo, uint index)
      {
         return GetDriverPars<EdicDriverPars_pcmcia>(edicInfo, index, HostConType.PCMCIA);
      }

      public static EdicDriverPars_blue_spp GetEdicDriverPars_blue_spp(IntPtr edicInfo, uint index)
      {
         return GetDriverPars<EdicDriverPars_blue_spp>(edicInfo, index, HostConType.BLUETOOTH);
      }

      public static EdicDriverPars_net_ip GetEdicDriverPars_net_ip(IntPtr edicInfo, uint index)
      {
         return GetDriverPars<EdicDriverPars_net_ip>(edicInfo, index, HostConType.NET_IP);
      }

      #endregion

      #region Serial ports and Bluetooth

      public static IntPtr FindCOMPorts()
      {
         return NewFindHandle(() => ports_.ConvertAll(p => new PortInfo { szPortName = p.Name, status = (uint)Status.OK }));
      }

      public static uint GetNumComPorts(IntPtr comPorts)
      {
         return CountOf<PortInfo>(comPorts);
      }

      public static PortInfo GetComPortInfo(IntPtr comPorts, uint index)
      {
         return EntryOf(comPorts, index, new PortInfo { status = (uint)Status.INVALID_PARAMETER });
      }

      public static void CloseHCOMPORTINFO(IntPtr comPorts)
      {
         CloseHandle(comPorts);
      }

      /// <summary>Every EDIC with Bluetooth parameters is in radio range; the timeout is not waited for.</summary>
      public static IntPtr FindBtEdics(uint timeout)
      {
         return NewFindHandle(() => devices_.FindAll(HasBluetooth).ConvertAll(d =>
            new BtEdicInfo { serialNumber = d.Serial, szDevName = d.UsbBlue.bt_pars.szDevName, status = (uint)Status.OK }));
      }

      public static uint GetNumBtEdics(IntPtr btFind)
      {
         return CountOf<BtEdicInfo>(btFind);
      }

      public static BtEdicInfo GetBtEdicInfo(IntPtr btFind, uint index)
      {
         return EntryOf(btFind, index, new BtEdicInfo { status = (uint)Status.INVALID_PARAMETER });
      }

      public static void CloseHBtFind(IntPtr btFind)
      {
         CloseHandle(btFind);
      }

      /// <summary>
      /// Pairs the EDIC in range with this serial number and Bluetooth name on a new SPP port and
      /// makes that Bluetooth connection its active one.
      /// </summary>
      public static Status AddEdicBluetoothHostCon_BTAPI(uint serialNumber, string deviceName, string pin, uint flags, bool removeConflicts)
      {
         lock (lock_)
         {
            if (null == devices_)
            {
               return Status.EDIC_DRIVER_NOT_LOADED;
            }
            if (null == deviceName || null == pin)
            {
               return Status.INVALID_PARAMETER;
            }
            List<Device> inRange = devices_.FindAll(d => HasBluetooth(d) && serialNumber == d.Serial && deviceName == d.UsbBlue.bt_pars.szDevName);
            if (0 == inRange.Count)
            {
               return Status.NO_BT_EDIC;
            }
            if (inRange.Count > 1)
            {
               return Status.MULTIPLE_BT_EDICS;
            }
            Device device = inRange[0];
            if (pin.Length > 16 || pin != device.UsbBlue.bt_pars.szPin)
            {
               return Status.INVALID_PIN;
            }

            int portNumber = 1;
            foreach (Port port in ports_)
            {
               int number;
               if (port.Name.StartsWith("COM") && int.TryParse(port.Name.Substring(3), out number) && number >= portNumber)
               {
                  portNumber = number + 1;
               }
            }
            Port spp = new Port { Name = "COM" + portNumber, PairedSerial = device.Serial };
            ports_.Add(spp);
            ConnectBluetooth(device, spp.Name, removeConflicts);
            return Status.OK;
         }
      }

      /// <summary>Gives the EDIC paired to this SPP port a Bluetooth connection on it, active.</summary>
      public static Status AddEdicBluetoothHostCon(EdicDriverPars_blue_spp spp, bool removeConflicts)
      {
         lock (lock_)
         {
            if (null == devices_)
            {
               return Status.EDIC_DRIVER_NOT_LOADED;
            }
            if (string.IsNullOrEmpty(spp.szComPort))
            {
               return Status.INVALID_PARAMETER;
            }
            Status status;
            Device device = PairedToPort(spp.szComPort, out status);
            if (null != device)
            {
               ConnectBluetooth(device, spp.szComPort, removeConflicts);
            }
            return status;
         }
      }

      public static Status GetSerialNumberBluetoothHostCon(EdicDriverPars_blue_spp spp, out EdicType type, out uint serialNumber)
      {
         type = EdicType.EDIC_TYPE_NONE;
         serialNumber = 0;
         lock (lock_)
         {
            if (null == devices_)
            {
               return Status.EDIC_DRIVER_NOT_LOADED;
            }
            Status status;
            Device device = PairedToPort(spp.szComPort, out status);
            if (null != device)
            {
               type = device.Type;
               serialNumber = device.Serial;
            }
            return status;
         }
      }

      /// <summary>
      /// The info handle of another EDIC than the given one that holds a Bluetooth connection on
      /// the SPP port, else zero.
      /// </summary>
      public static IntPtr FindConflictBluetoothHostCon(EdicType type, uint serialNumber, EdicDriverPars_blue_spp spp)
      {
         lock (lock_)
         {
            if (null == devices_)
            {
               return IntPtr.Zero;
            }
            foreach (Device device in devices_)
            {
               if ((type != device.Type || serialNumber != device.Serial) && device.Connections.Exists(c => IsBluetoothOnPort(c, spp.szComPort)))
               {
                  return NewHandle(Snapshot(device));
               }
            }
            return IntPtr.Zero;
         }
      }

      #endregion

      #region Network/IP, removal and asynchronous operations

      /// <summary>
      /// Looks for the EDIC_WLAN that answers to the target (its DHCP name or its IPv4 address)
      /// and gives it one network/IP connection with that target, active.
      /// </summary>
      public static Status AddEdicNetIPHostCon(EdicDriverPars_net_ip pars, bool removeConflicts)
      {
         lock (lock_)
         {
            if (null == devices_)
            {
               return Status.EDIC_DRIVER_NOT_LOADED;
            }
            if (string.IsNullOrEmpty(pars.szTarget))
            {
               return Status.INVALID_PARAMETER;
            }
            Device device = devices_.Find(d => HardwareParType.HW_ETH_WLAN == GetEdicHardwareParType(d.Type) && AnswersTo(d, pars));
            if (null == device)
            {
               return Status.TARGET_NOT_REACHABLE;
            }
            if (removeConflicts)
            {
               foreach (Device other in devices_)
               {
                  if (other != device)
                  {
                     RemoveConnections(other, c => HostConType.NET_IP == c.Type &&
                        string.Equals(((EdicDriverPars_net_ip)c.Pars).szTarget, pars.szTarget, StringComparison.OrdinalIgnoreCase));
                  }
               }
            }
            Connection con = device.Connections.Find(c => HostConType.NET_IP == c.Type);
            if (null == con)
            {
               con = new Connection { Type = HostConType.NET_IP };
               device.Connections.Add(con);
            }
            con.Pars = MakeDriverPars(HostConType.NET_IP, new string[] { pars.szTarget, pars.isName.ToString() });
            device.Active = con;
            return Status.OK;
         }
      }

      /// <summary>Changes the target of the EDIC's existing network/IP connection.</summary>
      public static Status ChangeEdicNetIPHostCon(EdicType type, uint serialNumber, EdicDriverPars_net_ip pars, bool removeConflicts)
      {
         lock (lock_)
         {
            if (null == devices_)
            {
               return Status.EDIC_DRIVER_NOT_LOADED;
            }
            Device device = FindDevice(type, serialNumber);
            Connection con = null == device ? null : device.Connections.Find(c => HostConType.NET_IP == c.Type);
            if (null == con || string.IsNullOrEmpty(pars.szTarget))
            {
               return Status.INVALID_PARAMETER;
            }
            con.Pars = MakeDriverPars(HostConType.NET_IP, new string[] { pars.szTarget, pars.isName.ToString() });
            return Status.OK;
         }
      }

      /// <summary>Removes the EDIC's connections of a type that is added by hand.</summary>
      public static Status RemoveEdicHostCon(EdicType type, uint serialNumber, HostConType conType)
      {
         lock (lock_)
         {
            if (null == devices_)
            {
               return Status.EDIC_DRIVER_NOT_LOADED;
            }
            Device device = FindDevice(type, serialNumber);
            if (null == device)
            {
               return Status.INVALID_PARAMETER;
            }
            if (!CanAdd_EdicHostCon(type, conType))
            {
               return Status.NOT_SUPPORTED;
            }
            return RemoveConnections(device, c => conType == c.Type) ? Status.OK : Status.INVALID_PARAMETER;
         }
      }

      /// <summary>Forgets the EDIC: it loses all its connections and is no longer found.</summary>
      public static uint RemoveEdic(EdicType type, uint serialNumber)
      {
         lock (lock_)
         {
            if (null == devices_)
            {
               return (uint)Status.EDIC_DRIVER_NOT_LOADED;
            }
            Device device = FindDevice(type, serialNumber);
            if (null == device)
            {
               return (uint)Status.INVALID_PARAMETER;
            }
            RemoveConnections(device, c => true);
            return (uint)Status.OK;
         }
      }

      /// <summary>The stand-in starts no asynchronous operation, so no context is known.</summary>
      public static uint Continue(uint contextHandle)
      {
         return (uint)GetContinueStatus(contextHandle);
      }

      public static Status GetContinueStatus(uint contextHandle)
      {
         return IsInitialized ? Status.INVALID_PARAMETER : Status.EDIC_DRIVER_NOT_LOADED;
      }

      public static void CloseContinueContext(uint contextHandle)
      {
      }

      #endregion

      #region Hardware parameters

      public static EdicHardwarePars_USBBLUE GetEdicHardwarePars_USBBLUE(EdicType type, uint serialNumber)
      {
         lock (lock_)
         {
            Status status;
            Device device = WithHardwarePars(type, serialNumber, HardwareParType.HW_USB_BLUE, out status);
            return null != device ? device.UsbBlue : new EdicHardwarePars_USBBLUE { status = (uint)status };
         }
      }

      /// <summary>Stores the timers, and the Bluetooth values where they are given.</summary>
      public static uint SetEdicHardwarePars_USBBLUE(EdicType type, uint serialNumber, EdicHardwarePars_USBBLUE pars)
      {
         lock (lock_)
         {
            Status status;
            Device device = WithHardwarePars(type, serialNumber, HardwareParType.HW_USB_BLUE, out status);
            if (null != device)
            {
               device.UsbBlue.timerBuzzer = pars.timerBuzzer;
               device.UsbBlue.timerPowerOff = pars.timerPowerOff;
               if (pars.hasBtPars)
               {
                  device.UsbBlue.bt_pars.secMode = pars.bt_pars.secMode;
                  device.UsbBlue.bt_pars.szPin = pars.bt_pars.szPin;
                  device.UsbBlue.bt_pars.szDevName = pars.bt_pars.szDevName;
               }
            }
            return (uint)status;
         }
      }

      public static uint ResetEdicHardwarePars_USBBLUE(EdicType type, uint serialNumber)
      {
         return ResetHardwarePars(type, serialNumber, HardwareParType.HW_USB_BLUE);
      }

      public static EdicHardwarePars_EWLAN GetEdicHardwarePars_EWLAN(EdicType type, uint serialNumber)
      {
         lock (lock_)
         {
            Status status;
            Device device = WithHardwarePars(type, serialNumber, HardwareParType.HW_ETH_WLAN, out status);
            return null != device ? device.Ewlan : new EdicHardwarePars_EWLAN { status = (uint)status };
         }
      }

      public static uint SetEdicHardwarePars_EWLAN(EdicType type, uint serialNumber, EdicHardwarePars_EWLAN pars)
      {
         lock (lock_)
         {
            Status status;
            Device device = WithHardwarePars(type, serialNumber, HardwareParType.HW_ETH_WLAN, out status);
            if (null != device)
            {
               pars.status = (uint)Status.OK;
               device.Ewlan = pars;
            }
            return (uint)status;
         }
      }

      public static uint ResetEdicHardwarePars_EWLAN(EdicType type, uint serialNumber)
      {
         return ResetHardwarePars(type, serialNumber, HardwareParType.HW_ETH_WLAN);
      }

      public static uint GetMaxSupportedRadioChannel_EWLAN(EdicType type, uint serialNumber)
      {
         lock (lock_)
         {
            Status status;
            return null != WithHardwarePars(type, serialNumber, HardwareParType.HW_ETH_WLAN, out status) ? MaxRadioChannel : 0;
         }
      }

      #endregion

      #region Helpers

      private static uint ParseNumber(string text)
      {
         if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
         {
            return uint.Parse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
         }
         return uint.Parse(text, CultureInfo.InvariantCulture);
      }

      /// <summary>Fills the payload fields of the connection type's parameter struct in order.</summary>
      private static object MakeDriverPars(HostConType type, string[] values)
      {
         object pars;
         switch (type)
         {
            case HostConType.USB: pars = new EdicDriverPars_usb(); break;
            case HostConType.PCI: pars = new EdicDriverPars_pci(); break;
            case HostConType.PCMCIA: pars = new EdicDriverPars_pcmcia(); break;
            case HostConType.BLUETOOTH: pars = new EdicDriverPars_blue_spp(); break;
            case HostConType.NET_IP: pars = new EdicDriverPars_net_ip(); break;
            default: throw new FormatException("The EDIC driver has no parameters for connection type " + type);
         }
         FieldInfo[] fields = pars.GetType().GetFields();
         if (values.Length >= fields.Length)
         {
            throw new FormatException("Too many values for connection type " + type + ": " + string.Join(",", values));
         }
         for (int i = 0; i < fields.Length - 1; ++i)
         {
            string value = i < values.Length ? values[i] : null;
            if (typeof(string) == fields[i].FieldType)
            {
               fields[i].SetValue(pars, value ?? "");
            }
            else
            {
               fields[i].SetValue(pars, null == value ? 0u : ParseNumber(value));
            }
         }
         fields[fields.Length - 1].SetValue(pars, (uint)Status.DONE);
         return pars;
      }

      /// <summary>The factory values, derived from type and serial number.</summary>
      private static void SetFactoryParameters(Device device)
      {
         switch (GetEdicHardwareParType(device.Type))
         {
            case HardwareParType.HW_USB_BLUE:
               bool serialPin = EdicType.ED_VERARM_B == device.Type || EdicType.ED_VERARM_C == device.Type;
               device.UsbBlue = new EdicHardwarePars_USBBLUE
               {
                  status = (uint)Status.OK,
                  timerBuzzer = 30,
                  timerPowerOff = 600,
                  hasBtPars = true,
                  bt_pars = new EdicBtPars
                  {
                     serialNumber = device.Serial,
                     secMode = 1,
                     szPin = serialPin ? device.Serial.ToString("D9") : "0000",
                     szDevName = device.Type.ToString()
                  }
               };
               break;
            case HardwareParType.HW_ETH_WLAN:
               // 10.x.y.z from the low 24 bits of the serial number, first byte lowest
               uint ip = 10u | ((device.Serial >> 16) & 0xff) << 8 | ((device.Serial >> 8) & 0xff) << 16 | (device.Serial & 0xff) << 24;
               device.Ewlan = new EdicHardwarePars_EWLAN
               {
                  status = (uint)Status.OK,
                  battery_present = 1,
                  wlan_module_present = 1,
                  wlan_active = 1,
                  ssid = device.Type.ToString(),
                  topology = Topology.INFRATOPOLOGY,
                  ip_address = ip,
                  gateway_address = (ip & 0x00ffffff) | 0x01000000,
                  subnet_bitcount = 24,
                  radio_channel = 1,
                  sec_enc_auth = Sec_Enc_Auth.SECURITY_NONE,
                  dhcp_name = device.Type + "-" + device.Serial.ToString("D9"),
                  pin = ""
               };
               break;
         }
      }

      private static uint ResetHardwarePars(EdicType type, uint serialNumber, HardwareParType parType)
      {
         lock (lock_)
         {
            Status status;
            Device device = WithHardwarePars(type, serialNumber, parType, out status);
            if (null != device)
            {
               SetFactoryParameters(device);
            }
            return (uint)status;
         }
      }

      /// <summary>The EDIC when it has hardware parameters of that type, else null and why not.</summary>
      private static Device WithHardwarePars(EdicType type, uint serialNumber, HardwareParType parType, out Status status)
      {
         status = Status.EDIC_DRIVER_NOT_LOADED;
         if (null == devices_)
         {
            return null;
         }
         Device device = parType == GetEdicHardwareParType(type) ? FindDevice(type, serialNumber) : null;
         status = null != device ? Status.OK : Status.FAILED;
         return device;
      }

      private static Device FindDevice(EdicType type, uint serialNumber)
      {
         return devices_.Find(d => type == d.Type && serialNumber == d.Serial);
      }

      private static bool HasBluetooth(Device device)
      {
         return HardwareParType.HW_USB_BLUE == GetEdicHardwareParType(device.Type) && device.UsbBlue.hasBtPars;
      }

      /// <summary>The EDIC paired to the serial port, else null and why not.</summary>
      private static Device PairedToPort(string portName, out Status status)
      {
         Port port = ports_.Find(p => string.Equals(p.Name, portName, StringComparison.OrdinalIgnoreCase));
         Device device = null == port || 0 == port.PairedSerial ? null : devices_.Find(d => HasBluetooth(d) && port.PairedSerial == d.Serial);
         status = null == port ? Status.COMPORT_ERROR : null == device ? Status.NO_BT_EDIC : Status.OK;
         return device;
      }

      private static bool IsBluetoothOnPort(Connection con, string portName)
      {
         return HostConType.BLUETOOTH == con.Type &&
            string.Equals(((EdicDriverPars_blue_spp)con.Pars).szComPort, portName, StringComparison.OrdinalIgnoreCase);
      }

      private static void ConnectBluetooth(Device device, string portName, bool removeConflicts)
      {
         if (removeConflicts)
         {
            foreach (Device other in devices_)
            {
               if (other != device)
               {
                  RemoveConnections(other, c => IsBluetoothOnPort(c, portName));
               }
            }
         }
         Connection con = device.Connections.Find(c => HostConType.BLUETOOTH == c.Type);
         if (null == con)
         {
            con = new Connection { Type = HostConType.BLUETOOTH };
            device.Connections.Add(con);
         }
         con.Pars = MakeDriverPars(HostConType.BLUETOOTH, new string[] { portName });
         device.Active = con;
      }

      private static bool AnswersTo(Device device, EdicDriverPars_net_ip pars)
      {
         if (0 != pars.isName)
         {
            return string.Equals(device.Ewlan.dhcp_name, pars.szTarget, StringComparison.OrdinalIgnoreCase);
         }
         IPAddress address;
         if (!IPAddress.TryParse(pars.szTarget, out address) || AddressFamily.InterNetwork != address.AddressFamily)
         {
            return false;
         }
         byte[] b = address.GetAddressBytes();
         return device.Ewlan.ip_address == (b[0] | (uint)b[1] << 8 | (uint)b[2] << 16 | (uint)b[3] << 24);
      }

      /// <summary>Removes the matching connections; an active one leaves the EDIC without an active connection.</summary>
      private static bool RemoveConnections(Device device, Predicate<Connection> match)
      {
         if (null != device.Active && match(device.Active))
         {
            device.Active = null;
         }
         return device.Connections.RemoveAll(match) > 0;
      }

      private static EdicInfo Snapshot(Device device)
      {
         EdicInfo info = new EdicInfo { Type = device.Type, Serial = device.Serial, Connections = new Connection[device.Connections.Count] };
         for (int i = 0; i < info.Connections.Length; ++i)
         {
            info.Connections[i] = new Connection { Type = device.Connections[i].Type, Pars = device.Connections[i].Pars };
         }
         info.Active = device.Connections.IndexOf(device.Active);
         return info;
      }

      private static T GetDriverPars<T>(IntPtr edicInfo, uint index, HostConType type) where T : struct
      {
         lock (lock_)
         {
            EdicInfo info = Get<EdicInfo>(edicInfo);
            T pars = new T();
            Status status = Status.INVALID_PARAMETER;
            if (index < info.Connections.Length)
            {
               status = Status.NOT_SUPPORTED;
               if (type == info.Connections[index].Type)
               {
                  pars = (T)info.Connections[index].Pars;
                  status = Status.DONE;
               }
            }
            object box = pars;
            typeof(T).GetField("status").SetValue(box, (uint)status);
            return (T)box;
         }
      }

      /// <summary>A handle on what the search finds now; zero while the driver is not initialized.</summary>
      private static IntPtr NewFindHandle<T>(Func<List<T>> search)
      {
         lock (lock_)
         {
            return null == devices_ ? IntPtr.Zero : NewHandle(search());
         }
      }

      private static uint CountOf<T>(IntPtr findHandle)
      {
         lock (lock_) { return (uint)Get<List<T>>(findHandle).Count; }
      }

      private static T EntryOf<T>(IntPtr findHandle, uint index, T outOfRange)
      {
         lock (lock_)
         {
            List<T> found = Get<List<T>>(findHandle);
            return index < found.Count ? found[(int)index] : outOfRange;
         }
      }

      private static IntPtr NewHandle(object content)
      {
         IntPtr handle = new IntPtr(nextHandle_++);
         handles_[handle] = content;
         return handle;
      }

      private static T Get<T>(IntPtr handle) where T : class
      {
         object content;
         if (!handles_.TryGetValue(handle, out content) || !(content is T))
         {
            throw new ArgumentException("Unknown EDIC driver handle 0x" + handle.ToString("X"), "handle");
         }
         return (T)content;
      }

      private static void CloseHandle(IntPtr handle)
      {
         lock (lock_)
         {
            handles_.Remove(handle);
         }
      }

      #endregion
   }
}
