/*
 * Base hardware parameter set and its factory. CreateInstance maps a parameter type to
 * HardwareParsUSBBlue, HardwareParsEWLAN or this class, and subclasses override Initialize and
 * SetParameters to read and write device values. The base class holds no device data, and its
 * Initialize and SetParameters report success without calling the native layer.
 */
using System;

namespace Calrito.EDIC.ConfigData
{
    public class HardwareParameter
    {
        //== begin event handlers ==
        public event EventHandler HardwareParametersLoaded;

        /// <summary>
        /// Subclasses call this once loading is complete.
        /// </summary>
        protected void OnHardwareParametersLoaded()
        {
            if (HardwareParametersLoaded != null)
            {
                HardwareParametersLoaded(this, new EventArgs());
            }
        }
        //== end event handlers ==

        public HardwareParameter()
            : base()
        {
        }

        public static Calrito.EDIC.ConfigIF.edicconf7.HardwareParType GetHardwareParameterType(Calrito.EDIC.ConfigIF.edicconf7.EdicType TypeOfEdic)
        {
            return Calrito.EDIC.ConfigIF.edicconf7.GetEdicHardwareParType(TypeOfEdic);
        }

        public static HardwareParameter CreateInstance(Calrito.EDIC.ConfigIF.edicconf7.HardwareParType HardwareParameterType)
        {
            HardwareParameter hw = null;

            // HW_NONE yields a plain base instance; any other unlisted value throws
            // ArgumentException.
            switch (HardwareParameterType)
            {
                case Calrito.EDIC.ConfigIF.edicconf7.HardwareParType.HW_USB_BLUE:
                    {
                        hw = new HardwareParsUSBBlue();
                        break;
                    }
                case Calrito.EDIC.ConfigIF.edicconf7.HardwareParType.HW_ETH_WLAN:
                    {
                        hw = new HardwareParsEWLAN();
                        break;
                    }
                case Calrito.EDIC.ConfigIF.edicconf7.HardwareParType.HW_NONE:
                    {
                        hw = new HardwareParameter();
                        break;
                    }
                default:
                    {
                        throw new ArgumentException("Bad parameter for construction of a new hardware parameter set", "HardwareParameterType");
                    }
            }
            return hw;
        }

        public virtual bool Initialize(EDIC Edic)
        {
            //base implementation empty
            return true;
        }

        /// <summary>
        /// A null EDIC gives a null loader rather than an exception.
        /// </summary>
        public static HWParamLoader GetHWParamLoader(EDIC Edic)
        {
            if (null == Edic)
            {
                return null;
            }
            return new HWParamLoader(Edic);
        }

		public virtual UInt32 SetParameters()
		{
			return 0;
		}

        public override string ToString()
        {
            return base.ToString();
        }

        public virtual Calrito.EDIC.ConfigIF.edicconf7.Status Status
        {
            get
            {
                // The base set reports the value -1 cast to Status, which need not be a defined
                // member.
                return unchecked((Calrito.EDIC.ConfigIF.edicconf7.Status)(-1));
            }
        }

        public Calrito.EDIC.ConfigIF.edicconf7.HardwareParType HardwareParameterType
        {
            get
            {
                return hardwareParameterType_;
            }
        }

        /// <summary>
        /// Only subclass constructors set this; a plain base instance keeps the enum's zero value.
        /// </summary>
        protected Calrito.EDIC.ConfigIF.edicconf7.HardwareParType hardwareParameterType_;

        public readonly UInt32 ReconnectIntermediateTime;
    }
}
