/*
 * Feeds the clock at build time into the shared yyyy.Mddd.HMM formatting, without consulting git.
 */
using Microsoft.Build.Utilities;
using System;

namespace AutoVersion.Task.VersionGenerators
{
    class CurrentTimeFullVersionGenerator : BaseTimeBasedFullVersionGenerator
    {
        public CurrentTimeFullVersionGenerator(TaskLoggingHelper log, GitRunner gitRunner) : base(log, gitRunner)
        {
        }

        protected override bool TryGetDateTime(out DateTime timeStamp)
        {
            // Local time, whereas the commit-based generators work in UTC.
            timeStamp = DateTime.Now;
            return true;
        }
    }
}
