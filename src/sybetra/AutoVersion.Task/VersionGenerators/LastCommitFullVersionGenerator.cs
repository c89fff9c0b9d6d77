/*
 * Picks the time for the full yyyy.Mddd.HMM version from git: the committer time of the newest
 * commit touching the project or extra paths, or the current UTC time when working-tree tracking
 * is on and those paths have uncommitted changes. A failed or unparsable git log ends the attempt
 * with a logged warning, so the task falls back to its default version.
 */
using Microsoft.Build.Utilities;
using System;
using System.Linq;

namespace AutoVersion.Task.VersionGenerators
{
    class LastCommitFullVersionGenerator : BaseTimeBasedFullVersionGenerator
    {
        public LastCommitFullVersionGenerator(
            string projectPath,
            string[] additionalPaths,
            TaskLoggingHelper log,
            GitRunner gitRunner,
            bool trackWorkingTree)
            : base(log, gitRunner)
        {
            ProjectPath = projectPath;
            AdditionalPaths = additionalPaths;
            TrackWorkingTree = trackWorkingTree;
        }

        private string ProjectPath { get; }
        private string[] AdditionalPaths { get; }

        private bool TrackWorkingTree { get; }

        protected override bool TryGetDateTime(out DateTime dateTime)
        {
            dateTime = default;

            // Checked before git log, so a dirty tree skips the log call entirely.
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
            // %ct is seconds since the Unix epoch, so adding them to 1970-01-01 gives the commit
            // time in UTC.
            dateTime = new DateTime(1970, 1, 1).AddSeconds(timeStamp);
            return true;
        }

        private bool TryGetLastCommitTimeStamp(out long timeStamp)
        {
            // -1 keeps only the newest matching commit, so the output is a single timestamp.
            if (!GitRunner.TryRunCommand("log --pretty=\"format:%ct\" -1 -- " + GitRunner.QuoteArgument(ProjectPath) + " " + String.Join(" ", AdditionalPaths.Select(s => GitRunner.QuoteArgument(s))),
                                        ProjectPath, out var result, out var error))
            {
                timeStamp = 0;
                Log.LogWarning($"Can't get last commits time. Check if git is in PATH enviroment variable and {ProjectPath} is git repo: {error}");
                return false;
            }
            // Empty output, when no commit touches the paths, fails this parse and so ends the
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
