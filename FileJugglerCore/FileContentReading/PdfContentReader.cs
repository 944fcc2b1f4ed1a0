/*
 * Extracts the text of a PDF with PdfPig, one block per page joined by newlines. Any failure is
 * wrapped in FileContentReaderException together with the path.
 */
using System;
using System.IO;
using System.Linq;
using UglyToad.PdfPig;
using UglyToad.PdfPig.DocumentLayoutAnalysis.TextExtractor;

namespace FileJugglerCore.FileContentReading
{
    public class PdfContentReader : FileContentReader
    {
        public PdfContentReader(FileInfo fileInfo) : base(fileInfo)
        {
        }

        public override string ReadContent()
        {
            try
            {
                using (PdfDocument document = PdfDocument.Open(FileInfo.FullName))
                {
                    // Select is lazy, but string.Join enumerates it here, inside the using, while
                    // the document is still open.
                    return string.Join("\n", document.GetPages().Select(page => ContentOrderTextExtractor.GetText(page)));
                }
            }
            catch (Exception exception)
            {
                throw new FileContentReaderException("Could not read PDF file " + FileInfo.FullName + ": " + exception.Message, exception);
            }
        }
    }
}
