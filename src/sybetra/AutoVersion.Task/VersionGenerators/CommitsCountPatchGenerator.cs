/*
 * Builds a MAJOR.MINOR.PATCH version whose patch is the number of git commits since the reference
 * date touching the project or extra paths, plus a fixed offset. With working-tree tracking on,
 * uncommitted changes under those paths count as one more commit, so an edited tree gets a
 * different version than its last commit. The prerelease is the raw count before the offset is
 * added. git runs through the shared GitRunner: once for the log and, when tracking, up to once
 * per path for status.
 */
using Microsoft.Build.Utilities;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;

namespace AutoVersion.Task.VersionGenerators
{
    class CommitsCountPatchGenerator : IVersionGenerator
    {
        public CommitsCountPatchGenerator(DateTime referenceDate, string projectPath, string[] additionalPaths, int addToCommitsCount, int versionMajor, int versionMinor, TaskLoggingHelper log, GitRunner gitRunner, bool trackWorkingTree)
        {
            ReferenceDate = referenceDate;
            ProjectPath = projectPath;
            AdditionalPaths = additionalPaths;
            AddToCommitsCount = addToCommitsCount;
            VersionMajor = versionMajor;
            VersionMinor = versionMinor;
            Log = log;
            GitRunner = gitRunner;
            TrackWorkingTree = trackWorkingTree;
        }

        private DateTime ReferenceDate { get; }
        private string ProjectPath { get; }
        private string[] AdditionalPaths { get; }
        private int AddToCommitsCount { get; }
        private int VersionMajor { get; }
        private int VersionMinor { get; }
        private TaskLoggingHelper Log { get; }
        private GitRunner GitRunner { get; }
        private bool TrackWorkingTree { get; }

        public bool TryGetVersion([NotNullWhen(true)] out string? version, [NotNullWhen(true)] out string? prerelease)
        {
            version = null;
            prerelease = null;

            if (VersionMajor <= 0)
            {
                Log.LogWarning($"{nameof(VersionMajor)} should be greater than zero");
                return false;
            }
            // A git failure is already logged inside TryGetCommitsCount, so nothing is logged
            // here.
            if (!TryGetCommitsCount(out var commitsCount))
            {
                return false;
            }

            // Runs after counting, so git log always runs first; a dirty tree raises both patch
            // and prerelease by one.
            if (TrackWorkingTree && GitRunner.DirectoriesHaveChanges(ProjectPath, AdditionalPaths))
            {
                commitsCount += 1;
            }

            // Logs an error when the patch would exceed 65535 but does not return, so the version
            // below is still built and the method returns true.
            if (commitsCount + AddToCommitsCount > UInt16.MaxValue)
            {
                Log.LogError($"Can't generate valid patch version. Set different ReferenceDate or AddToCommitsCount");
            }

            // Example: 41 commits, a dirty tree with tracking on, AddToCommitsCount 100, major 1
            // and minor 2 give version 1.2.142 and prerelease 42.
            version = $"{VersionMajor}.{VersionMinor}.{commitsCount + AddToCommitsCount}";

            // Differ version if there are changes in working tree
            prerelease = commitsCount.ToString();

            return true;
        }

        /// <summary>
        /// Sets commitsCount to the number of matching commits; false only when git cannot start or
        /// writes to stderr.
        /// </summary>
        private bool TryGetCommitsCount(out int commitsCount)
        {
            commitsCount = 0;

            // Asks git log for one committer-timestamp line per commit since the reference date,
            // limited to the quoted project and extra paths after "--". The date is formatted by
            // DateTime.ToString under the current culture.
            if (!GitRunner.TryRunCommand($"log --pretty=\"format:%ct\" --since=\"{ReferenceDate}\" -- {GitRunner.QuoteArgument(ProjectPath)} {String.Join(" ", AdditionalPaths.Select(s => GitRunner.QuoteArgument(s)))}",
                                         ProjectPath, out var result, out var error))
            {
                Log.LogWarning($"Can't get commits count. Check if git is in PATH enviroment variable and {ProjectPath} is git repo: {error}");
                return false;
            }

            // Empty or whitespace-only output is read as no matching commits, a success with count
            // zero.
            if (String.IsNullOrWhiteSpace(result))
            {
                commitsCount = 0;
            }
            else
            {
                // The "format:" style puts a newline between entries but none after the last, so
                // lines equal newlines plus one; three timestamps hold two newlines and count 3.
                commitsCount = 1 + result.Count(ch => ch == '\n'); // count ch == '\n' + 1
            }
            return true;
        }
    }
}
