/*
 * Tests PdfMetadataHelper against PDFs built with iTextSharp. Each source has one page per entry
 * in PageSizes and can be owner-password protected. The tests check that appending writes a new
 * file whose pages keep their size, rotation and placement. Existing Info entries must survive,
 * entries with null values must be dropped, and a protected source must need its password.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text;
using WillowMedia.Common.IO;
using Xunit;

namespace Jallelix.Common.Pdf.Tests;

public class PdfMetadataHelperTests
{
    private static readonly Rectangle Offset = new(100, 50, 520, 645);
    /// <summary>
    /// Offset's lower-left corner is away from the origin. Together with its repeated Rotate calls,
    /// this gives pages that are both rotated and not at the origin.
    /// </summary>
    private static readonly Rectangle[] PageSizes = { PageSize.A4, PageSize.A5, PageSize.Letter.Rotate(), Offset, Offset.Rotate(), Offset.Rotate().Rotate(), Offset.Rotate().Rotate().Rotate() };

    internal static FileInfo CreatePdf(string ownerPassword = null)
    {
        var file = PathHelpers.GetTempFileInfo("pdf");
        using (FileStream stream = file.Create())
        {
            var document = new Document(PageSizes[0]);
            PdfWriter writer = PdfWriter.GetInstance(document, stream);
            if (ownerPassword != null)
            {
                // The user password is null and only the owner password is set. The file opens for
                // reading, but its permissions are limited to printing.
                writer.SetEncryption(null, Encoding.UTF8.GetBytes(ownerPassword), PdfWriter.AllowPrinting, PdfWriter.STANDARD_ENCRYPTION_128);
            }
            document.AddTitle("Original");
            document.Open();
            // Each entry adds one page, so the page count equals PageSizes.Length.
            foreach (var size in PageSizes)
            {
                document.SetPageSize(size);
                document.NewPage();
                document.Add(new Paragraph("Page"));
            }
            document.Close();
        }
        // Refresh is needed because this FileInfo was created before the file existed.
        file.Refresh();
        return file;
    }

    // The page's cm operators composed: where the page puts the imported page.
    private static Matrix3x2 PageTransform(PdfReader reader, int page)
    {
        var parser = new PdfContentParser(new PrTokeniser(reader.GetPageContent(page)));
        var operands = new List<PdfObject>();
        var transform = Matrix3x2.Identity;
        // Parse fills operands with one operator's operands followed by the operator itself. An
        // empty list marks the end of the content.
        while (parser.Parse(operands).Count > 0)
        {
            if (operands[^1].ToString() == "cm")
            {
                float[] m = operands.Take(6).Select(o => ((PdfNumber)o).FloatValue).ToArray();
                // Each new cm multiplies in front, as the PDF CTM does. "1 0 0 1 100 50 cm" sets
                // M31=100 and M32=50, which equals CreateTranslation(100, 50).
                transform = new Matrix3x2(m[0], m[1], m[2], m[3], m[4], m[5]) * transform;
            }
        }
        return transform;
    }

    [Fact]
    public void AppendMetadataToPdf_CopiesPagesAndKeepsAndAddsEntries()
    {
        FileInfo source = CreatePdf();
        FileInfo result = new PdfMetadataHelper().AppendMetadataToPdf(source, new() { ["Subject"] = "New", ["Skipped"] = null });

        // The result is a separate file, not the source edited in place.
        Assert.NotEqual(source.FullName, result.FullName);
        using var sourceReader = new PdfReader(source.FullName);
        using var reader = new PdfReader(result.FullName);
        Assert.Equal(PageSizes.Length, reader.NumberOfPages);
        for (int i = 1; i <= PageSizes.Length; i++)
        {
            // Rectangle.ToString() holds the width, the height and the rotation.
            Assert.Equal(sourceReader.GetPageSizeWithRotation(i).ToString(), reader.GetPageSizeWithRotation(i).ToString());
            // The imported page is moved to the origin; whatever the rotation, the page moves it back unturned.
            Rectangle box = sourceReader.GetPageSize(i);
            Assert.Equal(Matrix3x2.CreateTranslation(box.Left, box.Bottom), PageTransform(reader, i));
        }
        Assert.Equal("Original", reader.Info["Title"]);
        Assert.Equal("New", reader.Info["Subject"]);
        // A null value is skipped rather than written as an entry.
        Assert.False(reader.Info.ContainsKey("Skipped"));
    }

    [Fact]
    public void AppendMetadataToPdf_OpensOwnerProtectedSourceOnlyWithItsPassword()
    {
        FileInfo source = CreatePdf("secret");
        var metadata = new Dictionary<string, string> { ["Subject"] = "New" };

        FileInfo result = new PdfMetadataHelper().AppendMetadataToPdf(source, metadata, "secret");
        Assert.Equal("New", new PdfMetadataHelper().GetMetaData(result)["Subject"]);
        // Without the owner password, the same source throws InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => new PdfMetadataHelper().AppendMetadataToPdf(source, metadata));
    }

    [Fact]
    public void GetMetaData_ReadsTheInfoEntries()
    {
        Assert.Equal("Original", new PdfMetadataHelper().GetMetaData(CreatePdf())["Title"]);
    }
}
