using System.IO;

public static class UrlHelper
{
    /// <summary>
    /// Opens the stream of a local playlist file.
    /// </summary>
    public static Stream acs(string path) => File.OpenRead(path);
}
