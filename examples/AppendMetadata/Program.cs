/*
 * Appends KEY=VALUE pairs to a PDF, then prints the new file's path and its metadata. Exit code is
 * 1 on any failure.
 */
using System;
using System.IO;
using System.Linq;
using Jallelix.Common.Pdf;

// Usage: AppendMetadata FILE KEY=VALUE [KEY=VALUE ...]
try
{
    // Split('=', 2) keeps later '=' in the value, so "a=b=c" gives "b=c". Missing '=' or duplicate
    // keys throw.
    var metadata = args.Skip(1).Select(a => a.Split('=', 2)).ToDictionary(p => p[0], p => p[1]);
    FileInfo result = new FileInfo(args[0]).AppendMetadataToPdf(metadata);
    Console.WriteLine(result.FullName);
    foreach (var item in new PdfMetadataHelper().GetMetaData(result))
    {
        Console.WriteLine($"{item.Key}: {item.Value}");
    }
    return 0;
}
catch (Exception e)
{
    Console.Error.WriteLine(e.Message);
    return 1;
}
