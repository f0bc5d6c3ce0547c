using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WillowMedia.Common.Mimetypes;

/// <summary>
/// A known file type, recognised by the bytes its content starts with.
/// </summary>
public class FileType
{
    public FileType(byte[] signature)
    {
        this.Signature = signature;
    }

    public byte[] Signature { get; }
}

public static class Application
{
    public static readonly FileType PDF = new("%PDF-"u8.ToArray());
}

public static class MimetypeSettingsHelper
{
    /// <summary>
    /// The file types that detection knows.
    /// </summary>
    public static IReadOnlyList<FileType> Create()
    {
        return new[] { Application.PDF };
    }
}

public class MimetypeDetectionHelper
{
    private readonly IReadOnlyList<FileType> fileTypes;

    public MimetypeDetectionHelper(IReadOnlyList<FileType> fileTypes)
    {
        this.fileTypes = fileTypes;
    }

    /// <summary>
    /// Returns the known type whose signature the file's content starts with, or null.
    /// </summary>
    public FileType FindMimetype(FileInfo file)
    {
        var header = new byte[this.fileTypes.Max(t => t.Signature.Length)];
        int length;
        using (FileStream stream = file.OpenRead())
        {
            length = stream.ReadAtLeast(header, header.Length, false);
        }
        return this.fileTypes.FirstOrDefault(t => header.AsSpan(0, length).StartsWith(t.Signature));
    }
}
