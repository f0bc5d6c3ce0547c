/*
 * Copies every page of a PDF into a new temporary PDF, keeping the source's document info entries
 * and adding the given entries with non-null values. The public constants hold key names for such
 * entries. The two-argument overload passes no owner password to the three-argument one. That one
 * opens the source, builds the output page by page through one writer, and returns the temp file,
 * or the source itself when there is nothing to add. GetMetaData reads the info entries back as a
 * dictionary.
 */
using iTextSharp.text.pdf;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using WillowMedia.Common.Collections;
using WillowMedia.Common.IO;

namespace Jallelix.Common.Pdf;

public class PdfMetadataHelper
{
    public const string XJallelixPrintTypeKey = "X-JALLELIX-PRINTTYPE";
    public const string XJallelixDocumentKey  = "X-JALLELIX-DOC-UID";
    public const string XJallelixDocumentCreated = "X-JALLELIX-DOC-CREATED";

    public const string XJallelixDiplomaNumber = "X-JALLELIX-DIPLOMANUMBER";

    public const string XJallelixStyleVersion = "x-jallelix-style-version";

    public const string XJallelixDocumentVersion = "Versie";
    public const string XJallelixDocumentPublicationDate = "Uitgiftedatum";


    public const string XJallelixDocumentReportNumber = "Rapportnummer";

    public virtual FileInfo AppendMetadataToPdf(FileInfo source, Dictionary<string, string> metadata)
    {
        return this.AppendMetadataToPdf(source, metadata, null);
    }

    public virtual FileInfo AppendMetadataToPdf(FileInfo source, Dictionary<string, string> metadata, string ownerPassword)
    {
        // With no entries no copy is made and the same FileInfo comes back, so a caller cannot
        // assume it got a new file.
        if (metadata.IsEmpty())
        {
            return source;
        }

        // Output always goes to a fresh temp file, and the source is only read.
        FileInfo tempFileInfo = PathHelpers.GetTempFileInfo("pdf");
        // A null or empty password opens the reader without one; otherwise the password is passed
        // as UTF-8 bytes.
        byte[] ownerPasswordBytes = !string.IsNullOrEmpty(ownerPassword) ? new UTF8Encoding().GetBytes(ownerPassword) : null;
        using (FileStream sourceFileStream = System.IO.File.OpenRead(source.FullName))
        using (FileStream resultFileStream = System.IO.File.OpenWrite(tempFileInfo.FullName))
        using (PdfReader reader = ownerPasswordBytes != null ? new PdfReader(sourceFileStream, ownerPasswordBytes) : new PdfReader(sourceFileStream))
        {
            iTextSharp.text.Document resultDocument = null;
            PdfWriter writer = null;
            PdfContentByte cb = null;

            for (int i = 1; i <= reader.NumberOfPages; i++) // PDF pages start at 1 (not zero-based!)
            {
                var sourceRect = reader.GetPageSizeWithRotation(i);
                if (i == 1) // only for the first page
                {
                    // initialize the variables at the firstpage
                    resultDocument = new(sourceRect);
                    // The Document needs a page size before it is opened, so it is created only
                    // once the first page's rectangle is known, and the writer, headers and
                    // content byte are set up with it.
                    writer = PdfWriter.GetInstance(resultDocument, resultFileStream);
                    resultDocument.Open();
                    cb = writer.DirectContent;

                    // Add existing metadata
                    foreach (var item in reader.Info)
                    {
                        resultDocument.AddHeader(item.Key, item.Value);
                    }

                    // Add new Metadata
                    foreach (var item in from m in metadata
                                         where m.Value != null
                                         select m)
                    {
                        // Entries whose value is null are skipped, so they never reach AddHeader.
                        resultDocument.AddHeader(item.Key, item.Value);
                    }
                }
                // The size is set before NewPage so each new page takes its source page's size,
                // with width and height already swapped for rotated pages by
                // GetPageSizeWithRotation.
                resultDocument.SetPageSize(sourceRect);
                resultDocument.NewPage();

                PdfImportedPage importedPage = writer.GetImportedPage(reader, i);
                // The writer turns a rotated page's content by its rotation, and the imported page is
                // moved to the origin, so the page is turned back and moved to where the source had it.
                switch (reader.GetPageRotation(i))
                {
                    // x' = y + Left and y' = Height - x; for a 595 by 842 page rotated 90 with
                    // Left at 0, sourceRect is 842 by 595, so the template's 0..595 by 0..842 box
                    // lands on 0..842 by 0..595.
                    case 90: cb.AddTemplate(importedPage, 0, -1, 1, 0, sourceRect.Left, sourceRect.Height); break;
                    case 180: cb.AddTemplate(importedPage, -1, 0, 0, -1, sourceRect.Width, sourceRect.Height); break;
                    case 270: cb.AddTemplate(importedPage, 0, 1, -1, 0, sourceRect.Width, sourceRect.Bottom); break;
                    // Rotation 0, and any value other than 90, 180 or 270, is placed with a plain
                    // offset.
                    default: cb.AddTemplate(importedPage, sourceRect.Left, sourceRect.Bottom); break;
                }
            }

            // Closing the document finishes the output while the result stream is still open,
            // before the using block disposes it.
            resultDocument.Close();
        }

        return tempFileInfo;
    }


    public virtual Dictionary<string, string> GetMetaData(FileInfo source)
    {
        using (var reader = new PdfReader(source.FullName))
        {
            // The entries are copied so the dictionary stays usable after the reader is disposed.
            return new Dictionary<string, string>(reader.Info);
        }
    }
}
