using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Utility class for Base64 operations
/// </summary>
class Base64
{
    /// <summary>Characters used in Base64 format</summary>
    private const string BASE64_CHARS = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/=";
    /// <summary>Class version string</summary>
    public const string version = "1.0.0";

    /// <summary>
    /// Encode byte array from string
    /// </summary>
    /// <param name="data">String to encode into base64 format</param>
    /// <returns>String in base64 format</returns>
    public static string encode(string data)
    {
        // The string is encoded as UTF-8 first, so decode() reverses it only for text that
        // round-trips through UTF-8.
        byte[] byteArrayData = Encoding.UTF8.GetBytes(data);
        return encodeByteArray(byteArrayData);
    }

    /// <summary>
    /// Encode byte array to base64 format
    /// </summary>
    /// <param name="data">Byte array to work with</param>
    /// <returns>base64 format string</returns>
    public static string encodeByteArray(byte[] data)
    {
        string returnedValue = string.Empty;
        uint[] newBlock = new uint[4];
        uint[] findIndex = new uint[4];

        // Input is consumed in groups of 3 bytes, each giving 4 output characters; an empty array
        // yields an empty string.
        for (int i = 0; i < data.Length; )
        {
            int blockLength;
            if (data.Length - i < 3)
            {
                blockLength = data.Length - i;
            }
            else
            {
                blockLength = 3;
            }

            for (int j = 0; j < blockLength; j++)
            {
                newBlock[j] = data[i + j];
            }
            // The missing bytes of a short final group are zero-filled so the bit shifts below
            // read defined values.
            for (int j = blockLength; j < 3; j++)
            {
                newBlock[j] = 0;
            }
            i += blockLength;

            // Splits 24 bits into four 6-bit indices. Example: "M" (0x4D) gives 19 and 16, i.e.
            // "TQ", before padding.
            findIndex[0] = (newBlock[0] & 0xFC) >> 2;
            findIndex[1] = ((newBlock[0] & 0x03) << 4) | ((newBlock[1]) >> 4);
            findIndex[2] = ((newBlock[1] & 0x0F) << 2) | ((newBlock[2]) >> 6);
            findIndex[3] = newBlock[2] & 0x3F;

            // One byte left gives two pads, two bytes give one. Index 64 is the trailing '=' in
            // BASE64_CHARS.
            for (int j = blockLength; j < 3; j++)
            {
                findIndex[j + 1] = 64;
            }

            for (int j = 0; j < findIndex.Length; j++)
            {
                int counter = (int)findIndex[j];
                if (counter >= 0 && counter < BASE64_CHARS.Length)
                {
                    returnedValue += BASE64_CHARS[counter];
                }
            }
        }

        return returnedValue;
    }

    /// <summary>
    /// Decode base64 value to origin string
    /// </summary>
    /// <param name="data">String in base64 format to translate from</param>
    /// <returns>User string</returns>
    public static string decode(string data)
    {
        byte[] byteArray = decodeToByteArray(data);
        return Encoding.UTF8.GetString(byteArray);
    }

    /// <summary>
    /// Decode base64 value to bytearray
    /// </summary>
    /// <param name="data">Value in base64 format to translate from</param>
    /// <returns>Decoded byte array</returns>
    public static byte[] decodeToByteArray(string data)
    {
        List<byte> returnedValue = new List<byte>();
        byte[] block = new byte[4];
        byte[] temp = new byte[3];

        // Each 4-character group is rebuilt into up to 3 bytes. Example: "TQ==" maps to
        // 19,16,64,64 and yields the single byte 0x4D.
        for (int i = 0; i < data.Length; i += 4)
        {
            for (int j = 0; j < 4 && i + j < data.Length; j++)
            {
                block[j] = (byte)BASE64_CHARS.IndexOf(data[i + j]);
            }

            temp[0] = (byte)((block[0] << 2) + ((block[1] & 0x30) >> 4));
            temp[1] = (byte)(((block[1] & 0xf) << 4) + ((block[2] & 0x3c) >> 2));
            temp[2] = (byte)(((block[2] & 0x3) << 6) + block[3]);

            // Output stops at the first '=' (index 64). The byte before a pad is still emitted
            // because the check looks one index ahead.
            for (int j = 0; j < temp.Length; j++)
            {
                if (block[j + 1] == 64)
                {
                    break;
                }
                returnedValue.Add(temp[j]);
            }
        }
        return returnedValue.ToArray();
    }
}
