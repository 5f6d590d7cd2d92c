using System;
using Calrito.EDIC;
using Calrito.EDIC.ConfigIF;
using static Calrito.EDIC.ConfigIF.edicconf7;

namespace Calrito.EDIC.ConfigData
{
    /// <summary>
    /// The class DriverParameter is the base class for all other specialized DriverParameter classes.
    /// Currently this basic class is used at construction only.
    /// </summary>
    public class DriverParameter
    {
        #region Members

        /// <summary>
        /// The name of the connection.
        /// </summary>
        protected string connectionName_ = "Unknown";
        /// <summary>
        /// The interface type of the connection
        /// </summary>
        protected HostConType connectionType_;
        #region flags
        // => flag meanings basically described in programmer's manual!
        
        /// <summary>
        /// This connection type cannot change it's configuration. Only set at class generation.
        /// Readable as <c>IsConfigurable</c>.
        /// </summary>
        protected readonly bool isConfigurable_ = false;
        /// <summary>
        /// This flag says that the program code for the configuration retrieval knows the
        /// configuration specific match and is able to read the block.
        /// </summary>
        protected bool isInitialized_ = false;
        /// <summary>
        /// This flag is set by querying specific configuration info from the configuration block.
        /// Specific knowledge of the gateway resident block is included.
        /// </summary>
        protected bool isLoaded_ = false;
        #endregion
        #endregion

        #region Properties

        /// <summary>
        /// returns the name of the connection interface
        /// </summary>
        public string ConnectionName
        {
            get { return connectionName_; }
        }

        /// <summary>
        /// returns <c>HostConType</c> type of the interface
        /// </summary>
        public HostConType ConnectionType
        {
            get { return connectionType_; }
        }
    
        /// <summary>
        /// Determines wether the logon info is configurable.
        /// <c>false</c> it is not configurable`
        /// <c>true</c>  it is configurable.
        /// </summary>
        public virtual bool IsConfigurable
        {
            // Subclasses that hide this field with their own readonly copy must also override this
            // property, otherwise the base field is read and the result stays false.
            get { return isConfigurable_; }
        }

        /// <summary>
        /// Determines wether the logon info is initialized.
        /// <c>false</c> it is not initialized`
        /// <c>true</c>  it is initialized.
        /// </summary>
        public bool IsInitialized
        {
            get { return isInitialized_; }
        }

        /// <summary>
        /// Determins wether the logon info is loaded or not
        /// <c>false</c>: not loaded
        /// <c>true</c>: load already attempted
        /// </summary>
        public bool IsLoaded
        {
            get { return isLoaded_; }
        }

        /// <summary>
        /// This property holds the main interface specific info. As it is generally
        /// <c>protected</c> it can be overidden for each interface type.
        /// </summary>
        public virtual string MainConnectionParams
        {
            // The base class has no parameter block, so it reports an empty summary rather than
            // throwing.
            get { return ""; }
        }
        #endregion

		#region Constructors

        /// <summary>
        /// Base constructor of all other DriverParameter's 
        /// classes
        /// </summary>
        public DriverParameter()
        {
        }

        #endregion

		#region Methods
		
		/// <summary>
		/// This static method instantiates DriverParameter's typical sub classes. 
		/// </summary>
		/// <param name="ConnectionType">
		/// <c>HostConType</c> enumerator to specify log-on parameter class
		/// </param>
		/// <returns>
		/// The specialized object reference.
		/// </returns>
		public static DriverParameter CreateInstance(HostConType ConnectionType)
		{
			// Stays null when the link type is NONE, so callers must expect a null result for that
			// type and not only an exception.
			DriverParameter _new = null;
			// Each supported link type maps to exactly one subclass, whose constructor sets the
			// matching connection type and name; any enum value not listed here throws instead of
			// returning a half-built base object.
			switch (ConnectionType)
			{
				case (HostConType.PCMCIA):
					_new = new DriverParsPCMCIA();
					break;
				case (HostConType.PCI):
					_new = new DriverParsPCI();
					break;
				case (HostConType.USB):
					_new = new DriverParsUSB();
					break;
				case (HostConType.BLUETOOTH):
					_new = new DriverParsBluetoothSPP();
					break;
				case (HostConType.NET_IP):
					_new = new DriverParsNetworkIP();
					break;
				// NONE is a valid request that simply has no parameter class, so it deliberately
				// falls through and returns null.
				case (HostConType.NONE):
					break;
				// Unlisted link types are treated as caller errors rather than silently mapped to
				// a default class.
				default:
					throw new ArgumentException("Bad parameter for construction of a new connection","ConnectionType");
			}
			return _new;
		} // CreateInstance
		
		/// <summary>
		/// This method does load the connection specific information from the independant type
		/// DLL.
		/// </summary>
		/// <param name="Edic">EDIC class instance</param>
		/// <param name="EdicInfo">
		/// connection index type is 
		/// <code>System.IntPtr</code>
		/// </param>
		/// <param name="ConnIndex">connection index</param>
		/// <returns>
		/// <c>true</c> on success or else <c>false</c>
		/// </returns>
		public virtual bool LoadConnectionInfo(EDIC Edic, IntPtr EdicInfo, uint ConnIndex)
		{
			// Should provide actions just at the derived classes.
			return false;
		} // LoadConnectionInfo
		
		/// <summary>
		/// method gives number of strings available for <c>GetValue</c>
		/// </summary>
		/// <returns></returns>
		public virtual uint GetValueCount()
		{
			// Zero values here matches the empty parameter block, so display loops over GetValue
			// never run for the base class.
			return 0u;
		} // GetValueCount

		/// <summary>
		/// method gives 'formated' value information for display purposes
		/// </summary>
		/// <param name="Index">value index must be in the range of 0 ... count </param>
		/// <returns>
		/// correct <c>string</c> formated value or error string on failure
		/// for braindead values
		/// </returns>
		public virtual String GetValue(uint Index)
		{
			// Returned for any index, because the base class holds no values to look up.
			return "";
		} // GetValue

		/// <summary>
		/// Property to access the configuration specific status flag.
		/// </summary>
		public virtual Status Status
		{
			// The base class never loads anything, so it always reports failure.
			get { return Status.FAILED; }
		} // Status
		
		#endregion

    }
}
