/*
 * Encrypts a byte array to Base64 text and decrypts it back using RijndaelManaged with its default
 * settings. The string passed as Salt is ASCII-encoded and used as the cipher key, and the one
 * passed as Key is used as the IV, so both must have valid lengths for those roles.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

internal static class RijndaelCipher
{
    internal static string Encrypt(byte[] clearText, string Salt,string Key)
    {
        if (clearText == null || clearText.Length <= 0)
            throw new ArgumentNullException("clearText");
        if (Salt == null || Salt.Length <= 0)
            throw new ArgumentNullException("Salt");
        if (Key == null || Key.Length <= 0)
            throw new ArgumentNullException("Key");
        byte[] salt = Encoding.ASCII.GetBytes(Salt);
        byte[] key = Encoding.ASCII.GetBytes(Key);

        byte[] encryptedByteArr = new byte[0];

        MemoryStream memStream = new MemoryStream();
        RijndaelManaged Crypto = new RijndaelManaged();
        // With the defaults (128-bit block, CBC, PKCS7 padding) a 10-byte input pads to one
        // 16-byte block, which Base64 turns into 24 characters.
        CryptoStream encStream = new CryptoStream(memStream, Crypto.CreateEncryptor(salt, key), CryptoStreamMode.Write);
        try
        {
            encStream.Write(clearText, 0, clearText.Length);
            // FlushFinalBlock writes the padded last block; without it the memory stream would not
            // yet hold the final block when ToArray runs.
            encStream.FlushFinalBlock();
            encryptedByteArr = memStream.ToArray();
        }
        finally
        {
            memStream.Close();
            encStream.Close();
            if (Crypto != null)
            {
                Crypto.Clear();
            }
        }
        return Convert.ToBase64String(encryptedByteArr);
    }
    
    internal static byte[] Decrypt(string encryptedText, string Salt, string Key)
    {
        if (encryptedText == null || encryptedText == string.Empty)
            throw new ArgumentNullException("encryptedText");
        if (Salt == null || Salt.Length <= 0)
            throw new ArgumentNullException("Salt");
        if (Key == null || Key.Length <= 0)
            throw new ArgumentNullException("Key");
        byte[] salt = Encoding.ASCII.GetBytes(Salt);
        byte[] key = Encoding.ASCII.GetBytes(Key);

        // Text that is not valid Base64 throws FormatException here, which ParseActivationCode
        // catches and treats as a rejected code.
        byte[] encryptedByteArr = Convert.FromBase64String(encryptedText);
        // Sized to the ciphertext, which is never shorter than the plaintext, so bytes past the
        // plaintext stay zero: a 10-byte plaintext comes back as 16 bytes.
        byte[] buf = new byte[encryptedByteArr.Length];
        RijndaelManaged Crypto = new RijndaelManaged();
        MemoryStream memStream = new MemoryStream(encryptedByteArr);
        CryptoStream decStream = new CryptoStream(memStream, Crypto.CreateDecryptor(salt, key), CryptoStreamMode.Read);
        try
        {
            decStream.Read(buf, 0, buf.Length);
        }
        finally
        {
            memStream.Close();
            decStream.Close();
        }
        
        return buf;
    }
}
