/*
 * Supplies the base patch generator with the seconds between the reference date and the newest
 * commit on the project or extra paths, so the patch moves only when those paths get a commit.
 * With working-tree tracking on and uncommitted changes present, the current UTC time is used
 * instead, giving a newer patch and prerelease for edited trees. Timestamps come from git log's
 * committer time; failures are logged as warnings and end the attempt.
 */
using Microsoft.Build.Utilities;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;

namespace AutoVersion.Task.VersionGenerators
{
    class LastCommitTimePatchGenerator : BaseTimeBasedPatchGenerator
    {
        public LastCommitTimePatchGenerator(
            DateTime referenceDate,
            string projectPath,
            string[] additionalPaths,
            int versionMajor,
            int versionMinor,
            int increaseVersionPeriod,
            TaskLoggingHelper log,
            GitRunner gitRunner,
            bool trackWorkingTree)
            : base(versionMajor, versionMinor, increaseVersionPeriod, log, gitRunner)
        {
            ReferenceDate = referenceDate;
            ProjectPath = projectPath;
            AdditionalPaths = additionalPaths;
            TrackWorkingTree = trackWorkingTree;
        }

        private DateTime ReferenceDate { get; }
        private string ProjectPath { get; }
        private string[] AdditionalPaths { get; }

        private bool TrackWorkingTree { get; }

        protected override bool GetTimeStamp(out long timeStamp)
        {
            timeStamp = 0;
            if (!TryGetDateTime(out var dateTime))
            {
                return false;
            }
            // Dividing ticks truncates toward zero, and the subtraction ignores DateTimeKind.
            // Example: with a period of 86400 and a commit 10 days and 1 hour after the reference
            // date, this gives 867600, so the base yields patch 10 and prerelease 3600.
            timeStamp = (dateTime - ReferenceDate).Ticks / TimeSpan.TicksPerSecond;
            return true;
        }

        private bool TryGetDateTime(out DateTime dateTime)
        {
            dateTime = default;

            // Checked before git log, so a dirty tree skips the log call.
            if (TrackWorkingTree && GitRunner.DirectoriesHaveChanges(ProjectPath, AdditionalPaths))
            {
                Log.LogMessage($"Directory {ProjectPath} has uncommited changes. Use current time");
                dateTime = DateTime.UtcNow;
                return true;
            }

            if (!TryGetLastCommitTimeStamp(out var timeStamp))
            {
                return false;
            }
            // Adds Unix seconds to the epoch, giving the commit time in UTC.
            dateTime = new DateTime(1970, 1, 1).AddSeconds(timeStamp);
            return true;
        }

        private bool TryGetLastCommitTimeStamp(out long timeStamp)
        {
            // -1 keeps only the newest commit touching the quoted project or extra paths.
            if (!GitRunner.TryRunCommand("log --pretty=\"format:%ct\" -1 -- " + GitRunner.QuoteArgument(ProjectPath) + " " + String.Join(" ", AdditionalPaths.Select(s => GitRunner.QuoteArgument(s))),
                                         ProjectPath, out var result, out var error))
            {
                timeStamp = 0;
                Log.LogWarning($"Can't get last commits time. Check if git is in PATH enviroment variable and {ProjectPath} is git repo: {error}");
                return false;
            }
            // Empty output, when no commit touches the paths, fails the parse and ends the
            // attempt.
            if (!Int64.TryParse(result, out timeStamp))
            {
                Log.LogWarning($"Can't parse last commit time: {result}");
                return false;
            }
            return true;
        }
    }
}
