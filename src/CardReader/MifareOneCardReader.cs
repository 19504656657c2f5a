/*
 * Base of the Mifare One readers: the sector keys they are given as 12 hex digits are turned into
 * the 6 key bytes the devices take.
 */
namespace EVMETOR.Food.Tools.CardReader
{
    public abstract class MifareOneCardReader
    {
        protected byte[] ToDigitsBytes(string theHex)
        {
            checked
            {
                // The output length rounds up, and the first character of each pair becomes the
                // upper four bits, e.g. "ABC" gives 0xAB and then 0xC0, with the lone C padded by
                // '0'.
                byte[] digits = new byte[theHex.Length / 2 + ((theHex.Length % 2 > 0) ? 1 : 0)];
                for (int i = 0; i < digits.Length; i++)
                {
                    char lowBits = theHex[i * 2];
                    char highBits = (i * 2 + 1 < theHex.Length) ? theHex[i * 2 + 1] : '0';
                    int low = GetHexBitsValue((byte)lowBits);
                    int high = GetHexBitsValue((byte)highBits);
                    digits[i] = (byte)((low << 4) + high);
                }
                return digits;
            }
        }

        /// <summary>
        /// A character that is not a hex digit maps to 0 instead of failing, e.g. 'G' gives 0.
        /// </summary>
        private byte GetHexBitsValue(byte ch)
        {
            byte result = 0;
            if (ch >= '0' && ch <= '9')
                result = (byte)(ch - '0');
            if (ch >= 'A' && ch <= 'F')
                result = (byte)(ch - 'A' + 10);
            if (ch >= 'a' && ch <= 'f')
                result = (byte)(ch - 'a' + 10);
            return result;
        }
    }
}
