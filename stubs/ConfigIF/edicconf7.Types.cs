// Stand-in for the EDIC driver: the enums and parameter structs of its interface class
// edicconf7, written from the calls of Calrito.EDIC.ConfigData (see README.md). Not the driver.

namespace Calrito.EDIC.ConfigIF
{
   public static partial class edicconf7
   {
      #region Enums

      public enum Status : uint
      {
         FAILED = 0,
         OK = 1,
         Ok = OK,
         STATUS_OK = OK,
         DONE = 2,
         UNSPEC_FAILURE = 3,
         TARGET_NOT_REACHABLE = 4,
         INVALID_PARAMETER = 5,
         NO_BT_EDIC = 6,
         MULTIPLE_BT_EDICS = 7,
         INVALID_PIN = 8,
         COMPORT_ERROR = 9,
         EDIC_DRIVER_NOT_LOADED = 10,
         NOT_SUPPORTED = 0x100
      }

      public enum HostConType
      {
         HOSTCON_UNKNOWN = 0,
         NONE = HOSTCON_UNKNOWN,
         ConType_undefined = HOSTCON_UNKNOWN,
         HOSTCON_USB = 1,
         USB = HOSTCON_USB,
         HOSTCON_BLUETOOTH = 2,
         BLUETOOTH = HOSTCON_BLUETOOTH,
         HOSTCON_NET_IP = 3,
         NET_IP = HOSTCON_NET_IP,
         ConType_net_ip = HOSTCON_NET_IP,
         HOSTCON_LPT = 4,
         HOSTCON_COM = 5,
         PCMCIA = 6,
         PCI = 7
      }

      public enum HardwareParType
      {
         HW_NONE = 0,
         Type_NONE = HW_NONE,
         HW_USB_BLUE = 1,
         TypeUSBBluetooth = HW_USB_BLUE,
         HW_ETH_WLAN = 2,
         TypeUSBLAN = HW_ETH_WLAN
      }

      public enum EdicType
      {
         EDIC_TYPE_NONE = 0,
         ED_VERARM = 1,
         ED_VERARM_A = 2,
         ED_VERARM_B = 3,
         ED_VERARM_C = 4,
         EDIC_WLAN = 5,
         UNSUPPORTED = 6
      }

      public enum Sec_Enc_Auth
      {
         SECURITY_NONE = 0,
         ENC_NONE_AUTH_NONE = SECURITY_NONE,
         ENCRYPTION_WEP_OPEN_64 = 1,
         ENCRYPTION_WEP_SHARED_64 = 2,
         ENCRYPTION_WEP_OPEN_128 = 3,
         ENCRYPTION_WEP_SHARED_128 = 4,
         ENCRYPTION_WPS_TKIP = 5,
         ENCRYPTION_WPS_2ENH_TKIP = 6,
         ENCRYPTION_WPS_2ENH_AES = 7
      }

      public enum Topology
      {
         INFRATOPOLOGY = 0
      }

      #endregion

      #region Driver parameters of a host connection (payload fields first, status last)

      public struct EdicDriverPars_usb
      {
         public uint numChannels;
         public uint status;

         public Status Status { get { return (Status)status; } set { status = (uint)value; } }
      }

      public struct EdicDriverPars_pci
      {
         public uint ioPortBase;
         public uint irq;
         public uint memBase;
         public uint memSize;
         public uint status;

         public Status Status { get { return (Status)status; } set { status = (uint)value; } }
      }

      public struct EdicDriverPars_pcmcia
      {
         public uint irq;
         public uint memBase;
         public uint memSize;
         public uint status;

         public Status Status { get { return (Status)status; } set { status = (uint)value; } }
      }

      public struct EdicDriverPars_blue_spp
      {
         public string szComPort;
         public uint status;

         public EdicDriverPars_blue_spp(string comPort)
         {
            szComPort = comPort;
            status = (uint)Status.OK;
         }

         public Status Status { get { return (Status)status; } set { status = (uint)value; } }
      }

      public struct EdicDriverPars_net_ip
      {
         public string szTarget;
         public uint isName;
         public uint status;

         public EdicDriverPars_net_ip(string target, bool isName)
         {
            szTarget = target;
            this.isName = isName ? 1u : 0u;
            status = (uint)Status.OK;
         }

         public Status Status { get { return (Status)status; } set { status = (uint)value; } }
      }

      #endregion

      #region Search results

      public struct BtEdicInfo
      {
         public uint serialNumber;
         public string szDevName;
         public uint status;
      }

      public struct PortInfo
      {
         public string szPortName;
         public uint status;
      }

      #endregion

      #region Hardware parameters

      public struct EdicBtPars
      {
         public uint serialNumber;
         public ushort secMode;
         public string szPin;
         public string szDevName;
      }

      public struct EdicHardwarePars_USBBLUE
      {
         public uint status;
         public ushort timerBuzzer;
         public ushort timerPowerOff;
         public bool hasBtPars;
         public EdicBtPars bt_pars;
      }

      public struct EdicHardwarePars_EWLAN
      {
         public uint status;
         public uint battery_present;
         public uint buffering_enabled;
         public uint bufferTime;
         public uint wlan_module_present;
         public uint wlan_active;
         public string ssid;
         public Topology topology;
         public uint ip_address;
         public uint gateway_address;
         public uint subnet_bitcount;
         public uint radio_channel;
         public Sec_Enc_Auth sec_enc_auth;
         public uint use_dhcp;
         public string dhcp_name;
         public uint pin_valid;
         public uint pin_is_hex;
         public string pin;
      }

      #endregion
   }
}
