/*
 * Carries out one request that the shell extension wrote to ShellExtCommand.dat in the
 * configuration folder. The text is split on semicolons: the first section names the command and
 * the later sections carry a rule id and/or paths. The matching handler either runs a copy of an
 * existing rule once or opens the main window on a new rule. The file is deleted only after a
 * recognized command has been handled.
 */
using FileJugglerCore;
using FileJugglerCore.Conditions;
using FileJugglerCore.Monitor;
using System;
using System.IO;
using System.Windows;

namespace FileJuggler
{
    public static class ShellExtensionCommands
    {
        /// <summary>
        /// Set by RunShellExtensionCommands; DeleteCommandFile relies on it, so deletion must come
        /// after that assignment.
        /// </summary>
        private static String commandFile;

        /// <summary>Runs the command the shell extension left; false when none was left.</summary>
        public static bool RunShellExtensionCommands()
        {
            commandFile = Path.Combine(CoreConfig.Instance.ConfigurationPath, "ShellExtCommand.dat");

            if (!File.Exists(commandFile))
            {
                return false;
            }

            string content = File.ReadAllText(commandFile);

            if (String.IsNullOrWhiteSpace(content))
            {
                return false;
            }

            // Trailing semicolons are dropped first so that Split yields no empty last section.
            // Example: RunRule;X;C:\a; becomes RunRule, X, C:\a.
            content = content.TrimEnd(';');
            string[] commandSections = content.Split(';');

            if (commandSections.Length < 1)
            {
                return false;
            }

            // Each command requires a minimum number of sections; otherwise the next test runs. An
            // unknown or too-short command returns false and leaves the file in place.
            if (commandSections[0] == "RunRule" && commandSections.Length >= 3)
            {
                RunRuleInFolder(commandSections);
                DeleteCommandFile();
                return true;
            }

            if (commandSections[0] == "CreateRule" && commandSections.Length >= 2)
            {
                CreateRuleHere(commandSections);
                DeleteCommandFile();
                return true;
            }

            if (commandSections[0] == "CreateRuleFromFiles" && commandSections.Length >= 2)
            {
                CreateRuleFromFiles(commandSections);
                DeleteCommandFile();
                return true;
            }

            if (commandSections[0] == "RunRuleOnFiles" && commandSections.Length >= 3)
            {
                RunRuleOnFiles(commandSections);
                DeleteCommandFile();
                return true;
            }
            return false;
        }

        private static void DeleteCommandFile()
        {
            try
            {
                // Any failure to delete is swallowed, so the command is still reported as handled.
                File.Delete(commandFile);
            }
            catch
            { }
        }

        private static void RunRuleInFolder(string[] command)
        {
            // Finds the rule whose RuleId text equals section 1 and runs a copy once over the
            // top-level files of each later section that names an existing directory. The copy
            // gets no watch folders and a fresh id, and is not added to the controller. Only the
            // first matching rule is used; with no match nothing runs.
            foreach (var rule in ((App)Application.Current).Controller.Rules)
            {
                if (rule.RuleId.ToString() == command[1])
                {
                    Rule newRule = (Rule)rule.Clone();
                    newRule.WatchDirectories.Clear();
                    newRule.RuleId = Guid.NewGuid();

                    for (int i = 2; i < command.Length; i++)
                    {
                        String dir = command[i];
                        if (Directory.Exists(dir))
                        {
                            string[] files = Directory.GetFiles(dir);
                            newRule.RunOnce(files);
                        }
                    }
                    break;
                }
            }
        }

        private static void CreateRuleHere(string[] command)
        {
            // Makes a blank rule that watches every listed folder that exists and has an empty
            // ConditionListAll. It is registered through the main window's view model, and the
            // window is brought forward on it.
            Rule rule = new Rule();

            for (int i = 1; i < command.Length; i++)
            {
                String dir = command[i];
                if (Directory.Exists(dir))
                {
                    rule.WatchDirectories.Add(new WatchDirectory() { Path = dir });
                }
            }
            rule.Description = "New Rule";
            rule.Condition = new ConditionListAll();


            MainWindow main = (((App)Application.Current).MainWindow as MainWindow);

            main.controllerViewModel.AddRule(rule);

            main.Show();
            main.ShowRule(rule);
            main.Activate();
        }

        private static void CreateRuleFromFiles(string[] command)
        {
            DefaultRules.RuleCreator rc = new DefaultRules.RuleCreator();
            // Section 0 is the command, so the paths start at index 1.
            String[] files = new string[command.Length - 1];
            for (int i = 1; i < command.Length; i++)
            {
                files[i - 1] = command[i];
            }

            // A null result means FileAnalyzer found no conditions; the fallback below still
            // creates a rule.
            Rule rule = rc.CreateRuleByFiles(files);

            MainWindow main = (((App)Application.Current).MainWindow as MainWindow);

            if (rule != null)
            {
                rule.Description = "New Rule";
                main.controllerViewModel.AddRule(rule);

                main.Show();
                main.ShowRule(rule);
                main.Activate();
            }
            else
            {
                rule = new Rule();
                // The fallback watches the first file's folder when that folder exists;
                // GetDirectoryName yields null for a root path, hence the null check.
                string folder = Path.GetDirectoryName(files[0]);
                if (folder != null && Directory.Exists(folder))
                {
                    rule.WatchDirectories.Add(new WatchDirectory() { Path = folder });
                }

                rule.Description = "New Rule";
                rule.Condition = new ConditionListAll();

                main.controllerViewModel.AddRule(rule);

                main.Show();
                main.ShowRule(rule);
                main.Activate();

                // Shown after the window has been opened on the blank rule.
                MessageBox.Show("File Juggler could not find a matching set of conditions for the selected files.");
            }
        }

        private static void RunRuleOnFiles(string[] command)
        {
            // Works like RunRuleInFolder, but runs the copy once on the exact paths from section 2
            // onward instead of on a folder's contents.
            foreach (var rule in ((App)Application.Current).Controller.Rules)
            {
                if (rule.RuleId.ToString() == command[1])
                {
                    String[] files = new string[command.Length - 2];
                    for (int i = 2; i < command.Length; i++)
                    {
                        files[i - 2] = command[i];
                    }

                    Rule newRule = (Rule)rule.Clone();
                    newRule.WatchDirectories.Clear();
                    newRule.RuleId = Guid.NewGuid();

                    newRule.RunOnce(files);
                    break;
                }
            }
        }
    }
}
