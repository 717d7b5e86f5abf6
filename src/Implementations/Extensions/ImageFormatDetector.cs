/// <summary>
/// Checks whether the first two or three bytes match one of a fixed set of header signatures,
/// choosing the signature by the first byte. Any other first byte returns false, and for 0x42 only
/// the second byte is compared.
/// </summary>
public static class ImageFormatDetector
{
    public static bool IsKnownImageHeader(byte first, byte second, byte third) =>
        first switch
        {
            0x42 => second == 0x4D,
            0x89 => second == 0x50 && third == 0x4E,
            0xFF => second == 0xD8 && third == 0xFF,
            0x47 => second == 0x49 && third == 0x46,
            0x49 => second == 0x49 && third == 0x2A,
            0x4D => second == 0x4D && third == 0x2A,
            _ => false,
        };
}
