/*
 * Extracts the plain text of a Word document without modifying it, joining paragraph texts with
 * newlines. Any failure is wrapped in FileContentReaderException together with the file path.
 */
using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace FileJugglerCore.FileContentReading
{
    public class DocxContentReader : FileContentReader
    {
        public DocxContentReader(FileInfo fileInfo) : base(fileInfo)
        {
        }

        public override string ReadContent()
        {
            try
            {
                // The document is opened with isEditable false, and the using block disposes it
                // after the joined string is built.
                using (WordprocessingDocument document = WordprocessingDocument.Open(FileInfo.FullName, false))
                {
                    // One line per paragraph
                    return string.Join("\n", document.MainDocumentPart.Document.Body.Descendants<Paragraph>().Select(p => p.InnerText));
                }
            }
            catch (Exception exception)
            {
                // Every exception is caught, including a NullReferenceException from a document
                // with no main part or body.
                throw new FileContentReaderException("Could not read DOCX file " + FileInfo.FullName + ": " + exception.Message, exception);
            }
        }
    }
}
