/*
 * Builds the shell call: cmd.exe /c on Windows, /bin/sh -c elsewhere. The command runs in the
 * file's folder and is waited for. Stderr and non-zero exit codes are logged as warnings.
 */
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using FileJugglerCore.Log;

namespace FileJugglerCore.Actions
{
    /// <summary>Runs Command (with variables) through the command shell and logs its output.</summary>
    public class RunCommand : Action
    {
        public string Command { get; set; }

        public override string Run(RuleFileInformation file, IFileJugglerLogger logger)
        {
            string command = file.ReplaceVariables(Command);
            bool windows = RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
            // For /bin/sh the command is wrapped in double quotes, with inner quotes escaped, so
            // that -c receives it as one argument.
            var startInfo = new ProcessStartInfo(windows ? "cmd.exe" : "/bin/sh", (windows ? "/c " : "-c ") + (windows ? command : "\"" + command.Replace("\"", "\\\"") + "\""))
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = file.FileInfo.DirectoryName,
            };
            logger.Information("Running command {command}", command);
            using (var process = Process.Start(startInfo))
            {
                // Stderr is read asynchronously while stdout is drained, so a full pipe on either
                // side can't stall the process.
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (output.Trim().Length > 0) logger.Information("Command output: {output}", output.Trim());
                if (error.Result.Trim().Length > 0) logger.Warning("Command error output: {output}", error.Result.Trim());
                if (process.ExitCode != 0) logger.Warning("Command exited with code {exitCode}", process.ExitCode);
            }
            // The command may have moved or deleted the file, so null tells later actions it is
            // gone.
            return File.Exists(file.FullName) ? file.FullName : null;
        }
    }
}
