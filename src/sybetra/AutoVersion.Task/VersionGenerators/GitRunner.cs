/*
 * Runs git as a child process and reports success only when git writes nothing to stderr, plus
 * helpers built on it: quoting arguments for the command line and checking paths for uncommitted
 * changes with git status. The logger is optional; without it, launch exceptions are still turned
 * into a false result but not logged. TryRunCommand and DirectoryHasChanges are virtual, so a
 * subclass can replace the process call.
 */
using Microsoft.Build.Utilities;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace AutoVersion.Task.VersionGenerators
{
    class GitRunner
    {
        protected TaskLoggingHelper? _log;

        public GitRunner()
        {
        }

        public GitRunner(TaskLoggingHelper log) : this()
        {
            _log = log;
        }

        /// <summary>
        /// Wraps the value in double quotes so it reaches git as one argument. Backslashes are
        /// doubled only before a quote or the closing quote. Example: C:\dir\ becomes "C:\dir\\". A
        /// null value becomes "".
        /// </summary>
        public static string QuoteArgument(string value)
        {
            var builder = new StringBuilder("\"");
            var backslashes = 0;
            foreach (var ch in value ?? String.Empty)
            {
                if (ch == '\\')
                {
                    backslashes++;
                    continue;
                }
                // A run of backslashes before a quote is doubled plus one so the quote stays
                // literal; before any other character the run is copied unchanged.
                builder.Append('\\', ch == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                builder.Append(ch);
            }
            // Trailing backslashes are doubled so the last one cannot escape the closing quote.
            builder.Append('\\', backslashes * 2);
            builder.Append('"');
            return builder.ToString();
        }

        /// <summary>
        /// True only when git status succeeds and lists at least one changed or untracked file
        /// under the path; any git failure reads as no changes.
        /// </summary>
        public virtual bool DirectoryHasChanges(string projectPath)
            => TryRunCommand($"status --porcelain -- {QuoteArgument(projectPath)}", projectPath, out var result, out var error) && !String.IsNullOrWhiteSpace(result);

        /// <summary>
        /// Stops at the first path with changes, starting with the base path.
        /// </summary>
        public bool DirectoriesHaveChanges(string baseProjectPath, params string[] projectPaths)
            => DirectoryHasChanges(baseProjectPath) || DirectoriesHaveChanges(projectPaths);

        public bool DirectoriesHaveChanges(params string[] projectPaths)
        {
            foreach (var project in projectPaths)
            {
                if (DirectoryHasChanges(project)) return true;
            }
            return false;
        }

        /// <summary>
        /// Success means stderr was empty or whitespace; the exit code is not read. Stdout is read
        /// fully before stderr.
        /// </summary>
        public virtual bool TryRunCommand(string command, string workingDir, [NotNull] out string result, [NotNull] out string error)
        {
            try
            {
                var process = new Process();
                process.StartInfo.FileName = "git";
                process.StartInfo.Arguments = command;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.WorkingDirectory = workingDir;
                process.Start();
                result = process.StandardOutput.ReadToEnd();
                error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                return String.IsNullOrWhiteSpace(error);
            }
            catch (Exception ex)
            {
                result = "";
                error = ex.Message;
                // Only exceptions are logged here, such as git not being found; stderr failures
                // are left to the caller to report.
                _log?.LogError($"Running git command 'git {command}' finished with exception. Check if 'git' is in PATH enviroment variable.\r\n{ex.GetType()}: {ex.Message}");
                return false;
            }
        }
    }
}
