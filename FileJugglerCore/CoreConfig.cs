/*
 * Holds the one process-wide configuration: the folder of the configuration database and the fixed
 * catalogs of condition and action types that rules can use. The private constructor builds each
 * catalog once and exposes it read-only. Each entry pairs a type with a display name, a group name
 * and a number. The folder is not cached: it is resolved again on every read, so a change to the
 * environment variable inside the process takes effect on the next access.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using FileJugglerCore.Actions;
using FileJugglerCore.Actions.Evernote;
using FileJugglerCore.Conditions;

namespace FileJugglerCore
{
    public class CoreConfig
    {
        /// <summary>Points the configuration folder elsewhere (tests use it).</summary>
        public const string ConfigurationPathVariable = "FILEJUGGLER_CONFIGURATION_PATH";

        /// <summary>
        /// The static initializer creates the instance eagerly, and the constructor is private, so
        /// this is the only instance.
        /// </summary>
        public static CoreConfig Instance { get; } = new CoreConfig();

        private CoreConfig()
        {
            // The lists are wrapped in ReadOnlyCollection so callers cannot add or remove entries.
            // The numbers run 1 to 5 here and 1 to 12 for actions.
            RegisteredConditions = new ReadOnlyCollection<RegisteredClass>(new List<RegisteredClass>
            {
                new RegisteredClass(typeof(ConditionListAll), "All of these conditions", "Lists", 1),
                new RegisteredClass(typeof(ConditionListAny), "Any of these conditions", "Lists", 2),
                new RegisteredClass(typeof(TextVariableCondition), "Text", "Variables", 3),
                new RegisteredClass(typeof(FileSizeVariableCondition), "File size", "Variables", 4),
                new RegisteredClass(typeof(FileTypeVariableCondition), "File type", "Variables", 5),
            });
            RegisteredActions = new ReadOnlyCollection<RegisteredClass>(new List<RegisteredClass>
            {
                new RegisteredClass(typeof(MoveFile), "Move file", "Files", 1),
                new RegisteredClass(typeof(CopyFile), "Copy file", "Files", 2),
                new RegisteredClass(typeof(RenameFile), "Rename file", "Files", 3),
                new RegisteredClass(typeof(ChangeExtension), "Change extension", "Files", 4),
                new RegisteredClass(typeof(DeleteFile), "Delete file", "Files", 5),
                new RegisteredClass(typeof(SortInFolders), "Sort in folders", "Files", 6),
                new RegisteredClass(typeof(Extract), "Extract", "Archives", 7),
                new RegisteredClass(typeof(AddToZip), "Add to zip file", "Archives", 8),
                new RegisteredClass(typeof(RunCommand), "Run command", "Other", 9),
                new RegisteredClass(typeof(NotifyMe), "Notify me", "Other", 10),
                new RegisteredClass(typeof(WriteMessageToLog), "Write message to log", "Other", 11),
                new RegisteredClass(typeof(CreateEvernote), "Create Evernote note", "Other", 12),
            });
        }

        /// <summary>
        /// Folder of the configuration database: the environment variable FILEJUGGLER_CONFIGURATION_PATH
        /// when set, otherwise FileJuggler in the user's application-data folder.
        /// </summary>
        public string ConfigurationPath
        {
            get
            {
                // The variable is read on every access, so a test can set it before the first use
                // or between uses.
                string path = Environment.GetEnvironmentVariable(ConfigurationPathVariable);
                // An empty value counts as unset, the same as a missing variable.
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FileJuggler");
                }
                return path;
            }
        }

        public ReadOnlyCollection<RegisteredClass> RegisteredConditions { get; }
        public ReadOnlyCollection<RegisteredClass> RegisteredActions { get; }
    }
}
