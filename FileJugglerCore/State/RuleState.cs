using System;
using FileJugglerCore.State.LiteDb;
using LiteDB;

namespace FileJugglerCore.State
{
    /// <summary>
    /// The files a rule has processed, kept in the configuration database: path and modified time.
    /// A file is processed again when it changes.
    /// </summary>
    public class RuleState
    {
        private static readonly object MappingLock = new object();
        private readonly Rule rule;

        public RuleState(Rule rule)
        {
            this.rule = rule;
        }

        private ILiteCollection<ProcessedFile> Files
        {
            get
            {
                // The rules' threads would otherwise build LiteDB's mapping of ProcessedFile at the same time.
                lock (MappingLock)
                {
                    var files = LiteDbDatabase.Current.GetCollection<ProcessedFile>("processedfiles");
                    files.EnsureIndex(f => f.Rule);
                    return files;
                }
            }
        }

        public int Count
        {
            get
            {
                var id = rule.RuleId;
                return Files.Count(f => f.Rule == id);
            }
        }

        /// <summary>True when the file was processed and has not changed since.</summary>
        public bool ShouldIgnoreFile(RuleFileInformation file)
        {
            var id = rule.RuleId;
            var path = file.FullName;
            var processed = Files.FindOne(f => f.Rule == id && f.Path == path);
            return processed != null && processed.Modified == file.Modified.Ticks;
        }

        public void AddFile(RuleFileInformation file)
        {
            var files = Files;
            var id = rule.RuleId;
            var path = file.FullName;
            var processed = files.FindOne(f => f.Rule == id && f.Path == path) ?? new ProcessedFile { Rule = id, Path = path };
            processed.Modified = file.Modified.Ticks;
            files.Upsert(processed);
        }

        public void RemoveFile(string path)
        {
            var id = rule.RuleId;
            Files.DeleteMany(f => f.Rule == id && f.Path == path);
        }

        public void ClearFiles()
        {
            var id = rule.RuleId;
            Files.DeleteMany(f => f.Rule == id);
        }

        private class ProcessedFile
        {
            public ObjectId Id { get; set; }
            public Guid Rule { get; set; }
            public string Path { get; set; }
            public long Modified { get; set; }
        }
    }
}
