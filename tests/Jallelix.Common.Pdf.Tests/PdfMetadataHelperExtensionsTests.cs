/*
 * Tests the FileInfo extensions: metadata appending with source deletion, the checks done before
 * writing, and content-based PDF detection. Fake PDFs are text files with a .pdf name, so only
 * byte checks reject them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using WillowMedia.Common.IO;
using WillowMedia.Common.Mimetypes;
using Xunit;

namespace Jallelix.Common.Pdf.Tests;

public class PdfMetadataHelperExtensionsTests
{
    private static readonly Dictionary<string, string> Metadata = new() { ["Subject"] = "New" };

    /// <summary>
    /// Refresh updates the FileInfo, which was created before its file existed.
    /// </summary>
    private static FileInfo CreateTextFileNamedPdf()
    {
        var file = PathHelpers.GetTempFileInfo("pdf");
        File.WriteAllText(file.FullName, "not a pdf");
        file.Refresh();
        return file;
    }

    [Fact]
    public void AppendMetadataToPdf_WithDeleteSource_WritesTheCopyThenDeletesTheSource()
    {
        FileInfo source = PdfMetadataHelperTests.CreatePdf();
        FileInfo result = source.AppendMetadataToPdf(Metadata, true);

        Assert.False(File.Exists(source.FullName));
        Assert.Equal("New", new PdfMetadataHelper().GetMetaData(result)["Subject"]);
    }

    [Fact]
    public void AppendMetadataToPdf_ChecksBeforeWriting()
    {
        FileInfo source = PdfMetadataHelperTests.CreatePdf();
        // An empty dictionary returns the same FileInfo and keeps the source, even with deletion
        // requested.
        Assert.Same(source, source.AppendMetadataToPdf(new Dictionary<string, string>(), true));
        Assert.True(File.Exists(source.FullName));

        var missing = PathHelpers.GetTempFileInfo("pdf");
        Assert.Throws<FileNotFoundException>(() => missing.AppendMetadataToPdf(Metadata));

        FileInfo text = CreateTextFileNamedPdf();
        // Non-PDF content fails with a plain Exception and the source survives.
        Assert.Equal("File is not a PDF", Assert.Throws<Exception>(() => text.AppendMetadataToPdf(Metadata, true)).Message);
        Assert.True(File.Exists(text.FullName));
    }

    [Fact]
    public void DetectMimeType_ReadsTheContent()
    {
        FileInfo pdf = PdfMetadataHelperTests.CreatePdf();
        Assert.Same(Application.PDF, pdf.DetectMimeType());
        Assert.True(pdf.IsPdf());

        FileInfo text = CreateTextFileNamedPdf();
        Assert.Null(text.DetectMimeType());
        Assert.False(text.IsPdf());

        // Null and nonexistent files give null instead of throwing.
        Assert.Null(((FileInfo)null).DetectMimeType());
        Assert.Null(PathHelpers.GetTempFileInfo("pdf").DetectMimeType());
    }
}
