using System;
using System.IO;

public static class PathExtensions
{
    /// <summary>
    /// Builds a timestamped file path in a directory, creating the directory and removing an existing file.
    /// </summary>
    /// <param name="dir">directory path</param>
    /// <param name="file_name">file name</param>        
    /// <param name="file_ext">file extension</param>
    /// <returns>file path</returns>
    public static string BuildTimestampedPath(this string dir, string file_name, string file_ext)
    {
        DateTime date = DateTime.UtcNow;
        string timestamp = string.Format(StringTable.Lookup(-383507147), date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second, date.Millisecond);

        if (!Directory.Exists(dir))
            Directory.CreateDirectory(dir);

        string path = Path.Combine(dir, file_name + StringTable.Lookup(-383506945) + timestamp + StringTable.Lookup(-383506953) + file_ext);


        if (File.Exists(path))
            File.Delete(path);

        return path;
    }
}
