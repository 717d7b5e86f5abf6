using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using libmpv.Extensions;

public sealed class TokenHasher
{
    private static readonly RandomNumberGenerator ran = RandomNumberGenerator.Create();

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
        uint limit = uint.MaxValue - uint.MaxValue % (uint)max;
        uint value;

        do
        {
            ran.GetBytes(bytes);
            value = BitConverter.ToUInt32(bytes, 0);
        }
        while (value >= limit);

        return (int)(value % (uint)max);
    }

    public static string RandomToken(string unhashesd)
    {
        if (!unhashesd.IsNullOrEmpty())
        {
            string val;

            if ((val = Hash(unhashesd, 'A')) != null)
                return val.UnsafeSubstring(0, 13);
        }

        return StringTable.Lookup(-383505919);
    }

    public static string RandomKey(string unhashesd)
    {
        if (!unhashesd.IsNullOrEmpty())
        {
            string val;

            if ((val = Sha1(unhashesd, 'a')) != null)
                return val.UnsafeSubstring(0, 32);
        }

        return StringTable.Lookup(-383505675);
    }

    public static string ComputeSha256(string unhashesd)
    {
        if (!unhashesd.IsNullOrEmpty())
        {
            string val;

            if ((val = Sha(unhashesd, 'A')) != null)
                return val;
        }

        return StringTable.Lookup(-383505716);
    }

    public static string ComputeSha256Checked(string unhashesd)
    {
        if (!unhashesd.IsNullOrEmpty())
        {
            string val;

            if ((val = Sha(unhashesd, 'A')) != null)
                return val;
        }

        return StringTable.Lookup(-383505789);
    }

    public static string ComputeSha256Pair(string unhashesd, string key)
    {
        if (!unhashesd.IsNullOrEmpty() && !key.IsNullOrEmpty())
        {
            string val;

            if ((val = Sha(unhashesd + key, 'A')) != null)
                return val;
        }

        return StringTable.Lookup(-383505606);
    }

    public static string ComputeSha256PairTruncated(string unhashesd, string key)
    {
        if (!unhashesd.IsNullOrEmpty() && !key.IsNullOrEmpty())
        {
            string val;

            if ((val = Sha(unhashesd + key, 'A')) != null)
                return val.UnsafeSubstring(0, 40);
        }

        return StringTable.Lookup(-383505423);
    }

    private static string Hash(string unhashesd, char a10)
    {
        byte[] array;

        try
        {
            string result;

            using (MD5 md = MD5.Create())
                array = md.ComputeHash(Encoding.UTF8.GetBytes(unhashesd));

            result = ToHexString(array, 0, array.Length, a10);

            return result;
        }
        catch
        {

        }

        return null;
    }

    private static string Sha1(string unhashesd, char a10)
    {
        byte[] array;

        try
        {
            string result;

            using (SHA1 md = SHA1.Create())
                array = md.ComputeHash(Encoding.UTF8.GetBytes(unhashesd));

            result = ToHexString(array, 0, array.Length, a10);

            return result;
        }
        catch
        {

        }

        return null;
    }

    private static string Sha(string unhashesd, char a10)
    {
        byte[] array;

        try
        {
            string result;

            using (SHA256 md = SHA256.Create())
                array = md.ComputeHash(Encoding.UTF8.GetBytes(unhashesd));

            result = ToHexString(array, 0, array.Length, a10);

            return result;
        }
        catch
        {

        }

        return null;
    }

    public static string ToHexString(byte[] val, int index, int len, char a10)
    {
        int num = len * 2;
        char[] array = new char[num];

        for (int i = 0; i < num; i += 2)
        {
            byte b = val[index++];

            array[i] = Nibble2Char(b >> 4 & 15, a10);
            array[i + 1] = Nibble2Char(b & 15, a10);
        }

        return new string(array, 0, array.Length);
    }

    private static char Nibble2Char(int a10, char a11)
    {
        return a10 <= 9 ? (char)(a10 + 48) : (char)(a10 - 10 + a11);
    }
}
