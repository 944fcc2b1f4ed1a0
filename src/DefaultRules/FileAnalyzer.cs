/*
 * Derives a rule from files picked in one folder, choosing conditions that select those files and
 * none of the folder's other files. AnalyzeFiles fills the two path lists, then tries three
 * strategies in order: shared name words, one exact extension, then one mapped file type. It
 * returns the first strategy that fits, or null. The helpers all read matchFiles and
 * dontMatchFiles, so they give meaningful results only after AnalyzeFiles has set those fields for
 * the current call.
 */
using FileJugglerCore;
using FileJugglerCore.Conditions;
using FileJugglerCore.FileSystem;
using FileJugglerCore.Monitor;
using FileJugglerCore.Variables;
using System.Collections.Generic;
using System.IO;

namespace FileJuggler.DefaultRules
{
    public class FileAnalyzer
    {
        /// <summary>
        /// Selected paths and the folder's other paths; both are replaced on every AnalyzeFiles
        /// call, so the instance holds only the latest set.
        /// </summary>
        private List<string> matchFiles, dontMatchFiles;

        public Rule AnalyzeFiles(string[] files)
        {
            // With no files there is nothing to derive from; this check also keeps files[0] below
            // valid.
            if (files.Length == 0)
            {
                return null;
            }
            matchFiles = new List<string>(files);
            dontMatchFiles = new List<string>();

            // Every file must share this exact directory string, because the rule watches a single
            // folder; one file elsewhere yields null.
            string dirName = Path.GetDirectoryName(files[0]);
            foreach (string file in files)
            {
                if (Path.GetDirectoryName(file) != dirName)
                {
                    return null;
                }
            }


            Rule rule = new Rule();
            rule.WatchDirectories.Add(new WatchDirectory() { Path = dirName });
            // Only top-level files are read. Contains is an exact, case-sensitive string test, so
            // a selected path counts as selected only when it is spelled as Directory.GetFiles
            // returns it.
            string[] dirFiles = Directory.GetFiles(dirName);
            foreach (string file in dirFiles)
            {
                if (!matchFiles.Contains(file))
                {
                    dontMatchFiles.Add(file);
                }
            }

            // Words are tried first: each must appear in every selected name and in no other name
            // in the folder. Example: selecting report_jan.pdf and report_feb.pdf gives report; if
            // report_old.docx also sits there, report is dropped and the extension test runs next.
            var matchingWords = FindMatchingWords();
            if (matchingWords.Count > 0)
            {
                ConditionListAll allCondition = new ConditionListAll();

                foreach (var word in matchingWords)
                {
                    allCondition.Conditions.Add(new TextVariableCondition()
                    {
                        VariableId = PredefinedVariables.FileNameId,
                        SearchText = word,
                        ExpressionType = TextSearchExpressionType.CaseInsensitiveContainsString,

                    });
                }

                rule.Condition = allCondition;
                return rule;
            }

            // Reached only when no word separates the selection from the rest of the folder.
            if (CanCreateExactFileExtensionMatch())
            {
                ConditionListAll allCondition = new ConditionListAll();

                TextVariableCondition feCondition = new TextVariableCondition();
                feCondition.VariableId = PredefinedVariables.FileExtensionId;
                // GetExtension returns .pdf and the trim leaves pdf, because the Is test compares
                // against the bare extension.
                feCondition.SearchText = Path.GetExtension(files[0]).TrimStart('.');
                feCondition.ExpressionType = TextSearchExpressionType.Is;

                allCondition.Conditions.Add(feCondition);
                rule.Condition = allCondition;
                return rule;
            }

            if (CanCreateExactFileTypeMatch())
            {
                // All selected files map to one type, as checked just above, so the first file
                // stands for them all.
                FileTypes fileType = FileTypeMapping.GetFileType(Path.GetExtension(matchFiles[0]));

                ConditionListAll allCondition = new ConditionListAll();

                FileTypeVariableCondition fileTypeCondition = new FileTypeVariableCondition();
                fileTypeCondition.VariableId = PredefinedVariables.FileTypeId;
                fileTypeCondition.FileTypeExpression = FileTypeExpressions.TypeIs;
                fileTypeCondition.FileTypeSelected = fileType;

                allCondition.Conditions.Add(fileTypeCondition);
                rule.Condition = allCondition;
                return rule;
            }

            // None of the three strategies separates the selection from its neighbours.
            return null;
        }

        /// <summary>
        /// True only when every selected file has the first file's extension and no other file in
        /// the folder has it. GetExtension keeps the dot and the comparison is case-sensitive, so
        /// .JPG and .jpg count as different.
        /// </summary>
        private bool CanCreateExactFileExtensionMatch()
        {
            string matchExtension = Path.GetExtension(matchFiles[0]);
            foreach (string file in matchFiles)
            {
                if (Path.GetExtension(file) != matchExtension)
                {
                    return false;
                }
            }

            if (dontMatchFiles.Count == 0)
            {
                return true;
            }
            else
            {
                foreach (string file in dontMatchFiles)
                {
                    if (Path.GetExtension(file) == matchExtension)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Counts how many times each word occurs across the selected names. A word is kept when
        /// its count equals the number of selected files, then removed if it occurs in any
        /// unselected name. Returns an empty list when no word survives.
        /// </summary>
        private List<string> FindMatchingWords()
        {
            if (matchFiles.Count < 1)
            {
                return null;
            }

            Dictionary<string, int> words = new Dictionary<string, int>();
            foreach (string file in matchFiles)
            {
                var fileWords = FindWordsInFileName(file);
                foreach (var word in fileWords)
                {
                    if (!words.ContainsKey(word))
                    {
                        words.Add(word, 1);
                    }
                    else
                    {
                        words[word]++;
                    }
                }
            }

            if (words.Count == 0)
            {
                return new List<string>();
            }
            else
            {
                List<string> matchingWords = new List<string>();

                foreach (var pair in words)
                {
                    if (pair.Value == matchFiles.Count)
                    {
                        matchingWords.Add(pair.Key);
                    }
                }

                if (matchingWords.Count == 0)
                {
                    return matchingWords;
                }
                else
                {
                    foreach (var file in dontMatchFiles)
                    {
                        var fileWords = FindWordsInFileName(file);
                        foreach (var word in fileWords)
                        {
                            if (matchingWords.Contains(word))
                            {
                                matchingWords.Remove(word);
                            }
                        }
                    }

                    return matchingWords;
                }
            }
        }

        /// <summary>
        /// Splits the name, without its extension, into runs of letters and lowercases them.
        /// Digits, spaces and punctuation end a run, and single-letter runs are dropped. Example:
        /// IMG_0042b.jpg gives only img, because b stands alone.
        /// </summary>
        private List<string> FindWordsInFileName(string filename)
        {
            filename = Path.GetFileNameWithoutExtension(filename);

            List<string> words = new List<string>();

            int currentWordStart = 0, currentWordLength = 0;
            for (int i = 0; i < filename.Length; i++)
            {
                char c = filename[i];
                if (System.Char.IsLetter(c))
                {
                    if (currentWordLength == 0)
                    {
                        currentWordStart = i;
                    }

                    currentWordLength++;
                }
                else
                {
                    if (currentWordLength > 1)
                    {
                        string newWord = filename.Substring(currentWordStart, currentWordLength).ToLower();
                        words.Add(newWord);
                    }
                    currentWordLength = 0;
                }
            }

            // Flushes a word that runs to the end of the name, since no separator follows it
            // inside the loop.
            if (currentWordLength > 1)
            {
                string newWord = filename.Substring(currentWordStart, currentWordLength).ToLower();
                words.Add(newWord);
            }

            return words;
        }

        /// <summary>
        /// Same test as the extension check, but on FileTypeMapping's category, so differing
        /// extensions can still pass when they map to one type that no other file in the folder
        /// has.
        /// </summary>
        private bool CanCreateExactFileTypeMatch()
        {
            var matchFileType = FileTypeMapping.GetFileType(Path.GetExtension(matchFiles[0]));
            foreach (string file in matchFiles)
            {
                if (FileTypeMapping.GetFileType(Path.GetExtension(file)) != matchFileType)
                {
                    return false;
                }
            }

            if (dontMatchFiles.Count == 0)
            {
                return true;
            }
            else
            {
                foreach (string file in dontMatchFiles)
                {
                    if (FileTypeMapping.GetFileType(Path.GetExtension(file)) == matchFileType)
                    {
                        return false;
                    }
                }

                return true;
            }
        }
    }
}
