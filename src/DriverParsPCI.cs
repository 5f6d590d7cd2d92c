using System;
using Calrito.EDIC;
using Calrito.EDIC.ConfigIF;
using static Calrito.EDIC.ConfigIF.edicconf7;

namespace Calrito.EDIC.ConfigData
{
    /// <summary>
    /// PCI driver parameter class
    /// </summary>
    public class DriverParsPCI : DriverParameter
    {
        #region Members
        /// <summary>
        /// Parameter member hol all known driver parameters.
        /// </summary>
        protected EdicDriverPars_pci edp_;
        #endregion

        #region Properties

        /// <summary>
        /// This method gives a main param string for the simple implementation. Not optimal in any
        /// regard. 
        /// </summary>
        public override string MainConnectionParams
        {
            // PCI has no single summary value; the individual resource values are reached through
            // the properties or GetValue.
            get { return "see details"; }
        }
                /// <summary>
        /// This property is used to access the <c>ioPortBase</c> driver parameter.
        /// </summary>
        public UInt32 IoPortBase
        {
            get { return edp_.ioPortBase; }
        }

        /// <summary>
        /// This property is used to access the <c>irq</c> driver parameter.
        /// </summary>
        public UInt32 IRQ
        {
            get { return edp_.irq; }
        }

        /// <summary>
        /// This property is used to access the <c>memBase</c> driver parameter.
        /// </summary>
        public UInt32 MemBase
        {
            get { return edp_.memBase; }
        }

        /// <summary>
        /// This property is used to access the <c>memSize</c> driver parameter.
        /// </summary>
        public UInt32 MemSize
        {
            get { return edp_.memSize; }
        } // MemSize
        #endregion

        #region Constructors

        /// <summary>
        /// This constructor is used to generate the basic class object. Many values are not
        /// set / initialised with this instance. To use the driver, it's necessary to load
        /// the values from the runtime engine.
        /// <code>
        /// DriverParameter.LoadConnectionInfo(EDIC Edic, System.IntPtr Edicinfo, UInt32 Connectionindex);
        /// </code>
        /// </summary>
        public  DriverParsPCI()
        {
            // Defaults ..
            edp_.ioPortBase = 0;
            edp_.irq = 0;
            edp_.memBase = 0;
            edp_.memSize = 0;
            // Placeholder status until a load succeeds; the Status property reports it until then.
            edp_.status = 0xffffffff;
            connectionType_ = HostConType.PCI;
            connectionName_ = "PCI";
        } // Constructor
        #endregion

		#region Methods
		
		/// <summary>
		/// This method provides the loading of the configuration block.
		/// </summary>
		/// <param name="ConnectionIndex">
		/// index for retrieved interface block, that has to be set correct
		/// for useful retrieval action
		/// </param>
		/// <param name="EdicInfo">
		/// retrieved from EDIC instance
		/// </param>
		/// <param name="Edic">
		/// instance of EDIC object
		/// </param>
		/// <returns>
		/// <c>true</c> on success or else <c>false</c>.
		/// </returns>
		public override bool LoadConnectionInfo(EDIC Edic, IntPtr EdicInfo, UInt32 ConnectionIndex)
		{
			// A zero handle cannot be passed to the native layer, so it is rejected before any
			// call is made.
			if (EdicInfo.Equals(IntPtr.Zero))
				throw new ArgumentException("Couldn't load connection data without valid reference", "EdicInfo");
			// range with zero comparison is pointless
			if (0>ConnectionIndex)
				throw new ArgumentException("Couldn't load connection data without valid index", "ConnectionIndex");
			// Loading into a temporary keeps edp_ unchanged when the native call throws or returns
			// an unhandled status.
			EdicDriverPars_pci _tmp =new EdicDriverPars_pci();
			try
			{
				// we don't need to expand the parameters
				_tmp = edicconf7.GetEdicDriverPars_pci(EdicInfo,ConnectionIndex);
				// Only NOT_SUPPORTED and DONE change state; other statuses keep the previous block
				// and flags.
				if (_tmp.status.Equals((UInt32) Status.NOT_SUPPORTED))
				{
					// Clears port, interrupt and memory values from any earlier load, keeping only
					// the status.
					edp_ = new EdicDriverPars_pci();
					edp_.status = _tmp.status;
					isLoaded_ = true;
					isInitialized_ = false;
				}
				else if (_tmp.status.Equals((UInt32) Status.DONE))
				{
					// The whole struct is copied in, so all four resource values and the status
					// change together.
					edp_ = _tmp;
					isLoaded_ = true;
					isInitialized_ = true;
				}
			}
			catch (Exception)
			{
				// A native failure fails this load; edp_ and the flags keep an earlier load.
				return false;
			}
			return isLoaded_;
		} // LoadConnectionInfo
		
		/// <summary>
		/// method gives number of strings available for <c>GetValue</c>
		/// </summary>
		/// <returns></returns>
		public override UInt32 GetValueCount()
		{
			// Reflection over the struct's public fields, including status, so status is one of
			// the listed values.
			return (UInt32) edp_.GetType().GetFields().Length;
		} // GetValueCount

		/// <summary>
		/// method gives 'formated' value information for display purposes
		/// </summary>
		/// <param name="Index">value index must be in the range of 0 ... count </param>
		/// <returns>
		/// correct <c>string</c> formated value or error string on failure
		/// for braindead values
		/// </returns>
		public override String GetValue(UInt32 Index)
		{
			// Index must be below GetValueCount, otherwise the array access throws.
			return edp_.GetType().GetFields()[Index].GetValue(edp_).ToString();
		} // GetValue
		
		/// <summary>
		/// Property to access the configuration specific status flag.
		/// </summary>
		public override Status Status
		{
			get { return edp_.Status; }
		} // Status
		
		#endregion
    } // DriverParsPCI
} // Calrito.EDIC.ConfigData
