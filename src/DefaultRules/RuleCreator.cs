/*
 * Builds the starter example rules and also the rule made from selected files. Each example method
 * creates a Rule, attaches the application's controller and sets a description, a watched known
 * folder, a ConditionListAll and its actions. CreateDefaultRules gathers several of these into one
 * list. VideoDownloads works differently: it scans the Downloads folder and makes one move rule
 * per group of similarly named files of unknown type. CreateRuleByFiles hands off to FileAnalyzer.
 * Every method reads the controller from the running WPF App, so that application must be up.
 */
using FileJugglerCore;
using FileJugglerCore.Actions;
using FileJugglerCore.Conditions;
using FileJugglerCore.FileSystem;
using FileJugglerCore.Monitor;
using FileJugglerCore.Variables;
using Microsoft.WindowsAPICodePack.Shell;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace FileJuggler.DefaultRules
{
    public class RuleCreator
    {
        /// <summary>
        /// Watches Downloads for audio files. The rename action is added before the move action, so
        /// it sits first in the action list.
        /// </summary>
        private Rule AddMusicToCollection()
        {
            Rule rule = new Rule();
            rule.SetController(controller);
            rule.Description = "Example: Add music to collection";


            rule.WatchDirectories.Add(new WatchDirectory() { Path = KnownFolders.Downloads.Path });

            ConditionListAll allCondition = new ConditionListAll();

            FileTypeVariableCondition fileTypeCondition = new FileTypeVariableCondition();
            fileTypeCondition.VariableId = PredefinedVariables.FileTypeId;
            fileTypeCondition.FileTypeExpression = FileTypeExpressions.TypeIs;
            fileTypeCondition.FileTypeSelected = FileTypes.Audio;

            allCondition.Conditions.Add(fileTypeCondition);
            rule.Condition = allCondition;

            RenameFile renameAction = new RenameFile();
            // The asterisk-wrapped names are left in the text exactly as written; the action
            // receives this pattern unchanged.
            renameAction.To = "*Audio: Track* - *Audio: Title*";
            rule.Actions.Add(renameAction);

            MoveFile moveAction = new MoveFile();
            // The target is built by plain concatenation with backslashes, using the artist and
            // album placeholders as nested folder names.
            moveAction.TargetDirectory = KnownFolders.Music.Path + @"\*Audio: Artist*\*Audio: Album*";
            rule.Actions.Add(moveAction);




            return rule;
        }

        private Rule RenameImages()
        {
            Rule rule = new Rule();
            rule.SetController(controller);
            rule.Description = "Example: Rename images to time and place taken";

            // Watches a New images subfolder of Pictures rather than Pictures itself.
            rule.WatchDirectories.Add(new WatchDirectory() { Path = Path.Combine(KnownFolders.Pictures.Path, "New images") });

            ConditionListAll allCondition = new ConditionListAll();

            FileTypeVariableCondition fileTypeCondition = new FileTypeVariableCondition();
            fileTypeCondition.VariableId = PredefinedVariables.FileTypeId;
            fileTypeCondition.FileTypeExpression = FileTypeExpressions.TypeIs;
            fileTypeCondition.FileTypeSelected = FileTypes.Image;

            allCondition.Conditions.Add(fileTypeCondition);
            rule.Condition = allCondition;

            RenameFile renameAction = new RenameFile();
            renameAction.To = "*Image: Date* - *Image: Location*";
            rule.Actions.Add(renameAction);

            return rule;
        }

        private Rule AutoExtractDownloadFiles()
        {
            Rule rule = new Rule();
            rule.SetController(controller);

            rule.Description = "Example: Extract and delete compressed files";

            rule.WatchDirectories.Add(new WatchDirectory() { Path = KnownFolders.Downloads.Path });

            ConditionListAll allCondition = new ConditionListAll();

            FileTypeVariableCondition fileTypeCondition = new FileTypeVariableCondition();
            fileTypeCondition.VariableId = PredefinedVariables.FileTypeId;
            fileTypeCondition.FileTypeExpression = FileTypeExpressions.TypeIs;
            fileTypeCondition.FileTypeSelected = FileTypes.Compressed;

            allCondition.Conditions.Add(fileTypeCondition);
            rule.Condition = allCondition;

            // Extract is listed before DeleteFile, so in the action list the archive is deleted
            // after the extract step.
            rule.Actions.Add(new Extract());

            rule.Actions.Add(new DeleteFile());

            return rule;
        }

        private Rule SortDownloadFilesByType()
        {
            Rule rule = new Rule();
            rule.SetController(controller);

            rule.Description = "Example: Sort downloaded files by type";

            rule.WatchDirectories.Add(new WatchDirectory() { Path = KnownFolders.Downloads.Path });

            ConditionListAll allCondition = new ConditionListAll();
            rule.Condition = allCondition;


            rule.Actions.Add(new SortInFolders() { SortType = SortType.Filetype, TargetDirectory = Path.Combine(KnownFolders.Downloads.Path, "Sorted") });

            return rule;
        }

        private Rule DeleteUnusedDesktopIcons()
        {
            Rule rule = new Rule();
            rule.SetController(controller);

            rule.Description = "Example: Delete unused desktop icons";

            rule.WatchDirectories.Add(new WatchDirectory() { Path = KnownFolders.Desktop.Path });

            ConditionListAll allCondition = new ConditionListAll();

            // Either extension qualifies: the any-list holds lnk and url, both without the dot,
            // and the all-list wraps it as its single child.
            ConditionListAny anyLnkUrl = new ConditionListAny();
            anyLnkUrl.Conditions.Add(new TextVariableCondition() { VariableId = PredefinedVariables.FileExtensionId, ExpressionType = TextSearchExpressionType.Is, SearchText = "lnk" });
            anyLnkUrl.Conditions.Add(new TextVariableCondition() { VariableId = PredefinedVariables.FileExtensionId, ExpressionType = TextSearchExpressionType.Is, SearchText = "url" });

            allCondition.Conditions.Add(anyLnkUrl);
            rule.Condition = allCondition;



            rule.Actions.Add(new DeleteFile());

            return rule;
        }

        private Rule DeleteOldDownloadFiles()
        {
            Rule rule = new Rule();
            rule.SetController(controller);

            rule.Description = "Example: Delete files that are older than 2 weeks from download folder";

            rule.WatchDirectories.Add(new WatchDirectory() { Path = KnownFolders.Downloads.Path });

            ConditionListAll allCondition = new ConditionListAll();
            rule.Condition = allCondition;


            rule.Actions.Add(new DeleteFile());

            return rule;
        }

        /// <summary>
        /// Read anew from the current WPF Application on every access; the cast assumes the
        /// application object is this program's App type.
        /// </summary>
        private Controller controller
        {
            get
            {
                var app = (App)System.Windows.Application.Current;
                return app.Controller;
            }
        }

        /// <summary>
        /// Rules appear in the order they are added here; VideoDownloads may contribute zero or
        /// more rules.
        /// </summary>
        public List<Rule> CreateDefaultRules()
        {
            var rules = new List<Rule>();

            rules.Add(RenameImages());
            rules.Add(AddMusicToCollection());
            rules.AddRange(VideoDownloads());


            rules.Add(AutoExtractDownloadFiles());
            rules.Add(MoveOldDesktopFiles());
            rules.Add(DeleteOldDownloadFiles());
            rules.Add(SortDownloadFilesByType());

            return rules;
        }

        /// <summary>
        /// Returns null when FileAnalyzer finds no way to single out the files.
        /// </summary>
        public Rule CreateRuleByFiles(string[] files)
        {
            FileAnalyzer fa = new FileAnalyzer();
            return fa.AnalyzeFiles(files);
        }

        private Rule RecyclebinRule()
        {
            Rule rule = new Rule();
            rule.SetController(controller);
            rule.Description = "Delete files from Recycle bin when they are older than 2 weeks.";

            ConditionListAll cond = new ConditionListAll();
            rule.Condition = cond;

            return rule;
        }


        private Rule MoveOldDesktopFiles()
        {
            Rule rule = new Rule();
            rule.SetController(controller);
            rule.Description = "Example: Move unused files on Desktop to Desktop Archive folder";

            rule.WatchDirectories.Add(new WatchDirectory() { Path = KnownFolders.Desktop.Path });

            ConditionListAll allCondition = new ConditionListAll();
            rule.Condition = allCondition;

            rule.Actions.Add(new MoveFile() { TargetDirectory = Path.Combine(KnownFolders.Desktop.Path, "Desktop Archive") });

            return rule;
        }

        /// <summary>
        /// Groups the files in Downloads whose extension maps to no known type by a short letter
        /// pattern from their names. For each group it makes one rule that moves names containing
        /// the group's shared words into a Videos subfolder. Only top-level files are read.
        /// </summary>
        private List<Rule> VideoDownloads()
        {
            List<Rule> rules = new List<Rule>();

            string directory = KnownFolders.Downloads.Path;

            DirectoryInfo d = new DirectoryInfo(directory);
            List<string> files = new List<string>();

            foreach (FileInfo file in d.GetFiles())
            {
                // Hidden and system files are skipped; names are stored lowercased and without
                // their extension.
                if (!file.Attributes.HasFlag(FileAttributes.Hidden) && !file.Attributes.HasFlag(FileAttributes.System))
                {
                    var fileType = FileTypeMapping.GetFileType(file.Extension);
                    if (fileType == FileTypes.Unknown)
                    {
                        files.Add(Path.GetFileNameWithoutExtension(file.FullName).ToLower());
                    }
                }
            }

            Dictionary<string, List<string>> dirs = new Dictionary<string, List<string>>();
            foreach (var file in files)
            {
                // Builds a regex from the first six letters of the name, with each non-letter
                // before them turned into a dot, which matches any character. Example:
                // the.show.s01e02 reads t, h, e, then a dot for the dot, then s, h, o, and gives
                // the.sho.
                string startRegex = "";

                int regexLegth = 0;
                foreach (char c in file)
                {
                    if (Char.IsLetter(c))
                    {
                        startRegex = startRegex + c;
                        regexLegth++;
                    }
                    else if (regexLegth < 7)
                    {
                        startRegex = startRegex + ".";
                    }

                    if (regexLegth >= 6)
                    {
                        break;
                    }
                }

                // A name with fewer than six letters forms no pattern, and a pattern already
                // stored is not tested again.
                if (regexLegth >= 6 && !dirs.ContainsKey(startRegex))
                {
                    // The match is unanchored, so the pattern may hit anywhere in another name.
                    // The source name always matches itself, so a group needs at least one other
                    // name.
                    var matches = GetMatches(startRegex, files);
                    if (matches.Count > 1)
                    {
                        dirs.Add(startRegex, matches);
                    }
                }
            }

            foreach (KeyValuePair<string, List<string>> pair in dirs)
            {
                if (dirs.Count == 0)
                {
                    break;
                }

                // Words are taken from the group's first name only, using runs of two or more
                // letters, the same split as in FileAnalyzer.
                string fileName = pair.Value.First();
                List<string> segments = new List<string>();
                int segmentStart = 0, segmentLength = 0;
                for (int i = 0; i < fileName.Length; i++)
                {
                    char c = fileName[i];
                    if (Char.IsLetter(c))
                    {
                        if (segmentLength == 0)
                        {
                            segmentStart = i;
                        }

                        segmentLength++;
                    }
                    else
                    {
                        if (segmentLength > 1)
                        {
                            string newSegment = fileName.Substring(segmentStart, segmentLength).ToLower();
                            segments.Add(newSegment);
                        }
                        segmentLength = 0;
                    }
                }

                if (segmentLength > 1)
                {
                    segments.Add(fileName.Substring(segmentStart, segmentLength));
                }


                List<string> segmentsInAll = new List<string>();

                foreach (string segment in segments)
                {
                    bool containsAllfiles = true;
                    foreach (string s in pair.Value)
                    {
                        // This is a plain substring test, so a word also counts when it appears
                        // inside a longer word of another name.
                        if (!s.Contains(segment))
                        {
                            containsAllfiles = false;
                            break;
                        }
                    }
                    if (containsAllfiles)
                    {
                        segmentsInAll.Add(segment);
                    }
                }

                if (segmentsInAll.Count > 0)
                {
                    List<string> remainingSegments = new List<string>();

                    foreach (string seg in segmentsInAll)
                    {
                        // Keeps the shared words that contain a lowercase vowel for the folder
                        // name; if none does, all shared words are used. Example: the and show
                        // both pass.
                        if (Regex.IsMatch(seg, "[aoeui]"))
                        {
                            remainingSegments.Add(seg);
                        }
                    }

                    if (remainingSegments.Count == 0)
                    {
                        remainingSegments = segmentsInAll;
                    }

                    // The first word is capitalized and the rest are joined with spaces, so the
                    // and show give The show.
                    string dirName = "";
                    bool first = true;
                    foreach (var segment in remainingSegments)
                    {
                        if (first)
                        {
                            dirName = dirName + GetUpperFirst(segment);
                            first = false;
                        }
                        else
                        {
                            dirName = dirName + " " + segment;
                        }
                    }



                    Rule rule = new Rule();
                    rule.SetController(controller);
                    rule.Description = "Example: Move " + dirName + " from Downloads to Videos\\" + dirName;
                    // Watches only Downloads itself, not its subfolders.
                    rule.WatchDirectories.Add(new WatchDirectory() { Path = directory, WatchSubDirs = false });

                    ConditionListAll allCondition = new ConditionListAll();
                    // The conditions use every shared word, including any left out of the folder
                    // name by the vowel filter.
                    foreach (string segment in segmentsInAll)
                    {
                        allCondition.Conditions.Add(new TextVariableCondition()
                        {
                            VariableId = PredefinedVariables.FileNameId,
                            SearchText = segment,
                            ExpressionType = TextSearchExpressionType.CaseInsensitiveContainsString,

                        });
                    }

                    rule.Condition = allCondition;
                    // For the example above the target is the folder The show under Videos.
                    rule.Actions.Add(new MoveFile() { TargetDirectory = Path.Combine(KnownFolders.Videos.Path, dirName) });

                    rules.Add(rule);
                }
            }

            return rules;
        }



        /// <summary>
        /// Uppercases only the first character; empty input yields an empty string.
        /// </summary>
        private string GetUpperFirst(string input)
        {
            string output = "";

            if (input.Length > 0)
            {
                output = input[0].ToString().ToUpper();
            }
            if (input.Length > 1)
            {
                output = output + input.Substring(1);
            }

            return output;
        }

        /// <summary>
        /// Returns, in input order, each string in which the pattern matches anywhere.
        /// </summary>
        private List<string> GetMatches(string regexPattern, List<string> strings)
        {
            List<string> output = new List<string>();

            foreach (var s in strings)
            {
                if (Regex.IsMatch(s, regexPattern))
                {
                    output.Add(s);
                }
            }

            return output;
        }
    }
}
