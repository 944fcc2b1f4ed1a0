using System;
using System.IO;
using System.IO.Compression;
using FileJugglerCore.Log;
using SharpCompress.Archives;
using SharpCompress.Common;
using SharpCompress.Readers;

namespace FileJugglerCore.Actions
{
    /// <summary>
    /// Extracts the archive into a new folder beside it, named after the archive. Zip files use
    /// System.IO.Compression, other archives SharpCompress. The archive itself stays for later actions.
    /// </summary>
    public class Extract : Action
    {
        public override string Run(RuleFileInformation file, IFileJugglerLogger logger)
        {
            string folder = Path.Combine(file.FileInfo.DirectoryName, Path.GetFileNameWithoutExtension(file.FullName));
            for (int i = 2; Directory.Exists(folder) || File.Exists(folder); i++)
            {
                folder = Path.Combine(file.FileInfo.DirectoryName, Path.GetFileNameWithoutExtension(file.FullName) + " (" + i + ")");
            }

            if (string.Equals(file.FileInfo.Extension, ".zip", StringComparison.OrdinalIgnoreCase))
            {
                ZipFile.ExtractToDirectory(file.FullName, folder);
            }
            else
            {
                Directory.CreateDirectory(folder);
                var options = new ExtractionOptions { ExtractFullPath = true, Overwrite = true };
                // ArchiveFactory can't read compressed tar files (.tar.gz, .tgz, .tar.bz2, .tar.xz); the reader can.
                if (ArchiveFactory.IsArchive(file.FullName, out var type) && type != ArchiveType.GZip)
                {
                    using (var archive = ArchiveFactory.Open(file.FullName))
                    {
                        archive.WriteToDirectory(folder, options);
                    }
                }
                else
                {
                    using (var reader = ReaderFactory.Open(file.FullName))
                    {
                        reader.WriteAllToDirectory(folder, options);
                    }
                }
            }
            logger.Information("Extracted to {target}", folder);
            return file.FullName;
        }
    }
}
