/*
 * Extension methods on FileInfo for PDF metadata and type checks. The shorter AppendMetadataToPdf
 * overloads supply no password and no source deletion. The full overload checks that the file
 * exists and is detected as a PDF, then hands off to PdfMetadataHelper. DetectMimeType and IsPdf
 * return null or false for a null or missing file.
 */
using iTextSharp.text.pdf;
using System;
using System.Collections.Generic;
using System.IO;
using WillowMedia.Common.Collections;
using WillowMedia.Common.IO;
using WillowMedia.Common.Mimetypes;

namespace Jallelix.Common.Pdf;

public static class PdfMetadataHelperExtensions
{
	public static FileInfo AppendMetadataToPdf(this FileInfo sourceFile, Dictionary<string, string> metadata)
    {
        return AppendMetadataToPdf(sourceFile, metadata, false);
    }

    public static FileInfo AppendMetadataToPdf(this FileInfo sourceFile, Dictionary<string, string> metadata, bool deleteSource)
    {
        return AppendMetadataToPdf(sourceFile, metadata, null, deleteSource);
    }

    public static FileInfo AppendMetadataToPdf(this FileInfo sourceFile, Dictionary<string, string> metadata, string ownerPassword, bool deleteSource)
    {
        // Empty metadata returns the source unchanged even when deleteSource is true, so the
        // source is then not deleted.
        if (metadata.IsEmpty())
        {
            return sourceFile;
        }
        if (!sourceFile.Exists)
        {
            throw new FileNotFoundException();
        }
        if (sourceFile.DetectMimeType() != Application.PDF)
        {
            throw new Exception("File is not a PDF");
        }

        var result = new PdfMetadataHelper().AppendMetadataToPdf(sourceFile, metadata, ownerPassword);
        if (deleteSource)
        {
            // The source is deleted only after the new file was written; if the helper throws, it
            // stays.
            sourceFile.Delete();
        }
        return result;
    }

    public static FileType DetectMimeType(this FileInfo file)
    {
        if (file == null || !file.Exists)
        {
            return null;
        }
        // A new detection helper with fresh settings is created on every call.
        return new MimetypeDetectionHelper(MimetypeSettingsHelper.Create()).FindMimetype(file);
    }

	public static bool IsPdf(this FileInfo file)
    {
        if (file == null || !file.Exists)
        {
            return false;
        }
        return file.DetectMimeType() == Application.PDF;
    }
}
