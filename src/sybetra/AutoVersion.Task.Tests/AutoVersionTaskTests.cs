/*
 * Tests for the MSBuild task that works out a version number, each run against its own temporary
 * git repository whose commits carry fixed dates. Each test builds a task through CreateTask, adds
 * commits or working-tree changes, then calls Execute and checks VersionOutput, PrereleaseOutput
 * and what the recording engine captured. Most dates fall after the default reference date, so
 * expected patches can be counted by hand.
 */
using Microsoft.Build.Utilities;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

namespace AutoVersion.Task.Tests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets a fresh repository and engine,
    /// and Dispose deletes the repository's folder.
    /// </summary>
    public class AutoVersionTaskTests : IDisposable
    {
        readonly GitRepository _repository = new GitRepository();
        readonly RecordingBuildEngine _engine = new RecordingBuildEngine();

        public void Dispose() => _repository.Dispose();

        /// <summary>
        /// The defaults give one-hour periods counted from 1 January 2026, and a fallback
        /// CurrentVersion of "9.9.9" that the ungeneratable-version test expects back.
        /// </summary>
        AutoVersionTask CreateTask(string mode, string projectPath) => new AutoVersionTask
        {
            BuildEngine = _engine,
            VersionGenerationMode = mode,
            ProjectPath = projectPath,
            VersionMajor = 2,
            VersionMinor = 3,
            ReferenceDate = "1/1/2026",
            IncrementVersionPeriod = 3600,
            CurrentVersion = "9.9.9",
        };

        /// <summary>
        /// Takes the third dot-separated part of the version as the patch, so "2.3.27" gives 27.
        /// </summary>
        static int Patch(AutoVersionTask task) => int.Parse(task.VersionOutput!.Split('.')[2]);

        /// <summary>
        /// Whole hours elapsed in UTC since the default reference date, truncated toward zero.
        /// </summary>
        static int HoursSince2026() => (int)((DateTime.UtcNow - new DateTime(2026, 1, 1)).TotalSeconds / 3600);

        /// <summary>
        /// 03:00:30 on 2 January is 27 hours and 30 seconds after the reference date, so the patch
        /// is 27 and the prerelease is 30. In the full-version mode, 05:06:07 on 4 March gives year
        /// 2026, "3004" for month and day, "506" for hour and minute, and prerelease 7.
        /// </summary>
        [Theory]
        [InlineData("LastCommitTimePatch", "2026-01-02T03:00:30Z", "2.3.27", "30")]
        [InlineData("LastCommitTimeFullVersion", "2026-03-04T05:06:07Z", "2026.3004.506", "7")]
        public void LastCommitTimeModes_AreTheLastCommitTime(string mode, string commitDate, string version, string prerelease)
        {
            var project = _repository.Folder("proj");
            _repository.Commit("proj", commitDate);
            var task = CreateTask(mode, project);

            Assert.True(task.Execute());

            Assert.Equal(version, task.VersionOutput);
            Assert.Equal(prerelease, task.PrereleaseOutput);
        }

        [Fact]
        public void CurrentTimePatch_CountsPeriodsFromReferenceDateToNow()
        {
            var task = CreateTask("CurrentTimePatch", _repository.Folder("proj"));
            // The reference date is midnight two days back, so the elapsed time is between 48 and
            // 72 hours.
            task.ReferenceDate = DateTime.UtcNow.AddDays(-2).ToString("M/d/yyyy", CultureInfo.InvariantCulture);

            Assert.True(task.Execute());

            Assert.InRange(Patch(task), 48, 72);
            Assert.StartsWith("2.3.", task.VersionOutput);
        }

        [Fact]
        public void CommitsCountPatch_CountsProjectCommitsSinceReferenceDate()
        {
            // The December commit is before the reference date and the "other" commit is outside
            // the project, so two commits count, plus 10 from AddToCommitsCount, which gives patch
            // 12.
            var project = _repository.Folder("proj");
            _repository.Commit("proj", "2025-12-01T12:00:00Z");
            _repository.Commit("proj", "2026-02-01T12:00:00Z");
            _repository.Commit("other", "2026-02-15T12:00:00Z");
            _repository.Commit("proj", "2026-03-01T12:00:00Z");
            var task = CreateTask("CommitsCountPatch", project);
            task.AddToCommitsCount = 10;

            Assert.True(task.Execute());

            Assert.Equal("2.3.12", task.VersionOutput);
            Assert.Equal("2", task.PrereleaseOutput);
        }

        [Fact]
        public void CurrentTimeTimeFullVersion_IsTheCurrentTime()
        {
            var task = CreateTask("CurrentTimeTimeFullVersion", _repository.Folder("proj"));

            Assert.True(task.Execute());

            // A month and two-digit day give four or five digits, and an hour and two-digit minute
            // give three or four.
            Assert.Matches($@"^{DateTime.Now.Year}\.\d{{4,5}}\.\d{{3,4}}$", task.VersionOutput);
            Assert.InRange(int.Parse(task.PrereleaseOutput!), 0, 59);
        }

        [Fact]
        public void UnknownMode_FailsWithError()
        {
            var task = CreateTask("NextMajor", _repository.Folder("proj"));

            Assert.False(task.Execute());

            Assert.Contains("NextMajor", Assert.Single(_engine.Errors));
        }

        [Fact]
        public void UnparsableReferenceDate_FailsWithWarning()
        {
            var task = CreateTask("CurrentTimePatch", _repository.Folder("proj"));
            task.ReferenceDate = "2026-13-45";

            Assert.False(task.Execute());

            Assert.Contains("ReferenceDate", Assert.Single(_engine.Warnings));
            Assert.Null(task.VersionOutput);
        }

        [Theory]
        [InlineData("LastCommitTimePatch", 2, 3600, "1/1/2026", true, "git repo")]
        [InlineData("CommitsCountPatch", 2, 3600, "1/1/2026", true, "git repo")]
        [InlineData("CommitsCountPatch", 0, 3600, "1/1/2026", false, "VersionMajor")]
        [InlineData("CurrentTimePatch", 0, 3600, "1/1/2026", false, "VersionMajor")]
        [InlineData("CurrentTimePatch", 2, 0, "1/1/2026", false, "IncrementVersionPeriod")]
        [InlineData("CurrentTimePatch", 2, 1, "1/1/2000", false, "patch number")]
        public void UngeneratableVersion_ReturnsCurrentVersion(string mode, int major, int period, string referenceDate, bool outsideRepository, string reason)
        {
            // The folder is under the system temp path, outside the test repository, so the task
            // finds no git repository.
            var projectPath = outsideRepository
                ? Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName
                : _repository.Folder("proj");
            var task = CreateTask(mode, projectPath);
            task.VersionMajor = major;
            task.IncrementVersionPeriod = period;
            task.ReferenceDate = referenceDate;

            try
            {
                Assert.True(task.Execute());
            }
            finally
            {
                // The folder is deleted in the finally block so that a failed assertion doesn't
                // leave it behind. It is empty, so a non-recursive delete is enough.
                if (outsideRepository) Directory.Delete(projectPath);
            }

            Assert.Equal("9.9.9", task.VersionOutput);
            Assert.Contains(_engine.Warnings.Concat(_engine.Errors), message => message.Contains(reason));
        }

        [Fact]
        public void TrackWorkingTree_UncommittedChangeCountsAsNewVersion()
        {
            var project = _repository.Folder("proj");
            _repository.Commit("proj", "2026-01-02T03:00:30Z");
            _repository.Change("proj");

            var commitsCount = CreateTask("CommitsCountPatch", project);
            commitsCount.TrackWorkingTree = true;
            Assert.True(commitsCount.Execute());
            // The one commit and the uncommitted change together count as two.
            Assert.Equal("2.3.2", commitsCount.VersionOutput);

            var lastCommitTime = CreateTask("LastCommitTimePatch", project);
            lastCommitTime.TrackWorkingTree = true;
            // The hour count is read before and after Execute, so the check still passes if an
            // hour boundary falls during the run.
            var before = HoursSince2026();
            Assert.True(lastCommitTime.Execute());
            Assert.InRange(Patch(lastCommitTime), before, HoursSince2026());
        }

        [Fact]
        public void AdditionalPathsAndReferencedProjects_AreCounted()
        {
            var project = _repository.Folder("proj");
            var extra = _repository.Folder("extra");
            var library = _repository.Folder("lib");
            _repository.Commit("proj", "2026-02-01T12:00:00Z");
            _repository.Commit("extra", "2026-02-02T12:00:00Z");
            _repository.Commit("lib", "2026-02-03T12:00:00Z");
            _repository.Commit("other", "2026-02-04T12:00:00Z");
            var task = CreateTask("CommitsCountPatch", project);
            task.AdditionalPaths = new[] { extra };
            task.ReferencedProjects = new[] { new TaskItem(Path.Combine(library, "Lib.csproj")) };

            Assert.True(task.Execute());
            // Only the project and extra folders count at first. The second run on the same task
            // also counts lib. The "other" folder is never counted.
            Assert.Equal("2.3.2", task.VersionOutput);

            task.TrackReferencedProjects = true;
            Assert.True(task.Execute());
            Assert.Equal("2.3.3", task.VersionOutput);
        }
    }
}
