using Microsoft.Build.Utilities;
using System;
using System.Diagnostics.CodeAnalysis;

namespace AutoVersion.Task.VersionGenerators
{
    /// <summary>
    /// Builds the whole version from one timestamp, so VersionMajor and VersionMinor play no part.
    /// </summary>
    abstract class BaseTimeBasedFullVersionGenerator : IVersionGenerator
    {
        protected TaskLoggingHelper Log { get; }
        protected GitRunner GitRunner { get; }


        protected BaseTimeBasedFullVersionGenerator(TaskLoggingHelper log, GitRunner gitRunner)
        {
            Log = log;
            GitRunner = gitRunner;
        }


        public bool TryGetVersion([NotNullWhen(true)] out string? version, [NotNullWhen(true)] out string? prerelease)
        {
            version = null;
            prerelease = null;
            if (!TryGetDateTime(out var time))
            {
                return false;
            }

            // version format: yyyy.Mddd.HMM
            version = $"{time.Year}.{time.Month}{time.Day:000}.{time.Hour}{time.Minute:00}";

            // prerelease:
            // It is possible that two builds have the same version due to the lack of git commits
            // Therefore, we make version to differ at least by seconds
            prerelease = time.Second.ToString();
            return true;
        }


        protected abstract bool TryGetDateTime(out DateTime timeStamp);
    }
}
