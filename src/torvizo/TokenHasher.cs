/*
 * Produces random strings and hex digests from UTF-8 text. RandomString draws each character
 * through NextIndex, which reads the shared cryptographic generator. The public Compute methods
 * pass their input to the private Md5, Sha1 or Sha256 helpers, which format the hash bytes through
 * ToHexString and Nibble2Char. Some results are cut to a prefix. When the input is null or empty,
 * or hashing throws, each method returns its own value from StringTable instead.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using libmpv.Extensions;

public sealed class TokenHasher
{
    /// <summary>
    /// One generator is created for the class and shared by every NextIndex call.
    /// </summary>
    private static readonly RandomNumberGenerator rng = RandomNumberGenerator.Create();

    public static string RandomString(int size, string alphabet)
    {
        char[] buffer = new char[size];

        for (int i = 0; i < buffer.Length; i++)
        {
            buffer[i] = alphabet[NextIndex(alphabet.Length)];
        }

        return new string(buffer);
    }

    private static int NextIndex(int max)
    {
        byte[] bytes = new byte[4];
        // Rejection sampling keeps the modulo unbiased: for max 10, uint.MaxValue % 10 is 5, so
        // limit is 4294967290, and the six highest values are drawn again.
        uint limit = uint.MaxValue - uint.MaxValue % (uint)max;
        uint value;

        do
        {
            rng.GetBytes(bytes);
            value = BitConverter.ToUInt32(bytes, 0);
        }
        while (value >= limit);

        // Values below limit span a whole number of max-sized blocks, so each index from 0 to
        // max-1 is equally likely.
        return (int)(value % (uint)max);
    }

    public static string ComputeMd5Truncated(string input)
    {
        if (!input.IsNullOrEmpty())
        {
            string val;

            // MD5 gives 32 hex characters with uppercase letters; only the first 13 are kept.
            if ((val = Md5(input, 'A')) != null)
                return val.UnsafeSubstring(0, 13);
        }

        return StringTable.Lookup(-383505919);
    }

    public static string ComputeSha1Truncated(string input)
    {
        if (!input.IsNullOrEmpty())
        {
            string val;

            // Passing 'a' gives lowercase letters; 32 of SHA-1's 40 hex characters are kept.
            if ((val = Sha1(input, 'a')) != null)
                return val.UnsafeSubstring(0, 32);
        }

        return StringTable.Lookup(-383505675);
    }

    public static string ComputeSha256(string input)
    {
        if (!input.IsNullOrEmpty())
        {
            string val;

            if ((val = Sha256(input, 'A')) != null)
                return val;
        }

        return StringTable.Lookup(-383505716);
    }

    public static string ComputeSha256Checked(string input)
    {
        if (!input.IsNullOrEmpty())
        {
            string val;

            if ((val = Sha256(input, 'A')) != null)
                return val;
        }

        return StringTable.Lookup(-383505789);
    }

    public static string ComputeSha256Pair(string input, string key)
    {
        if (!input.IsNullOrEmpty() && !key.IsNullOrEmpty())
        {
            string val;

            // The key is appended to the input before hashing, so both must be non-empty.
            if ((val = Sha256(input + key, 'A')) != null)
                return val;
        }

        return StringTable.Lookup(-383505606);
    }

    public static string ComputeSha256PairTruncated(string input, string key)
    {
        if (!input.IsNullOrEmpty() && !key.IsNullOrEmpty())
        {
            string val;

            // Keeps 40 of the 64 hex characters of SHA-256.
            if ((val = Sha256(input + key, 'A')) != null)
                return val.UnsafeSubstring(0, 40);
        }

        return StringTable.Lookup(-383505423);
    }

    private static string Md5(string input, char hexLetter)
    {
        byte[] array;

        // Any exception from hashing is swallowed and null is returned, so the caller falls back
        // to its StringTable value.
        try
        {
            using (MD5 md = MD5.Create())
                array = md.ComputeHash(Encoding.UTF8.GetBytes(input));

            return ToHexString(array, 0, array.Length, hexLetter);
        }
        catch
        {

        }

        return null;
    }

    private static string Sha1(string input, char hexLetter)
    {
        byte[] array;

        try
        {
            using (SHA1 md = SHA1.Create())
                array = md.ComputeHash(Encoding.UTF8.GetBytes(input));

            return ToHexString(array, 0, array.Length, hexLetter);
        }
        catch
        {

        }

        return null;
    }

    private static string Sha256(string input, char hexLetter)
    {
        byte[] array;

        try
        {
            using (SHA256 md = SHA256.Create())
                array = md.ComputeHash(Encoding.UTF8.GetBytes(input));

            return ToHexString(array, 0, array.Length, hexLetter);
        }
        catch
        {

        }

        return null;
    }

    public static string ToHexString(byte[] val, int index, int len, char hexLetter)
    {
        int num = len * 2;
        char[] array = new char[num];

        // Each source byte fills two output characters, high nibble first, reading val from index
        // for len bytes.
        for (int i = 0; i < num; i += 2)
        {
            byte b = val[index++];

            array[i] = Nibble2Char(b >> 4 & 15, hexLetter);
            array[i + 1] = Nibble2Char(b & 15, hexLetter);
        }

        return new string(array, 0, array.Length);
    }

    private static char Nibble2Char(int nibble, char hexLetter)
    {
        // Nibbles 0-9 map to '0'-'9' (48 is '0'); nibble 11 with 'A' gives 1 + 'A', which is 'B'.
        return nibble <= 9 ? (char)(nibble + 48) : (char)(nibble - 10 + hexLetter);
    }
}
