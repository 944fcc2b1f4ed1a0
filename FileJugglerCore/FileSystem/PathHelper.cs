/*
 * Small path utilities: validating rooted paths, spotting UNC paths, formatting byte counts and
 * stripping characters that are not allowed in file names.
 */
using System;
using System.IO;
using System.Linq;

namespace FileJugglerCore.FileSystem
{
    public static class PathHelper
    {
        /// <summary>True for a rooted path without illegal characters.</summary>
        public static bool IsValidPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path)) return false;
            if (path.IndexOfAny(Path.GetInvalidPathChars()) >= 0) return false;
            try
            {
                // GetFullPath throws on malformed input, and the catch turns that into false. A
                // rooted path therefore passes exactly when GetFullPath does not throw.
                return Path.IsPathRooted(path) && Path.GetFullPath(path) != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>True for a UNC path (\\server\share); "" and null are not network paths.</summary>
        public static bool IsNetworkPath(string path)
        {
            return !string.IsNullOrEmpty(path) && (path.StartsWith(@"\\") || path.StartsWith("//"));
        }

        public static string FileSizeFriendly(long bytes)
        {
            string[] units = { "bytes", "Kb", "Mb", "Gb", "Tb" };
            double size = bytes;
            int unit = 0;
            // Divides by 1024 until the size is below 1024 or the unit is Tb. For example, 1536
            // gives "1.5 Kb", while 1023 stays "1023 bytes" with no decimals.
            while (size >= 1024 && unit < units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            return unit == 0 ? bytes + " " + units[0] : size.ToString("0.#") + " " + units[unit];
        }

        public static string RemoveIllegalCharactersFromFileName(string fileName)
        {
            var illegal = Path.GetInvalidFileNameChars().Concat(new[] { '<', '>', ':', '"', '/', '\\', '|', '?', '*' }).ToArray();
            // Null yields an empty result. Every character in either set is dropped, so "a:b?.txt"
            // becomes "ab.txt".
            return new string((fileName ?? "").Where(c => !illegal.Contains(c)).ToArray());
        }
    }
}
