/*
 * Reports file paths from one watched folder to the fileFound callback, in one of two modes chosen
 * by Interval. In polling mode a timer lists the folder at once and again every Interval seconds.
 * Otherwise a FileSystemWatcher reports created, changed and renamed paths, and one listing of the
 * files already there is queued on the thread pool. Callbacks arrive on timer, watcher and
 * thread-pool threads, possibly at the same time and for the same file more than once, so
 * fileFound must cope with concurrent and repeated calls. A missing folder is reported through the
 * logger and configurationError, but Start still goes on. Dispose stops whichever source was
 * created.
 */
using System;
using System.IO;
using System.Threading;
using FileJugglerCore.Log;

namespace FileJugglerCore.Monitor
{
    /// <summary>
    /// Reports the files of a watched folder: all of them at start, then new and changed ones, either
    /// from a FileSystemWatcher (Interval 0) or by listing the folder every Interval seconds.
    /// </summary>
    internal class DirectoryMonitor : IDisposable
    {
        private readonly WatchDirectory watchDirectory;
        private readonly Action<string> fileFound;
        private readonly IFileJugglerLogger logger;
        private readonly Action<string> configurationError;
        private FileSystemWatcher watcher;
        private Timer timer;

        public DirectoryMonitor(WatchDirectory watchDirectory, Action<string> fileFound, IFileJugglerLogger logger, Action<string> configurationError)
        {
            this.watchDirectory = watchDirectory;
            this.fileFound = fileFound;
            this.logger = logger;
            this.configurationError = configurationError;
        }

        public void Start()
        {
            // A missing folder does not end Start: in polling mode each Scan returns quietly until
            // the folder appears, and in watcher mode the FileSystemWatcher constructor throws
            // ArgumentException, which the catch below logs.
            if (!Directory.Exists(watchDirectory.Path))
            {
                logger.Warning("Watched folder {folder} does not exist", watchDirectory.Path);
                configurationError("Watched folder " + watchDirectory.Path + " does not exist");
            }
            if (watchDirectory.Interval > 0)
            {
                // Due time 0 runs the first listing at once, and the period is in milliseconds, so
                // Interval 30 gives 30000. The timer does not wait for a slow listing to end, so
                // two scans can overlap.
                timer = new Timer(_ => Scan(watchDirectory.Path), null, 0, watchDirectory.Interval * 1000);
                // Returning skips the watcher and the separate initial scan, because the timer's
                // first tick already lists the folder.
                return;
            }
            try
            {
                // DirectoryName is in the filter so that a folder created or renamed below the
                // watched one raises an event, which Found turns into a scan of that folder.
                watcher = new FileSystemWatcher(watchDirectory.Path)
                {
                    IncludeSubdirectories = watchDirectory.WatchSubDirs,
                    NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite | NotifyFilters.Size,
                };
                watcher.Created += (s, e) => Found(e.FullPath);
                watcher.Changed += (s, e) => Found(e.FullPath);
                // For a rename, FullPath is the new name, so a file renamed into a matching name
                // is reported.
                watcher.Renamed += (s, e) => Found(e.FullPath);
                // No events are raised until this is set.
                watcher.EnableRaisingEvents = true;
            }
            catch (Exception ex) when (ex is ArgumentException || ex is IOException)
            {
                logger.Error(ex, "Could not monitor folder {folder}", watchDirectory.Path);
            }
            // The initial listing runs after the watcher is enabled, so a file written meanwhile
            // can be reported by both. It also runs when the watcher could not be created.
            ThreadPool.QueueUserWorkItem(_ => Scan(watchDirectory.Path));
        }

        /// <summary>A new or changed file, or a folder that appeared below the watched one (its files are listed).</summary>
        private void Found(string path)
        {
            // A file being written raises several Changed events, and each one is passed on.
            if (File.Exists(path)) fileFound(path);
            else if (watchDirectory.WatchSubDirs && Directory.Exists(path)) Scan(path);
        }

        /// <summary>
        /// Errors are logged rather than thrown, because this runs on timer and thread-pool
        /// threads, where an escaping exception would end the process.
        /// </summary>
        private void Scan(string folder)
        {
            try
            {
                if (!Directory.Exists(folder)) return;
                var option = watchDirectory.WatchSubDirs ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
                // EnumerateFiles yields files as it reads them, so an error part way through ends
                // the listing after some files have already been reported.
                foreach (var file in Directory.EnumerateFiles(folder, "*", option))
                {
                    fileFound(file);
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                logger.Warning("Could not read folder {folder}: {error}", folder, ex.Message);
            }
        }

        public void Dispose()
        {
            // Only one of the two is ever created, and neither is if Start never ran or the
            // watcher failed, hence the null checks.
            watcher?.Dispose();
            timer?.Dispose();
        }
    }
}
