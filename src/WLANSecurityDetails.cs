#region using directives

using System;
using System.Collections.Generic;

#endregion

namespace Calrito.EDIC.ConfigData
{
    /// <summary>
    /// Fixed table built once per instance; the indexer below finds entries by security level.
    /// </summary>
    public class EDICWLANSecurityDetails : List<EDICWLANSecurityDetail>
    {
        public EDICWLANSecurityDetails()
        {
            Init();
        }

        /// <summary>
        /// Each entry gives hex key length, minimum and maximum passphrase length, in that order;
        /// for WEP the two passphrase values are equal, so only one length is accepted.
        /// </summary>
        private void Init()
        {
            // Wired Equivalent Privacy none
            Add(new EDICWLANSecurityDetail(
                ConfigIF.edicconf7.Sec_Enc_Auth.SECURITY_NONE,
                "None",
                0, 0, 0, // no keys required since WEP is turned off!
                EDICWLANSecurityDetail.eSupportedTopology.All));

            // Wired Equivalent Privacy 64 bit Open Authentication
            Add(new EDICWLANSecurityDetail(
                ConfigIF.edicconf7.Sec_Enc_Auth.ENCRYPTION_WEP_OPEN_64,
                "WEP  64 / Open",
                10, 5, 5, // 10 chars in HEX or 5 chars in passphrase are required
                EDICWLANSecurityDetail.eSupportedTopology.All));
            // Wired Equivalent Privacy 64 bit Shared Authentication
            Add(new EDICWLANSecurityDetail(
                ConfigIF.edicconf7.Sec_Enc_Auth.ENCRYPTION_WEP_SHARED_64,
                "WEP  64 / Shared",
                10, 5, 5, // 10 chars in HEX or 5 chars in passphrase are required
                EDICWLANSecurityDetail.eSupportedTopology.All));
            // Wired Equivalent Privacy 128 bit Open Authentication
            Add(new EDICWLANSecurityDetail(
                ConfigIF.edicconf7.Sec_Enc_Auth.ENCRYPTION_WEP_OPEN_128,
                "WEP 128 / Open",
                26, 13, 13, // 26 chars in HEX or 13 chars in passphrase are required
                EDICWLANSecurityDetail.eSupportedTopology.All));
            // Wired Equivalent Privacy 128 bit Shared Authentication
            Add(new EDICWLANSecurityDetail(
                ConfigIF.edicconf7.Sec_Enc_Auth.ENCRYPTION_WEP_SHARED_128,
                "WEP 128 / Shared",
                26, 13, 13, // 26 chars in HEX or 13 chars in passphrase are required
                EDICWLANSecurityDetail.eSupportedTopology.All));

            // Wi-Fi Protected Access TKIP
            Add(new EDICWLANSecurityDetail(
                ConfigIF.edicconf7.Sec_Enc_Auth.ENCRYPTION_WPS_TKIP,
                "WPA  TKIP",
                64, 8, 63, // 64 chars in HEX or 8 .. 63 chars in passphrase are possible
                EDICWLANSecurityDetail.eSupportedTopology.Infrastructure));
            // Wi-Fi Protected Access Enhanced (TKIP)
            Add(new EDICWLANSecurityDetail(
                ConfigIF.edicconf7.Sec_Enc_Auth.ENCRYPTION_WPS_2ENH_TKIP,
                "WPA2 TKIP",
                64, 8, 63, // 64 chars in HEX or 8 .. 63 chars in passphrase are possible
                EDICWLANSecurityDetail.eSupportedTopology.Infrastructure));
            // Wi-Fi Protected Access Enhanced (AES)
            Add(new EDICWLANSecurityDetail(
                ConfigIF.edicconf7.Sec_Enc_Auth.ENCRYPTION_WPS_2ENH_AES,
                "WPA2 AES",
                64, 8, 63, // 64 chars in HEX or 8 .. 63 chars in passphrase are possible
                EDICWLANSecurityDetail.eSupportedTopology.Infrastructure));

        }

        /// <summary>
        /// Linear search returning the first match, or null when the level is not in the table;
        /// callers must check for null.
        /// </summary>
        public EDICWLANSecurityDetail this[ConfigIF.edicconf7.Sec_Enc_Auth sea]
        {
            get
            {
                // search in the list and lookup if the SEC_ENC_AUTH is already described...
                foreach (EDICWLANSecurityDetail wsd_entry in this)
                {
                    if (wsd_entry.SecurityLevel.Equals(sea))
                    {
                        return wsd_entry;
                    }
                }
                // we didn't find an entry
                return null;
            }
        }

    }

    /// <summary>
    /// this class describes details for a specific Security Level
    /// e.g. such as the max key size that is allowed with this entry
    /// </summary>
    public class EDICWLANSecurityDetail
    {
        #region Member Variables

        /// <summary>
        /// the SecurityLevel is a link back to/from the enum SEC_ENC_AUTH
        /// </summary>
        public readonly ConfigIF.edicconf7.Sec_Enc_Auth SecurityLevel;

        /// <summary>
        /// description for the SecurityLevel
        /// </summary>
        public readonly string LevelDescription;

        /// <summary>
        /// all keys must be limited in size depending on its topology
        /// </summary>
        public readonly uint HexKeySize;
        /// <summary>
        /// The passphrase limits are inclusive, e.g. 8 and 63 for WPA.
        /// </summary>
        public readonly uint MinPassPhraseSize;
        public readonly uint MaxPassPhraseSize;

        /// <summary>
        /// the topologies supported by this Security Level
        /// </summary>
        public readonly eSupportedTopology SupportedTopologies;

        #endregion

        #region Class definitions

        /// <summary>
        /// enum to describe supported topologies
        /// </summary>
        [Flags]
        public enum eSupportedTopology : int
        {
            Infrastructure = 0x01,
            AdHoc = 0x02,
            /// <summary>
            /// All is the bitwise OR of Infrastructure and AdHoc, so a flag test with either one
            /// succeeds for All.
            /// </summary>
            All = 0x03
        }

        #endregion

        #region Class initialization
        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="SecurityLevel"></param>
        /// <param name="LevelDescription"></param>
        /// <param name="HexKeySize"></param>
        /// <param name="MinPassPhraseSize"></param>
        /// <param name="MaxPassPhraseSize"></param>
        /// <param name="SupportedTopologies"></param>
        public EDICWLANSecurityDetail(
            ConfigIF.edicconf7.Sec_Enc_Auth SecurityLevel,
            string LevelDescription,
            uint HexKeySize,
            uint MinPassPhraseSize,
            uint MaxPassPhraseSize,
            eSupportedTopology SupportedTopologies)
        {
            this.SecurityLevel = SecurityLevel;
            this.LevelDescription = LevelDescription;
            this.HexKeySize = HexKeySize;
            this.MinPassPhraseSize = MinPassPhraseSize;
            this.MaxPassPhraseSize = MaxPassPhraseSize;
            this.SupportedTopologies = SupportedTopologies;
        }

        /// <summary>
        /// private constructor redefine that will cause an exception if used
        /// </summary>
        private EDICWLANSecurityDetail()
        {
            // Private and throwing, so every instance must come through the full constructor and
            // carry all limits.
            throw new System.NotSupportedException("Don't create SecurityDetail Instances without the according content!");
        }
        #endregion
    }
}
