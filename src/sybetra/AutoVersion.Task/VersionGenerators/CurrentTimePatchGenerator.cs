/*
 * Supplies the base patch generator with whole seconds from the reference date to now, so the
 * patch advances every IncrementVersionPeriod seconds without touching git.
 */
using Microsoft.Build.Utilities;
using System;

namespace AutoVersion.Task.VersionGenerators
{
    class CurrentTimePatchGenerator : BaseTimeBasedPatchGenerator
    {
        private DateTime ReferenceDate { get; }

        public CurrentTimePatchGenerator(
            DateTime referenceDate,
            int versionMajor,
            int versionMinor,
            int increaseVersionPeriod,
            TaskLoggingHelper log, 
            GitRunner gitRunner)
            : base(versionMajor, versionMinor, increaseVersionPeriod, log, gitRunner)
        {
            ReferenceDate = referenceDate;
        }

        protected override bool GetTimeStamp(out long timeStamp)
        {
            // The subtraction ignores DateTimeKind, and the cast drops fractional seconds by
            // truncating toward zero.
            timeStamp = (long)(DateTime.UtcNow - ReferenceDate).TotalSeconds;
            return true;
        }
    }
}
