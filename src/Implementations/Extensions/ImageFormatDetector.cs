public static class ImageFormatDetector
{
    public static bool IsKnownImageHeader(byte b, byte c, byte d) =>
        b switch
        {
            0x42 => c == 0x4D,
            0x89 => c == 0x50 && d == 0x4E,
            0xFF => c == 0xD8 && d == 0xFF,
            0x47 => c == 0x49 && d == 0x46,
            0x49 => c == 0x49 && d == 0x2A,
            0x4D => c == 0x4D && d == 0x2A,
            _ => false,
        };
}
