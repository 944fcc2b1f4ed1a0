using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using FileJugglerCore.Log;
using FileJugglerCore.Variables;

namespace FileJugglerCore
{
    /// <summary>
    /// A file as a rule sees it: its properties and the values of the variables the rule uses.
    /// </summary>
    public class RuleFileInformation
    {
        private static readonly Regex VariableToken = new Regex(@"\|([0-9a-fA-F]{8}(?:-[0-9a-fA-F]{4}){3}-[0-9a-fA-F]{12})\|");
        private readonly Dictionary<Guid, Variable> variables = new Dictionary<Guid, Variable>();
        private readonly Dictionary<Guid, string> values = new Dictionary<Guid, string>();
        private readonly IFileJugglerLogger logger;

        public RuleFileInformation(FileInfo fileInfo, IEnumerable<VariableUsage> usedVariables, IFileJugglerLogger logger)
        {
            FileInfo = fileInfo;
            this.logger = logger;
            // Reading the properties here throws an IOException when the file is gone.
            Length = fileInfo.Length;
            Created = fileInfo.CreationTime;
            Accessed = fileInfo.LastAccessTime;
            Modified = fileInfo.LastWriteTime;
            if (usedVariables != null)
            {
                foreach (var usage in usedVariables)
                {
                    variables[usage.Variable.Id] = usage.Variable;
                }
            }
        }

        public FileInfo FileInfo { get; }
        public string FullName => FileInfo.FullName;
        public long Length { get; }
        public DateTime Created { get; }
        public DateTime Accessed { get; }
        public DateTime Modified { get; }

        /// <summary>The watched folder the file was found in, if any (for subfolder structure).</summary>
        public string WatchDirectoryPath { get; set; }

        /// <summary>The value of a used variable for this file; null for an unknown variable.</summary>
        public string GetValue(Guid variableId)
        {
            if (values.TryGetValue(variableId, out var value)) return value;
            if (!variables.TryGetValue(variableId, out var variable)) return null;
            try
            {
                value = variable.GetValue(this, logger);
            }
            catch (Exception ex)
            {
                logger?.Error(ex, "Could not read variable {variable} for {file}", variable.Title, FullName);
                value = null;
            }
            values[variableId] = value;
            return value;
        }

        /// <summary>Replaces each |id| token in the text by the variable's value for this file.</summary>
        public string ReplaceVariables(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            return VariableToken.Replace(text, m => GetValue(Guid.Parse(m.Groups[1].Value)) ?? "");
        }

        /// <summary>The ids of the variables named by |id| tokens in the text.</summary>
        public static IEnumerable<Guid> GetVariableIds(string text)
        {
            if (string.IsNullOrEmpty(text)) yield break;
            foreach (Match m in VariableToken.Matches(text))
            {
                yield return Guid.Parse(m.Groups[1].Value);
            }
        }
    }
}
