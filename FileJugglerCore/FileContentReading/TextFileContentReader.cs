/*
 * Reads a whole file as text and turns I/O and access errors into FileContentReaderException.
 * Other exceptions, such as those for a malformed path, pass through unchanged.
 */
using System;
using System.IO;

namespace FileJugglerCore.FileContentReading
{
    public class TextFileContentReader : FileContentReader
    {
        public TextFileContentReader(FileInfo fileInfo) : base(fileInfo)
        {
        }

        public override string ReadContent()
        {
            try
            {
                // UTF-8 unless the file starts with a byte order mark of another encoding
                return File.ReadAllText(FileInfo.FullName);
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                // The message keeps both the path and the cause, so a log entry identifies the
                // file.
                throw new FileContentReaderException("Could not read text file " + FileInfo.FullName + ": " + exception.Message, exception);
            }
        }
    }
}
