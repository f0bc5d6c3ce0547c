using System;
using System.IO;

namespace WillowMedia.Common.IO;

public static class PathHelpers
{
    /// <summary>
    /// A new, unique file name in the system's temp folder; the file itself is not created.
    /// </summary>
    public static FileInfo GetTempFileInfo(string extension)
    {
        return new FileInfo(Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid():N}.{extension}"));
    }
}
