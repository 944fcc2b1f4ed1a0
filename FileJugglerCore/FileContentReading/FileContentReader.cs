using System.IO;

namespace FileJugglerCore.FileContentReading
{
    /// <summary>
    /// Reads the text of one file. Readers throw FileContentReaderException when the file cannot be read.
    /// </summary>
    public abstract class FileContentReader
    {
        protected FileContentReader(FileInfo fileInfo)
        {
            FileInfo = fileInfo;
        }

        public FileInfo FileInfo { get; }

        public abstract string ReadContent();

        /// <summary>
        /// Chooses the reader by extension: PDF, DOCX, anything else as text.
        /// </summary>
        internal static FileContentReader Create(FileInfo fileInfo)
        {
            switch (fileInfo.Extension.ToLower())
            {
                case ".pdf":
                    return new PdfContentReader(fileInfo);

                case ".docx":
                    return new DocxContentReader(fileInfo);

                default:
                    return new TextFileContentReader(fileInfo);
            }
        }
    }
}
