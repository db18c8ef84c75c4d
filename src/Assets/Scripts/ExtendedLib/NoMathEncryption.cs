/*
 * Keeps ints, floats and strings in PlayerPrefs as Base64 of an AES cipher text under a fixed key
 * with a random IV. An HMAC-SHA256 over the PlayerPrefs key, the IV and the cipher text follows
 * it. Every getter goes through Load and every setter through Save. Numbers are written and parsed
 * with the invariant culture, so the text reads back the same in any locale.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

// Values kept in PlayerPrefs under their key as Base64 text: IV, AES cipher text, HMAC-SHA256 of key, IV and cipher
// text. A stored value that does not verify or decrypt reads as the default.
public static class NoMathEncryption
{
    private static readonly byte[] kAesKey = Encoding.UTF8.GetBytes("NoMathEncryption:AesKey:8c1f5a27");
    private static readonly byte[] kMacKey = Encoding.UTF8.GetBytes("NoMathEncryption:MacKey:e94b03d6");
    /// <summary>
    /// The AES block size; the IV takes the first 16 bytes of the stored data.
    /// </summary>
    private const int kIvSize = 16;
    /// <summary>
    /// Length of an HMAC-SHA256 tag; it takes the last 32 bytes.
    /// </summary>
    private const int kMacSize = 32;

    public static int GetInt(string inKey, int inDefault)
    {
        int value;
        string text = Load(inKey);
        return (text != null && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value)) ? value : inDefault;
    }

    public static void SetInt(string inKey, int inValue)
    {
        Save(inKey, inValue.ToString(CultureInfo.InvariantCulture));
    }

    public static float GetFloat(string inKey, float inDefault)
    {
        float value;
        string text = Load(inKey);
        return (text != null && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value)) ? value : inDefault;
    }

    public static void SetFloat(string inKey, float inValue)
    {
        // The "R" format writes enough digits for the float to parse back to the same value.
        Save(inKey, inValue.ToString("R", CultureInfo.InvariantCulture));
    }

    public static string GetString(string inKey, string inDefault)
    {
        string text = Load(inKey);
        return (text != null) ? text : inDefault;
    }

    public static void SetString(string inKey, string inValue)
    {
        Save(inKey, inValue);
    }

    private static void Save(string inKey, string inValue)
    {
        using (Aes aes = Aes.Create())
        {
            aes.Key = kAesKey; // a new random IV each time
            byte[] plain = Encoding.UTF8.GetBytes(inValue);
            byte[] cipher;
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                // With the default CBC mode and PKCS7 padding, the cipher text is a whole number
                // of blocks, at least one. A 5-character value gives 16 bytes, so 16 + 16 + 32 =
                // 64 bytes are stored.
                cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
            }

            byte[] data = new byte[kIvSize + cipher.Length + kMacSize];
            Buffer.BlockCopy(aes.IV, 0, data, 0, kIvSize);
            Buffer.BlockCopy(cipher, 0, data, kIvSize, cipher.Length);
            // The tag covers the IV and cipher text already copied in and is written after them.
            Buffer.BlockCopy(GetMac(inKey, data, kIvSize + cipher.Length), 0, data, kIvSize + cipher.Length, kMacSize);
            PlayerPrefs.SetString(inKey, Convert.ToBase64String(data));
        }
    }

    // The stored value, or null when there is none or it does not verify
    private static string Load(string inKey)
    {
        try
        {
            // A missing key yields an empty string and an empty array, so length becomes -32 and
            // the check below returns null.
            byte[] data = Convert.FromBase64String(PlayerPrefs.GetString(inKey, string.Empty));
            int length = data.Length - kMacSize;
            // Anything shorter than the IV plus one cipher block plus the tag cannot be a saved
            // value.
            if (length < kIvSize + 16) return null;

            byte[] mac = GetMac(inKey, data, length);
            int diff = 0;
            // All 32 bytes are compared, with differences collected by OR, instead of stopping at
            // the first mismatch.
            for (int i = 0; i < kMacSize; i++)
            {
                diff |= mac[i] ^ data[length + i];
            }
            if (diff != 0) return null;

            using (Aes aes = Aes.Create())
            {
                byte[] iv = new byte[kIvSize];
                Buffer.BlockCopy(data, 0, iv, 0, kIvSize);
                aes.Key = kAesKey;
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, kIvSize, length - kIvSize));
                }
            }
        }
        catch
        {
            // Bad Base64 or a decryption error such as wrong padding lands here and reads as no
            // value.
            return null;
        }
    }

    // Signs the key too, so a value copied from another key does not verify
    private static byte[] GetMac(string inKey, byte[] inData, int inLength)
    {
        using (HMACSHA256 hmac = new HMACSHA256(kMacKey))
        {
            // The key name and a newline are hashed ahead of the data bytes, which end before the
            // tag.
            byte[] key = Encoding.UTF8.GetBytes(inKey + "\n");
            hmac.TransformBlock(key, 0, key.Length, null, 0);
            hmac.TransformFinalBlock(inData, 0, inLength);
            return hmac.Hash;
        }
    }
}
