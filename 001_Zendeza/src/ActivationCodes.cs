/*
 * Builds and checks machine-bound activation codes. A function number is joined to the MAC address
 * of the first running network interface, encrypted by RijndaelCipher and Base64-encoded. Parsing
 * decrypts the code and accepts it only if the embedded address matches this machine; every
 * rejected or unreadable code yields 0.
 */
using System;

using System.Net.NetworkInformation;
using System.Linq;

internal static class ActivationCodes
{
    private static readonly string Key = "8rv33Kbx9v2Q09q1";
    private static readonly string Salt = "o0ij4N64qLl4kz30";
    private const int NumberBytesOfFunctionNumber = 4;


    /// <summary>
    /// Takes the first interface reported as Up, so the result depends on enumeration order and
    /// adapter state; if either changes, codes made earlier no longer match.
    /// </summary>
    private static byte[] GetMacAddress()
    {
        foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
        {
            if (nic.OperationalStatus == OperationalStatus.Up)
            {
                return nic.GetPhysicalAddress().GetAddressBytes();
            }
        }
        return null;
    }

    internal static String CreateActivationCode(Int32 functionNumber)
    {
        byte[] macAddr = GetMacAddress();
        if (macAddr == null)
        {
            throw new ArgumentException("failed to read mac-adress");
        }

        // Plaintext is the 4 function-number bytes in BitConverter order, then the MAC; with a
        // 6-byte MAC that is 10 bytes.
        byte[] sigh = BitConverter.GetBytes(functionNumber);
        byte[] newVal = new byte[sigh.Length + macAddr.Length];
        sigh.CopyTo(newVal, 0);
        macAddr.CopyTo(newVal, sigh.Length);

        String bufStr = RijndaelCipher.Encrypt(newVal, Salt, Key);
        return bufStr;
    }

    internal static Int32 ParseActivationCode(String val)
    {
        if (val == null) return 0;
        if (val == "") return 0;
        byte[] valAsByteArr;
        try
        {
            valAsByteArr = RijndaelCipher.Decrypt(val, Salt, Key);
        }
        catch (Exception)
        {
            return 0;
        }
        byte[] localMac = GetMacAddress();
        if (localMac == null)
        {
            throw new ArgumentException("failed to read mac-adress");
        }

        // check if val contains functionNumber (starting at position=0) and if account links matches this computer
        if (valAsByteArr.Length < (NumberBytesOfFunctionNumber + localMac.Length)) return 0;
        byte[] macAdressInVal = new byte[localMac.Length];
        Buffer.BlockCopy(valAsByteArr, NumberBytesOfFunctionNumber, macAdressInVal, 0, macAdressInVal.Length);
        if (!macAdressInVal.SequenceEqual(localMac))
        {
            return 0;
        }

        // read out functionNumber from val
        byte[] num = new byte[NumberBytesOfFunctionNumber];
        Buffer.BlockCopy(valAsByteArr, 0, num, 0, NumberBytesOfFunctionNumber);
        return BitConverter.ToInt32(num, 0);
    }

}
