/*
 * Wraps a reader failure, keeping the original exception as the inner one.
 */
using System;

namespace FileJugglerCore.FileContentReading
{
    public class FileContentReaderException : Exception
    {
        public FileContentReaderException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
