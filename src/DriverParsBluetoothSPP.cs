using System;
using Calrito.EDIC;
using Calrito.EDIC.ConfigIF;
using static Calrito.EDIC.ConfigIF.edicconf7;

namespace Calrito.EDIC.ConfigData
{
    /// <summary>
    /// Bluetooth / SPP driver parameter class
    /// </summary>
    public class DriverParsBluetoothSPP : DriverParameter
    {
        #region Members
        /// <summary>
        /// Parameter member hol all known driver parameters.
        /// </summary>
        protected EdicDriverPars_blue_spp edp_;
        /// <summary>
        /// This connection type is configurable.
        /// </summary>
        protected new readonly bool isConfigurable_ = true;
        #endregion

        /// <summary>
        /// This method returns the value <c>isConfigurable_</c>
        /// </summary>
        public override bool IsConfigurable
        {
            // Reads the hidden derived field set to true; the base field of the same name stays
            // false.
            get { return isConfigurable_; }
        }

        #region Properties
        /// <summary>
        /// This method does give a 'formated' string with
        /// all information avaialable from the device.
        /// <code>string: "not installed" | "valid path"</code>
        /// </summary>
        public override string MainConnectionParams
        {
            get
            {
                // A block reported as not supported is shown as not installed, so the port text of
                // an empty block is never displayed.
                if (edp_.status.Equals((UInt32)Status.NOT_SUPPORTED))
                    return "not installed";
                else
                    return String.Format("Port: {0}", edp_.szComPort);
            }
        }
        /// <summary>
        /// The COM Port where the BT SPP device is connected to.
        /// </summary>
        public string ComPort
        {
            get { return edp_.szComPort; }
        }
        #endregion
 
		#region Constructors

        /// <summary>
        /// This constructor is used to generate the basic class object. Many values are not set / initialised
        /// with this instance. To use the driver, it's necessary to load the values from the runtime engine.
        /// <code>
        /// DriverParameter.LoadConnectionInfo(EDIC Edic, System.IntPtr Edicinfo, UInt32 Connectionindex);
        /// </code>
        /// </summary>
        public DriverParsBluetoothSPP()
        {
            // Placeholder status until a load succeeds; the Status property reports it until then.
            edp_.status = 0xffffffff;
            edp_.szComPort = "";
            connectionType_ = HostConType.BLUETOOTH;
            connectionName_ = "Bluetooth";
        }

        #endregion

		#region Methods
		
		/// <summary>
		/// This method retrieves all configuration parameters from the XML base block
		/// at XML host. 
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
			EdicDriverPars_blue_spp _tmp =new EdicDriverPars_blue_spp();
			try
			{
				// we don't need to expand the parameters
				_tmp = edicconf7.GetEdicDriverPars_blue_spp(EdicInfo,ConnectionIndex);
				// Only NOT_SUPPORTED and DONE change state; any other status leaves edp_ and both
				// flags as they were, and the earlier load result is returned.
				if (_tmp.status.Equals((UInt32) Status.NOT_SUPPORTED))
				{
					// The block is reset to defaults with only the status kept, so values from an
					// earlier successful load do not linger.
					edp_ = new EdicDriverPars_blue_spp();
					edp_.status = _tmp.status;
					isLoaded_ = true;
					isInitialized_ = false;
				}
				else if (_tmp.status.Equals((UInt32) Status.DONE))
				{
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
			// Counts the public fields of the parameter struct by reflection, so adding a field to
			// the struct changes the count and the GetValue indexes.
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
			// Index must be below GetValueCount, otherwise the array access throws; a null field
			// value, such as an unset string, gives an empty string.
			return Convert.ToString(edp_.GetType().GetFields()[Index].GetValue(edp_));
		} // GetValue

		/// <summary>
		/// Property to access the configuration specific status flag.
		/// </summary>
		public override Status Status
		{
			get { return edp_.Status; }
		} // Status

		#endregion
    }
}
