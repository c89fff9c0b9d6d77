/*
 * Maps a parsed generation mode to the generator that implements it, passing each generator only
 * the settings its mode uses. The task parses the mode, builds one GitRunner and hands it here,
 * then asks the returned generator once for a version and prerelease string. The commit-based
 * modes get the project path, the extra paths and the working-tree flag; the two current-time
 * modes get none of these.
 */
using AutoVersion.Task.VersionGenerators;
using Microsoft.Build.Utilities;
using System;

namespace AutoVersion.Task
{
    class VersionGeneratorFactory
    {
        public static IVersionGenerator GetVersionGenerator(
            VersionGenerationMode mode,
            int versionMajor,
            int versionMinor,
            int versionIncrementPeriod,
            int addToCommitsCount,
            DateTime referenceDate,
            string projectPath,
            TaskLoggingHelper log,
            GitRunner gitRunner,
            string[] additionalPaths,
            bool trackWorkingTree)
        {
            switch (mode)
            {
                case VersionGenerationMode.LastCommitTimePatch:
                    return new LastCommitTimePatchGenerator(referenceDate, projectPath, additionalPaths,
                                                            versionMajor, versionMinor, versionIncrementPeriod,
                                                            log, gitRunner, trackWorkingTree);
                case VersionGenerationMode.CurrentTimePatch:
                    // Uses no git paths: the patch counts seconds from the reference date to now.
                    return new CurrentTimePatchGenerator(referenceDate, versionMajor, versionMinor, versionIncrementPeriod, log, gitRunner);
                case VersionGenerationMode.CommitsCountPatch:
                    // AddToCommitsCount is passed only to this generator; every other mode ignores
                    // it.
                    return new CommitsCountPatchGenerator(referenceDate, projectPath, additionalPaths, addToCommitsCount,
                                                          versionMajor, versionMinor,
                                                          log, gitRunner, trackWorkingTree);
                case VersionGenerationMode.LastCommitTimeFullVersion:
                    return new LastCommitFullVersionGenerator(projectPath, additionalPaths, log, gitRunner, trackWorkingTree);
                case VersionGenerationMode.CurrentTimeTimeFullVersion:
                    // Needs only logging and the runner, since the version comes from the local
                    // clock alone.
                    return new CurrentTimeFullVersionGenerator(log, gitRunner);
            }
            // Reached for any value outside the named members; Enum.TryParse in the task accepts
            // numeric strings, so a mode of "7" lands here as an exception.
            throw new NotSupportedException($"Version generation mode {mode} not supported");
        }
    }
}
