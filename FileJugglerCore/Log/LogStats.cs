using System;
using System.IO;
using FileJugglerCore.State.LiteDb;
using LiteDB;

namespace FileJugglerCore.Log
{
    /// <summary>Size and age of the log, read anew on each access.</summary>
    public class LogStats
    {
        private readonly LiteDatabase database;
        private readonly string databaseFile;

        public LogStats(LiteDatabase database, string databaseFile)
        {
            this.database = database;
            this.databaseFile = databaseFile;
        }

        /// <summary>The size of the configuration database, which holds the log.</summary>
        public long LogSizeBytes => File.Exists(databaseFile) ? new FileInfo(databaseFile).Length : 0;

        public int RecordCount => database.GetCollection(LiteDbSink.CollectionName).Count();

        public int OldestEntryAgeDays
        {
            get
            {
                var oldest = database.GetCollection(LiteDbSink.CollectionName).Query().OrderBy("_t").Limit(1).FirstOrDefault();
                return oldest == null ? 0 : (int)(DateTime.Now - oldest["_t"].AsDateTime).TotalDays;
            }
        }
    }
}
