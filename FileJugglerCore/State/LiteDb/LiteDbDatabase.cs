/*
 * Keeps one open LiteDatabase per full path of the configuration file in a static dictionary, so
 * all callers for the same folder share one instance. Nothing here removes or disposes the
 * instances.
 */
using System.Collections.Generic;
using System.IO;
using LiteDB;

namespace FileJugglerCore.State.LiteDb
{
    /// <summary>The one LiteDB database in the configuration folder, opened once per folder and shared.</summary>
    public static class LiteDbDatabase
    {
        private const string FileName = "FileJuggler.db";
        private static readonly Dictionary<string, LiteDatabase> Databases = new Dictionary<string, LiteDatabase>();

        public static string CurrentFile => Path.Combine(CoreConfig.Instance.ConfigurationPath, FileName);

        public static LiteDatabase Current
        {
            get
            {
                // The full path is the key, so relative and absolute forms of the same folder find
                // the same entry.
                string file = Path.GetFullPath(CurrentFile);
                // The lock makes concurrent first calls open the file only once.
                lock (Databases)
                {
                    if (!Databases.TryGetValue(file, out var database))
                    {
                        // Creates the configuration folder, if missing, before the database file
                        // is opened in it.
                        Directory.CreateDirectory(Path.GetDirectoryName(file));
                        // Each database gets its own mapper, which the state objects take from it.
                        database = new LiteDatabase(new ConnectionString { Filename = file }, new BsonMapper());
                        Databases[file] = database;
                    }
                    return database;
                }
            }
        }
    }
}
