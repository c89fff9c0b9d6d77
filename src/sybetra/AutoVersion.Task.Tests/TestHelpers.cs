using Microsoft.Build.Framework;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace AutoVersion.Task.Tests
{
    /// <summary>
    /// Build engine that records what the task logs, in place of MSBuild's.
    /// </summary>
    class RecordingBuildEngine : IBuildEngine
    {
        public List<string> Errors { get; } = new List<string>();
        public List<string> Warnings { get; } = new List<string>();

        /// <summary>
        /// Messages and custom events are dropped; tests check only errors and warnings.
        /// </summary>
        public void LogErrorEvent(BuildErrorEventArgs e) => Errors.Add(e.Message!);
        public void LogWarningEvent(BuildWarningEventArgs e) => Warnings.Add(e.Message!);
        public void LogMessageEvent(BuildMessageEventArgs e) { }
        public void LogCustomEvent(CustomBuildEventArgs e) { }
        public bool BuildProjectFile(string projectFileName, string[] targetNames, IDictionary globalProperties, IDictionary targetOutputs) => true;
        public bool ContinueOnError => false;
        public int LineNumberOfTaskNode => 0;
        public int ColumnNumberOfTaskNode => 0;
        public string ProjectFileOfTaskNode => "test.csproj";
    }

    /// <summary>
    /// Throwaway git repository in a temp folder whose name has a space, with commits at fixed dates.
    /// </summary>
    sealed class GitRepository : IDisposable
    {
        /// <summary>
        /// The space in the root path makes every git call depend on correct argument quoting.
        /// </summary>
        public string Root { get; } = Path.Combine(Path.GetTempPath(), "autoversion " + Guid.NewGuid().ToString("N"));

        public GitRepository()
        {
            Directory.CreateDirectory(Root);
            Git(null, "init", "-q");
        }

        /// <summary>Returns the full path of a folder of the repository, with the trailing separator that $(ProjectDir) has.</summary>
        public string Folder(string name) => Directory.CreateDirectory(Path.Combine(Root, name)).FullName + Path.DirectorySeparatorChar;

        /// <summary>Changes a file under <paramref name="folder"/> without committing it.</summary>
        public void Change(string folder) => File.AppendAllText(Path.Combine(Folder(folder), "file.txt"), Guid.NewGuid() + "\n");

        /// <summary>
        /// The file is changed first so git always has something to commit; otherwise the commit
        /// exits non-zero and Git throws. Setting the identity with -c lets commits work without a
        /// global git configuration.
        /// </summary>
        public void Commit(string folder, string isoDate)
        {
            Change(folder);
            Git(null, "add", "-A");
            Git(isoDate, "-c", "user.name=Test", "-c", "user.email=test@example.com", "commit", "-q", "-m", "change " + folder);
        }

        void Git(string? date, params string[] arguments)
        {
            var start = new ProcessStartInfo("git") { WorkingDirectory = Root, RedirectStandardError = true };
            foreach (var argument in arguments)
            {
                // ArgumentList passes each argument as is, so paths with spaces need no manual
                // quoting.
                start.ArgumentList.Add(argument);
            }
            if (date != null)
            {
                // Setting both dates fixes the committer time (%ct), which the last-commit-time
                // mode reads.
                start.Environment["GIT_AUTHOR_DATE"] = date;
                start.Environment["GIT_COMMITTER_DATE"] = date;
            }
            using var process = Process.Start(start)!;
            // Standard error is read to the end before waiting, so a full pipe can't block git
            // before it exits.
            var error = process.StandardError.ReadToEnd();
            process.WaitForExit();
            if (process.ExitCode != 0)
            {
                throw new InvalidOperationException($"git {string.Join(" ", arguments)}: {error}");
            }
        }

        public void Dispose() => Directory.Delete(Root, true);
    }
}
