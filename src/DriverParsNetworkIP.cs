using System;
using Calrito.EDIC;
using Calrito.EDIC.ConfigIF;
using static Calrito.EDIC.ConfigIF.edicconf7;

namespace Calrito.EDIC.ConfigData
{
    /// <summary>
    /// Network / IP driver parameter class
    /// </summary>
    public class DriverParsNetworkIP : DriverParameter
    {

        #region Members
        /// <summary>
        /// Parameter member hol all known driver parameters.
        /// </summary>
        protected EdicDriverPars_net_ip edp_;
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
            get { return isConfigurable_; }
        }

        #region Properties

        /// <summary>
        /// returns a brief
        /// </summary>
        public override string MainConnectionParams
        {
            // The target alone serves as the summary; it is empty until a load returns DONE.
            get { return String.Format("{0}", edp_.szTarget); }
        }

        /// <summary>
        /// This property gives an approximation wether the parameter is misinterpreted as
        /// an IP address instead of a host name.
        /// </summary>
        public bool IsName
        {
            // Any nonzero value from the native block counts as a host name, not only 1.
            get { return edp_.isName != 0; }
        }

        /// <summary>
        /// This is the target name property.
        /// </summary>
        public string Target
        {
            get { return edp_.szTarget; }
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
        public DriverParsNetworkIP()
        {
            // Defaults until a load replaces the whole block; the status stays at this placeholder
            // if the load never reaches DONE or NOT_SUPPORTED.
            edp_.isName = 0;
            edp_.status = 0xffffffff;
            edp_.szTarget = "";
            connectionType_ = HostConType.NET_IP;
            connectionName_ = "Network / IP";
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
			EdicDriverPars_net_ip _tmp =new EdicDriverPars_net_ip();
			try
			{
				// we don't need to expand the parameters
				_tmp = edicconf7.GetEdicDriverPars_net_ip(EdicInfo,ConnectionIndex);
				// Only NOT_SUPPORTED and DONE change state; other statuses keep the previous block
				// and flags.
				if (_tmp.status.Equals((UInt32) Status.NOT_SUPPORTED))
				{
					// Resets every field to its default so a target from an earlier load is not
					// shown for an unsupported link.
					edp_ = new EdicDriverPars_net_ip();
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
			// Reflection over the struct's public fields; the count and the GetValue index both
			// depend on the same field list.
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
			// Index must be below GetValueCount; a null field, such as an unset target string,
			// gives an empty string.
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
