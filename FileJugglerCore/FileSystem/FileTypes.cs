/*
 * Classifies files into broad categories by extension, using a case-insensitive lookup table that
 * the static constructor fills once. Callers may pass the extension with or without a leading dot.
 * Null, empty or unlisted extensions yield Unknown.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FileJugglerCore.FileSystem
{
    public enum FileTypes
    {
        /// <summary>
        /// The default value, and the result whenever no table entry matches.
        /// </summary>
        Unknown,
        Audio,
        Compressed,
        Document,
        Image,
        Video,
        DiskImage,
    }

    public static class FileTypeMapping
    {
        /// <summary>
        /// OrdinalIgnoreCase makes "JPG" and "jpg" the same key.
        /// </summary>
        private static readonly Dictionary<string, FileTypes> Extensions = new Dictionary<string, FileTypes>(StringComparer.OrdinalIgnoreCase);

        static FileTypeMapping()
        {
            Add(FileTypes.Audio, "mp3 wav wma aac m4a flac ogg oga opus aif aiff mid midi ape alac");
            Add(FileTypes.Compressed, "zip rar 7z gz tgz tar bz2 tbz2 xz lz lzma cab z zipx");
            Add(FileTypes.Document, "doc docx docm dot dotx odt rtf txt pdf xls xlsx xlsm ods csv ppt pptx pps ppsx odp md epub xps tex wpd pages numbers key");
            Add(FileTypes.Image, "jpg jpeg jpe png gif bmp tif tiff ico svg webp heic heif raw cr2 nef arw dng orf psd");
            Add(FileTypes.Video, "avi mp4 m4v mkv mov wmv flv webm mpg mpeg m2ts mts 3gp vob ogv");
            Add(FileTypes.DiskImage, "iso img dmg vhd vhdx vmdk bin cue nrg");
        }

        private static void Add(FileTypes type, string extensions)
        {
            // The lists are split on single spaces. The indexer replaces rather than throws, so an
            // extension listed under two types keeps the later one.
            foreach (var extension in extensions.Split(' '))
            {
                Extensions[extension] = type;
            }
        }

        /// <summary>The type of a file by its extension, with or without the leading dot.</summary>
        public static FileTypes GetFileType(string extension)
        {
            if (string.IsNullOrEmpty(extension)) return FileTypes.Unknown;
            // TrimStart removes every leading dot, so ".mp3" and "..mp3" both give Audio. "tar.gz"
            // is looked up whole and gives Unknown.
            return Extensions.TryGetValue(extension.TrimStart('.'), out var type) ? type : FileTypes.Unknown;
        }
    }
}
