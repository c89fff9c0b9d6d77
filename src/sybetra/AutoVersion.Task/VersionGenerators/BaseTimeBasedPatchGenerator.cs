/*
 * Base for generators whose patch number is a time span cut into fixed periods. A subclass
 * supplies whole seconds since its reference point through GetTimeStamp; TryGetVersion validates
 * the settings, then splits those seconds into a patch made of whole periods and a prerelease made
 * of the remainder.
 */
using Microsoft.Build.Utilities;
using System;
using System.Diagnostics.CodeAnalysis;

namespace AutoVersion.Task.VersionGenerators
{
    abstract class BaseTimeBasedPatchGenerator : IVersionGenerator
    {
        private int VersionMajor { get; }
        private int VersionMinor { get; }
        private int IncrementVersionPeriod { get; }
        protected TaskLoggingHelper Log { get; }
        protected GitRunner GitRunner { get; }

        public BaseTimeBasedPatchGenerator(
            int versionMajor,
            int versionMinor,
            int incrementVersionPeriod,
            TaskLoggingHelper log,
            GitRunner gitRunner)
        {
            VersionMajor = versionMajor;
            VersionMinor = versionMinor;
            IncrementVersionPeriod = incrementVersionPeriod;
            Log = log;
            GitRunner = gitRunner;
        }

        /// <summary>
        /// Returns seconds elapsed since the subclass's reference date; on false the subclass has
        /// already logged why.
        /// </summary>
        protected abstract bool GetTimeStamp(out long timeStamp);

        public bool TryGetVersion([NotNullWhen(true)] out string? version, [NotNullWhen(true)] out string? prerelease)
        {
            version = null;
            prerelease = null;
            // Settings are checked before GetTimeStamp, so bad values fail without starting a git
            // process.
            if (VersionMajor <= 0)
            {
                Log.LogWarning($"{nameof(VersionMajor)} should be greater than zero");
                return false;
            }
            if (IncrementVersionPeriod <= 0)
            {
                Log.LogWarning($"{nameof(IncrementVersionPeriod)} should be greater than zero");
                return false;
            }
            if (!GetTimeStamp(out var timeStamp))
            {
                return false;
            }

            // Example: 100000 seconds with a period of 3600 gives patch 27 and prerelease 2800
            // (100000 - 27*3600). A timestamp before the reference date is negative, and C#
            // division truncates toward zero, so patch and remainder then come out negative.
            var artifactsCount = timeStamp / IncrementVersionPeriod;
            // A patch must fit UInt16.MaxValue (65535), the largest value a version component may
            // hold here.
            if (artifactsCount > UInt16.MaxValue)
            {
                Log.LogError($"Can't Generate valid patch number. Set different reference date or chenge generation mode");
                return false;
            }

            version = $"{VersionMajor}.{VersionMinor}.{artifactsCount}";

            prerelease = (timeStamp % IncrementVersionPeriod).ToString();
            return true;
        }
    }
}
