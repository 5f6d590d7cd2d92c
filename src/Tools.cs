/*
 * Converts text to hexadecimal and back, two hex digits per character, with HexStringToString
 * reversing StringToHexString and using IsEvenLength to reject odd-length input.
 */
#region Using directives

using System;
using System.Text;

#endregion

namespace Calrito.EDIC.ConfigData
{
    internal static class Tools
    {
        internal static string StringToHexString(string Input)
        {
            StringBuilder SB = new StringBuilder();
            foreach (char Ch in Input)
            {
                // convert this char to a hex byte
                byte Number = Convert.ToByte(Ch);
                // convert this byte back to 2 hex chars
                SB.AppendFormat("{0,2:X}", Number);
            }
            // return the resulting string of hex chars
            return SB.ToString();
        }

        internal static string HexStringToString(string Input)
        {
            // An odd length cannot split into pairs, so it yields an empty string.
            if (false == IsEvenLength(Input.Length))
            {
                return "";
            }

            StringBuilder SB = new StringBuilder();
            for (int pos = 0; pos < (Input.Length / 2); pos++)
            {
                // Pair pos covers characters 2*pos and 2*pos+1; "4142" reads "41" then "42",
                // giving "AB".
                string Number = Input.Substring(pos * 2, 2);
                try
                {
                    byte ByteValue = byte.Parse(Number, System.Globalization.NumberStyles.HexNumber);
                    SB.Append(Convert.ToChar(ByteValue));
                }
                catch (Exception)
                {
                    // One non-hex pair discards the whole result.
                    return "";
                }
            }
            return SB.ToString();
        }

        internal static bool IsEvenLength(int len)
        {
            return 0 == (len % 2);
        }
    }
}
