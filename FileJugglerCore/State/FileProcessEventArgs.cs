using System;

namespace FileJugglerCore.State
{
    public class FileProcessEventArgs : EventArgs
    {
        public FileProcessEventArgs(string filePath)
        {
            FilePath = filePath;
        }

        /// <summary>The path the file had when the rule took it.</summary>
        public string FilePath { get; }
    }
}
